/*
 * Checks an XML feed for a newer application version on a worker thread, either on demand or from
 * a timer, and shows the update form when the feed's version is higher than the running one. The
 * form's buttons drive a WebClient download and a DSA signature check of the file against a
 * bundled public key. After an application exit, StartInstaller launches the file. Check times are
 * stored as numbers in the settings store. lastCheck, lastSuccessfulCheck, manualCheck and
 * signature are shared between the timer, the worker thread and the UI handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Xml;

public sealed class SoftwareUpdater
{
	/// <summary>
	/// Wires the form buttons, then loads both stored check times, falling back to a fixed past
	/// time when a setting is missing or not a number. The timer is created last because its first
	/// delay is computed from those loaded times.
	/// </summary>
	public SoftwareUpdater(string feedUrl)
	{
		this.manualCheck = false;
		this.feedUrl = feedUrl;
		this.downloadPath = null;
		this.updateForm = new CfrmUpdate();
		this.updateForm.btnCancelDownload.Click += this.OnCancelDownloadClicked;
		this.updateForm.btnDownload.Click += this.DownloadUpdate;
		this.updateForm.btnUpdateNow.Click += this.OnUpdateNowClicked;
		this.publicKeyPath = Path.Combine(AppUtilities.GetResourcesFolder(), "update.public");
		this.autoCheck = false;
		try
		{
			this.lastCheck = Convert.ToInt64(SettingsStore.GetString("LastUpdateCheck"));
		}
		catch (Exception)
		{
			this.lastCheck = AppUtilities.ToUnixTime(new DateTime(2010, 1, 1));
			// Only this time is saved: the successful one is not read yet.
			SettingsStore.SetString("LastUpdateCheck", this.lastCheck.ToString());
		}
		try
		{
			this.lastSuccessfulCheck = Convert.ToInt64(SettingsStore.GetString("LastSuccessfulUpdateCheck"));
		}
		catch (Exception)
		{
			this.lastSuccessfulCheck = AppUtilities.ToUnixTime(new DateTime(2010, 1, 1));
			this.SaveCheckTimes();
		}
		this.timerCallback = this.OnTimer;
		// The first tick comes after the computed delay, then every 3600000 ms; each tick only
		// starts a worker, and RunCheck decides whether a check is actually due.
		this.timer = new Timer(this.timerCallback, null, this.GetSecondsUntilNextCheck() * 1000L, 3600000L);
	}

	private void OnTimer(object state)
	{
		this.CheckForUpdates(false);
	}

	/// <summary>
	/// Returns the delay in seconds to the next check: 3600 s after the last attempt, or 86400 s
	/// after the last success when that window has passed or the last attempt succeeded, plus one
	/// second so IsCheckDue holds on arrival. Example: lastCheck = lastSuccessfulCheck = now - 1000
	/// gives 86400 - 1000 + 1 = 85401.
	/// </summary>
	private long GetSecondsUntilNextCheck()
	{
		// A stored time later than now is reset to now and saved, which makes both times equal and
		// the result 86401 s.
		if (this.lastSuccessfulCheck > AppUtilities.ToUnixTime(DateTime.Now) || this.lastCheck > AppUtilities.ToUnixTime(DateTime.Now))
		{
			this.lastSuccessfulCheck = (this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now));
			this.SaveCheckTimes();
		}
		long secondsLeft = this.lastCheck + 3600L - AppUtilities.ToUnixTime(DateTime.Now);
		long delay;
		if (secondsLeft <= 0L)
		{
			secondsLeft = this.lastSuccessfulCheck + 86400L - AppUtilities.ToUnixTime(DateTime.Now);
			// When both windows have already passed, the delay is a flat 3600 s rather than zero.
			if (secondsLeft <= 0L)
			{
				delay = 3600L;
			}
			else
			{
				delay = secondsLeft + 1L;
			}
		}
		else if (this.lastSuccessfulCheck == this.lastCheck)
		{
			delay = this.lastSuccessfulCheck + 86400L - AppUtilities.ToUnixTime(DateTime.Now) + 1L;
		}
		else
		{
			// The last attempt failed less than 3600 s ago, so the delay is the rest of that
			// window: lastCheck = now - 600 gives 3001.
			delay = secondsLeft + 1L;
		}
		return delay;
	}

	/// <summary>
	/// Due only when 86400 s have passed since the last success and 3600 s since the last attempt,
	/// so failed attempts are retried at most hourly.
	/// </summary>
	private bool IsCheckDue()
	{
		return AppUtilities.ToUnixTime(DateTime.Now) - this.lastSuccessfulCheck >= 86400L && AppUtilities.ToUnixTime(DateTime.Now) - this.lastCheck >= 3600L;
	}

	public void SetAutoCheck(bool enabled)
	{
		this.autoCheck = enabled;
	}

	public void SaveCheckTimes()
	{
		SettingsStore.SetString("LastUpdateCheck", this.lastCheck.ToString());
		SettingsStore.SetString("LastSuccessfulUpdateCheck", this.lastSuccessfulCheck.ToString());
	}

	/// <summary>
	/// manualCheck is set before the thread starts because RunCheck and FetchUpdateInfo read it to
	/// decide whether to show results or errors. A second call made before the first finishes
	/// overwrites it.
	/// </summary>
	public void CheckForUpdates(bool manual)
	{
		this.manualCheck = manual;
		new Thread(new ThreadStart(this.RunCheck)).Start();
	}

	private void RunCheck()
	{
		// Timer-driven checks run only when automatic checking is enabled and a check is due;
		// manual checks skip both tests.
		if (!this.manualCheck && (!this.autoCheck || !this.IsCheckDue()))
		{
			return;
		}
		if (this.FetchUpdateInfo())
		{
			// Invoke runs each call on the active main form's UI thread and blocks until it
			// completes, so the form is filled in before it is shown.
			CMainForm.ActiveForm.Invoke(new SoftwareUpdater.UpdateDelegate(this.updateForm.ShowUpdateAvailable));
			CMainForm.ActiveForm.Invoke(new SoftwareUpdater.UpdateDelegate(this.updateForm.Show));
			return;
		}
		// A manual check that failed has shown its error and cleared manualCheck.
		if (!this.manualCheck)
		{
			return;
		}
		// Reached only for a manual check that succeeded but found no newer version.
		CMainForm.ActiveForm.Invoke(new Action(SoftwareUpdater.ShowNoUpdatesFound));
		this.manualCheck = false;
	}

	/// <summary>
	/// Downloads and parses the feed, returning true only when its version is higher than the
	/// running one. Any failure, including a missing node or attribute, lands in the catch and
	/// returns false.
	/// </summary>
	private bool FetchUpdateInfo()
	{
		Console.WriteLine("Checking for XML update");
		try
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.feedUrl);
			httpWebRequest.Timeout = 10000;
			string feedXml;
			using (WebResponse response = httpWebRequest.GetResponse())
			{
				Stream responseStream = response.GetResponseStream();
				StreamReader streamReader = new StreamReader(responseStream);
				feedXml = streamReader.ReadToEnd();
			}
			XmlDocument xmlDocument = new XmlDocument();
			// With a null resolver, LoadXml does not fetch external DTDs or entities that the feed
			// references.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(feedXml);
			// The signature is kept for VerifySignature to check against the downloaded installer
			// later.
			this.signature = xmlDocument.SelectSingleNode("update/app/info").Attributes["dsaSig"].Value;
			Version currentVersion = new Version(AppUtilities.GetVersion());
			Version version = new Version(xmlDocument.SelectSingleNode("update/app/info").Attributes["version"].Value);
			// Times are recorded before the version comparison, so a feed with no newer version
			// still counts as a successful check and pushes the next one 86400 s out.
			this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now);
			this.lastSuccessfulCheck = this.lastCheck;
			this.SaveCheckTimes();
			// Both times are now equal, so the new delay is 86401 s.
			this.timer.Change(this.GetSecondsUntilNextCheck() * 1000L, 3600000L);
			if (!(version > currentVersion))
			{
				return false;
			}
			this.installerUrl = xmlDocument.SelectSingleNode("update/app/info").Attributes["updateUrl"].Value;
			this.updateForm.SetReleaseNotesUrl(xmlDocument.SelectSingleNode("update/app/info").Attributes["releaseNotesLink"].Value);
			this.updateForm.SetVersions(version, currentVersion);
			return true;
		}
		catch (Exception ex)
		{
			this.lastCheck = AppUtilities.ToUnixTime(DateTime.Now);
			this.SaveCheckTimes();
			// A failed check records only the attempt time, so IsCheckDue retries after 3600 s
			// while the last success keeps its value.
			this.timer.Change(3600000, 3600000);
			if (this.manualCheck)
			{
				CMainForm.ActiveForm.Invoke(new Action(() => AppUtilities.ShowMessageBox(Localizer.Translate("UPDATECHECKFAILED", "Unable to Check for Updates"), ex.Message, false, null, null, true, false, false, false, false, false)));
				this.manualCheck = false;
			}
			return false;
		}
	}

	/// <summary>
	/// Saves the installer under the last '/'-separated segment of its URL, so a URL ending in
	/// /setup.exe becomes setup.exe, in the download folder or, when that is null, in %temp%.
	/// DownloadFileAsync returns at once, and the result arrives in OnDownloadFileCompleted.
	/// </summary>
	public void DownloadUpdate(object sender, EventArgs e)
	{
		this.updateForm.ShowDownloading();
		this.webClient = new WebClient();
		this.webClient.DownloadProgressChanged += this.OnDownloadProgressChanged;
		this.webClient.DownloadFileCompleted += this.OnDownloadFileCompleted;
		string downloadFolder = AppUtilities.GetDownloadFolder();
		if (downloadFolder != null)
		{
			this.downloadPath = Path.Combine(downloadFolder, this.installerUrl.Split(new char[]
			{
				'/'
			})[this.installerUrl.Split(new char[]
			{
				'/'
			}).Length - 1]);
		}
		else
		{
			this.downloadPath = Path.Combine(Environment.ExpandEnvironmentVariables("%temp%"), this.installerUrl.Split(new char[]
			{
				'/'
			})[this.installerUrl.Split(new char[]
			{
				'/'
			}).Length - 1]);
		}
		try
		{
			// Only errors raised while starting the download are caught here.
			this.webClient.DownloadFileAsync(new Uri(this.installerUrl), this.downloadPath);
		}
		catch (Exception ex)
		{
			this.updateForm.Close();
			AppUtilities.ShowMessageBox(Localizer.Translate("UPDATEFAILEDTITLE", "Unable to Update"), ex.Message, false, null, null, true, false, false, false, false, false);
		}
	}

	/// <summary>
	/// Cancelling makes the completed event arrive with Cancelled set, which
	/// OnDownloadFileCompleted ignores. The form then returns to its update-available state.
	/// </summary>
	private void OnCancelDownloadClicked(object sender, EventArgs e)
	{
		this.webClient.CancelAsync();
		this.updateForm.ShowUpdateAvailable();
	}

	/// <summary>
	/// The file must exist and pass VerifySignature before the form offers installation; either
	/// failure closes the form with a message.
	/// </summary>
	private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
	{
		if (e.Cancelled)
		{
			return;
		}
		bool downloaded = false;
		bool verified = false;
		if (File.Exists(this.downloadPath))
		{
			downloaded = true;
		}
		if (downloaded)
		{
			verified = this.VerifySignature(this.downloadPath);
		}
		else
		{
			this.updateForm.Close();
			AppUtilities.ShowMessageBox(Localizer.Translate("UPDATEFAILEDTITLE", "Unable to Update"), Localizer.Translate("UPDATEFAILEDCORRUPT", "The downloaded update is either corrupt or incomplete. The update has been aborted and will attempt to try again later."), false, null, null, true, false, false, false, false, false);
			return;
		}
		if (verified)
		{
			this.updateForm.ShowReadyToInstall();
			return;
		}
		this.updateForm.Close();
		AppUtilities.ShowMessageBox(Localizer.Translate("UPDATEFAILEDTITLE", "Unable to Update"), Localizer.Translate("UPDATEFAILEDVERIFYFAIL", "The downloaded update was unable to be verified. The update has been aborted and will attempt to try again later."), false, null, null, true, false, false, false, false, false);
	}

	/// <summary>
	/// Only records the request and exits the application; StartInstaller does nothing unless this
	/// flag is set.
	/// </summary>
	public void OnUpdateNowClicked(object sender, EventArgs e)
	{
		try
		{
			// Moving the form back is best effort, and any exception is ignored so the exit still
			// happens.
			this.updateForm.TopMost = false;
			this.updateForm.SendToBack();
		}
		catch (Exception)
		{
		}
		this.updateNowRequested = true;
		CMainForm.ActiveForm.ExitApplication(false);
	}

	/// <summary>
	/// Runs the downloaded file with silent-install arguments pointing at the program folder. When
	/// IsVistaOrLater returns false and the user is not an Administrator, the runas verb asks the
	/// shell to start it elevated.
	/// </summary>
	public void StartInstaller()
	{
		if (!this.updateNowRequested)
		{
			return;
		}
		ProcessStartInfo processStartInfo = new ProcessStartInfo();
		processStartInfo.FileName = this.downloadPath;
		processStartInfo.Arguments = string.Format("/SILENT /SP- /DIR=\"{0}\"", AppUtilities.GetProgramFolder());
		if (!AppUtilities.IsVistaOrLater())
		{
			WindowsIdentity current = WindowsIdentity.GetCurrent();
			WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
			if (!windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
			{
				processStartInfo.Verb = "runas";
			}
		}
		try
		{
			Process.Start(processStartInfo);
		}
		catch (Exception ex)
		{
			// If the installer is not already in the installer copy folder, it is copied there and
			// started again. A file already there, or a second failure, shows the error with the
			// path for a manual run.
			try
			{
				if (!this.downloadPath.StartsWith(AppUtilities.GetInstallerCopyFolder()))
				{
					string installerCopy = Path.Combine(AppUtilities.GetInstallerCopyFolder(), "ViscUpdate.exe");
					File.Copy(this.downloadPath, installerCopy, true);
					processStartInfo.FileName = installerCopy;
					Process.Start(processStartInfo);
				}
				else
				{
					AppUtilities.ShowMessageBox("Unable to update", "The update was unable to be started due to the following error - " + ex.Message + "\r\nPlease try running the update manually located at " + this.downloadPath, false, null, null, true, false, false, false, false, false);
				}
			}
			catch (Exception)
			{
				AppUtilities.ShowMessageBox("Unable to update", "The update was unable to be started due to the following error - " + ex.Message + "\r\nPlease try running the update manually located at " + this.downloadPath, false, null, null, true, false, false, false, false, false);
			}
		}
	}

	private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		this.updateForm.SetProgress(e.ProgressPercentage);
		this.updateForm.SetProgressText(this.FormatSize(e.BytesReceived) + " /\n" + this.FormatSize(e.TotalBytesToReceive));
	}

	/// <summary>
	/// Picks the largest unit the count strictly exceeds, starting at 1024^3 and dividing by 1024
	/// each step. Example: 1572864 is above 1048576, giving 1.5 MB, while exactly 1024 shows as
	/// 1024 Bytes. Counts of 1 or less reach the final return.
	/// </summary>
	private string FormatSize(long bytes)
	{
		string[] units = new string[]
		{
			"GB",
			"MB",
			"KB",
			"Bytes"
		};
		long unitSize = (long)Math.Pow(1024.0, units.Length - 1);
		foreach (string unit in units)
		{
			if (bytes > unitSize)
			{
				return string.Format("{0:##.##} {1}", decimal.Divide(bytes, unitSize), unit);
			}
			unitSize /= 1024L;
		}
		return "0 Bytes";
	}

	/// <summary>
	/// Hashes the whole file with SHA-1 and checks that hash against the feed's base64 signature,
	/// using the DSA key blob read from the resources file. Any exception, such as a missing key
	/// file or bad base64, is written to the console and returns false, which aborts the update.
	/// </summary>
	private bool VerifySignature(string filePath)
	{
		try
		{
			string publicKeyText = File.ReadAllText(this.publicKeyPath);
			byte[] signatureBytes = Convert.FromBase64String(this.signature);
			byte[] fileBytes = File.ReadAllBytes(filePath);
			SHA1CryptoServiceProvider sha1CryptoServiceProvider = new SHA1CryptoServiceProvider();
			byte[] fileHash = sha1CryptoServiceProvider.ComputeHash(fileBytes);
			string publicKeyBase64 = string.Empty;
			// The key file's base64 text may span lines; each line is trimmed and the lines are
			// joined before decoding.
			foreach (string line in publicKeyText.Split(new char[]
			{
				'\n',
				'\r'
			}))
			{
				publicKeyBase64 += line.Trim();
			}
			byte[] publicKeyBlob = Convert.FromBase64String(publicKeyBase64);
			DSACryptoServiceProvider dsacryptoServiceProvider = new DSACryptoServiceProvider();
			dsacryptoServiceProvider.ImportCspBlob(publicKeyBlob);
			DSASignatureDeformatter dsasignatureDeformatter = new DSASignatureDeformatter(dsacryptoServiceProvider);
			dsasignatureDeformatter.SetHashAlgorithm("SHA1");
			return dsasignatureDeformatter.VerifySignature(fileHash, signatureBytes);
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return false;
		}
	}

	private static void ShowNoUpdatesFound()
	{
		AppUtilities.ShowMessageBox(Localizer.Translate("No Updates Found", string.Empty), Localizer.Translate("There are no updates available at this time", string.Empty), false, null, null, true, false, false, false, false, false);
	}

	private string feedUrl;

	private string downloadPath;

	private string installerUrl;

	/// <summary>
	/// Set only by OnUpdateNowClicked and read by StartInstaller.
	/// </summary>
	private bool updateNowRequested;

	private WebClient webClient;

	private CfrmUpdate updateForm;

	private string publicKeyPath;

	/// <summary>
	/// Base64 DSA signature from the last feed that was parsed.
	/// </summary>
	private string signature;

	/// <summary>
	/// Shared with the worker thread, and cleared once a manual result or error has been shown.
	/// </summary>
	private bool manualCheck;

	private bool autoCheck;

	/// <summary>
	/// Unix time of the last check attempt, successful or not, persisted as LastUpdateCheck.
	/// </summary>
	private long lastCheck;

	/// <summary>
	/// Unix time of the last feed that was read and parsed, persisted as LastSuccessfulUpdateCheck.
	/// </summary>
	private long lastSuccessfulCheck;

	private Timer timer;

	private TimerCallback timerCallback;

	public delegate void UpdateDelegate();
}
