/*
 * Drives the details window and its stats pane with a connection built from a temporary profile
 * folder. A worker thread raises log, state, address and traffic events while the test pumps UI
 * messages, and then the labels and the log page must match the connection. The other tests check
 * two things. Both the tray item and each entry of the per-connection menu must select the shown
 * connection. Closing the window must only hide it.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class DetailsWindowTests
{
	[Fact]
	public void DetailsAndLogPagesFollowTheShownConnectionsEvents()
	{
		string folder = Path.Combine(Path.GetTempPath(), "details-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "config.conf"), "#viscosity name Office\nremote 198.51.100.7 1194\n");
		try
		{
			OpenVpnConnection connection = new OpenVpnConnection(folder);
			using (CfrmDetails details = new CfrmDetails())
			{
				CfrmStats stats = details.Stats;
				details.ShowConnection(connection);
				details.Show();
				details.ShowStats();
				// A running connection raises its events on worker threads.
				Thread worker = new Thread(delegate()
				{
					connection.AppendLog("Dec 01 10:00:00: OpenVPN 2.6 started");
					connection.SetState(ConnectionMonitor.StateConnecting);
					connection.SetAddressForKind("198.51.100.7", 4);
					connection.SetIpv4Address("10.8.0.6");
					connection.SetIpv6Address("fd00:8::6");
					connection.SetState(ConnectionMonitor.StateConnected);
					// Twenty-nine hours back is what gives the "1 day, 5 hours, " prefix asserted
					// below.
					connection.connectedSince = DateTime.Now.AddHours(-29);
					// With no adapter (dev null) the traffic comes from the "status" reply, read every second.
					connection.ParseByteCounts("TUN/TAP read bytes,0\nTUN/TAP write bytes,0\nTCP/UDP read bytes,3072\nTCP/UDP write bytes,1024\n");
					// The status timer's handler is called once directly, so the counts just
					// parsed reach the labels without waiting for the timer.
					connection.statusTimer_Elapsed(null, null);
				});
				worker.Start();
				// Pumping messages while the worker runs lets the calls it hands to the UI thread
				// run. The DoEvents after the loop handles anything posted at the very end.
				while (worker.IsAlive)
				{
					Application.DoEvents();
				}
				Application.DoEvents();
				Assert.Equal("Office", stats.comboBox1.Text);
				Assert.Equal(connection.GetStateText(), stats.lblState.Text);
				Assert.Equal("10.8.0.6", stats.lblIpv4.Text);
				Assert.Equal("fd00:8::6", stats.lblIpv6.Text);
				Assert.Equal("198.51.100.7", stats.lblServerIp.Text);
				// 3072 bytes read show as 3.0 KB and 1024 written as 1.0 KB: the bytes are divided
				// by 1024 and shown with one decimal.
				Assert.Equal("3.0 KB", stats.lblTrafficIn.Text);
				Assert.Equal("1.0 KB", stats.lblTrafficOut.Text);
				Assert.StartsWith("1 day, 5 hours, ", stats.lblConnTime.Text);
				stats.ShowLogPage();
				Assert.True(stats.panelLog.Visible);
				Assert.Contains("OpenVPN 2.6 started", stats.tbLog.Text);
				Assert.Equal(connection.GetLogText(), stats.tbLog.Text);
				// On disconnect the addresses go blank before the connection resets them.
				connection.SetState(ConnectionMonitor.StateDisconnected);
				Assert.Equal(string.Empty, stats.lblIpv4.Text);
			}
		}
		finally
		{
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void TheTrayItemAndEachConnectionsMenuEntryShowThatConnection()
	{
		CMainForm form = TestProgram.Start("#viscosity name Alpha\nremote 127.0.0.1 1194 udp\n", "#viscosity name Beta\nremote 127.0.0.1 1195 udp\n");
		// Set before the window opens, so both the details form and its stats pane must come up
		// top-most.
		SettingsStore.SetBool("DetailsOnTop", true);
		form.contextMenuStrip1.Items["details"].PerformClick();
		CfrmStats stats = form.Details.Stats;
		Assert.True(form.Details.Visible && form.Details.TopMost && stats.TopMost);
		Assert.Contains((OpenVpnConnection)stats.comboBox1.SelectedItem, CMainForm.Connections.Values);
		// One menu entry is expected for each of the two profiles.
		Assert.Equal(2, stats.cmsConns.Items.Count);
		foreach (ToolStripItem item in stats.cmsConns.Items)
		{
			item.PerformClick();
			// Each entry's Tag holds its connection's key in the Connections dictionary.
			Assert.Same(CMainForm.Connections[(string)item.Tag], stats.comboBox1.SelectedItem);
		}
		form.Details.Hide();
	}

	[Fact]
	public void ClosingTheWindowOnlyHidesIt()
	{
		using (CfrmDetails details = new CfrmDetails())
		{
			details.Show();
			details.Close();
			// After Close the form is neither disposed nor visible.
			Assert.False(details.IsDisposed);
			Assert.False(details.Visible);
		}
	}
}
