// Stand-in support for the analytics, push, ads and share SDK stand-ins (not a real SDK): the record of their calls.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static class SdkCalls
{
	/// <summary>One line per call, e.g. "AppsFlyer.trackEvent(LOGIN, GTOKEN)", in call order.</summary>
	public static readonly List<string> Log = new List<string>();

	public static void Record(string sdk, string method, params object[] args)
	{
		StringBuilder sb = new StringBuilder(sdk).Append('.').Append(method).Append('(');
		for (int i = 0; i < args.Length; i++)
		{
			if (i > 0)
			{
				sb.Append(", ");
			}
			Append(sb, args[i]);
		}
		sb.Append(')');
		lock (Log)
		{
			Log.Add(sb.ToString());
		}
	}

	private static void Append(StringBuilder sb, object arg)
	{
		IDictionary map = arg as IDictionary;
		IEnumerable list = arg as IEnumerable;
		if (arg == null)
		{
			sb.Append("null");
		}
		else if (map != null)
		{
			sb.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in map)
			{
				sb.Append(first ? "" : ", ").Append(entry.Key).Append('=');
				Append(sb, entry.Value);
				first = false;
			}
			sb.Append('}');
		}
		else if (list != null && !(arg is string))
		{
			sb.Append('[');
			bool first = true;
			foreach (object item in list)
			{
				sb.Append(first ? "" : ", ");
				Append(sb, item);
				first = false;
			}
			sb.Append(']');
		}
		else
		{
			sb.Append(System.Convert.ToString(arg, CultureInfo.InvariantCulture));
		}
	}
}
