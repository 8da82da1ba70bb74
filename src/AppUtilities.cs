using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Shared helpers: the message box, links, the program's folders, version and time text, the system
/// proxy, start at login and the screen DPI.
/// </summary>
public static class AppUtilities
{
	#region Fields
	private static int dpi = 96;
	#endregion

	#region Message box and links
	/// <summary>
	/// Shows the message box in the button mode its flags pick, centred on the owner when its location
	/// and size are given. [0] is true for OK/Yes/Delete/Overwrite/Quit, false for the other button or a
	/// close, and "Append" for the third button; [1] is the "don't show again" box.
	/// </summary>
	public static object[] ShowMessageBox(string title, string message, bool yesNo, Point? ownerLocation, Size? ownerSize, bool modal, bool ignoreOverwriteAppend, bool autoConnectChoice, bool cancelDelete, bool purchaseQuit, bool purchaseOk)
	{
		using (CfrmMsg msg = new CfrmMsg())
		{
			msg.SetMessageText(title);
			msg.lbMsg.Text = message;
			if (yesNo)
			{
				msg.ShowYesNoButtons();
			}
			else if (ignoreOverwriteAppend)
			{
				msg.ShowIgnoreOverwriteButtons();
			}
			else if (autoConnectChoice)
			{
				msg.ShowAutoConnectButtons();
			}
			else if (cancelDelete)
			{
				msg.ShowCancelDeleteButtons();
			}
			else if (purchaseQuit || purchaseOk)
			{
				msg.ShowPurchaseButtons(purchaseQuit);
			}
			if (ownerLocation.HasValue && ownerSize.HasValue)
			{
				msg.StartPosition = FormStartPosition.Manual;
				msg.Location = new Point(ownerLocation.Value.X + (ownerSize.Value.Width - msg.Width) / 2, ownerLocation.Value.Y + (ownerSize.Value.Height - msg.Height) / 2);
			}
			DialogResult result = msg.ShowDialog();
			object answer = (result == DialogResult.No) ? (object)"Append" : (object)(result == DialogResult.OK);
			return new object[] { answer, msg.dontDisplayAgain.Checked };
		}
	}

	/// <summary>
	/// Opens a link in the default browser. Mono 6 no longer hands a link given to Process.Start on
	/// to xdg-open (it throws "Cannot find the specified file", which ends the program), so on
	/// Linux xdg-open is started directly.
	/// </summary>
	public static void OpenUrl(string url)
	{
		if (Environment.OSVersion.Platform == PlatformID.Unix)
		{
			Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
			return;
		}
		Process.Start(url);
	}


	/// <summary>
	/// Shows a notification balloon on the tray icon, from any thread.
	/// </summary>
	public static void ShowBalloonTip(string title, string text, int timeoutMs)
	{
		CMainForm form = CMainForm.ActiveForm;
		if (form.InvokeRequired)
		{
			form.BeginInvoke(new Action(() => form.ShowBalloonTip(title, text, timeoutMs)));
			return;
		}
		form.ShowBalloonTip(title, text, timeoutMs);
	}
	#endregion

