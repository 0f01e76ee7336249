// Stand-in for Android Native's sharing proxy (not the real library): the share and mail calls are recorded and
// nothing is sent.
using System.Collections.Generic;

public static class AN_SocialSharingProxy
{
	static readonly List<string> _calls = new List<string>();

	public static void StartShareIntent(string caption, string message, string subject, string filters)
	{
		_calls.Add("AN_SocialSharingProxy.StartShareIntent " + caption + " | " + message + " | " + subject + " | " + filters);
	}

	public static void StartShareIntent(string caption, string message, string subject, string media, string filters)
	{
		_calls.Add("AN_SocialSharingProxy.StartShareIntent " + caption + " | " + message + " | " + subject + " | image " + (media ?? string.Empty).Length + " chars | " + filters);
	}

	public static void SendMail(string caption, string message, string subject, string recipients)
	{
		_calls.Add("AN_SocialSharingProxy.SendMail " + caption + " | " + message + " | " + subject + " | " + recipients);
	}

	public static void SendMailWithImage(string caption, string message, string subject, string recipients, string media)
	{
		_calls.Add("AN_SocialSharingProxy.SendMailWithImage " + caption + " | " + message + " | " + subject + " | " + recipients + " | image " + (media ?? string.Empty).Length + " chars");
	}
}
