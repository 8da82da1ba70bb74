using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Interface text in the user's language. Load reads Resources\&lt;code&gt;.lproj\Localizable.strings
/// beside the program for the two-letter code of the user's UI language ("key" = "text"; lines). Without
/// such a file the language is "English" and every text is shown as written. The table is replaced
/// whole and only read afterwards, so worker threads may translate at any time.
/// </summary>
public static class Localizer
{
	private static string language = "English";
	
	private static Dictionary<string, string> translations = new Dictionary<string, string>();
	
	private static readonly Regex entryPattern = new Regex("^\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*;");
	
	public static void Load()
	{
		string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		string path = Path.Combine(AppUtilities.GetResourcesFolder(), code + ".lproj", "Localizable.strings");
		Dictionary<string, string> loaded = new Dictionary<string, string>();
		if (code == "en" || !File.Exists(path))
		{
			code = "English";
		}
		else
		{
			foreach (string line in File.ReadAllLines(path))
			{
				Match match = entryPattern.Match(line);
				if (match.Success)
				{
					loaded[Regex.Unescape(match.Groups[1].Value)] = Regex.Unescape(match.Groups[2].Value);
				}
			}
		}
		translations = loaded;
		language = code;
	}
	
	/// <summary>The current language: "English", or the two-letter code of the loaded translation.</summary>
	public static string GetLanguage()
	{
		return language;
	}
	
	/// <summary>The translation of key; without one, defaultText, or key itself when defaultText is empty.</summary>
	public static string Translate(string key, string defaultText)
	{
		string text;
		if (translations.TryGetValue(key, out text))
		{
			return text;
		}
		return string.IsNullOrEmpty(defaultText) ? key : defaultText;
	}
}
