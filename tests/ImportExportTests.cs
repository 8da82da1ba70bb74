/*
 * Imports profiles from a single file, a folder of files, a plain export and a zipped export. Each
 * import must become a new key folder under the connections folder. In that folder, inline blocks
 * and referenced files are written out as separate files. Import takes the key folders present
 * before and after the call and returns the one new folder, so each successful import must add
 * exactly one. Refused configs must add none. Each test writes its sources to its own random
 * folder and starts the main form first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Import registers each connection with the main form, so these tests construct it and run under Xvfb.
/// </summary>
public class ImportExportTests
{
	/// <summary>
	/// Inline ca, cert, key and tls-auth blocks plus key-direction 1. The import must split each
	/// block into a file and carry the direction onto the tls-auth line.
	/// </summary>
	private const string Inline = "client\nremote vpn.example.com 1194\nkey-direction 1\n<ca>\nCA TEXT\n</ca>\n<cert>\nCERT TEXT\n</cert>\n<key>\nKEY TEXT\n</key>\n<tls-auth>\nTA TEXT\n</tls-auth>\n";

	private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

	private readonly CMainForm form;

	public ImportExportTests()
	{
		form = TestProgram.Start();
		Directory.CreateDirectory(folder);
	}

	private string Write(string name, string text)
	{
		string path = Path.Combine(folder, name);
		File.WriteAllText(path, text);
		return path;
	}

	/// <summary>
	/// Reads a file from a stored connection's key folder.
	/// </summary>
	private static string Read(string key, string file)
	{
		return File.ReadAllText(Path.Combine(AppUtilities.GetConnectionsFolder(), key, file));
	}

	private static List<string> Keys()
	{
		return Directory.GetDirectories(AppUtilities.GetConnectionsFolder()).Select(Path.GetFileName).ToList();
	}

	/// <summary>
	/// Single throws unless exactly one key folder appeared, so this also checks that one
	/// connection was made. viaFile selects ImportFile; otherwise ImportConfig is called and its
	/// row and key outputs are ignored.
	/// </summary>
	private static string Import(string path, bool viaFile)
	{
		List<string> before = Keys();
		int row;
		string key;
		Assert.True(viaFile ? AppUtilities.ImportFile(path, true, false) : AppUtilities.ImportConfig(path, out row, out key, false, false, false, false, null, true));
		return Keys().Except(before).Single();
	}

	[Fact]
	public void AFileWithInlineBlocksIsWrittenOutListedAndInTheTrayMenu()
	{
		// Shown as when the user imports: Mono then selects the new row before its values are set.
		form.Show();
		string key = Import(Write("office.ovpn", Inline), true);
		string config = Read(key, "config.conf");
		// Each inline block becomes a reference to a standard file name, and the profile name is
		// taken from the file name without its extension.
		foreach (string line in new[] { "#viscosity name office", "ca ca.crt", "cert cert.crt", "key key.key", "tls-auth ta.key 1" })
		{
			Assert.Contains(line + "\n", config);
		}
		Assert.DoesNotContain("TEXT", config);
		Assert.Equal("CA TEXT", Read(key, "ca.crt").Trim());
		Assert.Equal("TA TEXT", Read(key, "ta.key").Trim());
		// The new profile is in the last grid row, and column 1 holds its name.
		Assert.Equal("office", form.dgvConnections.Rows[form.dgvConnections.RowCount - 1].Cells[1].Value);
		Assert.Contains(form.contextMenuStrip1.Items.Cast<ToolStripItem>(), item => item.Text.EndsWith(" office"));
	}

	[Fact]
	public void DuplicateAndBothExportsImportBackEqual()
	{
		// home.conf refers to root.pem by a relative name, so the file is found beside the config
		// and copied in as ca.crt.
		Write("root.pem", "CA FILE");
		string key = Import(Write("home.conf", "client\nremote 10.0.0.1 443 tcp\nca root.pem\n<key>\nKEY TEXT\n</key>\n"), true);
		AppUtilities.ExportConnection(key, Path.Combine(folder, "Home.visc"));
		AppUtilities.ExportConnectionZipped(key, "Home", Path.Combine(folder, "Home.visz"));
		// The three copies come from the stored config.conf, from the folder export's config.conf
		// and from the zip. Each must reproduce the original's config, ca and key files.
		string[] copies =
		{
			Import(Path.Combine(AppUtilities.GetConnectionsFolder(), key, "config.conf"), false),
			Import(Path.Combine(folder, "Home.visc", "config.conf"), true),
			Import(Path.Combine(folder, "Home.visz"), true)
		};
		foreach (string copy in copies)
		{
			foreach (string file in new[] { "config.conf", "ca.crt", "key.key" })
			{
				Assert.Equal(Read(key, file), Read(copy, file));
			}
		}
	}

	[Fact]
	public void KeepFileNamesKeepsTheReferencedNames()
	{
		Write("root.pem", "CA FILE");
		SettingsStore.SetBool("KeepFileNames", true);
		try
		{
			string key = Import(Write("kept.ovpn", "remote kept.example.com\nca root.pem\n"), true);
			Assert.Contains("ca root.pem\n", Read(key, "config.conf"));
			Assert.Equal("CA FILE", Read(key, "root.pem"));
		}
		finally
		{
			// Restored in finally so that later imports go back to the standard file names.
			SettingsStore.SetBool("KeepFileNames", false);
		}
	}

	[Fact]
	public void FolderImportAddsEveryClientProfileAndReportsIt()
	{
		Write("a.ovpn", Inline);
		Write("b.conf", "remote b.example.com\n");
		// Of the four files, server.conf is a server profile and notes.txt has another extension,
		// so only two imports are expected.
		Write("server.conf", "mode server\nremote c.example.com\n");
		Write("notes.txt", "remote d.example.com\n");
		List<string> before = Keys();
		string shown = null;
		using (Timer timer = new Timer())
		{
			// Closes the result message once it is shown, keeping its text.
			timer.Interval = 100;
			// The result message blocks ImportFolder until closed, so this timer on the same
			// thread records the message's text and closes it.
			timer.Tick += (sender, e) =>
			{
				CfrmMsg msg = Application.OpenForms.OfType<CfrmMsg>().FirstOrDefault();
				if (msg != null)
				{
					shown = msg.lbMsg.Text;
					msg.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			AppUtilities.ImportFolder(folder);
		}
		Assert.Equal(2, Keys().Except(before).Count());
		Assert.Contains("imported", shown);
	}

	[Fact]
	public void ServerAndRemotelessConfigsAreRefusedAndLeaveNothing()
	{
		List<string> before = Keys();
		// Three refusals: a server directive, no remote at all, and a referenced file that does
		// not exist. None may leave a key folder behind.
		Assert.False(AppUtilities.ImportFile(Write("server.ovpn", "server 10.8.0.0 255.255.255.0\nremote x.example.com\n<ca>\nCA\n</ca>\n"), true, false));
		Assert.False(AppUtilities.ImportFile(Write("local.conf", "client\ndev tun\n"), true, false));
		Assert.False(AppUtilities.ImportFile(Write("missing.ovpn", "remote y.example.com\nca absent.crt\n"), true, false));
		Assert.Equal(before, Keys());
	}
}
