/*
 * Drives the main window's preference controls and private handlers, then reloads SettingsStore or
 * CredentialStore to check that each change reached the stored data. Private handlers are found by
 * name and invoked with a null sender and empty event args. A WinForms timer ends the modal
 * message box a handler opens, because the handler returns only once that box has a result.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class PreferencesTests
{
	private static void Handle(CMainForm form, string handler)
	{
		// An unknown handler name makes GetMethod return null, so Invoke then throws instead of
		// passing silently.
		typeof(CMainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
	}

	[Fact]
	public void PreferenceSetThroughItsHandlerIsReadBackByAFreshSettingsLoad()
	{
		CMainForm form = TestProgram.Start();
		// Setting Checked and Value raises the controls' change events, so their handlers store
		// the preferences.
		form.ckbDisconnectIfIdle.Checked = true;
		form.nudDisconnectIfIdle.Value = 25;
		form.ckbDetailsOnTop.Checked = true;
		Assert.True(form.Details.TopMost);
		// Loading replaces the in-memory values with the stored ones, so the asserts below pass
		// only if the handlers saved them.
		SettingsStore.Load();
		Assert.True(SettingsStore.GetBool("DisconnectIfIdle"));
		Assert.Equal("25", SettingsStore.GetString("DisconnectIfIdleTimeout"));
		Assert.True(SettingsStore.GetBool("DetailsOnTop"));
	}

	[Fact]
	public void MissingMenuIconSetFallsBackToTheDefaultSet()
	{
		CMainForm form = TestProgram.Start();
		SettingsStore.SetString("MenuBarIcons", "Removed Set");
		// LoadMenuIcons takes no arguments; the reload then shows whether it replaced the unknown
		// set name with "Windows Default" and stored it.
		typeof(CMainForm).GetMethod("LoadMenuIcons", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
		SettingsStore.Load();
		Assert.Equal("Windows Default", SettingsStore.GetString("MenuBarIcons"));
	}

	[Fact]
	public void ClearSavedCredentialsEmptiesTheStore()
	{
		CMainForm form = TestProgram.Start("#viscosity name Alpha\nclient\nremote 127.0.0.1 1194 udp\n");
		CredentialStore.SaveServerLogin("127.0.0.1", "1194", "alice", "s3cret");
		CredentialStore.SavePassword("keypass", "Private Key", "1");
		// This timer ticks on this thread inside the message box's own loop, and setting
		// DialogResult ends that box so the handler can return.
		using (Timer timer = new Timer { Interval = 100 })
		{
			// Closes the "Credentials Cleared" message once it is shown.
			timer.Tick += (sender, e) =>
			{
				CfrmMsg msg = Application.OpenForms.OfType<CfrmMsg>().FirstOrDefault();
				if (msg != null)
				{
					msg.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			Handle(form, "btnClearCredentials_Click");
		}
		// Reading back from the stored data shows that the entries were removed, not just hidden
		// in memory.
		CredentialStore.Load();
		Assert.Null(CredentialStore.GetServerLogin("127.0.0.1", "1194"));
		Assert.Null(CredentialStore.GetPassword("Private Key", "1"));
	}
}
