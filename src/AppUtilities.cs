using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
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
	public static object[] smethod_5(string title, string message, bool yesNo, Point? ownerLocation, Size? ownerSize, bool modal, bool ignoreOverwriteAppend, bool autoConnectChoice, bool cancelDelete, bool purchaseQuit, bool purchaseOk)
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
	/// Opens a link in the default browser.
	/// </summary>
	public static void smethod_6(string url)
	{
		Process.Start(url);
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
	public static void smethod_8()
	{
		GetDataFolder();
	}

	/// <summary>
	/// Creates the connections folder once the settings are loaded.
	/// </summary>
	public static void smethod_9()
	{
		smethod_33();
	}

	/// <summary>
	/// The folder an update installer is downloaded into.
	/// </summary>
	public static string smethod_11()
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
	public static string smethod_26()
	{
		return GetDataFolder();
	}

	/// <summary>
	/// The Resources folder beside the program.
	/// </summary>
	public static string smethod_29()
	{
		return Path.Combine(smethod_31(), "Resources");
	}

	/// <summary>
	/// The program's folder.
	/// </summary>
	public static string smethod_31()
	{
		return Path.GetDirectoryName(typeof(AppUtilities).Assembly.Location);
	}

	/// <summary>
	/// The folder holding one integer-named folder per connection, created when missing.
	/// </summary>
	public static string smethod_33()
	{
		string folder = Path.Combine(GetDataFolder(), "Connections");
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// OpenVPN's default config folder: the one its installation registers, else the usual one under
	/// Program Files.
	/// </summary>
	public static string smethod_35()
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
	public static string smethod_36()
	{
		return Path.Combine(smethod_29(), "MenuIcons");
	}

	/// <summary>
	/// The file whose presence allows unsafe OpenVPN commands.
	/// </summary>
	public static string smethod_37()
	{
		return Path.Combine(smethod_29(), "sp.config");
	}
	#endregion

	#region Time, version and system
	/// <summary>
	/// Seconds since 1970-01-01 UTC.
	/// </summary>
	public static long smethod_16(DateTime value)
	{
		return (long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	/// <summary>
	/// True on Windows Vista or later (OS major version 6 or more).
	/// </summary>
	public static bool smethod_24()
	{
		return Environment.OSVersion.Version.Major >= 6;
	}

	/// <summary>
	/// The timestamp that starts each log line.
	/// </summary>
	public static string smethod_38()
	{
		return DateTime.Now.ToString("MMM dd hh:mm:ss: ");
	}

	/// <summary>
	/// The version text: with the word "Version" and the full four-part number when asked.
	/// </summary>
	public static string smethod_39(bool withLabel, bool withBuild)
	{
		string text = withBuild ? Assembly.GetExecutingAssembly().GetName().Version.ToString() : smethod_40();
		return withLabel ? "Version " + text : text;
	}

	/// <summary>
	/// The running version, in the form System.Version parses.
	/// </summary>
	public static string smethod_40()
	{
		return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
	}

	/// <summary>
	/// The operating system's description.
	/// </summary>
	public static string smethod_41()
	{
		return Environment.OSVersion.VersionString;
	}

	/// <summary>
	/// The system proxy as {host, port}, or null when there is none.
	/// </summary>
	public static string[] smethod_43()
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
	public static void smethod_14(bool enable, bool allUsers)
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
	public static bool smethod_45(string devNode)
	{
		return devNode != null && NetworkInterface.GetAllNetworkInterfaces().Any((NetworkInterface adapter) => adapter.Name == devNode);
	}

	/// <summary>
	/// Enables or disables the connection's network adapter through the helper service: "OK",
	/// "FAIL" or "NOSERVICE".
	/// </summary>
	public static string smethod_46(string devNode, bool enable, bool wait)
	{
		return smethod_61(new string[] { enable ? "enableNetworkAdapter" : "disableNetworkAdapter", devNode }, wait);
	}

	/// <summary>
	/// Has the helper service create a network adapter for the connection: its dev-node, "FAIL" or
	/// "NOSERVICE".
	/// </summary>
	public static string FindFreeTapDevice(string connectionName)
	{
		return smethod_61(new string[] { "createNetworkAdapter", connectionName }, true);
	}

	/// <summary>
	/// Waits up to 10 s for the helper service's pipe to accept a connection; true if it did, so the
	/// request can be sent again.
	/// </summary>
	public static bool smethod_60()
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
	public static string smethod_61(string[] command, bool waitForReply)
	{
		NamedPipeClientStream pipe;
		StreamReader reader;
		StreamWriter writer;
		if (!PipeClient.smethod_3(command, out pipe, out reader, out writer))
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
	public static string smethod_63(string[] routes)
	{
		return string.Join(",", routes);
	}
	#endregion

	#region DPI
	/// <summary>
	/// Keeps the screen DPI read from the main form.
	/// </summary>
	public static void smethod_49(int dpiX, int dpiY)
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
	public static double smethod_51()
	{
		return dpi / 96.0;
	}

	/// <summary>
	/// True when the DPI is not 96, so forms must be rescaled.
	/// </summary>
	public static bool smethod_52()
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
}
