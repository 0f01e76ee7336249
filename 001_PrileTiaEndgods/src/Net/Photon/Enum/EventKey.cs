/*
 * Byte keys for event parameters: Timestamp 0, Payload 1, PayloadType 2.
 */
using System;

namespace PrileTia.Endgods.Net.Photon.Enum
{
	public enum EventKey : byte
	{
		Timestamp,
		Payload,
		PayloadType
	}
}
