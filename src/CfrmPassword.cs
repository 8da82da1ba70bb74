/*
 * A modal prompt for a connection password, with an optional "remember" checkbox. The constructor
 * builds the controls and sets their fonts. When the display is DPI-scaled, it also multiplies the
 * form and every nested control's size and position by one scale factor. On load the form
 * translates control text, extends the glass frame over the header banner using that same factor,
 * and focuses the password box. The caller fills in the message with ShowConnectionPrompt, and the
 * OK and Cancel handlers set DialogResult and close the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public sealed class CfrmPassword : Form
{
	public struct GlassMargins
	{
		public int Left;

		public int Right;

		public int Top;

		public int Bottom;
	}

	/// <summary>
	/// Filled in by ApplyGlassEffect and passed by reference to DwmExtendFrameIntoClientArea.
	/// </summary>
	private GlassMargins glassMargins;

	private IContainer components;

	public Button btnOK;

	public Button btnCancel;

	public Panel panel1;

	public Panel panel2;

	public TextBox tbPassword;

	public CheckBox ckbRemember;

	public Label label3;

	public Label label1;

	public PictureBox pbIconBottom;

	public PictureBox pictureBox1;

	/// <summary>
	/// Stays 1.0 unless ScaleForDpi runs; the glass margin and the banner painter both read it.
	/// </summary>
	private double scaleFactor = 1.0;

	/// <summary>
	/// PreserveSig = false turns a failing HRESULT into an exception rather than a return value.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins margins);

	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	public CfrmPassword()
	{
		InitializeComponent();
		ApplyFonts();
		// Scaling runs here, before OnLoad, so scaleFactor is already set when the glass margin
		// and banner text are computed.
		if (AppUtilities.IsDpiScaled())
		{
			ScaleForDpi();
		}
	}

	private void ApplyGlassEffect()
	{
		// DWM exists only on NT version 6 and later; elsewhere the form just gets a gray
		// background.
		if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
		{
			if (DwmIsCompositionEnabled())
			{
				// Black pixels in the extended frame area render as glass, so the form goes black
				// while the panels get their own opaque-looking colors.
				panel2.BackColor = Color.FromArgb(254, 226, 226, 226);
				panel1.BackColor = Color.FromArgb(254, 240, 240, 240);
				glassMargins = default(GlassMargins);
				glassMargins.Left = 2;
				glassMargins.Right = 2;
				// This covers the 53-pixel banner at the current scale, plus 2; e.g. at 1.25, 53 ×
				// 1.25 = 66.25 rounds to 66, giving 68.
				glassMargins.Top = Convert.ToInt32(53.0 * scaleFactor) + 2;
				glassMargins.Bottom = 2;
				DwmExtendFrameIntoClientArea(base.Handle, ref glassMargins);
				BackColor = Color.Black;
			}
			else
			{
				BackColor = Color.Gray;
			}
		}
		else
		{
			BackColor = Color.Gray;
		}
	}

	private void ScaleForDpi()
	{
		scaleFactor = AppUtilities.GetDpiScale();
		// Anchors are set to Top|Left so that resizing the form does not shift or stretch these
		// controls before ScaleControls places them; the bottom anchors are restored afterwards.
		btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left;
		ResizeRedraw = true;
		// The limits are loosened so the new ClientSize is not clamped; then the scaled size
		// becomes the minimum, with the width fixed and the height free up to 10000.
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);
		// E.g. 425×240 at 1.5 gives 637.5×360; Convert.ToInt32 rounds half to even, so the result
		// is 638×360.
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
	/// Recurses depth-first, so each child is scaled in its own parent's coordinates using
	/// scaleFactor. If one control fails, it keeps its old bounds, but its children are still
	/// visited.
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

	private Point ScalePoint(int x, int y)
	{
		// Rounding is half-to-even: 10 × 1.25 = 12.5 becomes 12.
		return new Point(Convert.ToInt32(x * scaleFactor), Convert.ToInt32(y * scaleFactor));
	}

	private Size ScaleSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * scaleFactor), Convert.ToInt32(height * scaleFactor));
	}

	private void ApplyFonts()
	{
		label3.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		ckbRemember.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		tbPassword.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		label1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// Text is translated first, then glass is applied, and the password box is focused last so
		// typing goes straight into it.
		LocalizeForm();
		ApplyGlassEffect();
		tbPassword.Select();
	}

	private void LocalizeForm()
	{
		// The designer text is already English, so the translation pass is skipped for English.
		if (Localizer.GetLanguage() != "English")
		{
			LocalizeControls(this);
		}
	}

	private void LocalizeControls(Control parent)
	{
		foreach (Control item in parent.Controls)
		{
			try
			{
				// If translation throws, the control keeps its original text.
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

	/// <summary>
	/// Formats the translated template with the connection name. Unless the PasswordSupport setting
	/// is true, the checkbox is disabled and unchecked, so the caller reads it as false.
	/// </summary>
	public void ShowConnectionPrompt(string connectionName)
	{
		label1.Text = string.Format(Localizer.Translate("The connection {0} requires a password.", string.Empty), connectionName);
		if (SettingsStore.GetBool("PasswordSupport"))
		{
			ckbRemember.Enabled = true;
			return;
		}
		ckbRemember.Enabled = false;
		ckbRemember.Checked = false;
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		// The title's height is measured with a 10×scale pixel font to centre it vertically; the
		// text is then drawn as a white path at a 15×scale em size, starting one pixel right of
		// the icon.
		Font font = FontFactory.CreateFont("Lucida Sans Unicode", Convert.ToInt32(10.0 * scaleFactor), FontStyle.Regular, GraphicsUnit.Pixel, 0);
		int x = pbIconBottom.Location.X + pbIconBottom.Width + 1;
		int y = (pictureBox1.Height - (int)e.Graphics.MeasureString(Localizer.Translate("Password Required", string.Empty), font, pictureBox1.Width).Height) / 2;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		GraphicsPath graphicsPath = new GraphicsPath();
		SolidBrush brush = new SolidBrush(Color.White);
		graphicsPath.AddString(Localizer.Translate("Password Required", string.Empty), FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(15.0 * scaleFactor), new Point(x, y), StringFormat.GenericDefault);
		e.Graphics.FillPath(brush, graphicsPath);
		// The path, brush and font are created for each paint and released here.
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
		btnOK = new System.Windows.Forms.Button();
		btnCancel = new System.Windows.Forms.Button();
		panel1 = new System.Windows.Forms.Panel();
		panel2 = new System.Windows.Forms.Panel();
		label3 = new System.Windows.Forms.Label();
		ckbRemember = new System.Windows.Forms.CheckBox();
		tbPassword = new System.Windows.Forms.TextBox();
		label1 = new System.Windows.Forms.Label();
		pbIconBottom = new System.Windows.Forms.PictureBox();
		pictureBox1 = new System.Windows.Forms.PictureBox();
		panel1.SuspendLayout();
		panel2.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)pbIconBottom).BeginInit();
		((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
		SuspendLayout();
		btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		btnOK.Location = new System.Drawing.Point(263, 10);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "OK";
		btnOK.UseVisualStyleBackColor = true;
		btnOK.Click += new System.EventHandler(btnOK_Click);
		btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(344, 10);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 4;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		panel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		panel1.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
		panel1.Controls.Add(btnOK);
		panel1.Controls.Add(btnCancel);
		panel1.Location = new System.Drawing.Point(-3, 196);
		panel1.Name = "panel1";
		panel1.Size = new System.Drawing.Size(457, 49);
		panel1.TabIndex = 0;
		panel2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		panel2.BackColor = System.Drawing.Color.FromArgb(226, 226, 226);
		panel2.Controls.Add(label3);
		panel2.Controls.Add(ckbRemember);
		panel2.Controls.Add(tbPassword);
		panel2.Controls.Add(label1);
		panel2.Controls.Add(pbIconBottom);
		panel2.Location = new System.Drawing.Point(-3, 53);
		panel2.Name = "panel2";
		panel2.Size = new System.Drawing.Size(457, 166);
		panel2.TabIndex = 0;
		label3.Location = new System.Drawing.Point(54, 65);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(100, 23);
		label3.TabIndex = 0;
		label3.Text = "Password:";
		label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		ckbRemember.FlatStyle = System.Windows.Forms.FlatStyle.System;
		ckbRemember.Location = new System.Drawing.Point(159, 92);
		ckbRemember.Name = "ckbRemember";
		ckbRemember.Size = new System.Drawing.Size(248, 24);
		ckbRemember.TabIndex = 2;
		ckbRemember.Text = "  Remember my credentials";
		ckbRemember.UseVisualStyleBackColor = false;
		tbPassword.Location = new System.Drawing.Point(159, 65);
		tbPassword.Name = "tbPassword";
		tbPassword.Size = new System.Drawing.Size(208, 24);
		tbPassword.TabIndex = 1;
		tbPassword.UseSystemPasswordChar = true;
		label1.Location = new System.Drawing.Point(94, 20);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(294, 46);
		label1.TabIndex = 0;
		label1.Text = "The connection {0} requires a password.";
		pbIconBottom.Image = AppResources.IconAlt();
		pbIconBottom.Location = new System.Drawing.Point(18, 1);
		pbIconBottom.Name = "pbIconBottom";
		pbIconBottom.Size = new System.Drawing.Size(70, 24);
		pbIconBottom.TabIndex = 0;
		pbIconBottom.TabStop = false;
		pictureBox1.BackColor = System.Drawing.Color.Transparent;
		pictureBox1.BackgroundImage = AppResources.ToolbarAlt();
		pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
		pictureBox1.Location = new System.Drawing.Point(0, 1);
		pictureBox1.Name = "pictureBox1";
		pictureBox1.Size = new System.Drawing.Size(425, 53);
		pictureBox1.TabIndex = 100;
		pictureBox1.TabStop = false;
		pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(pictureBox1_Paint);
		base.AcceptButton = btnOK;
		BackColor = System.Drawing.SystemColors.ControlLightLight;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(425, 240);
		base.Controls.Add(pictureBox1);
		base.Controls.Add(panel1);
		base.Controls.Add(panel2);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CfrmPassword";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Viscosity";
		base.TopMost = true;
		panel1.ResumeLayout(false);
		panel2.ResumeLayout(false);
		panel2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)pbIconBottom).EndInit();
		((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
		ResumeLayout(false);
	}
}
