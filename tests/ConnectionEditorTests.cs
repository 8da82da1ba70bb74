/*
 * Drives the connection editor dialog on a main window started by TestProgram, setting its
 * controls and pressing its buttons, then reads config.conf back through AdapterNode. One test
 * creates a connection and checks how each field is written. The other opens an existing profile,
 * checks what is shown, cancels after a change, then saves a few edits and checks that only those
 * changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class ConnectionEditorTests
{
	[Fact]
	public void NewConnectionIsWrittenAsANumberedProfileFolder()
	{
		// A fresh name each run lets the saved profile be picked out among whatever folders
		// already exist.
		string name = "Office " + Guid.NewGuid().ToString("N");
		CMainForm form = TestProgram.Start();
		using (CfrmAddConnection editor = new CfrmAddConnection())
		{
			editor.IsNewConnection = true;
			editor.Show();
			editor.tbName.Text = name;
			editor.tbServer.Text = "vpn.example.org";
			editor.tbPort.Text = "443";
			editor.cbProtocol.SelectedItem = "tcp-client";
			editor.cbDevice.SelectedItem = "tap";
			// A path with a space, which the saved ca line must wrap in quotes.
			editor.tbCA.Text = @"C:\My Certs\ca.crt";
			editor.tbTlsAuth.Text = "ta.key";
			editor.cbTlsDirection.SelectedItem = "1";
			editor.ckbUserPass.Checked = true;
			// CRLF-separated lines, one IPv4 and one IPv6, come back as two servers.
			editor.tbDnsServers.Text = "10.0.0.1\r\nfd00::1";
			editor.tbDnsDomains.Text = "corp.example";
			editor.tbRoutes.Text = "10.1.0.0 255.255.0.0";
			// Index 1 is saved as the HTTP system proxy, with the auth text and the retry box as
			// its other two values.
			editor.cbProxy.SelectedIndex = 1;
			editor.cbProxyAuth.Text = "ntlm";
			editor.ckbProxyRetry.Checked = true;
			editor.ckbStartOnOpen.Checked = true;
			editor.ckbManageAdapter.Checked = false;
			editor.tbConnectedScript.Text = @"C:\scripts\up.bat";
			editor.tbAdvanced.Text = "verb 3\r\ncipher AES-256-GCM\r\n";
			editor.btnOK.PerformClick();
			Assert.Equal(DialogResult.OK, editor.DialogResult);
		}
		AdapterNode saved = Directory.GetDirectories(AppUtilities.GetConnectionsFolder())
			.Select(folder => new AdapterNode(Path.Combine(folder, "config.conf")))
			.Single(profile => profile.GetViscositySetting("name") == name);
		int number;
		Assert.True(int.TryParse(Path.GetFileName(saved.GetDirectory()), out number));
		Assert.Equal(new[] { "vpn.example.org 443 tcp-client" }, saved.GetRemotes());
		Assert.Equal("tap", saved.GetDeviceType());
		// tls-client and pull come from no field; the editor writes them itself, and
		// auth-user-pass for the checked box.
		Assert.True(saved.ContainsOption("tls-client") && saved.ContainsOption("pull") && saved.ContainsOption("auth-user-pass"));
		Assert.Equal("\"C:\\My Certs\\ca.crt\"", saved.GetOption("ca"));
		Assert.Equal("ta.key 1", saved.GetOption("tls-auth"));
		Assert.Equal(new[] { "10.0.0.1", "fd00::1" }, saved.GetDnsServers());
		Assert.Equal(new[] { "corp.example" }, saved.GetDnsDomains());
		Assert.Equal(new[] { "10.1.0.0", "255.255.0.0" }, saved.GetRoutes().Single());
		Assert.Equal(new[] { "HTTP", "ntlm", "True" }, saved.GetSystemProxy());
		Assert.True(saved.GetStartOnOpen());
		Assert.False(saved.ShouldManageAdapter());
		Assert.Equal(@"C:\scripts\up.bat", saved.GetViscositySetting("connectedscript"));
		// The advanced text comes back unchanged, CRLFs included.
		Assert.Equal("verb 3\r\ncipher AES-256-GCM\r\n", saved.ToMultiValueText());
		// Column 1 of the main grid's first row shows the new name.
		Assert.Equal(name, form.dgvConnections.Rows[0].Cells[1].Value);
	}

	[Fact]
	public void EditShowsTheProfileCancelKeepsItAndOkSavesOnlyTheChanges()
	{
		string original = "#viscosity name Home\n#viscosity systemproxy HTTP auto True\nclient\ndev tap0\nremote home.example.net 1194 udp\nremote backup.example.net 1195 tcp\nca ca.crt\ndhcp-option DNS 192.168.1.1\nverb 3\n";
		CMainForm form = TestProgram.Start(original);
		string path = Path.Combine(AppUtilities.GetConnectionsFolder(), "1", "config.conf");
		// Column 3 holds an int hash of the row, handed to EditConnection with the profile key and
		// its parsed config.
		int rowHash = (int)form.dgvConnections.Rows[0].Cells[3].Value;
		AdapterNode config = CMainForm.Connections["1"].GetConfig();
		using (CfrmAddConnection editor = new CfrmAddConnection())
		{
			editor.EditConnection("1", rowHash, config);
			editor.Show();
			Assert.Equal(new[] { "Home", "home.example.net", "1194", "udp", "ca.crt", "192.168.1.1", "verb 3\r\n" }, new[] { editor.tbName.Text, editor.tbServer.Text, editor.tbPort.Text, (string)editor.cbProtocol.SelectedItem, editor.tbCA.Text, editor.tbDnsServers.Text, editor.tbAdvanced.Text });
			Assert.Equal(1, editor.cbProxy.SelectedIndex);
			editor.tbName.Text = "Changed";
			// Cancel after a name change must leave both the in-memory config and the file byte
			// for byte as they were.
			editor.btnCancel.PerformClick();
		}
		Assert.Equal("Home", config.GetViscositySetting("name"));
		Assert.Equal(original, File.ReadAllText(path));
		using (CfrmAddConnection editor = new CfrmAddConnection())
		{
			editor.EditConnection("1", rowHash, config);
			editor.Show();
			editor.tbName.Text = "Work";
			editor.tbPort.Text = "443";
			// Index 0 drops the system proxy, so GetSystemProxy is null after the save.
			editor.cbProxy.SelectedIndex = 0;
			editor.tbDnsServers.Text += "\r\n192.168.1.2";
			editor.btnOK.PerformClick();
			Assert.Equal(DialogResult.OK, editor.DialogResult);
		}
		AdapterNode saved = new AdapterNode(path);
		Assert.Equal("Work", saved.GetViscositySetting("name"));
		// Only the first remote takes the new port; the second keeps its host and port, but its
		// tcp is written back as tcp-client.
		Assert.Equal(new[] { "home.example.net 443 udp", "backup.example.net 1195 tcp-client" }, saved.GetRemotes());
		Assert.Null(saved.GetSystemProxy());
		Assert.Equal(new[] { "192.168.1.1", "192.168.1.2" }, saved.GetDnsServers());
		// Fields left alone keep what the file had; no default is added for them.
		Assert.Equal("tap0", saved.GetOption("dev"));
		Assert.Equal("ca.crt", saved.GetOption("ca"));
		Assert.Equal(string.Empty, saved.GetViscositySetting("startonopen") + saved.GetViscositySetting("manageadapter"));
		Assert.Equal("verb 3\r\n", saved.ToMultiValueText());
		Assert.Equal("Work", form.dgvConnections.Rows[0].Cells[1].Value);
	}
}
