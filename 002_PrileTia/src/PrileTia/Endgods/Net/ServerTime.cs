using System;
using UnityEngine;

namespace PrileTia.Endgods.Net
{
	/// <summary>
	/// The server's clock, kept as an offset from this device's clock. The offset is set from the
	/// server time a login returns; before the first login Now is the device's own UTC time.
	/// </summary>
	public class ServerTime : MonoBehaviour
	{
		private TimeSpan _offset = TimeSpan.Zero;

		/// <summary>
		/// The server's current time, in UTC.
		/// </summary>
		public DateTime Now
		{
			get { return DateTime.UtcNow + _offset; }
		}

		/// <summary>
		/// A time of unspecified kind is taken as UTC, which is how the server writes it.
		/// </summary>
		public void SetServerTime(DateTime serverTime)
		{
			if (serverTime.Kind == DateTimeKind.Unspecified)
			{
				serverTime = DateTime.SpecifyKind(serverTime, DateTimeKind.Utc);
			}
			_offset = serverTime.ToUniversalTime() - DateTime.UtcNow;
			Logger.DebugFormat("ServerTime::SetServerTime: {0} (offset {1})", serverTime, _offset);
		}
	}
}
