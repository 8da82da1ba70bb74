/*
 * Builds the reusable update dialog and, when the display is DPI-scaled, scales it once at
 * construction. On its first load it translates its texts and extends the glass frame over the
 * header. Its state methods switch among three screens purely by toggling visibility: Download
 * alone, then progress bar, progress text and Cancel, then Update Now. SetVersions and
 * SetReleaseNotesUrl must run before ShowUpdateAvailable, which reads the text and link they
 * stored. SetProgress and SetProgressText feed the downloading screen, and ShowReadyToInstall
 * forces the bar to full before offering Update Now.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// The update window: the new and the running version, a link to the release notes, Download with
/// its progress and Cancel, and Update Now once the download is verified. SoftwareUpdater wires the
/// three buttons and keeps this one instance for every check, so closing only hides it.
/// SetReleaseNotesUrl and SetVersions run on the checking thread and only store their values;
/// ShowUpdateAvailable shows them on the UI thread.
/// </summary>
public sealed class CfrmUpdate : Form
{
	/// <summary>
	/// Passed by reference to DwmExtendFrameIntoClientArea, so the field order left, right, top,
	/// bottom must match the native margins structure.
	/// </summary>
	public struct GlassMargins
	{
		public int Left;

		public int Right;

		public int Top;

		public int Bottom;
	}

	private GlassMargins glassMargins;

	private IContainer components;

	public Button btnDownload;

	public Button btnCancelDownload;

	public Button btnUpdateNow;

	public Panel panel1;

	public Panel panel2;

	public Label label1;

	public LinkLabel llReleaseNotes;

	public ProgressBar progressBar1;

	public Label lblProgress;

	public PictureBox pbIconBottom;

	public PictureBox pictureBox1;

	private double scaleFactor = 1.0;

	/// <summary>
	/// Starts empty, so without SetReleaseNotesUrl the link stays hidden in ShowUpdateAvailable.
	/// </summary>
	private string releaseNotesUrl = string.Empty;

	/// <summary>
	/// Starts empty, so calling ShowUpdateAvailable before SetVersions leaves label1 blank.
	/// </summary>
	private string versionText = string.Empty;

	/// <summary>
	/// A failing HRESULT is thrown as an exception because PreserveSig is false.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins margins);

	/// <summary>
	/// The native out parameter becomes the return value, and a failing HRESULT is thrown, because
	/// PreserveSig is false.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	public CfrmUpdate()
	{
		InitializeComponent();
		ApplyFonts();
		if (AppUtilities.IsDpiScaled())
		{
			ScaleForDpi();
		}
	}

	private void ApplyGlassEffect()
	{
		// DWM composition needs Windows Vista (major version 6) or later.
		if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6 && DwmIsCompositionEnabled())
		{
			panel2.BackColor = Color.FromArgb(254, 226, 226, 226);
			panel1.BackColor = Color.FromArgb(254, 240, 240, 240);
			glassMargins = default(GlassMargins);
			glassMargins.Left = 2;
			glassMargins.Right = 2;
			// At scaleFactor 1.5 this is Convert.ToInt32(79.5) + 2 = 82, since the half rounds to
			// the even 80.
			glassMargins.Top = Convert.ToInt32(53.0 * scaleFactor) + 2;
			glassMargins.Bottom = 2;
			DwmExtendFrameIntoClientArea(base.Handle, ref glassMargins);
			// Black client pixels inside the extended frame render as glass behind the transparent
			// header.
			BackColor = Color.Black;
		}
		else
		{
			BackColor = Color.Gray;
		}
	}

	private void ScaleForDpi()
	{
		scaleFactor = AppUtilities.GetDpiScale();
		// Children are pinned Top|Left while the form grows, then their anchors are restored.
		Button[] buttons = new Button[] { btnDownload, btnCancelDownload, btnUpdateNow };
		foreach (Button button in buttons)
		{
			button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		}
		panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		ResizeRedraw = true;
		// Limits are opened so the ClientSize change isn't clamped, then the width is locked at
		// the new size while the height stays free.
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);
		// Example: at scale 1.5 the 425 x 240 client area becomes 638 x 360, as 637.5 rounds to
		// the even 638.
		ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scaleFactor), Convert.ToInt32(ClientSize.Height * scaleFactor));
		MinimumSize = Size;
		MaximumSize = new Size(Size.Width, 10000);
		pbIconBottom.SizeMode = PictureBoxSizeMode.Zoom;
		ScaleControls(this);
		foreach (Button button in buttons)
		{
			button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		}
		panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		// At exactly 120 DPI the icon is moved 2 pixels right after scaling.
		if (AppUtilities.GetDpi() == 120)
		{
			pbIconBottom.Location = new Point(pbIconBottom.Location.X + 2, pbIconBottom.Location.Y);
		}
	}

	/// <summary>
	/// Recurses depth-first over parent-relative bounds; a control that throws keeps its bounds,
	/// and its children are still scaled.
	/// </summary>
	private void ScaleControls(Control parent)
	{
		foreach (Control item in parent.Controls)
		{
			try
			{
				item.Size = new Size(Convert.ToInt32(item.Width * scaleFactor), Convert.ToInt32(item.Height * scaleFactor));
				item.Location = new Point(Convert.ToInt32(item.Left * scaleFactor), Convert.ToInt32(item.Top * scaleFactor));
			}
			catch (Exception)
			{
			}
			if (item.Controls.Count > 0)
			{
				ScaleControls(item);
			}
		}
	}

	private void ApplyFonts()
	{
		label1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		llReleaseNotes.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		lblProgress.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	private void LocalizeControls(Control parent)
	{
		foreach (Control item in parent.Controls)
		{
			try
			{
				item.Text = Localizer.Translate(item.Text, string.Empty);
			}
			catch (Exception)
			{
			}
			if (item.Controls.Count > 0)
			{
				LocalizeControls(item);
			}
		}
	}

	/// <summary>
	/// Keeps the release-notes link for ShowUpdateAvailable.
	/// </summary>
	public void SetReleaseNotesUrl(string releaseNotesUrl)
	{
		// Null is stored as empty, so ShowUpdateAvailable's Length check never meets null and
		// simply hides the link.
		this.releaseNotesUrl = releaseNotesUrl ?? string.Empty;
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// Load fires only on the first show, so a form that was only hidden is not translated or
		// glazed again.
		if (Localizer.GetLanguage() != "English")
		{
			LocalizeControls(this);
		}
		ApplyGlassEffect();
	}

	/// <summary>
	/// The form is reused by the next check, so a close (the close box, or Close() after a failed
	/// download) only hides it.
	/// </summary>
	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		// Other reasons, such as application exit or Windows shutdown, are not cancelled and close
		// the form for real.
		if (e.CloseReason == CloseReason.UserClosing)
		{
			e.Cancel = true;
			Hide();
		}
		base.OnFormClosing(e);
	}

	/// <summary>
	/// Keeps the text naming the new and the running version for ShowUpdateAvailable.
	/// </summary>
	public void SetVersions(Version newVersion, Version currentVersion)
	{
		// Built at call time in the current language; a null version formats as an empty string.
		// Example: versions 2.1 and 2.0 fill {0} and {1} as 2.1 and 2.0.
		versionText = string.Format(Localizer.Translate("Version {0} is now available. You have version {1}. Would you like to download it now?", string.Empty), newVersion, currentVersion);
	}

	/// <summary>
	/// The download's progress, 0 to 100.
	/// </summary>
	public void SetProgress(int percent)
	{
		// ProgressBar.Value throws outside its default 0 to 100 range, so the value is clamped:
		// 105 shows 100, -3 shows 0.
		progressBar1.Value = Math.Max(0, Math.Min(100, percent));
	}

	/// <summary>
	/// Downloading: the progress and Cancel replace Download.
	/// </summary>
	public void ShowDownloading()
	{
		// Update Now is hidden too, and the progress text is cleared so sizes from an earlier
		// download don't linger until SetProgressText is called.
		btnDownload.Visible = false;
		btnUpdateNow.Visible = false;
		progressBar1.Value = 0;
		progressBar1.Visible = true;
		lblProgress.Text = string.Empty;
		lblProgress.Visible = true;
		btnCancelDownload.Visible = true;
	}

	/// <summary>
	/// The download is verified: Update Now replaces the progress and Cancel.
	/// </summary>
	public void ShowReadyToInstall()
	{
		btnCancelDownload.Visible = false;
		// The bar is forced to 100 even if the last SetProgress reported less.
		progressBar1.Value = 100;
		lblProgress.Text = Localizer.Translate("The update has been downloaded and is ready to install.", string.Empty);
		btnUpdateNow.Visible = true;
		// Focus goes to Update Now because this form has no AcceptButton for Enter to reach.
		btnUpdateNow.Select();
	}

	/// <summary>
	/// The first state, before a download or after one is cancelled: the versions, the release
	/// notes link when there is one, and Download.
	/// </summary>
	public void ShowUpdateAvailable()
	{
		label1.Text = versionText;
		llReleaseNotes.Visible = releaseNotesUrl.Length > 0;
		progressBar1.Value = 0;
		progressBar1.Visible = false;
		lblProgress.Visible = false;
		btnCancelDownload.Visible = false;
		btnUpdateNow.Visible = false;
		btnDownload.Visible = true;
		// Download is enabled in every call, so a button disabled during an earlier attempt is
		// usable again.
		btnDownload.Enabled = true;
	}

	/// <summary>
	/// The downloaded and total size, on two lines.
	/// </summary>
	public void SetProgressText(string progressText)
	{
		// The label is 30 pixels tall at scale 1, room for the two lines.
		lblProgress.Text = progressText;
	}

	private void llReleaseNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		try
		{
			// Any failure to open the link is swallowed; the dialog stays as it is and shows no
			// message.
			AppUtilities.OpenUrl(releaseNotesUrl);
		}
		catch (Exception)
		{
		}
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		// Runs on every repaint. The font only measures the caption for vertical centring, and the
		// path is built at 15 pixels times scaleFactor. At scale 1 the caption starts at x = 18 +
		// 70 + 1 = 89.
		string caption = Localizer.Translate("Software Update", string.Empty);
		Font font = FontFactory.CreateFont("Lucida Sans Unicode", Convert.ToInt32(10.0 * scaleFactor), FontStyle.Regular, GraphicsUnit.Pixel, 0);
		int x = pbIconBottom.Location.X + pbIconBottom.Width + 1;
		int y = (pictureBox1.Height - (int)e.Graphics.MeasureString(caption, font, pictureBox1.Width).Height) / 2;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		GraphicsPath graphicsPath = new GraphicsPath();
		SolidBrush brush = new SolidBrush(Color.White);
		graphicsPath.AddString(caption, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(15.0 * scaleFactor), new Point(x, y), StringFormat.GenericDefault);
		e.Graphics.FillPath(brush, graphicsPath);
		graphicsPath.Dispose();
		brush.Dispose();
		font.Dispose();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the layout at 96-DPI sizes: a 53-pixel header, then panel2 from y 53 with the
	/// message, link, progress bar and progress label stacked at x 94, then panel1 with the buttons
	/// at the bottom. No AcceptButton or CancelButton is set, so Enter and Escape are tied to no
	/// button.
	/// </summary>
	public void InitializeComponent()
	{
		btnDownload = new Button();
		btnCancelDownload = new Button();
		btnUpdateNow = new Button();
		panel1 = new Panel();
		panel2 = new Panel();
		label1 = new Label();
		llReleaseNotes = new LinkLabel();
		progressBar1 = new ProgressBar();
		lblProgress = new Label();
		pbIconBottom = new PictureBox();
		pictureBox1 = new PictureBox();
		panel1.SuspendLayout();
		panel2.SuspendLayout();
		((ISupportInitialize)pbIconBottom).BeginInit();
		((ISupportInitialize)pictureBox1).BeginInit();
		SuspendLayout();
		// The three buttons share one place; each state shows one of them.
		btnDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnDownload.Location = new Point(329, 10);
		btnDownload.Name = "btnDownload";
		btnDownload.Size = new Size(90, 23);
		btnDownload.TabIndex = 1;
		btnDownload.Text = "Download";
		btnDownload.UseVisualStyleBackColor = true;
		btnCancelDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancelDownload.Location = new Point(329, 10);
		btnCancelDownload.Name = "btnCancelDownload";
		btnCancelDownload.Size = new Size(90, 23);
		btnCancelDownload.TabIndex = 2;
		btnCancelDownload.Text = "Cancel";
		btnCancelDownload.UseVisualStyleBackColor = true;
		btnCancelDownload.Visible = false;
		btnUpdateNow.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnUpdateNow.Location = new Point(329, 10);
		btnUpdateNow.Name = "btnUpdateNow";
		btnUpdateNow.Size = new Size(90, 23);
		btnUpdateNow.TabIndex = 3;
		btnUpdateNow.Text = "Update Now";
		btnUpdateNow.UseVisualStyleBackColor = true;
		btnUpdateNow.Visible = false;
		panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel1.BackColor = Color.FromArgb(240, 240, 240);
		panel1.Controls.Add(btnDownload);
		panel1.Controls.Add(btnCancelDownload);
		panel1.Controls.Add(btnUpdateNow);
		panel1.Location = new Point(-3, 196);
		panel1.Name = "panel1";
		panel1.Size = new Size(457, 49);
		panel1.TabIndex = 0;
		panel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel2.BackColor = Color.FromArgb(226, 226, 226);
		panel2.Controls.Add(label1);
		panel2.Controls.Add(llReleaseNotes);
		panel2.Controls.Add(progressBar1);
		panel2.Controls.Add(lblProgress);
		panel2.Controls.Add(pbIconBottom);
		panel2.Location = new Point(-3, 53);
		panel2.Name = "panel2";
		panel2.Size = new Size(457, 166);
		panel2.TabIndex = 0;
		label1.Location = new Point(94, 20);
		label1.Name = "label1";
		label1.Size = new Size(314, 46);
		label1.TabIndex = 0;
		llReleaseNotes.Location = new Point(94, 68);
		llReleaseNotes.Name = "llReleaseNotes";
		llReleaseNotes.Size = new Size(314, 18);
		llReleaseNotes.TabIndex = 0;
		llReleaseNotes.TabStop = true;
		llReleaseNotes.Text = "View the release notes";
		llReleaseNotes.LinkClicked += new LinkLabelLinkClickedEventHandler(llReleaseNotes_LinkClicked);
		progressBar1.Location = new Point(94, 94);
		progressBar1.Name = "progressBar1";
		progressBar1.Size = new Size(314, 16);
		progressBar1.TabIndex = 0;
		progressBar1.Visible = false;
		lblProgress.Location = new Point(94, 114);
		lblProgress.Name = "lblProgress";
		lblProgress.Size = new Size(314, 30);
		lblProgress.TabIndex = 0;
		lblProgress.Visible = false;
		pbIconBottom.Image = AppResources.IconAlt();
		pbIconBottom.Location = new Point(18, 1);
		pbIconBottom.Name = "pbIconBottom";
		pbIconBottom.Size = new Size(70, 24);
		pbIconBottom.TabIndex = 0;
		pbIconBottom.TabStop = false;
		pictureBox1.BackColor = Color.Transparent;
		pictureBox1.BackgroundImage = AppResources.ToolbarAlt();
		pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
		pictureBox1.Location = new Point(0, 1);
		pictureBox1.Name = "pictureBox1";
		pictureBox1.Size = new Size(425, 53);
		pictureBox1.TabIndex = 100;
		pictureBox1.TabStop = false;
		pictureBox1.Paint += new PaintEventHandler(pictureBox1_Paint);
		BackColor = SystemColors.ControlLightLight;
		base.ClientSize = new Size(425, 240);
		base.Controls.Add(pictureBox1);
		base.Controls.Add(panel1);
		base.Controls.Add(panel2);
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CfrmUpdate";
		base.ShowIcon = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		Text = "VPN Client";
		base.TopMost = true;
		panel1.ResumeLayout(false);
		panel2.ResumeLayout(false);
		panel2.PerformLayout();
		((ISupportInitialize)pbIconBottom).EndInit();
		((ISupportInitialize)pictureBox1).EndInit();
		ResumeLayout(false);
	}
}
