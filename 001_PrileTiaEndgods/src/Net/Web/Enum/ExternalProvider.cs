/*
 * Login providers; the default value 0 is Facebook, which FACEBOOK also names.
 */
using System;

namespace PrileTia.Endgods.Net.Web.Enum
{
	public enum ExternalProvider
	{
		Facebook,
		GToken,
		// The client's spelling.
		FACEBOOK = Facebook
	}
}
