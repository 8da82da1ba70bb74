using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// Saved user names and passwords, kept in a file beside the settings so they survive a restart.
/// Server logins are keyed by the connection's first remote (host, port), so connections to the same
/// server share them; proxy logins by the proxy's host and port; single passwords by (prompt type,
/// connection folder). Passwords are written encoded with EncodeSecret. Each entry is held as
/// {kind, key1, key2, user name, password}.
/// </summary>
public static class CredentialStore
{
	private static List<string[]> entries = new List<string[]>();
	
	private static readonly object syncRoot = new object();
	
	#region Load/Save
	/// <summary>Reads the saved credentials back from the file.</summary>
	public static void Load()
	{
		lock (syncRoot)
		{
			entries = new List<string[]>();
			string path = GetStorePath();
			if (File.Exists(path))
			{
				foreach (XElement entry in XElement.Load(path).Elements("credential"))
				{
					entries.Add(new string[] { (string)entry.Attribute("kind"), (string)entry.Attribute("key1"), (string)entry.Attribute("key2"), (string)entry.Attribute("user"), DecodeSecret((string)entry.Attribute("password")) });
				}
			}
		}
	}
	
	private static void Save()
	{
		string path = GetStorePath();
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		XElement root = new XElement("credentials");
		foreach (string[] entry in entries)
		{
			root.Add(new XElement("credential", new XAttribute("kind", entry[0]), new XAttribute("key1", entry[1]), new XAttribute("key2", entry[2]), new XAttribute("user", entry[3]), new XAttribute("password", EncodeSecret(ToSecureString(entry[4])))));
		}
		root.Save(path);
	}
	
	private static string GetStorePath()
	{
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VpnClient", "Credentials.xml");
	}
	
	private static void Store(string kind, string key1, string key2, string user, string password)
	{
		lock (syncRoot)
		{
			entries.RemoveAll((string[] entry) => entry[0] == kind && entry[1] == key1 && entry[2] == key2);
			entries.Add(new string[] { kind, key1, key2, user, password });
			Save();
		}
	}
	
	/// <summary>{user name, password} of the entry, or null when there is none.</summary>
	private static string[] Find(string kind, string key1, string key2)
	{
		lock (syncRoot)
		{
			string[] found = entries.Find((string[] entry) => entry[0] == kind && entry[1] == key1 && entry[2] == key2);
			return found == null ? null : new string[] { found[3], found[4] };
		}
	}
	
	private static void Forget(Predicate<string[]> match)
	{
		lock (syncRoot)
		{
			if (entries.RemoveAll(match) > 0)
			{
				Save();
			}
		}
	}
	#endregion
	
	#region Server and proxy logins
	public static void SaveServerLogin(string host, string port, string username, string password)
	{
		Store("server", host, port, username, password);
	}
	
	/// <summary>{user name, password} saved for the server, or null.</summary>
	public static string[] GetServerLogin(string host, string port)
	{
		return Find("server", host, port);
	}
	
	public static void SaveProxyLogin(string proxyHost, string proxyPort, string username, string password)
	{
		Store("proxy", proxyHost, proxyPort, username, password);
	}
	
	/// <summary>{user name, password} saved for the HTTP proxy, or null.</summary>
	public static string[] GetProxyLogin(string proxyHost, string proxyPort)
	{
		return Find("proxy", proxyHost, proxyPort);
	}
	
	/// <summary>Forgets the login saved for the server.</summary>
	public static void ForgetServerLogin(string host, string port)
	{
		Forget((string[] entry) => entry[0] == "server" && entry[1] == host && entry[2] == port);
	}
	
	/// <summary>Forgets every saved login and password.</summary>
	public static void ForgetAll()
	{
		Forget((string[] entry) => true);
	}
	#endregion
	
	#region Single passwords
	public static void SavePassword(string password, string authType, string connectionKey)
	{
		Store("password", authType, connectionKey, string.Empty, password);
	}
	
	/// <summary>The password saved for this prompt type and connection, or null.</summary>
	public static string GetPassword(string authType, string connectionKey)
	{
		string[] found = Find("password", authType, connectionKey);
		return found == null ? null : found[1];
	}
	
	public static void ForgetPassword(string authType, string connectionKey)
	{
		Forget((string[] entry) => entry[0] == "password" && entry[1] == authType && entry[2] == connectionKey);
	}
	
	/// <summary>
	/// Forgets the connection's PKCS#11 PINs. OpenVPN asks for them with the prompt type
	/// "&lt;token label&gt; token", which the caller does not pass on.
	/// </summary>
	public static void ForgetTokenPins(string connectionKey)
	{
		Forget((string[] entry) => entry[0] == "password" && entry[1].EndsWith(" token") && entry[2] == connectionKey);
	}
	#endregion
	
	#region Encoding
	/// <summary>Encodes a secret as storable text (Base64 of its UTF-8 bytes); DecodeSecret reverses it.</summary>
	public static string EncodeSecret(SecureString secret)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToPlainText(secret)));
	}
	
	/// <summary>Decodes text made by EncodeSecret. Throws FormatException on anything else.</summary>
	public static string DecodeSecret(string encoded)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
	}
	
	public static string ToPlainText(SecureString secret)
	{
		IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secret);
		try
		{
			return Marshal.PtrToStringUni(pointer, secret.Length);
		}
		finally
		{
			Marshal.ZeroFreeGlobalAllocUnicode(pointer);
		}
	}
	
	public static SecureString ToSecureString(string text)
	{
		SecureString secret = new SecureString();
		foreach (char character in text)
		{
			secret.AppendChar(character);
		}
		secret.MakeReadOnly();
		return secret;
	}
	#endregion
}
