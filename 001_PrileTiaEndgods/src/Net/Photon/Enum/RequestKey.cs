/*
 * Byte keys for request parameters, numbered from 0 (MessageId) to 4 (PayloadType).
 */
using System;

namespace PrileTia.Endgods.Net.Photon.Enum
{
	public enum RequestKey : byte
	{
		MessageId,
		Token,
		Timestamp,
		Payload,
		PayloadType
	}
}
