// The host's part: "presses buttons". Each line names a static handler of the game (or a method of a scene object) and its data,
// invoked as a prefab's UIEventDelegate would invoke it; what comes back (return values, callback DATASETs, raised UI events)
// is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PrileTia.Example
{
	public static class Commands
	{
		static readonly Assembly Game = typeof(AppLoader).Assembly;

		/// <summary>Prints every UI event the game raises, as the pages' listeners would hear them.</summary>
		public static void Listen()
		{
			UIRaiseEvent.ActionEvent += delegate(int id, GameObject owner) { Console.WriteLine("event " + id); };
			UIRaiseEvent.ActionEventWithParm += delegate(int id, object parm, GameObject owner) { Console.WriteLine("event " + id + " " + Show(parm)); };
			UIRaiseEventByUID.ActionEventByUID += delegate(int id, long uid, GameObject owner) { Console.WriteLine("event " + id + " uid " + uid); };
			UIRaiseEventByUID.ActionEventByUIDParm += delegate(int id, long uid, object parm, GameObject owner) { Console.WriteLine("event " + id + " uid " + uid + " " + Show(parm)); };
		}

		public static void PrintLoaded()
		{
			foreach (RepoInfo info in RepoManager.GetRepoInfo())
			{
				List<DATASET> rows = info.GetAllCallback != null ? info.GetAllCallback(info.ID) : null;
				Console.WriteLine("repo " + info.ID + " " + info.Path + ": " + (rows != null ? rows.Count + " rows" : "loaded"));
			}
		}

		public static void Run(TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				Console.WriteLine("> " + line);
				try
				{
					Execute(line);
				}
				catch (Exception e)
				{
					Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					Console.WriteLine("error " + inner.GetType().Name + ": " + inner.Message);
				}
				Program.Step(Program.FrameTime);
			}
		}

		static void Execute(string line)
		{
			List<string> words = Split(line);
			if (words[0] == "wait")
			{
				Program.Wait(float.Parse(words[1]));
				return;
			}
			int dot = words[0].LastIndexOf('.');
			string typeName = words[0].Substring(0, dot);
			string methodName = words[0].Substring(dot + 1);
			Type type = Game.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName);
			if (type == null)
				throw new ArgumentException("no type " + typeName);
			int argCount = words.Count - 1;
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == argCount)
				?? type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= argCount && m.GetParameters().Length >= argCount);
			object target = null;
			if (method == null)
			{
				// A handler on a scene object (a UIEventDelegate whose target is that object): the class's Instance.
				PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
				method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == argCount);
				target = instance != null && method != null ? instance.GetValue(null) : null;
				if (target == null)
					throw new ArgumentException("no handler " + typeName + "." + methodName + " taking " + argCount + " arguments");
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				values[i] = i < argCount ? Convert(words[i + 1], parameters[i].ParameterType, words[0]) : parameters[i].DefaultValue;
			object result = method.Invoke(target, values);
			if (method.ReturnType != typeof(void))
				Console.WriteLine("= " + Show(result));
		}

		static object Convert(string word, Type type, string handler)
		{
			if (type == typeof(Action<DATASET>))
				return new Action<DATASET>(delegate(DATASET data) { Console.WriteLine("callback " + handler + " " + Show(data)); });
			if (type == typeof(Action))
				return new Action(delegate { Console.WriteLine("callback " + handler); });
			if (type == typeof(GameClientMgrCallback))
				return new GameClientMgrCallback(delegate(PrileTia.Endgods.Net.Result.ServerResult result, object obj, object parm)
					{ Console.WriteLine("callback " + handler + " " + result + " " + Show(obj)); });
			if (word == "_" || word == "null")
				return null;
			// A sign-in or social provider (an interface parameter) is named by its class, whose Instance the game uses.
			Type named = type.IsInterface ? Game.GetTypes().FirstOrDefault(t => t.Name == word && type.IsAssignableFrom(t)) : null;
			if (named != null)
				return named.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
			if (type == typeof(string))
				return word;
			if (type == typeof(object) || type == typeof(DATASET))
			{
				if (word.StartsWith("{") || word.StartsWith("["))
					return FromJson(JToken.Parse(word));
				int number;
				return int.TryParse(word, out number) ? (object)number : word;
			}
			if (type.IsEnum)
				return Enum.Parse(type, word);
			return System.Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>Data as the UI hands it on: an object is a DATASET, a list of objects a List&lt;DATASET&gt;, a list of
		/// texts a List&lt;string&gt; (an input form's fields).</summary>
		static object FromJson(JToken token)
		{
			if (token is JObject)
			{
				DATASET data = new DATASET();
				foreach (JProperty property in ((JObject)token).Properties())
					data[property.Name] = FromJson(property.Value);
				return data;
			}
			if (token is JArray)
			{
				JArray array = (JArray)token;
				if (array.Count > 0 && array[0] is JObject)
					return array.Select(item => (DATASET)FromJson(item)).ToList();
				return array.Select(item => (string)item).ToList();
			}
			object value = ((JValue)token).Value;
			// A whole number that fits is an int, as the UI's rows hold their ids.
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
				return (int)(long)value;
			return value;
		}

		static List<string> Split(string line)
		{
			List<string> words = new List<string>();
			int i = 0;
			while (i < line.Length)
			{
				if (char.IsWhiteSpace(line[i])) { i++; continue; }
				int start = i;
				if (line[i] == '"')
				{
					int close = line.IndexOf('"', i + 1);
					words.Add(line.Substring(i + 1, close - i - 1));
					i = close + 1;
					continue;
				}
				if (line[i] == '{' || line[i] == '[')
				{
					int depth = 0;
					do
					{
						if (line[i] == '{' || line[i] == '[') depth++;
						if (line[i] == '}' || line[i] == ']') depth--;
						i++;
					} while (depth > 0 && i < line.Length);
					words.Add(line.Substring(start, i - start));
					continue;
				}
				while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
				words.Add(line.Substring(start, i - start));
			}
			return words;
		}

		public static string Show(object value)
		{
			if (value == null)
				return "null";
			if (value is string || value.GetType().IsPrimitive || value is Enum)
				return value.ToString();
			try
			{
				JsonSerializerSettings settings = new JsonSerializerSettings();
				settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
				settings.Error = delegate(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e) { e.ErrorContext.Handled = true; };
				settings.MaxDepth = 6;
				settings.Converters.Add(new DelegateName());
				return JsonConvert.SerializeObject(value, settings);
			}
			catch (Exception)
			{
				return value.ToString();
			}
		}

		/// <summary>A delegate (a callback kept in a DATASET) is printed as its method's name.</summary>
		class DelegateName : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return typeof(Delegate).IsAssignableFrom(objectType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				MethodInfo method = ((Delegate)value).Method;
				writer.WriteValue(method.DeclaringType.Name + "." + method.Name);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}
	}
}
