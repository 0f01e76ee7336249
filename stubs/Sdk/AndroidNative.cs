// Stand-in for Android Native's sharing proxy (not the real library): the share and mail calls are recorded in
// SdkCalls.Log (an image as its length in base64 characters) and nothing is sent.

public static class AN_SocialSharingProxy
{
	public static void StartShareIntent(string caption, string message, string subject, string filters)
	{
		SdkCalls.Record("AN_SocialSharingProxy", "StartShareIntent", caption, message, subject, filters);
	}

	public static void StartShareIntent(string caption, string message, string subject, string media, string filters)
	{
		SdkCalls.Record("AN_SocialSharingProxy", "StartShareIntent", caption, message, subject, "image:" + (media ?? string.Empty).Length, filters);
	}

	public static void SendMail(string caption, string message, string subject, string recipients)
	{
		SdkCalls.Record("AN_SocialSharingProxy", "SendMail", caption, message, subject, recipients);
	}

	public static void SendMailWithImage(string caption, string message, string subject, string recipients, string media)
	{
		SdkCalls.Record("AN_SocialSharingProxy", "SendMailWithImage", caption, message, subject, recipients, "image:" + (media ?? string.Empty).Length);
	}
}
