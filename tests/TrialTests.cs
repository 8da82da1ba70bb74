using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The trial check as a toggle runs it (a viscosity:// action other than connect or disconnect runs
/// only the check), and registration refusing every serial.
/// </summary>
public class TrialTests : IDisposable
{
	private const string Profile = "#viscosity name Trial\nclient\ndev null\nremote 127.0.0.1 12079 udp\n";

	// The registry stamp lives in the user's (Mono) registry, so it is put back after each test.
	private readonly RegistryKey explorer = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer");

	private readonly object savedStamp;

	public TrialTests()
	{
		savedStamp = explorer.GetValue("FileFoundBandHook");
		explorer.DeleteValue("FileFoundBandHook", false);
	}

	public void Dispose()
	{
		explorer.DeleteValue("FileFoundBandHook", false);
		if (savedStamp != null)
		{
			explorer.SetValue("FileFoundBandHook", savedStamp);
		}
	}

	/// <summary>A trial stamp the given number of days back, stored as the program stores it.</summary>
	private static string Stamp(int daysBack)
	{
		return CredentialStore.EncodeSecret(CredentialStore.ToSecureString(AppUtilities.ToUnixTime(DateTime.Now.AddDays(-daysBack)).ToString()));
	}

	/// <summary>
	/// Runs the action while every message box is answered with the button whose text is given;
	/// other open forms go to <paramref name="other"/>. Returns the "title: text" of each box shown.
	/// </summary>
	private static string Answer(Action run, string button, Action<Form> other = null)
	{
		StringBuilder shown = new StringBuilder();
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate
		{
			CfrmMsg msg = Application.OpenForms.OfType<CfrmMsg>().FirstOrDefault((CfrmMsg form) => form.Visible);
			if (msg != null)
			{
				shown.Append(msg.GetMessageText() + ": " + msg.lbMsg.Text + "\n");
				new[] { msg.btnOK, msg.btnCancel, msg.btnAppend }.First((Button b) => b.Visible && b.Text == button).PerformClick();
			}
			else if (other != null)
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where((Form form) => form.Visible).ToArray())
				{
					other(form);
				}
			}
		};
		timer.Start();
		try
		{
			run();
		}
		finally
		{
			timer.Stop();
		}
		return shown.ToString();
	}

	private static CMainForm StartWithUrlControl()
	{
		CMainForm form = TestProgram.Start(Profile);
		SettingsStore.SetBool("AllowURLControl", true);
		return form;
	}

	private static void Toggle(CMainForm form)
	{
		Assert.StartsWith("Connection \"Trial\" told to", form.HandleCommandLine(new[] { "", "viscosity://check/Trial" }));
	}

	[Fact]
	public void DaysLeftCountFromTheEarliestOfTheThreeStamps()
	{
		CMainForm form = StartWithUrlControl();
		// A new install: the first toggle writes the same stamp to all three stores, 30 days left.
		Assert.Equal(string.Empty, Answer(() => Toggle(form), "OK"));
		string first = SettingsStore.GetString("Launch");
		Assert.Equal(first, File.ReadAllText(AppUtilities.smethod_19()));
		Assert.Equal(first, explorer.GetValue("FileFoundBandHook"));
		// 25 days back in Launch only: 30 - 25 = 5 days left, and the other stores take that stamp.
		string older = Stamp(25);
		SettingsStore.SetString("Launch", older);
		Assert.Contains("expires in 5 days", Answer(() => Toggle(form), "OK"));
		Assert.Equal(older, File.ReadAllText(AppUtilities.smethod_19()));
		Assert.Equal(older, explorer.GetValue("FileFoundBandHook"));
		// 29 days back in the registry only: the last-day warning, shown every time.
		explorer.SetValue("FileFoundBandHook", Stamp(29));
		Assert.Contains("expires in 1 day!", Answer(() => Toggle(form), "OK"));
		Assert.Contains("expires in 1 day!", Answer(() => Toggle(form), "OK"));
		Assert.NotNull(form.TrayIcon.ContextMenuStrip);
	}

	[Fact]
	public void ExpiredTrialRemovesTheTrayMenu()
	{
		explorer.SetValue("FileFoundBandHook", Stamp(31));
		CMainForm form = StartWithUrlControl();
		// Purchase opens the store link and then ends the process. Mono opens no link here: with no
		// handler on PATH, Process.Start of a URL throws, and the check ends in that exception
		// instead of ending the test host.
		string path = Environment.GetEnvironmentVariable("PATH");
		Environment.SetEnvironmentVariable("PATH", string.Empty);
		string shown;
		try
		{
			shown = Answer(() => Assert.Equal("Invalid Argument/s", form.HandleCommandLine(new[] { "", "viscosity://check/Trial" })), "Purchase");
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", path);
		}
		Assert.StartsWith("Trial Period Expired!", shown);
		Assert.Null(form.TrayIcon.ContextMenuStrip);
	}

	[Fact]
	public void EverySerialIsRefusedByTheValidatorTheLinkAndTheRegisterDialog()
	{
		CMainForm form = StartWithUrlControl();
		Assert.False(LicenseValidator.smethod_1("Test User", "ABCD-1234-EFGH-5678", "viswin"));
		Assert.False(LicenseValidator.smethod_1(string.Empty, string.Empty, "viswin"));
		Assert.False(LicenseValidator.smethod_1(null, null, null));
		string reply = null;
		Assert.StartsWith("Invalid License: The license key link", Answer(() => reply = form.HandleCommandLine(new[] { "", "viscosityserial://Test%20User/ABCD-1234-EFGH-5678" }), "OK"));
		Assert.Equal("Invalid License", reply);
		// The dialog shows "Invalid License" on OK and stays open until it is cancelled.
		CfrmRegister register = new CfrmRegister();
		int oks = 0;
		DialogResult result = DialogResult.None;
		string shown = Answer(() => result = register.ShowDialog(), "OK", delegate(Form open)
		{
			if (open == register && oks++ == 0)
			{
				register.tbName.Text = "Test User";
				register.tbKey.Text = "ABCD-1234-EFGH-5678";
				// Posted: Mono's timer does not tick again while its own handler runs a dialog.
				register.BeginInvoke(new Action(register.btnOK.PerformClick));
			}
			else if (open == register)
			{
				register.btnCancel.PerformClick();
			}
		});
		Assert.StartsWith("Invalid License:", shown);
		Assert.Equal(DialogResult.Cancel, result);
		Assert.Equal(string.Empty, SettingsStore.GetString("License"));
		Assert.True(form.btnRegister.Enabled);
	}

	[Fact]
	public void StoredLicenceTextRoundTrips()
	{
		string text = "(dp0\nS'key'\np1\nS'ABCD-1234'\np2\nsS'name'\np3\nS'Jos\u00e9 O\\'Neil'\np4\ns.";
		string stored = LicenseDecoder.smethod_1(Encoding.UTF8.GetBytes(text));
		Assert.Equal(text, Encoding.UTF8.GetString(LicenseDecoder.smethod_0(stored)));
		Assert.Throws<FormatException>(() => LicenseDecoder.smethod_0("not a stored licence"));
	}
}
