// Stand-in for the Facebook Unity SDK 6.x (not the real SDK): signs in the one local account named by the environment
// (PRILETIA_FB_USER, PRILETIA_FB_NAME, PRILETIA_FB_TOKEN, PRILETIA_FB_FRIENDS as "id:name,id:name"), answers the Graph
// queries the game makes from those settings, and never touches the network. Callbacks run before the call returns.
using System;
using System.Collections.Generic;
using System.Text;
using Facebook;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		DELETE
	}
}

namespace Facebook.MiniJSON
{
	// The game imports this namespace but uses nothing from it; the type only makes the namespace exist.
	internal static class NamespaceMarker { }
}

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isGameShown);

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	/// <summary>Null when the call succeeded.</summary>
	public string Error { get; private set; }
}

public static class FB
{
	private const string DefaultUser = "100000000000001";
	private const string DefaultToken = "local-facebook-token";

	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }
	public static string AccessToken { get; private set; }
	public static DateTime AccessTokenExpiresAt { get; private set; }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
	{
		IsInitialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// Signs in the local account; with PRILETIA_FB_USER set to an empty value there is none and the login reports a
	/// cancel, as when the user closes the dialog.
	/// </summary>
	public static void Login(string scope, FacebookDelegate callback)
	{
		string user = Setting("PRILETIA_FB_USER", DefaultUser);
		FBResult result;
		if (string.IsNullOrEmpty(user))
		{
			result = new FBResult("{\"cancelled\":true}", null);
		}
		else
		{
			IsLoggedIn = true;
			UserId = user;
			AccessToken = Setting("PRILETIA_FB_TOKEN", DefaultToken);
			AccessTokenExpiresAt = DateTime.UtcNow.AddDays(60);
			result = new FBResult("{\"user_id\":" + Quote(UserId) + ",\"access_token\":" + Quote(AccessToken) + "}", null);
		}
		if (callback != null)
		{
			callback(result);
		}
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		UserId = null;
		AccessToken = null;
		AccessTokenExpiresAt = DateTime.MinValue;
	}

	/// <summary>
	/// Answers GET /me and GET /me/friends (with ?fields=...) from the settings, and DELETE /me/permissions[/...] with
	/// success; anything else is an error, as is any call while signed out.
	/// </summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback)
	{
		FBResult result;
		string path = query;
		int q = path.IndexOf('?');
		if (q >= 0)
		{
			path = path.Substring(0, q);
		}
		if (!IsLoggedIn)
		{
			result = Failure("An active access token must be used to query information about the current user.");
		}
		else if (method == HttpMethod.GET && path == "/me")
		{
			result = new FBResult("{\"id\":" + Quote(UserId) + ",\"name\":" + Quote(Setting("PRILETIA_FB_NAME", "Local Player")) + "}", null);
		}
		else if (method == HttpMethod.GET && path == "/me/friends")
		{
			bool picture = query.Contains("picture");
			StringBuilder sb = new StringBuilder("{\"data\":[");
			string[] friends = Setting("PRILETIA_FB_FRIENDS", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < friends.Length; i++)
			{
				string[] parts = friends[i].Split(new char[] { ':' }, 2);
				string id = parts[0].Trim();
				string name = parts.Length > 1 ? parts[1].Trim() : id;
				sb.Append(i > 0 ? "," : "").Append("{\"id\":").Append(Quote(id)).Append(",\"name\":").Append(Quote(name));
				if (picture)
				{
					// No picture is served, so the url stays empty.
					sb.Append(",\"picture\":{\"data\":{\"is_silhouette\":true,\"url\":\"\"}}");
				}
				sb.Append("}");
			}
			sb.Append("]}");
			result = new FBResult(sb.ToString(), null);
		}
		else if (method == HttpMethod.DELETE && path.StartsWith("/me/permissions"))
		{
			result = new FBResult("{\"success\":true}", null);
		}
		else
		{
			result = Failure("Unsupported request: " + method + " " + query);
		}
		if (callback != null)
		{
			callback(result);
		}
	}

	/// <summary>No dialog can be shown, so the request is reported as dismissed.</summary>
	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients,
		string data, string title, FacebookDelegate callback)
	{
		if (callback != null)
		{
			callback(new FBResult("{\"cancelled\":true}", null));
		}
	}

	private static FBResult Failure(string message)
	{
		string text = "{\"error\":{\"message\":" + Quote(message) + ",\"type\":\"OAuthException\",\"code\":2500}}";
		return new FBResult(text, text);
	}

	private static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return value ?? fallback;
	}

	private static string Quote(string value)
	{
		StringBuilder sb = new StringBuilder("\"");
		foreach (char c in value ?? "")
		{
			if (c == '"' || c == '\\')
			{
				sb.Append('\\').Append(c);
			}
			else if (c < ' ')
			{
				sb.Append("\\u").Append(((int)c).ToString("x4"));
			}
			else
			{
				sb.Append(c);
			}
		}
		return sb.Append('"').ToString();
	}
}
