using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

/// <summary>
/// Per-user settings and the stored connection tree, kept together in one XML file in the user's
/// application-data folder. Bool settings are stored as "True"/"False" beside the string ones. Until
/// startup sets bool_0, changes stay in memory and smethod_1 writes them all at once; after that
/// every change is written as it is made. Callers run on worker threads too, so every access locks.
/// </summary>
public static class SettingsStore
{
	/// <summary>Set at the end of startup; from then on each change is saved at once.</summary>
	public static bool bool_0;
	
	/// <summary>The root entries of the stored connection tree. Callers prune and extend this list in place.</summary>
	public static List<ProfileData> list_0 = new List<ProfileData>();
	
	private static Dictionary<string, string> values = new Dictionary<string, string>();
	
	private static readonly object syncRoot = new object();
	
	/// <summary>
	/// First-start values the callers rely on: the welcome window shows, saved passwords are offered,
	/// the idle timeout fits its 1..100 box, a failed connect asks, the default tray icons are used,
	/// and the boxes the preferences designer shows checked start checked.
	/// </summary>
	private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>
	{
		{ "FirstRun", "True" },
		{ "DisplayWelcome", "True" },
		{ "PasswordSupport", "True" },
		{ "AutoUpdate", "True" },
		{ "ReconnectOnWake", "True" },
		{ "SimultaneousDNS", "True" },
		{ "DisconnectIfIdleTimeout", "10" },
		{ "ConnectAfterFail", "Ask" },
		{ "MenuBarIcons", "Windows Default" }
	};
	
	#region Load/Save
	/// <summary>Reads the settings and the connection tree back from the file; nothing is set when there is no file yet.</summary>
	public static void smethod_0()
	{
		lock (syncRoot)
		{
			values = new Dictionary<string, string>();
			list_0 = new List<ProfileData>();
			string path = GetSettingsPath();
			if (File.Exists(path))
			{
				XElement root = XElement.Load(path);
				foreach (XElement setting in root.Elements("setting"))
				{
					values[(string)setting.Attribute("key")] = setting.Value;
				}
				list_0 = ReadTree(root.Element("connections"));
			}
		}
	}
	
	/// <summary>Writes every setting and the connection tree to the file.</summary>
	public static void smethod_1()
	{
		lock (syncRoot)
		{
			string path = GetSettingsPath();
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			XElement root = new XElement("settings");
			foreach (KeyValuePair<string, string> pair in values)
			{
				root.Add(new XElement("setting", new XAttribute("key", pair.Key), pair.Value));
			}
			root.Add(new XElement("connections", WriteTree(list_0)));
			root.Save(path);
		}
	}
	
	/// <summary>Gives every setting that has a first-start value and is not stored yet that value.</summary>
	public static void smethod_4()
	{
		lock (syncRoot)
		{
			foreach (KeyValuePair<string, string> pair in defaults)
			{
				if (!values.ContainsKey(pair.Key))
				{
					smethod_9(pair.Key, pair.Value);
				}
			}
		}
	}
	
	private static string GetSettingsPath()
	{
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VpnClient", "Settings.xml");
	}
	
	private static List<ProfileData> ReadTree(XElement parent)
	{
		List<ProfileData> list = new List<ProfileData>();
		if (parent != null)
		{
			foreach (XElement item in parent.Elements("item"))
			{
				list.Add(new ProfileData((string)item.Attribute("type"), (string)item.Attribute("name"), ReadTree(item)));
			}
		}
		return list;
	}
	
	private static IEnumerable<XElement> WriteTree(List<ProfileData> items)
	{
		foreach (ProfileData item in items)
		{
			yield return new XElement("item", new XAttribute("type", item.string_0), new XAttribute("name", item.string_1), WriteTree(item.list_0));
		}
	}
	#endregion
	
	#region Settings
	/// <summary>A bool setting; false when it was never written.</summary>
	public static bool smethod_6(string key)
	{
		bool value;
		return bool.TryParse(smethod_8(key), out value) && value;
	}
	
	public static void smethod_7(string key, bool value)
	{
		smethod_9(key, value.ToString());
	}
	
	/// <summary>A string setting; string.Empty when it was never written.</summary>
	public static string smethod_8(string key)
	{
		lock (syncRoot)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : string.Empty;
		}
	}
	
	public static void smethod_9(string key, string value)
	{
		lock (syncRoot)
		{
			values[key] = value;
			if (bool_0)
			{
				smethod_1();
			}
		}
	}
	
	/// <summary>Whether the welcome window shows at startup (the "DisplayWelcome" setting).</summary>
	public static bool smethod_15()
	{
		return smethod_6("DisplayWelcome");
	}
	#endregion
	
	#region Connection tree
	public static List<ProfileData> smethod_11()
	{
		return list_0;
	}
	
	/// <summary>Replaces the stored tree with the given root list.</summary>
	public static void smethod_12(List<ProfileData> tree)
	{
		lock (syncRoot)
		{
			list_0 = tree;
			if (bool_0)
			{
				smethod_1();
			}
		}
	}
	
	/// <summary>Appends one entry at the end of the root.</summary>
	public static void smethod_13(ProfileData item)
	{
		lock (syncRoot)
		{
			list_0.Add(item);
			if (bool_0)
			{
				smethod_1();
			}
		}
	}
	#endregion
}
