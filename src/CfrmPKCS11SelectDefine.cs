/*
 * Runs OpenVPN to list the certificates a PKCS#11 provider offers, shows each by subject in a
 * drop-down, and copies the chosen one's serialized id into the id box. certificateIds runs
 * parallel to the drop-down's items: ListCertificates clears and fills both together, and the
 * selection handler indexes one by the other. The constructor builds and scales the layout. OnLoad
 * then localizes, extends the glass header by the scaled header height, and focuses the id box.
 * The header caption is painted by hand beside the icon, using the same scale factor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// Picks the PKCS#11 certificate a connection uses. Call ListCertificates with the provider library
/// before showing it; choosing a certificate fills tbPKCS11DefineCert with its serialized id, which
/// can also be typed or pasted. The id is read from tbPKCS11DefineCert after OK.
/// </summary>
public sealed class CfrmPKCS11SelectDefine : Form
{
	public struct GlassMargins
	{
		public int Left;

		public int Right;

		public int Top;

		public int Bottom;
	}

	private GlassMargins glassMargins;

	private IContainer components;

	public Button btnOK;

	public Button btnCancel;

	public Panel panel1;

	public Panel panel2;

	public ComboBox cbPKCS11SelectCert;

	public TextBox tbPKCS11DefineCert;

	public Label label2;

	public Label label3;

	public Label label1;

	public PictureBox pbIconBottom;

	public PictureBox pictureBox1;

	/// <summary>
	/// Stays 1.0 unless ScaleForDpi replaces it; the glass margin, the caption font and the caption
	/// size all multiply by it.
	/// </summary>
	private double scaleFactor = 1.0;

	/// <summary>
	/// The serialized ids, in the order of the certificates in cbPKCS11SelectCert.
	/// </summary>
	private List<string> certificateIds = new List<string>();

	/// <summary>
	/// With PreserveSig = false, a failing HRESULT is raised as an exception, and
	/// DwmIsCompositionEnabled's out BOOL becomes its return value.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins margins);

	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	public CfrmPKCS11SelectDefine()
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
			// The glass reaches just past the 53-pixel header at the current scale: at 1.25, 66.25
			// rounds to 66, plus 2 gives 68.
			glassMargins.Top = Convert.ToInt32(53.0 * scaleFactor) + 2;
			glassMargins.Bottom = 2;
			DwmExtendFrameIntoClientArea(base.Handle, ref glassMargins);
			// Inside the extended frame, black client pixels are drawn as glass, so the header
			// shows the frame through it.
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
		btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		ResizeRedraw = true;
		// The limits are loosened first so the new size isn't clamped, then reset so the width is
		// fixed and only the height may grow; at 1.25, 425x240 becomes 531x300.
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);
		ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scaleFactor), Convert.ToInt32(ClientSize.Height * scaleFactor));
		MinimumSize = Size;
		MaximumSize = new Size(Size.Width, 10000);
		pbIconBottom.SizeMode = PictureBoxSizeMode.Zoom;
		ScaleControls(this, scaleFactor);
		btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		if (AppUtilities.GetDpi() == 120)
		{
			pbIconBottom.Location = new Point(pbIconBottom.Location.X + 2, pbIconBottom.Location.Y);
		}
	}

	/// <summary>
	/// Scales each child's size and location, then descends into its children, so controls inside
	/// panel2 scale within their already scaled parent. If a control throws on a new size or
	/// location, it keeps its old values and its children are still visited.
	/// </summary>
	private void ScaleControls(Control parent, double scale)
	{
		foreach (Control item in parent.Controls)
		{
			try
			{
				item.Size = ScaleSize(item.Size.Width, item.Size.Height);
				item.Location = ScalePoint(item.Location.X, item.Location.Y);
			}
			catch (Exception)
			{
			}
			if (item.Controls.Count > 0)
			{
				ScaleControls(item, scale);
			}
		}
	}

	/// <summary>
	/// Convert.ToInt32 rounds halves to even, so 18 at 1.25 (22.5) becomes 22.
	/// </summary>
	private Point ScalePoint(int x, int y)
	{
		return new Point(Convert.ToInt32(x * scaleFactor), Convert.ToInt32(y * scaleFactor));
	}

	private Size ScaleSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * scaleFactor), Convert.ToInt32(height * scaleFactor));
	}

	private void ApplyFonts()
	{
		label1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		label2.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		label3.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		cbPKCS11SelectCert.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		tbPKCS11DefineCert.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	/// <summary>
	/// Translates each control's text, then its children's; a control that throws keeps its text.
	/// </summary>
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
	/// Names the provider and lists the certificates OpenVPN finds on its tokens
	/// (openvpn --show-pkcs11-ids), each by its subject. When OpenVPN can't be run or finds none,
	/// the list stays empty and the id is entered by hand.
	/// </summary>
	public void ListCertificates(string providerPath)
	{
		// Only the file name of the provider path appears in the prompt.
		label1.Text = string.Format(Localizer.Translate("Select the certificate to use from the PKCS#11 provider {0}, or enter its PKCS#11 id.", string.Empty), Path.GetFileName(providerPath));
		cbPKCS11SelectCert.Items.Clear();
		certificateIds.Clear();
		string output;
		try
		{
			// The provider path is quoted so that a path with spaces stays one argument.
			ProcessStartInfo startInfo = new ProcessStartInfo("openvpn", "--show-pkcs11-ids \"" + providerPath + "\"");
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardOutput = true;
			using (Process process = Process.Start(startInfo))
			{
				// Input is closed so a token asking for its PIN on the console can't hold the
				// prompt open.
				process.StandardInput.Close();
				// Output is read asynchronously before waiting, so the child can't block on a full
				// pipe while this thread waits for it to exit.
				Task<string> reading = process.StandardOutput.ReadToEndAsync();
				// After 15 seconds the process is killed, and Result holds whatever was written
				// before the pipe closed.
				if (!process.WaitForExit(15000))
				{
					process.Kill();
				}
				output = reading.Result;
			}
		}
		catch (Exception)
		{
			return;
		}
		// Each certificate is listed as "DN: <subject>", "Serial: <number>", "Serialized id: <id>".
		string subject = string.Empty;
		// Empty lines, including the gaps between CR and LF, are dropped.
		foreach (string line in output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			// Group 1 is the label and group 2 the value without surrounding spaces, so "
			// Serialized id: abc  " gives "Serialized id" and "abc".
			Match match = Regex.Match(line, "^\\s*(DN|Serialized id):\\s*(.*?)\\s*$");
			if (!match.Success)
			{
				continue;
			}
			if (match.Groups[1].Value == "DN")
			{
				subject = match.Groups[2].Value;
			}
			else
			{
				// A subject is used only for the next id and is then cleared; an id with no
				// subject before it is shown by its own text.
				certificateIds.Add(match.Groups[2].Value);
				cbPKCS11SelectCert.Items.Add(subject.Length > 0 ? subject : match.Groups[2].Value);
				subject = string.Empty;
			}
		}
		if (cbPKCS11SelectCert.Items.Count > 0)
		{
			// Setting the index raises SelectedIndexChanged, which replaces the id box's text with
			// the first certificate's id.
			cbPKCS11SelectCert.SelectedIndex = 0;
		}
	}

	private void cbPKCS11SelectCert_SelectedIndexChanged(object sender, EventArgs e)
	{
		// The index is -1 when nothing is chosen, for instance after the list is cleared; the box
		// is then left as it is, and certificateIds is never indexed with -1.
		if (cbPKCS11SelectCert.SelectedIndex >= 0)
		{
			tbPKCS11DefineCert.Text = certificateIds[cbPKCS11SelectCert.SelectedIndex];
		}
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		if (Localizer.GetLanguage() != "English")
		{
			LocalizeControls(this);
		}
		ApplyGlassEffect();
		// Focus starts in the id box, so a pasted or typed id goes there at once.
		tbPKCS11DefineCert.Select();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		string caption = Localizer.Translate("Select Certificate", string.Empty);
		Font font = FontFactory.CreateFont("Lucida Sans Unicode", Convert.ToInt32(10.0 * scaleFactor), FontStyle.Regular, GraphicsUnit.Pixel, 0);
		// The caption starts one pixel right of the icon, whose position is already scaled, so it
		// keeps its place at any DPI.
		int x = pbIconBottom.Location.X + pbIconBottom.Width + 1;
		// Centers the measured height in the header: a 53-pixel header and a 13-pixel measurement
		// give (53 - 13) / 2 = 20.
		int y = (pictureBox1.Height - (int)e.Graphics.MeasureString(caption, font, pictureBox1.Width).Height) / 2;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		GraphicsPath graphicsPath = new GraphicsPath();
		SolidBrush brush = new SolidBrush(Color.White);
		// The text is added as an outline path at 15 scaled pixels in style 0 (regular), then
		// filled white with high-quality smoothing.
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

	public void InitializeComponent()
	{
		btnOK = new Button();
		btnCancel = new Button();
		panel1 = new Panel();
		panel2 = new Panel();
		label2 = new Label();
		cbPKCS11SelectCert = new ComboBox();
		label3 = new Label();
		tbPKCS11DefineCert = new TextBox();
		label1 = new Label();
		pbIconBottom = new PictureBox();
		pictureBox1 = new PictureBox();
		panel1.SuspendLayout();
		panel2.SuspendLayout();
		((ISupportInitialize)pbIconBottom).BeginInit();
		((ISupportInitialize)pictureBox1).BeginInit();
		SuspendLayout();
		btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnOK.Location = new Point(263, 10);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "OK";
		btnOK.UseVisualStyleBackColor = true;
		btnOK.Click += new EventHandler(btnOK_Click);
		btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(344, 10);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 4;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new EventHandler(btnCancel_Click);
		panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel1.BackColor = Color.FromArgb(240, 240, 240);
		panel1.Controls.Add(btnOK);
		panel1.Controls.Add(btnCancel);
		panel1.Location = new Point(-3, 196);
		panel1.Name = "panel1";
		panel1.Size = new Size(457, 49);
		panel1.TabIndex = 0;
		panel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel2.BackColor = Color.FromArgb(226, 226, 226);
		panel2.Controls.Add(label2);
		panel2.Controls.Add(cbPKCS11SelectCert);
		panel2.Controls.Add(label3);
		panel2.Controls.Add(tbPKCS11DefineCert);
		panel2.Controls.Add(label1);
		panel2.Controls.Add(pbIconBottom);
		panel2.Location = new Point(-3, 53);
		panel2.Name = "panel2";
		panel2.Size = new Size(457, 166);
		panel2.TabIndex = 0;
		label2.Location = new Point(14, 70);
		label2.Name = "label2";
		label2.Size = new Size(110, 23);
		label2.TabIndex = 0;
		label2.Text = "Certificate:";
		label2.TextAlign = ContentAlignment.MiddleRight;
		cbPKCS11SelectCert.DropDownStyle = ComboBoxStyle.DropDownList;
		cbPKCS11SelectCert.Location = new Point(129, 70);
		cbPKCS11SelectCert.Name = "cbPKCS11SelectCert";
		cbPKCS11SelectCert.Size = new Size(278, 24);
		cbPKCS11SelectCert.TabIndex = 1;
		cbPKCS11SelectCert.SelectedIndexChanged += new EventHandler(cbPKCS11SelectCert_SelectedIndexChanged);
		label3.Location = new Point(14, 100);
		label3.Name = "label3";
		label3.Size = new Size(110, 23);
		label3.TabIndex = 0;
		label3.Text = "PKCS#11 ID:";
		label3.TextAlign = ContentAlignment.MiddleRight;
		tbPKCS11DefineCert.Location = new Point(129, 100);
		tbPKCS11DefineCert.Name = "tbPKCS11DefineCert";
		tbPKCS11DefineCert.Size = new Size(278, 24);
		tbPKCS11DefineCert.TabIndex = 2;
		label1.Location = new Point(94, 20);
		label1.Name = "label1";
		label1.Size = new Size(314, 46);
		label1.TabIndex = 0;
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
		base.AcceptButton = btnOK;
		BackColor = SystemColors.ControlLightLight;
		base.CancelButton = btnCancel;
		base.ClientSize = new Size(425, 240);
		base.Controls.Add(pictureBox1);
		base.Controls.Add(panel1);
		base.Controls.Add(panel2);
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CfrmPKCS11SelectDefine";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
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