	#region Folders
	/// <summary>
	/// The per-user data folder, created when missing.
	/// </summary>
	private static string GetDataFolder()
	{
		string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VpnClient");
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// Creates the per-user data folder before the settings load.
	/// </summary>
	public static void CreateDataFolder()
	{
		GetDataFolder();
	}

	/// <summary>
	/// Creates the connections folder once the settings are loaded.
	/// </summary>
	public static void CreateConnectionsFolder()
	{
		GetConnectionsFolder();
	}

	/// <summary>
	/// The folder an update installer is downloaded into.
	/// </summary>
	public static string GetDownloadFolder()
	{
		return Path.GetTempPath();
	}

	/// <summary>
	/// The hidden file that keeps the trial's first-use stamp.
	/// </summary>
	public static string smethod_19()
	{
		return Path.Combine(GetDataFolder(), ".stamp");
	}

	/// <summary>
	/// The folder the installer is copied to when it can't start where it was downloaded.
	/// </summary>
	public static string GetInstallerCopyFolder()
	{
		return GetDataFolder();
	}

	/// <summary>
	/// The Resources folder beside the program.
	/// </summary>
	public static string GetResourcesFolder()
	{
		return Path.Combine(GetProgramFolder(), "Resources");
	}

	/// <summary>
	/// The program's folder.
	/// </summary>
	public static string GetProgramFolder()
	{
		return Path.GetDirectoryName(typeof(AppUtilities).Assembly.Location);
	}

	/// <summary>
	/// The folder holding one integer-named folder per connection, created when missing.
	/// </summary>
	public static string GetConnectionsFolder()
	{
		string folder = Path.Combine(GetDataFolder(), "Connections");
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// OpenVPN's default config folder: the one its installation registers, else the usual one under
	/// Program Files.
	/// </summary>
	public static string GetOpenVpnConfigFolder()
	{
		string folder = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\OpenVPN", "config_dir", null) as string;
		if (string.IsNullOrEmpty(folder))
		{
			folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "OpenVPN", "config");
		}
		return folder;
	}

	/// <summary>
	/// The folder of the tray-icon sets (Name.ViscosityMenuIcons folders).
	/// </summary>
	public static string GetMenuIconsFolder()
	{
		return Path.Combine(GetResourcesFolder(), "MenuIcons");
	}

	/// <summary>
	/// The file whose presence allows unsafe OpenVPN commands.
	/// </summary>
	public static string GetUnsafeCommandsFlagPath()
	{
		return Path.Combine(GetResourcesFolder(), "sp.config");
	}
	#endregion

	#region Time, version and system
	/// <summary>
	/// Seconds since 1970-01-01 UTC.
	/// </summary>
	public static long ToUnixTime(DateTime value)
	{
		return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	/// <summary>
	/// True on Windows Vista or later (OS major version 6 or more).
	/// </summary>
	public static bool IsVistaOrLater()
	{
		return Environment.OSVersion.Version.Major >= 6;
	}

	/// <summary>
	/// The timestamp that starts each log line.
	/// </summary>
	public static string GetLogTimestamp()
	{
		return DateTime.Now.ToString("MMM dd hh:mm:ss: ");
	}

	/// <summary>
	/// The version text: with the word "Version" and the full four-part number when asked.
	/// </summary>
	public static string GetVersionText(bool withLabel, bool withBuild)
	{
		string text = withBuild ? Assembly.GetExecutingAssembly().GetName().Version.ToString() : GetVersion();
		return withLabel ? "Version " + text : text;
	}

	/// <summary>
	/// The running version, in the form System.Version parses.
	/// </summary>
	public static string GetVersion()
	{
		return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
	}

	/// <summary>
	/// The operating system's description.
	/// </summary>
	public static string GetOsDescription()
	{
		return Environment.OSVersion.VersionString;
	}

	/// <summary>
	/// The system proxy as {host, port}, or null when there is none.
	/// </summary>
	public static string[] GetSystemProxyAddress()
	{
		Uri target = new Uri("http://www.example.com/");
		IWebProxy proxy = WebRequest.GetSystemWebProxy();
		if (proxy == null || proxy.IsBypassed(target))
		{
			return null;
		}
		Uri address = proxy.GetProxy(target);
		if (address == null || address == target)
		{
			return null;
		}
		return new string[] { address.Host, address.Port.ToString() };
	}

	/// <summary>
	/// Adds or removes the per-user entry that starts the program at login.
	/// </summary>
	public static void SetStartAtLogin(bool enable, bool allUsers)
	{
		using (RegistryKey key = (allUsers ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
		{
			if (enable)
			{
				key.SetValue("VpnClient", "\"" + Application.ExecutablePath + "\"");
			}
			else if (key.GetValue("VpnClient") != null)
			{
				key.DeleteValue("VpnClient");
			}
		}
	}
	#endregion

	#region Helper service and adapters
	/// <summary>
	/// True when a network adapter with this dev-node name exists on the machine.
	/// </summary>
	public static bool AdapterExists(string devNode)
	{
		return devNode != null && NetworkInterface.GetAllNetworkInterfaces().Any((NetworkInterface adapter) => adapter.Name == devNode);
	}

	/// <summary>
	/// Enables or disables the connection's network adapter through the helper service: "OK",
	/// "FAIL" or "NOSERVICE".
	/// </summary>
	public static string SetAdapterEnabled(string devNode, bool enable, bool wait)
	{
		return SendHelperCommand(new string[] { enable ? "enableNetworkAdapter" : "disableNetworkAdapter", devNode }, wait);
	}

	/// <summary>
	/// Has the helper service create a network adapter for the connection: its dev-node, "FAIL" or
	/// "NOSERVICE".
	/// </summary>
	public static string FindFreeTapDevice(string connectionName)
	{
		return SendHelperCommand(new string[] { "createNetworkAdapter", connectionName }, true);
	}

	/// <summary>
	/// Waits up to 10 s for the helper service's pipe to accept a connection; true if it did, so the
	/// request can be sent again.
	/// </summary>
	public static bool WaitForHelperService()
	{
		try
		{
			using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeClient.PipeName, PipeDirection.InOut))
			{
				pipe.Connect(10000);
				return true;
			}
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Sends one command to the helper service. With waitForReply it returns the service's reply
	/// line, without it null; "NOSERVICE" when the service can't be reached.
	/// </summary>
	public static string SendHelperCommand(string[] command, bool waitForReply)
	{
		NamedPipeClientStream pipe;
		StreamReader reader;
		StreamWriter writer;
		if (!PipeClient.TrySendRequest(command, out pipe, out reader, out writer))
		{
			return "NOSERVICE";
		}
		try
		{
			return waitForReply ? reader.ReadLine() : null;
		}
		catch (IOException)
		{
			return "NOSERVICE";
		}
		finally
		{
			pipe.Dispose();
		}
	}

	/// <summary>
	/// Packs the routes to repair into one argument for "setupRoutesAfterFail".
	/// </summary>
	public static string JoinRoutes(string[] routes)
	{
		return string.Join(",", routes);
	}
	#endregion

	#region DPI
	/// <summary>
	/// Keeps the screen DPI read from the main form.
	/// </summary>
	public static void SetDpi(int dpiX, int dpiY)
	{
		dpi = dpiX;
	}

	public static int GetDpi()
	{
		return dpi;
	}

	/// <summary>
	/// The scale factor forms are sized by: DPI / 96.
	/// </summary>
	public static double GetDpiScale()
	{
		return dpi / 96.0;
	}

	/// <summary>
	/// True when the DPI is not 96, so forms must be rescaled.
	/// </summary>
	public static bool IsDpiScaled()
	{
		return dpi != 96;
	}

	/// <summary>
	/// The size of text wrapped at the given width, measured without a paint Graphics.
	/// </summary>
	public static SizeF MeasureString(string text, Font font, float width)
	{
		using (Bitmap bitmap = new Bitmap(1, 1))
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			return graphics.MeasureString(text, font, (int)width);
		}
	}
	#endregion

	#region Import and export
	/// <summary>
	/// Exports a connection as a .visc bundle: a folder holding its config.conf and the certificate and
	/// key files the config refers to, copied beside it and named in the config by file name only.
	/// </summary>
	public static void ExportConnection(string profileKey, string destPath)
	{
		string folder = Path.Combine(GetConnectionsFolder(), profileKey);
		AdapterNode config = new AdapterNode(Path.Combine(folder, "config.conf"), true, null);
		Directory.CreateDirectory(destPath);
		CopyReferencedFiles(config, folder, destPath, true);
		config.SetFilePath(Path.Combine(destPath, "config.conf"));
		config.SaveToFile();
	}

	/// <summary>
	/// Exports a connection as a zipped .visz: the .visc bundle, named after the display name, is the
	/// one folder in the zip. An existing file at destPath is replaced.
	/// </summary>
	public static void ExportConnectionZipped(string profileKey, string displayName, string destPath)
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		try
		{
			ExportConnection(profileKey, Path.Combine(folder, displayName + ".visc"));
			File.Delete(destPath);
			ZipFile.CreateFromDirectory(folder, destPath);
		}
		finally
		{
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}
	}

	/// <summary>
	/// The OpenVPN config files (*.conf, *.ovpn) in a folder, and in its subfolders when recursive.
	/// </summary>
	public static List<string> FindConfigFiles(string folder, bool recursive)
	{
		List<string> list = new List<string>();
		foreach (string file in Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
		{
			string extension = Path.GetExtension(file).ToLowerInvariant();
			if (extension == ".conf" || extension == ".ovpn")
			{
				list.Add(file);
			}
		}
		return list;
	}

	/// <summary>
	/// Imports one file as a new connection: a .conf/.ovpn config, or a .visz, whose config is imported
	/// from a temporary folder it is unzipped into. The flags are passed on to ImportConfig as isImport and p5.
	/// Returns true on success; the caller shows the result.
	/// </summary>
	public static bool ImportFile(string path, bool isImport, bool p3)
	{
		int rowHash;
		string key;
		if (Path.GetExtension(path).ToLowerInvariant() != ".visz")
		{
			return ImportConfig(path, out rowHash, out key, isImport, p3, false, false, null, true);
		}
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		try
		{
			ZipFile.ExtractToDirectory(path, folder);
			List<string> configs = FindConfigFiles(folder, true);
			return configs.Count > 0 && ImportConfig(configs[0], out rowHash, out key, isImport, p3, false, false, null, true);
		}
		finally
		{
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}
	}

	/// <summary>
	/// Imports one OpenVPN config as a new connection in the next free integer-named folder: inline
	/// ca/cert/key/tls-auth/secret blocks are written out under the standard names, and the files the
	/// config refers to are copied beside it, under the standard names too unless the KeepFileNames
	/// setting is on. A config with no remote, or a server config, is refused and leaves nothing
	/// behind. key is the new folder name and rowHash the row AddConnection returns.
	/// isImport is true for a config from outside (the import menus) and false for Duplicate Connection,
	/// which re-imports a connection's own config.conf: only an outside config is normalized and
	/// named after its file (or its .visc bundle) when it has no name, while a duplicate keeps its
	/// settings, name and file names as they are. addToList (true at every call) adds the connection to the
	/// list, and creates its adapter when the CreateAdapterOnImport setting is on. p5, p6, p7 and p8
	/// are false/null at every call and change nothing.
	/// </summary>
	public static bool ImportConfig(string configPath, out int rowHash, out string key, bool isImport, bool p5, bool p6, bool p7, string p8, bool addToList)
	{
		rowHash = 0;
		key = null;
		// Not parsed on construction: the inline blocks are taken out of the text before Parse.
		AdapterNode config = new AdapterNode(configPath, false, null);
		config.ExtractInlineBlocks();
		config.Parse();
		List<string> mode = config.GetOptionValues("mode");
		if (!config.HasRemotes() || config.HasMultiValueOption("server") || (mode != null && mode.Contains("server")))
		{
			return false;
		}
		int number = 1;
		while (Directory.Exists(Path.Combine(GetConnectionsFolder(), number.ToString())))
		{
			number++;
		}
		key = number.ToString();
		string folder = Path.Combine(GetConnectionsFolder(), key);
		Directory.CreateDirectory(folder);
		try
		{
			string sourceFolder = Path.GetDirectoryName(Path.GetFullPath(configPath));
			CopyReferencedFiles(config, sourceFolder, folder, !isImport || SettingsStore.GetBool("KeepFileNames"));
			config.SetFilePath(Path.Combine(folder, "config.conf"));
			config.WriteInlineFiles();
			if (isImport)
			{
				// After WriteInlineFiles, so key-direction is folded into the written tls-auth line.
				config.Normalize();
				if (config.GetViscositySetting("name") == string.Empty)
				{
					string name = Path.GetFileNameWithoutExtension(configPath);
					if (Path.GetExtension(sourceFolder).ToLowerInvariant() == ".visc")
					{
						name = Path.GetFileNameWithoutExtension(sourceFolder);
					}
					config.SetName(name);
				}
			}
			if (!config.SaveToFile())
			{
				Directory.Delete(folder, true);
				return false;
			}
		}
		catch (Exception ex)
		{
			Directory.Delete(folder, true);
			if (ex is UnauthorizedAccessException)
			{
				throw;
			}
			return false;
		}
		if (addToList)
		{
			CMainForm form = CMainForm.ActiveForm;
			string newKey = key;
			rowHash = form.InvokeRequired ? (int)form.Invoke(new Func<int>(() => form.AddConnection(newKey))) : form.AddConnection(newKey);
			if (SettingsStore.GetBool("CreateAdapterOnImport"))
			{
				new TapCreator(key, -1).StartCreation(false);
			}
		}
		return true;
	}

	/// <summary>
	/// Imports every config in a folder (a .visc bundle folder holds its config.conf) and reports the
	/// result: imported when at least one was.
	/// </summary>
	public static void ImportFolder(string folderPath)
	{
		int imported = 0;
		int rowHash;
		string key;
		foreach (string file in FindConfigFiles(folderPath, false))
		{
			if (ImportConfig(file, out rowHash, out key, true, false, false, false, null, true))
			{
				imported++;
			}
		}
		if (imported > 0)
		{
			ShowMessageBox(Localizer.Translate("CONNIMPORTED", "Connection Imported"), Localizer.Translate("CONNIMPORTEDDESC", "The connection was imported and is now in your connection list."), false, null, null, true, false, false, false, false, false);
		}
		else
		{
			ShowMessageBox(Localizer.Translate("INVALIDCONFIG", "Connection Import Failed!"), Localizer.Translate("INVALIDCONFIGDESC", "The connection failed to be imported. Please check the import file for consitency and try again."), false, null, null, true, false, false, false, false, false);
		}
	}

	/// <summary>
	/// Copies the files the config's ca/cert/key/tls-auth/secret/pkcs12 options refer to (relative to
	/// sourceFolder) into targetFolder, under their own names or the standard ones, and points the
	/// options at the copies by file name. Arguments after the file, like a key direction, are kept.
	/// </summary>
	private static void CopyReferencedFiles(AdapterNode config, string sourceFolder, string targetFolder, bool keepNames)
	{
		Dictionary<string, string> standardNames = new Dictionary<string, string>();
		standardNames.Add("ca", "ca.crt");
		standardNames.Add("cert", "cert.crt");
		standardNames.Add("key", "key.key");
		standardNames.Add("tls-auth", "ta.key");
		standardNames.Add("secret", "secret.key");
		standardNames.Add("pkcs12", "pkcs12.p12");
		foreach (KeyValuePair<string, string> option in standardNames)
		{
			string value = config.GetOption(option.Key);
			if (string.IsNullOrEmpty(value))
			{
				continue;
			}
			List<string> args = config.SplitArguments(value, false);
			if (args[0] == "[inline]")
			{
				continue;
			}
			// OpenVPN reads a doubled backslash in a path as one.
			string source = Path.Combine(sourceFolder, args[0].Replace("\\\\", "\\"));
			string name = keepNames ? Path.GetFileName(source) : option.Value;
			File.Copy(source, Path.Combine(targetFolder, name), true);
			args[0] = name.Contains(" ") ? "\"" + name + "\"" : name;
			config.SetOption(option.Key, string.Join(" ", args.ToArray()));
		}
	}
	#endregion
}
