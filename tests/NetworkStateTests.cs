/*
 * Checks that NetworkState.IsNetworkChanged treats its first call as a baseline, using reflection
 * to clear the private static adapter snapshot and then swap in an empty one. A second test has a
 * helper thread hold a connection's stateLock while it posts an empty delegate to the window's
 * thread. It then checks that HandleConnectFailure, with ConnectAfterFail set to AutoConnect,
 * leaves that thread free to run the delegate within five seconds.
 */
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class NetworkStateTests
{
	[Fact]
	public void FirstCallTakesBaselineAndADifferentAdapterSetIsAChange()
	{
		FieldInfo snapshot = typeof(NetworkState).GetField("activeInterfaces", BindingFlags.NonPublic | BindingFlags.Static);
		// Clearing the snapshot makes the next call the first one, so earlier tests can't affect
		// the result.
		snapshot.SetValue(null, null);
		Assert.False(NetworkState.IsNetworkChanged(true));
		Assert.False(NetworkState.IsNetworkChanged(true));
		NetworkInterface[] current = (NetworkInterface[])snapshot.GetValue(null);
		// With no adapters the empty array would match the snapshot, so a change can only be
		// forced when some exist.
		if (current.Length > 0)
		{
			snapshot.SetValue(null, new NetworkInterface[0]);
			Assert.True(NetworkState.IsNetworkChanged(true));
		}
	}

	[Fact]
	public void AConnectFailureSetToAutoConnectLeavesTheWindowFreeForANetworkChange()
	{
		CMainForm form = TestProgram.Start("#viscosity name Office\nremote 127.0.0.1 1194 udp\n");
		form.Show();
		OpenVpnConnection connection = CMainForm.Connections["1"];
		SettingsStore.SetString("ConnectAfterFail", "AutoConnect");
		// A network change holds the connection's lock while it hands a drop-out to the window's thread.
		ManualResetEvent held = new ManualResetEvent(false);
		bool handedInTime = false;
		Thread change = new Thread(delegate()
		{
			connection.stateLock.WaitOne();
			held.Set();
			// The empty delegate runs only when the window's thread pumps messages, so WaitOne
			// returns false if that thread stays blocked for five seconds.
			handedInTime = form.BeginInvoke(new MethodInvoker(delegate { })).AsyncWaitHandle.WaitOne(5000);
			connection.SetReconnect(false);
			connection.stateLock.Release();
		});
		change.Start();
		// Waits until the lock is held, so the failure handling runs while the helper holds it.
		held.WaitOne();
		connection.HandleConnectFailure();
		connection.SetReconnect(false);
		// The form was created on this thread, so it must pump messages here for the posted
		// delegate to run.
		while (change.IsAlive)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		Assert.True(handedInTime);
		form.Hide();
	}
}
