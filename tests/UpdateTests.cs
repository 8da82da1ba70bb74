/*
 * Runs the update check end to end against a local HttpListener. StartCheck picks a free loopback
 * port and signs Installer with a DSA key found under stubs/UpdateServer. It then starts a
 * background thread that answers ".xml" requests with the feed and every other request with the
 * given bytes. PumpUntil then pumps the window thread until a condition holds, a message box
 * appears or 20 seconds pass, closing boxes and keeping their text in Message. Dispose closes the
 * listener and deletes the file named by download.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class UpdateTests : IDisposable
{
	/// <summary>
	/// Static so the timer delegate in the static PumpUntil can set it; StartCheck resets it to
	/// null for each test.
	/// </summary>
	private static string Message;

	private HttpListener listener = new HttpListener();

	/// <summary>
	/// Only its file name is used, as the path of updateUrl in the feed.
	/// </summary>
	private string download = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");

	/// <summary>
	/// Each byte is i * 7 truncated to a byte, e.g. index 37 gives 259, stored as 3, so the content
	/// is the same on every run.
	/// </summary>
	private static readonly byte[] Installer = Enumerable.Range(0, 100000).Select((int i) => (byte)(i * 7)).ToArray();

	/// <summary>
	/// Serves a feed (signed for Installer with the stand-in key) and the given installer bytes from
	/// 127.0.0.1, then runs "Check for Updates Now" through a SoftwareUpdater given that address.
	/// </summary>
	private void StartCheck(string version, byte[] served)
	{
		TestProgram.Start();
		Message = null;
		// Port 0 lets the system pick a free port; the socket is stopped again so HttpListener can
		// take that port.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		string address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		string folder = AppUtilities.GetProgramFolder();
		// Climbs one parent folder at a time until one holds stubs/UpdateServer/update.private.
		while (!File.Exists(Path.Combine(folder, "stubs", "UpdateServer", "update.private")))
		{
			// Trimming a trailing slash makes GetDirectoryName drop the last folder rather than an
			// empty segment.
			folder = Path.GetDirectoryName(folder.TrimEnd('/'));
		}
		DSACryptoServiceProvider key = new DSACryptoServiceProvider();
		key.ImportCspBlob(Convert.FromBase64String(File.ReadAllText(Path.Combine(folder, "stubs", "UpdateServer", "update.private"))));
		// dsaSig always signs Installer, not served, so any served body that differs from
		// Installer fails verification.
		byte[] feed = System.Text.Encoding.UTF8.GetBytes(string.Format("<update><app><info version=\"{0}\" updateUrl=\"{1}{2}\" releaseNotesLink=\"{1}notes.html\" dsaSig=\"{3}\"/></app></update>", version, address, Path.GetFileName(download), Convert.ToBase64String(key.SignData(Installer))));
		listener.Prefixes.Add(address);
		listener.Start();
		new Thread(delegate()
		{
			while (listener.IsListening)
			{
				// Once Dispose closes the listener, GetContext throws; the empty catch lets the
				// loop reach IsListening and end.
				try
				{
					HttpListenerContext context = listener.GetContext();
					byte[] body = context.Request.Url.AbsolutePath.EndsWith(".xml") ? feed : served;
					context.Response.ContentLength64 = body.Length;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}) { IsBackground = true }.Start();
		new SoftwareUpdater(address + "feed.xml").CheckForUpdates(true);
	}

	public void Dispose()
	{
		listener.Close();
		File.Delete(download);
	}

	/// <summary>
	/// Pumps until done or until a message box has opened; a message box runs its own loop, so a
	/// timer closes it and keeps its text in Message.
	/// </summary>
	private static void PumpUntil(Func<bool> done)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += delegate
		{
			// ToList takes a copy because setting DialogResult closes the box and changes
			// OpenForms during the loop.
			foreach (CfrmMsg msg in Application.OpenForms.OfType<CfrmMsg>().Where((CfrmMsg form) => form.Visible).ToList())
			{
				Message = msg.lbMsg.Text;
				msg.DialogResult = DialogResult.OK;
			}
		};
		timer.Start();
		DateTime end = DateTime.Now.AddSeconds(20);
		// Any closed box sets Message and stops the wait, so callers passing () => false wait for
		// a box or the 20-second limit.
		while (!done() && Message == null && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		timer.Dispose();
	}

	private static CfrmUpdate ShownUpdateWindow()
	{
		return Application.OpenForms.OfType<CfrmUpdate>().FirstOrDefault((CfrmUpdate form) => form.Visible);
	}

	[Fact]
	public void NewerVersionIsOfferedAndASignedDownloadIsAccepted()
	{
		StartCheck("9.1.0", Installer);
		PumpUntil(() => ShownUpdateWindow() != null);
		CfrmUpdate window = ShownUpdateWindow();
		// The offer shows both the feed's version and the running one.
		Assert.Contains("9.1.0", window.label1.Text);
		Assert.Contains(AppUtilities.GetVersion(), window.label1.Text);
		window.btnDownload.PerformClick();
		PumpUntil(() => window.btnUpdateNow.Visible);
		// btnUpdateNow appears only once the download has passed verification; Message is passed
		// so a failure shows the box's text.
		Assert.True(window.btnUpdateNow.Visible, Message);
		// The same window is shown again by the next check, so closing only hides it.
		window.Close();
		Assert.False(window.IsDisposed);
	}

	[Fact]
	public void TamperedDownloadIsRefused()
	{
		byte[] tampered = (byte[])Installer.Clone();
		// Flipping the low bit of one byte makes the body differ from the signed Installer.
		tampered[1000] ^= 1;
		StartCheck("9.1.0", tampered);
		PumpUntil(() => ShownUpdateWindow() != null);
		CfrmUpdate window = ShownUpdateWindow();
		window.btnDownload.PerformClick();
		// Waits for the box that reports the failed verification.
		PumpUntil(() => false);
		Assert.Contains("unable to be verified", Message);
		Assert.False(window.Visible);
		Assert.False(window.btnUpdateNow.Visible);
	}

	[Fact]
	public void SameVersionReportsNoUpdate()
	{
		// Offering the running version must give the no-update message and no update window.
		StartCheck(AppUtilities.GetVersion(), Installer);
		PumpUntil(() => false);
		Assert.Equal("There are no updates available at this time", Message);
		Assert.Null(ShownUpdateWindow());
	}
}
