/*
 * Payment status values; an unset field defaults to Verified (0).
 */
using System;

namespace PrileTia.Endgods.Net.Web.Enum
{
	public enum PayPalStatus
	{
		Verified,
		Completed,
		Invalid
	}
}
