using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

/// <summary>
/// Per-user settings and the stored connection tree, kept together in one XML file in the user's
/// application-data folder. Bool settings are stored as "True"/"False" beside the string ones. Until
/// startup sets SaveOnChange, changes stay in memory and Save writes them all at once; after that
/// every change is written as it is made. Callers run on worker threads too, so every access locks.
/// </summary>
public static class SettingsStore
{
	/// <summary>Set at the end of startup; from then on each change is saved at once.</summary>
	public static bool SaveOnChange;
	
	/// <summary>The root entries of the stored connection tree. Callers prune and extend this list in place.</summary>
	public static List<ProfileData> Tree = new List<ProfileData>();
	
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
	public static void Load()
	{
		lock (syncRoot)
		{
			values = new Dictionary<string, string>();
			Tree = new List<ProfileData>();
			string path = GetSettingsPath();
			if (File.Exists(path))
			{
				XElement root = XElement.Load(path);
				foreach (XElement setting in root.Elements("setting"))
				{
					values[(string)setting.Attribute("key")] = setting.Value;
				}
				Tree = ReadTree(root.Element("connections"));
			}
		}
	}
	
	/// <summary>Writes every setting and the connection tree to the file.</summary>
	public static void Save()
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
			root.Add(new XElement("connections", WriteTree(Tree)));
			root.Save(path);
		}
	}
	
	/// <summary>Gives every setting that has a first-start value and is not stored yet that value.</summary>
	public static void ApplyDefaults()
	{
		lock (syncRoot)
		{
			foreach (KeyValuePair<string, string> pair in defaults)
			{
				if (!values.ContainsKey(pair.Key))
				{
					SetString(pair.Key, pair.Value);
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
			yield return new XElement("item", new XAttribute("type", item.NodeType), new XAttribute("name", item.Key), WriteTree(item.Children));
		}
	}
	#endregion
	
	#region Settings
	/// <summary>A bool setting; false when it was never written.</summary>
	public static bool GetBool(string key)
	{
		bool value;
		return bool.TryParse(GetString(key), out value) && value;
	}
	
	public static void SetBool(string key, bool value)
	{
		SetString(key, value.ToString());
	}
	
	/// <summary>A string setting; string.Empty when it was never written.</summary>
	public static string GetString(string key)
	{
		lock (syncRoot)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : string.Empty;
		}
	}
	
	public static void SetString(string key, string value)
	{
		lock (syncRoot)
		{
			values[key] = value;
			if (SaveOnChange)
			{
				Save();
			}
		}
	}
	
	/// <summary>Whether the welcome window shows at startup (the "DisplayWelcome" setting).</summary>
	public static bool GetDisplayWelcome()
	{
		return GetBool("DisplayWelcome");
	}
	#endregion
	
	#region Connection tree
	public static List<ProfileData> GetTree()
	{
		return Tree;
	}
	
	/// <summary>Replaces the stored tree with the given root list.</summary>
	public static void SetTree(List<ProfileData> tree)
	{
		lock (syncRoot)
		{
			Tree = tree;
			if (SaveOnChange)
			{
				Save();
			}
		}
	}
	
	/// <summary>Appends one entry at the end of the root.</summary>
	public static void AddToTree(ProfileData item)
	{
		lock (syncRoot)
		{
			Tree.Add(item);
			if (SaveOnChange)
			{
				Save();
			}
		}
	}
	#endregion
}
