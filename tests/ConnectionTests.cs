using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Connects through the helper-service stand-in (stubs/HelperService) to an openvpn peer on 127.0.0.1
/// started here; both are ended with the test. The connection is number 17 (management port 6077); a
/// test with three uses 17 to 19.
/// </summary>
public class ConnectionTests : IDisposable
{
	private readonly string pki = Path.Combine(Path.GetTempPath(), "vpnclient-pki-" + Guid.NewGuid().ToString("N"));
	private readonly Process helper;
	private Process peer;
	private readonly List<Process> staticPeers = new List<Process>();

	public ConnectionTests()
	{
		Directory.CreateDirectory(pki);
		// One self-signed certificate serves as the CA, the server's and the client's certificate.
		Run("openssl", "req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -days 1 -subj /CN=test -keyout " + pki + "/key.pem -out " + pki + "/cert.pem").WaitForExit();
		// The stand-in is built with the tests: tests/bin/<configuration>/net48 -> stubs/HelperService/bin/...
		string bin = AppUtilities.GetProgramFolder().Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "HelperService", "bin"));
		helper = Run("mono", "\"" + Path.Combine(bin, "HelperService.exe") + "\" 60");
	}

	public void Dispose()
	{
		foreach (OpenVpnConnection connection in CMainForm.Connections != null ? CMainForm.Connections.Values : Enumerable.Empty<OpenVpnConnection>())
		{
			connection.OnDisconnect();
			WaitFor(connection, ConnectionMonitor.StateDisconnected);
		}
		foreach (Process process in staticPeers.Concat(new[] { peer, helper }).Where((Process p) => p != null && !p.HasExited))
		{
			process.Kill();
		}
		Directory.Delete(pki, true);
	}

	[Fact]
	public void TrayItemConnectsToALocalPeerAndDisconnects()
	{
		CMainForm form = TestProgram.Start(17, StartPeer(string.Empty));
		form.Show();
		OpenVpnConnection connection = CMainForm.Connections["17"];
		ToolStripMenuItem item = form.contextMenuStrip1.Items.OfType<ToolStripMenuItem>().First((ToolStripMenuItem i) => i.Text == "Connect Peer");
		item.PerformClick();
		// The grid, the tray item and the count follow the state on the UI thread.
		Assert.True(WaitFor(() => "Connected".Equals(form.dgvConnections.Rows[0].Cells[2].Value)), connection.GetLogText());
		Assert.Equal(ConnectionMonitor.StateConnected, connection.GetState());
		Assert.Equal("Disconnect Peer", item.Text);
		Assert.Equal(1, form.GetActiveCount());
		item.PerformClick();
		Assert.True(WaitFor(() => "Disconnected".Equals(form.dgvConnections.Rows[0].Cells[2].Value)), connection.GetLogText());
		Assert.Equal("Connect Peer", item.Text);
		Assert.Equal(0, form.GetActiveCount());
		Assert.Contains("State changed to Disconnecting", connection.GetLogText());
	}

	[Fact]
	public void AnOptionOpenVpnRefusesEndsDisconnectedWithTheReasonInTheLog()
	{
		TestProgram.Start(17, "#viscosity name Peer\n#viscosity manageadapter false\ndev null\nremote 127.0.0.1 12017 udp\nno-such-option\n");
		OpenVpnConnection connection = CMainForm.Connections["17"];
		connection.OnConnect();
		Assert.True(WaitFor(connection, ConnectionMonitor.StateDisconnected), connection.GetLogText());
		Assert.Contains("Options error: Unrecognized option", connection.GetLogText());
		Assert.Contains("The OpenVPN subsystem could not be started", connection.GetLogText());
	}

	[Fact]
	public void RememberedCredentialsAreUsedOnTheNextConnect()
	{
		TestProgram.Start(17, StartPeer("auth-user-pass\n"));
		OpenVpnConnection connection = CMainForm.Connections["17"];
		connection.OnConnect();
		CfrmUsrPass prompt = null;
		Assert.True(WaitFor(() => (prompt = Application.OpenForms.OfType<CfrmUsrPass>().FirstOrDefault()) != null));
		prompt.Invoke(new MethodInvoker(delegate
		{
			prompt.tbUsername.Text = "alice";
			prompt.tbPassword.Text = "s3cret";
			prompt.ckbRemember.Checked = true;
			prompt.btnOK.PerformClick();
		}));
		Assert.True(WaitFor(connection, ConnectionMonitor.StateConnected), connection.GetLogText());
		connection.OnDisconnect();
		Assert.True(WaitFor(connection, ConnectionMonitor.StateDisconnected), connection.GetLogText());
		Assert.Equal(new[] { "alice", "s3cret" }, CredentialStore.GetServerLogin("127.0.0.1", "12017"));

		// A peer-to-peer peer answers only its first client's PUSH_REQUEST, so a fresh one is started.
		StartPeer(string.Empty);
		connection.OnConnect();
		WaitFor(() => connection.GetState() == ConnectionMonitor.StateConnected || Application.OpenForms.OfType<CfrmUsrPass>().Any());
		Assert.True(connection.GetState() == ConnectionMonitor.StateConnected, connection.GetLogText());
		connection.OnDisconnect();
		Assert.True(WaitFor(connection, ConnectionMonitor.StateDisconnected), connection.GetLogText());
	}

	[Fact]
	public void AStaticChallengeReachesTheServerAsTyped()
	{
		// A server that takes only alice with the password and the answer below, both base64-encoded as typed.
		string expected = "SCRV1:" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("p\"w\\x")) + ":" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("a\\b\"c"));
		File.WriteAllText(pki + "/verify.sh", "#!/bin/sh\ntest \"$(sed -n 2p \"$1\")\" = '" + expected + "'\n");
		Run("chmod", "+x " + pki + "/verify.sh").WaitForExit();
		string tls = " " + pki + "/cert.pem";
		peer = Run("openvpn", "--mode server --tls-server --dev tap --local 127.0.0.1 --lport 12017 --proto udp --dh none --ca" + tls + " --cert" + tls + " --key " + pki + "/key.pem --script-security 2 --auth-user-pass-verify " + pki + "/verify.sh via-file");
		TestProgram.Start(17, "#viscosity name Peer\n#viscosity manageadapter false\nclient\ndev null\nremote 127.0.0.1 12017 udp\nnobind\nca" + tls + "\ncert" + tls + "\nkey " + pki + "/key.pem\nauth-user-pass\nstatic-challenge \"Enter PIN\" 1\n");
		OpenVpnConnection connection = CMainForm.Connections["17"];
		connection.OnConnect();
		CfrmUsrPass prompt = null;
		Assert.True(WaitFor(() => (prompt = Application.OpenForms.OfType<CfrmUsrPass>().FirstOrDefault()) != null), connection.GetLogText());
		prompt.Invoke(new MethodInvoker(delegate
		{
			prompt.tbUsername.Text = "alice";
			prompt.tbPassword.Text = "p\"w\\x";
			prompt.btnOK.PerformClick();
		}));
		CfrmStringRequest challenge = null;
		Assert.True(WaitFor(() => (challenge = Application.OpenForms.OfType<CfrmStringRequest>().FirstOrDefault()) != null), connection.GetLogText());
		challenge.Invoke(new MethodInvoker(delegate
		{
			challenge.tbPassword.Text = "a\\b\"c";
			challenge.btnOK.PerformClick();
		}));
		Assert.True(WaitFor(connection, ConnectionMonitor.StateConnected), connection.GetLogText());
	}

	[Fact]
	public void AProfileWithoutAnAdapterGetsOneAndTheRunningConnectionsAreReconnected()
	{
		Run("openvpn", "--genkey secret " + pki + "/static.key").WaitForExit();
		CMainForm form = TestProgram.Start(17, StartStaticPeer("LoopA", 12017, false), StartStaticPeer("LoopB", 12018, true), StartStaticPeer("LoopC", 12019, false));
		List<OpenVpnConnection> loops = new[] { "17", "18", "19" }.Select((string key) => CMainForm.Connections[key]).ToList();
		loops[0].OnConnect();
		loops[2].OnConnect();
		Assert.True(WaitFor(() => loops[0].GetState() == ConnectionMonitor.StateConnected && loops[2].GetState() == ConnectionMonitor.StateConnected), loops[0].GetLogText() + loops[2].GetLogText());
		// "Adapter Required" is answered Yes.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += delegate
		{
			CfrmMsg question = Application.OpenForms.OfType<CfrmMsg>().FirstOrDefault();
			if (question != null && question.Visible)
			{
				timer.Stop();
				question.btnOK.PerformClick();
			}
		};
		timer.Start();
		form.contextMenuStrip1.Items.OfType<ToolStripMenuItem>().First((ToolStripMenuItem i) => i.Text == "Connect LoopB").PerformClick();
		// LoopA and LoopC are reconnected in turn after the adapter is made; an exception on LoopA's
		// turn would end the program (here only the adapter thread) before LoopC's.
		Assert.True(WaitFor(() => loops.All((OpenVpnConnection c) => c.GetState() == ConnectionMonitor.StateConnected)), string.Concat(loops.Select((OpenVpnConnection c) => c.GetLogText())));
		Assert.Single(loops[1].GetConfig().GetOptionValues("dev-node"));
	}

	[Fact]
	public void AReconnectedSessionPollsWithOneTimer()
	{
		Run("openvpn", "--genkey secret " + pki + "/static.key").WaitForExit();
		TestProgram.Start(17, StartStaticPeer("Loop", 12017, false));
		OpenVpnConnection connection = CMainForm.Connections["17"];
		connection.OnConnect();
		Assert.True(WaitFor(connection, ConnectionMonitor.StateConnected), connection.GetLogText());
		// SIGUSR1 restarts openvpn's session as a network change does: Reconnecting, then Connected again.
		DateTime first = connection.connectedSince;
		Run("pkill", "-USR1 -f \"management 127.0.0.1 6077\"").WaitForExit();
		Assert.True(WaitFor(() => connection.connectedSince != first && connection.GetState() == ConnectionMonitor.StateConnected), connection.GetLogText());
		int polls = 0;
		connection.AddMessage(delegate { Interlocked.Increment(ref polls); });
		WaitFor(() => false, 4);
		Assert.InRange(polls, 2, 5);
	}

	/// <summary>
	/// Starts a static-key peer on 127.0.0.1 (as the README's loopback pair) and returns a profile for it.
	/// </summary>
	private string StartStaticPeer(string name, int port, bool manageAdapter)
	{
		// With explicit-exit-notify a disconnect takes a second or two: the peer is told first.
		string options = "--dev null --secret " + pki + "/static.key --cipher AES-256-CBC --ping 1 --ping-exit 30 --explicit-exit-notify 1";
		staticPeers.Add(Run("openvpn", options + " --local 127.0.0.1 --lport " + port + " --proto udp"));
		return "#viscosity name " + name + "\n" + (manageAdapter ? string.Empty : "#viscosity manageadapter false\n") + options.Replace(" --", "\n").Substring(2) + "\nnobind\nremote 127.0.0.1 " + port + " udp\n";
	}

	/// <summary>
	/// (Re)starts the TLS peer on 127.0.0.1:12017 (it ends by itself too) and returns a profile for it.
	/// </summary>
	private string StartPeer(string extra)
	{
		if (peer != null)
		{
			peer.Kill();
			peer.WaitForExit();
		}
		string tls = " " + pki + "/cert.pem";
		peer = Run("openvpn", "--dev null --local 127.0.0.1 --lport 12017 --proto udp --tls-server --dh none --ca" + tls + " --cert" + tls + " --key " + pki + "/key.pem --ping 1 --ping-exit 30");
		return "#viscosity name Peer\n#viscosity manageadapter false\nclient\ndev null\nremote 127.0.0.1 12017 udp\nnobind\nca" + tls + "\ncert" + tls + "\nkey " + pki + "/key.pem\nping 1\nping-exit 30\n" + extra;
	}

	private static Process Run(string file, string arguments)
	{
		ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
		info.EnvironmentVariables["VPN_HELPER_PIPE"] = PipeClient.PipeName;
		Process process = Process.Start(info);
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		return process;
	}

	private static bool WaitFor(OpenVpnConnection connection, int state)
	{
		return WaitFor(() => connection.GetState() == state);
	}

	/// <summary>
	/// Runs the UI thread's messages (state changes are handed to it) until the condition holds, for up
	/// to 30 s or the seconds given.
	/// </summary>
	private static bool WaitFor(Func<bool> condition, int seconds = 30)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		return condition();
	}
}
