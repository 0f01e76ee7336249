/*
 * Response parameter keys; number 1 is unused, so Timestamp through PayloadType match RequestKey.
 */
using System;

namespace PrileTia.Endgods.Net.Photon.Enum
{
	public enum ResponseKey : byte
	{
		MessageId,
		Timestamp = 2,
		Payload = 3,
		PayloadType = 4
	}
}
