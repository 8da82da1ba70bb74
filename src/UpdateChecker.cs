/*
 * Checks a stored license against a remote service and keeps the result. Settings hold two
 * Unix-second timestamps, one for the last attempt and one for the last usable reply. The
 * constructor loads them and starts an hourly timer; the timer, StartBackgroundCheck and
 * QueueCheck all run CheckLicense. CheckLicense gates on ShouldCheck, hashes the license, queries
 * the service and, on status 1, appends the hash to two encoded lists. IsLicenseRegistered reads
 * those same lists, and a binder limits what their deserialization may build.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

internal sealed class UpdateChecker
{
	/// <summary>
	/// Unix seconds of the last attempt that got a reply or failed twice in a row; 0 means none
	/// yet.
	/// </summary>
	private long lastCheck;

	/// <summary>
	/// Unix seconds of the last reply whose status was 0 or 1.
	/// </summary>
	private long lastSuccessfulCheck;

	private Timer checkTimer;

	private TimerCallback checkCallback;

	/// <summary>
	/// True for the first try of a check; a failed first try sets it false and starts one retry.
	/// </summary>
	private bool primaryAttempt;

	private string licenseHash;

	public UpdateChecker()
	{
		try
		{
			// A missing or unparsable value throws here, so the catch falls back to 0 and writes
			// that back.
			this.lastCheck = Convert.ToInt64(SettingsStore.GetString("LastVUpdateCheck"));
		}
		catch (Exception)
		{
			this.lastCheck = 0L;
			this.SaveCheckTimes();
		}
		try
		{
			this.lastSuccessfulCheck = Convert.ToInt64(SettingsStore.GetString("LastSuccessfulVUpdateCheck"));
		}
		catch (Exception)
		{
			this.lastSuccessfulCheck = 0L;
			this.SaveCheckTimes();
		}
		// A timestamp later than now, such as after a clock change, would block checks, so both
		// are cleared.
		if (this.lastCheck > AppUtilities.ToUnixTime(DateTime.Now) || this.lastSuccessfulCheck > AppUtilities.ToUnixTime(DateTime.Now))
		{
			this.lastSuccessfulCheck = 0L;
			this.lastCheck = 0L;
			this.SaveCheckTimes();
		}
		this.licenseHash = null;
		this.primaryAttempt = true;
		this.checkCallback = new TimerCallback(this.OnTimer);
		// The first tick waits GetInitialDelaySeconds, then repeats every hour (3600000 ms).
		this.checkTimer = new Timer(this.checkCallback, null, (long)(this.GetInitialDelaySeconds() * 1000L), 3600000L);
	}

	public void StartBackgroundCheck()
	{
		new Thread(new ThreadStart(this.CheckLicense)).Start();
	}

	private void OnTimer(object state)
	{
		this.CheckLicense();
	}

	/// <summary>
	/// Seconds until the next check is due. Example: last attempt 1000 s ago and equal to the last
	/// success gives 604800 - 1000 + 1 = 603801; if they differ, 3600 - 1000 + 1 = 2601. If the
	/// hour has passed and the week since success has too, it waits 300 s.
	/// </summary>
	private long GetInitialDelaySeconds()
	{
		if (this.lastSuccessfulCheck > AppUtilities.ToUnixTime(DateTime.Now) || this.lastCheck > AppUtilities.ToUnixTime(DateTime.Now))
		{
			this.lastSuccessfulCheck = (this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now));
			this.SaveCheckTimes();
		}
		long num = this.lastCheck + 3600L - AppUtilities.ToUnixTime(DateTime.Now);
		long result;
		if (num <= 0L)
		{
			num = this.lastSuccessfulCheck + 604800L - AppUtilities.ToUnixTime(DateTime.Now);
			if (num <= 0L)
			{
				result = 300L;
			}
			else
			{
				result = num + 1L;
			}
		}
		else if (this.lastSuccessfulCheck == this.lastCheck)
		{
			num = this.lastSuccessfulCheck + 604800L - AppUtilities.ToUnixTime(DateTime.Now) + 1L;
			result = num;
		}
		else
		{
			result = num + 1L;
		}
		return result;
	}

	/// <summary>
	/// A check needs more than an hour since the last attempt. Then, with tunneled traffic, it
	/// needs a week since success. Without it, it needs two weeks since success and the AutoUpdate
	/// setting.
	/// </summary>
	private bool ShouldCheck(bool connectedViaTunnel)
	{
		bool result;
		if (AppUtilities.ToUnixTime(DateTime.Now) - this.lastCheck <= 3600L)
		{
			result = false;
		}
		else if (connectedViaTunnel)
		{
			result = (AppUtilities.ToUnixTime(DateTime.Now) - this.lastSuccessfulCheck >= 604800L);
		}
		else if (AppUtilities.ToUnixTime(DateTime.Now) - this.lastSuccessfulCheck >= 1209600L)
		{
			if (this.lastCheck != 0L)
			{
				result = SettingsStore.GetBool("AutoUpdate");
			}
			else
			{
				// When no attempt was ever made, both times are seeded to an hour and a week back.
				// That makes the next tunneled call just over a second later due, while untunneled
				// calls wait another week.
				this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now.AddHours(-1.0));
				this.lastSuccessfulCheck = AppUtilities.ToUnixTime(DateTime.Now.AddDays(-7.0));
				this.SaveCheckTimes();
				result = false;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	public void SaveCheckTimes()
	{
		SettingsStore.SetString("LastVUpdateCheck", this.lastCheck.ToString());
		SettingsStore.SetString("LastSuccessfulVUpdateCheck", this.lastSuccessfulCheck.ToString());
	}

	/// <summary>
	/// Unlike the constructor, a parse failure here keeps the value already in memory.
	/// </summary>
	public void LoadCheckTimes()
	{
		try
		{
			this.lastCheck = Convert.ToInt64(SettingsStore.GetString("LastVUpdateCheck"));
		}
		catch (Exception)
		{
		}
		try
		{
			this.lastSuccessfulCheck = Convert.ToInt64(SettingsStore.GetString("LastSuccessfulVUpdateCheck"));
		}
		catch (Exception)
		{
		}
	}

	internal void QueueCheck()
	{
		new Thread(new ThreadStart(this.CheckLicense)).Start();
	}

	private void CheckLicense()
	{
		bool flag = false;
		// A connection counts when it is connected and routes default traffic, through a
		// redirect-gateway config or a route via its default route. An exception from one
		// connection skips only that connection.
		foreach (OpenVpnConnection current in CMainForm.Connections.Values)
		{
			try
			{
				if (current.GetState() == ConnectionMonitor.StateConnected && (current.GetConfig().HasRedirectGateway() || NetworkState.HasRouteVia(current.defaultRoute, current.interfaceIndex)))
				{
					flag = true;
				}
			}
			catch (Exception)
			{
			}
		}
		if (!this.ShouldCheck(flag))
		{
			return;
		}
		if (flag && this.primaryAttempt)
		{
			// Only the first try of a tunneled check waits 5 seconds; the retry goes at once.
			Thread.Sleep(5000);
		}
		string license = SettingsStore.GetString("License");
		if (string.IsNullOrEmpty(license))
		{
			return;
		}
		string name;
		string key;
		try
		{
			// Regex.Escape turns real newlines into the two characters backslash-n, which the
			// doubled backslashes in the pattern match. Each S'key' followed by p, a digit and
			// S'value' becomes one pair, and a later duplicate key overwrites an earlier one.
			string decoded = Regex.Escape(Encoding.UTF8.GetString(LicenseDecoder.smethod_0(license)));
			string pattern = "S'(.*?)'\\\\np\\d\\\\nS'(.*?)'\\\\n";
			Regex regex = new Regex(pattern);
			MatchCollection matchCollection = regex.Matches(decoded);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			foreach (Match match in matchCollection)
			{
				dictionary[match.Groups[1].Value] = Regex.Unescape(match.Groups[2].Value);
			}
			// A missing name or key throws KeyNotFoundException, and the check ends silently.
			name = dictionary["name"];
			key = dictionary["key"];
		}
		catch (Exception)
		{
			return;
		}
		name = name.Trim().ToLower(CultureInfo.InvariantCulture);
		// The empty replacement fallback drops every non-ASCII character. Example: " José "
		// becomes "josé" and then "jos".
		name = Encoding.ASCII.GetString(Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(Encoding.ASCII.EncodingName, new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback()), Encoding.UTF8.GetBytes(name)));
		// Dashes go before hashing, so "AB-CD" and "ABCD" give the same hash.
		key = key.Trim().Replace("-", string.Empty);
		string macAddress = NetworkState.GetMacAddress();
		// Stays empty when no MAC address is found, so the query then sends an empty m value.
		string machineHash = string.Empty;
		byte[] value;
		try
		{
			SHA256CryptoServiceProvider sHA256CryptoServiceProvider = new SHA256CryptoServiceProvider();
			value = sHA256CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(name + key));
			if (macAddress != null)
			{
				byte[] array = sHA256CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(macAddress));
				machineHash = UpdateChecker.ToHexString(array).ToLower(CultureInfo.InvariantCulture);
			}
		}
		catch (Exception)
		{
			// If the crypto service provider cannot be used, SHA256.Create computes the same
			// digests.
			try
			{
				SHA256 sHA = SHA256.Create();
				value = sHA.ComputeHash(Encoding.UTF8.GetBytes(name + key));
				if (macAddress != null)
				{
					byte[] array2 = sHA.ComputeHash(Encoding.UTF8.GetBytes(macAddress));
					machineHash = UpdateChecker.ToHexString(array2).ToLower(CultureInfo.InvariantCulture);
				}
			}
			catch (Exception)
			{
				return;
			}
		}
		string hashText = UpdateChecker.ToHexString(value).ToLower(CultureInfo.InvariantCulture);
		this.licenseHash = hashText;
		try
		{
			if (!this.primaryAttempt)
			{
				// Runs only on the retry, before the second request.
				AppUtilities.SendHelperCommand(new string[]
				{
					"stripHostsFile"
				}, true);
			}
		}
		catch (Exception)
		{
		}
		string requestUriString = string.Format("https://{0}/lic/check/?p=win&h={1}&m={2}", "licensing.vendor.example", hashText, machineHash);
		int status = 0;
		try
		{
			string responseText = string.Empty;
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
			// These settings are process-wide and affect every later request through
			// ServicePointManager.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
			ServicePointManager.DnsRefreshTimeout = 0;
			httpWebRequest.KeepAlive = false;
			httpWebRequest.Timeout = 10000;
			using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
			{
				using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
				{
					responseText = streamReader.ReadToEnd();
				}
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(responseText);
			// The status is the integer text of the first top-level node. A parse failure falls
			// into the same catch as a network failure.
			status = Convert.ToInt32(xmlDocument.ChildNodes[0].InnerText);
		}
		catch (Exception)
		{
			// The first failure retries at once on a new thread, and lastCheck is still unchanged,
			// so ShouldCheck passes again. A second failure records the attempt and pushes the
			// timer an hour out.
			if (this.primaryAttempt)
			{
				this.primaryAttempt = false;
				this.StartBackgroundCheck();
			}
			else
			{
				this.primaryAttempt = true;
				this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now);
				this.SaveCheckTimes();
				this.checkTimer.Change(3600000, 3600000);
			}
			return;
		}
		this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now);
		this.primaryAttempt = true;
		// Any status other than 0 or 1 counts as an attempt but not a success.
		if (status != 1 && status != 0)
		{
			this.SaveCheckTimes();
			this.checkTimer.Change(3600000, 3600000);
			return;
		}
		this.lastSuccessfulCheck = AppUtilities.ToUnixTime(DateTime.Now);
		this.SaveCheckTimes();
		if (status == 1)
		{
			// The value holds a List<string> of hashes. It is serialized with BinaryFormatter,
			// base64-encoded and passed through CredentialStore.EncodeSecret; an undecodable value
			// is replaced by a list holding only this hash.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
			if (registryKey.GetValue("ZonesSecurityHash") == null)
			{
				List<string> list = new List<string>();
				list.Add(hashText);
				string serialized = UpdateChecker.SerializeToBase64(list);
				string encoded = CredentialStore.EncodeSecret(CredentialStore.ToSecureString(serialized));
				registryKey.SetValue("ZonesSecurityHash", encoded);
			}
			else
			{
				try
				{
					string stored = (string)registryKey.GetValue("ZonesSecurityHash");
					string base64String = CredentialStore.DecodeSecret(stored);
					List<string> list2 = (List<string>)UpdateChecker.DeserializeFromBase64(base64String);
					if (!list2.Contains(hashText))
					{
						list2.Add(hashText);
						string serialized = UpdateChecker.SerializeToBase64(list2);
						string encoded = CredentialStore.EncodeSecret(CredentialStore.ToSecureString(serialized));
						registryKey.SetValue("ZonesSecurityHash", encoded);
					}
				}
				catch (Exception)
				{
					List<string> list3 = new List<string>();
					list3.Add(hashText);
					string serialized = UpdateChecker.SerializeToBase64(list3);
					string encoded = CredentialStore.EncodeSecret(CredentialStore.ToSecureString(serialized));
					registryKey.SetValue("ZonesSecurityHash", encoded);
				}
			}
			string updateData = SettingsStore.GetString("UpdateData");
			string storedHashes = string.Empty;
			if (!string.IsNullOrEmpty(updateData))
			{
				try
				{
					storedHashes = CredentialStore.DecodeSecret(updateData);
					// This is a substring test on the joined text, not a test against each entry.
					if (!storedHashes.Contains(hashText))
					{
						// Entries are joined with ";;;", the separator IsLicenseRegistered splits
						// on.
						storedHashes = storedHashes + ";;;" + hashText;
						SettingsStore.SetString("UpdateData", CredentialStore.EncodeSecret(CredentialStore.ToSecureString(storedHashes)));
					}
				}
				catch (Exception)
				{
					storedHashes = hashText;
					SettingsStore.SetString("UpdateData", CredentialStore.EncodeSecret(CredentialStore.ToSecureString(storedHashes)));
				}
			}
			else
			{
				storedHashes = hashText;
				SettingsStore.SetString("UpdateData", CredentialStore.EncodeSecret(CredentialStore.ToSecureString(storedHashes)));
			}
			// The session resets only after both stores are written.
			CMainForm.ActiveForm.ResetSession();
			return;
		}
		System.Console.WriteLine("License Valid");
	}

	/// <summary>
	/// Gives two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF" and an empty array
	/// gives "". Callers lowercase the result.
	/// </summary>
	public static string ToHexString(byte[] bytes)
	{
		string text = string.Empty;
		int i = 0;
		while (i < bytes.Length)
		{
			text += string.Format("{0:X2}", bytes[i]);
			i++;
		}
		return text;
	}

	public static string SerializeToBase64(object value)
	{
		MemoryStream memoryStream = new MemoryStream();
		new BinaryFormatter().Serialize(memoryStream, value);
		return Convert.ToBase64String(memoryStream.ToArray());
	}

	public static object DeserializeFromBase64(string base64)
	{
		byte[] array = Convert.FromBase64String(base64);
		MemoryStream memoryStream = new MemoryStream(array, 0, array.Length);
		memoryStream.Write(array, 0, array.Length);
		// The position is reset to the start so Deserialize reads from the first byte.
		memoryStream.Position = 0L;
		BinaryFormatter formatter = new BinaryFormatter();
		// The binder rejects any type outside string, string[] and List<string>, and its
		// SerializationException reaches the callers' catch blocks.
		formatter.Binder = new StringListBinder();
		return formatter.Deserialize(memoryStream);
	}

	/// <summary>
	/// Hashes name + key exactly as given, with no trimming, lowercasing, ASCII filtering or dash
	/// removal. It matches a hash stored by CheckLicense only when the caller passes values already
	/// normalized the same way. It returns true if either store holds the hash, and a store that
	/// fails to decode counts as not holding it.
	/// </summary>
	public static bool IsLicenseRegistered(string name, string key)
	{
		string hash;
		try
		{
			SHA256CryptoServiceProvider sHA256CryptoServiceProvider = new SHA256CryptoServiceProvider();
			byte[] value = sHA256CryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(name + key));
			hash = UpdateChecker.ToHexString(value).ToLower(CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			try
			{
				SHA256 sHA = SHA256.Create();
				byte[] value2 = sHA.ComputeHash(Encoding.UTF8.GetBytes(name + key));
				hash = UpdateChecker.ToHexString(value2).ToLower(CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return false;
			}
		}
		RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
		if (registryKey.GetValue("ZonesSecurityHash") != null)
		{
			try
			{
				string stored = (string)registryKey.GetValue("ZonesSecurityHash");
				string base64String = CredentialStore.DecodeSecret(stored);
				List<string> list = (List<string>)UpdateChecker.DeserializeFromBase64(base64String);
				if (list.Contains(hash))
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
		}
		string text = SettingsStore.GetString("UpdateData");
		if (!string.IsNullOrEmpty(text))
		{
			try
			{
				string[] entries = CredentialStore.DecodeSecret(text).Split(new string[]
				{
					";;;"
				}, StringSplitOptions.RemoveEmptyEntries);
				if (entries.Contains(hash))
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
		}
		return false;
	}

	private sealed class StringListBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(string).FullName)
			{
				return typeof(string);
			}
			if (typeName == typeof(string[]).FullName)
			{
				return typeof(string[]);
			}
			// Matches on the type-name prefix and ignores the assembly name, so any assembly
			// version of List<string> binds.
			if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[System.String,", StringComparison.Ordinal))
			{
				return typeof(List<string>);
			}
			throw new SerializationException("Unexpected type: " + typeName);
		}
	}
}
