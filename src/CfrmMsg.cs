/*
 * Shows a message dialog with a header image, a message label and a row of up to three buttons,
 * and sizes itself to fit the message. The constructor sets fonts, translates the control texts,
 * rescales every control on DPI-scaled displays and then extends the glass frame. Glass comes
 * after scaling because its top margin reads the scale factor. Callers choose a button layout with
 * one of the Show...Buttons methods and set the header text before showing the form. The header
 * paint handler draws that text and recomputes the form height on every repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public sealed class CfrmMsg : Form
{
	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref CfrmMsg.DwmMargins margins);

	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	/// <summary>
	/// Multiplier applied to designer coordinates. It stays 1.0 unless ScaleForDpi runs, so the
	/// scaling helpers return unchanged values on unscaled displays.
	/// </summary>
	private double scaleFactor = 1.0;

	private CfrmMsg.DwmMargins margins;

	private IContainer components;

	public struct DwmMargins
	{
		public int LeftWidth;

		public int RightWidth;

		public int TopHeight;

		public int BottomHeight;
	}

	public CfrmMsg()
	{
		this.InitializeComponent();
		this.ApplyFonts();
		this.Localize();
		if (AppUtilities.IsDpiScaled())
		{
			this.ScaleForDpi();
		}
		this.ApplyGlassFrame();
		// Starts with no checkbox row and an empty header string, so the first paint has something
		// to measure.
		this.SetDontDisplayEnabled(false);
		this.SetMessageText(string.Empty);
	}

	private void ApplyGlassFrame()
	{
		// Glass is attempted only on NT version 6 or later with composition on; otherwise the
		// background is plain gray.
		if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
		{
			if (CfrmMsg.DwmIsCompositionEnabled())
			{
				// Near-opaque panel colors over a black form background let only the extended
				// frame area render as glass.
				this.panel2.BackColor = Color.FromArgb(254, 226, 226, 226);
				this.panel1.BackColor = Color.FromArgb(254, 240, 240, 240);
				this.margins = default(CfrmMsg.DwmMargins);
				this.margins.LeftWidth = 2;
				this.margins.RightWidth = 2;
				// Covers the 53-pixel header scaled to the display, plus the 2-pixel border; at
				// scale 1.25 this is 66 + 2 = 68.
				this.margins.TopHeight = Convert.ToInt32(53.0 * this.scaleFactor) + 2;
				this.margins.BottomHeight = 2;
				CfrmMsg.DwmExtendFrameIntoClientArea(base.Handle, ref this.margins);
				this.BackColor = Color.Black;
			}
			else
			{
				this.BackColor = Color.Gray;
			}
		}
		else
		{
			this.BackColor = Color.Gray;
		}
	}

	private void ScaleForDpi()
	{
		this.scaleFactor = AppUtilities.GetDpiScale();
		// Top-left anchors keep these controls from shifting while the client area grows, before
		// ScaleControls multiplies their own positions. Bottom and right anchors are restored
		// afterwards.
		this.btnCancel.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
		this.btnOK.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
		this.btnAppend.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
		this.panel2.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
		this.panel1.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
		base.ResizeRedraw = true;
		base.ClientSize = new Size(Convert.ToInt32(base.ClientSize.Width * this.scaleFactor), Convert.ToInt32(base.ClientSize.Height * this.scaleFactor));
		this.pbIconBottom.SizeMode = PictureBoxSizeMode.Zoom;
		this.ScaleControls(this, this.scaleFactor);
		this.btnCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.btnOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.btnAppend.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.panel2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.panel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		// At 120 and 144 DPI the scaled icon is nudged one pixel to the right.
		if (AppUtilities.GetDpi() == 120)
		{
			this.pbIconBottom.Location = new Point(this.pbIconBottom.Location.X + 1, this.pbIconBottom.Location.Y);
		}
		if (AppUtilities.GetDpi() == 144)
		{
			this.pbIconBottom.Location = new Point(this.pbIconBottom.Location.X + 1, this.pbIconBottom.Location.Y);
		}
	}

	/// <summary>
	/// Recursively scales the size and location of every descendant control. An exception on one
	/// control is swallowed, so the rest are still scaled.
	/// </summary>
	private void ScaleControls(Control parent, double factor)
	{
		foreach (Control control in parent.Controls)
		{
			try
			{
				control.Size = this.ScaleSize(control.Size.Width, control.Size.Height);
				control.Location = this.ScalePoint(control.Location.X, control.Location.Y);
			}
			catch (Exception)
			{
			}
			if (control.Controls.Count > 0)
			{
				this.ScaleControls(control, factor);
			}
		}
	}

	/// <summary>
	/// Convert.ToInt32 rounds halves to even; for example 75 * 1.25 = 93.75 becomes 94.
	/// </summary>
	private Point ScalePoint(int x, int y)
	{
		return new Point(Convert.ToInt32(x * this.scaleFactor), Convert.ToInt32(y * this.scaleFactor));
	}

	private Size ScaleSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * this.scaleFactor), Convert.ToInt32(height * this.scaleFactor));
	}

	private void ApplyFonts()
	{
		this.lbMsg.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.dontDisplayAgain.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	private void Localize()
	{
		// For English the designer texts are kept as they are.
		if (Localizer.GetLanguage() != "English")
		{
			this.LocalizeControls(this);
		}
	}

	private void LocalizeControls(Control parent)
	{
		foreach (Control control in parent.Controls)
		{
			try
			{
				// The control's current text is the lookup key, with an empty fallback; if
				// translation throws, the text stays unchanged.
				control.Text = Localizer.Translate(control.Text, string.Empty);
			}
			catch (Exception)
			{
			}
			if (control.Controls.Count > 0)
			{
				this.LocalizeControls(control);
			}
		}
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		// KeyPreview is on, so Ctrl+C copies the label text even when a button has focus.
		if (e.KeyCode == Keys.C && e.Modifiers == Keys.Control)
		{
			Clipboard.SetText(this.lbMsg.Text);
		}
		base.OnKeyDown(e);
	}

	public void ShowYesNoButtons()
	{
		this.btnCancel.Visible = true;
		this.btnCancel.Enabled = true;
		this.btnCancel.Text = Localizer.Translate("NOBUTTON", "No");
		this.btnOK.Text = Localizer.Translate("YESBUTTON", "Yes");
		base.CancelButton = this.btnCancel;
	}

	/// <summary>
	/// Turns on the checkbox flag, so the paint handler places the checkbox below the message and
	/// adds 25 pixels. The widened Cancel button becomes the Enter action and Escape maps to OK.
	/// </summary>
	public void ShowAutoConnectButtons()
	{
		this.SetDontDisplayEnabled(true);
		this.dontDisplayAgain.Enabled = true;
		this.dontDisplayAgain.Visible = true;
		this.btnCancel.Visible = true;
		this.btnCancel.Enabled = true;
		this.btnCancel.Text = Localizer.Translate("REACHABLEALERTAUTOBUTTON", "Automatically Connect");
		this.btnCancel.Location = this.ScalePoint(138, 10);
		this.btnCancel.Size = this.ScaleSize(200, 23);
		this.btnOK.Text = Localizer.Translate("OKBUTTON", "OK");
		base.CancelButton = this.btnOK;
		base.AcceptButton = this.btnCancel;
	}

	/// <summary>
	/// The Append button is relabelled and moved to a scaled 94,10 with width 120. The quit flag
	/// changes OK's label to Quit, and Escape triggers OK.
	/// </summary>
	public void ShowPurchaseButtons(bool quit)
	{
		this.btnCancel.Visible = true;
		this.btnCancel.Enabled = true;
		this.btnAppend.Visible = true;
		this.btnAppend.Enabled = true;
		this.btnAppend.Location = this.ScalePoint(94, 10);
		this.btnAppend.Size = this.ScaleSize(120, 23);
		this.btnAppend.Text = Localizer.Translate("ENTERLICENSEBUTTON", "Enter License");
		this.btnCancel.Text = Localizer.Translate("PURCHASEBUTTON", "Purchase");
		bool flag = quit;
		if (flag)
		{
			this.btnOK.Text = Localizer.Translate("QUITBUTTON", "Quit");
		}
		else
		{
			this.btnOK.Text = Localizer.Translate("OKBUTTON", "OK");
		}
		base.CancelButton = this.btnOK;
	}

	public void ShowIgnoreOverwriteButtons()
	{
		this.btnCancel.Visible = true;
		this.btnCancel.Enabled = true;
		this.btnAppend.Visible = true;
		this.btnAppend.Enabled = true;
		this.btnCancel.Text = Localizer.Translate("IGNOREBUTTON", "Ignore");
		this.btnOK.Text = Localizer.Translate("OVERWRITEBUTTON", "Overwrite");
		this.btnAppend.Text = Localizer.Translate("APPENDBUTTON", "Append");
		base.CancelButton = this.btnCancel;
	}

	public void ShowCancelDeleteButtons()
	{
		this.btnCancel.Visible = true;
		this.btnCancel.Enabled = true;
		// The English words themselves serve as lookup keys here, with empty fallbacks.
		this.btnCancel.Text = Localizer.Translate("Cancel", string.Empty);
		this.btnOK.Text = Localizer.Translate("Delete", string.Empty);
		base.CancelButton = this.btnCancel;
	}

	/// <summary>
	/// Results by button: OK gives OK, Cancel gives Cancel, and Append gives No.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.OK;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.Cancel;
	}

	private void btnAppend_Click(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.No;
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		// Starts at 14 scaled pixels and shrinks one pixel at a time until the measured text width
		// fits the header width minus 89. A 425-wide header leaves 336 pixels.
		int fontSize = Convert.ToInt32(14.0 * this.scaleFactor);
		Font font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
		while ((int)e.Graphics.MeasureString(this.GetMessageText(), font, this.pictureBox1.Width).Width - (this.pictureBox1.Width - 89) > 0)
		{
			fontSize--;
			font.Dispose();
			font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
		}
		int textHeight = (int)e.Graphics.MeasureString(this.GetMessageText(), font, this.pictureBox1.Width).Height;
		font.Dispose();
		// Places the text just right of the icon and centres it vertically in the header.
		int textX = this.pbIconBottom.Location.X + this.pbIconBottom.Width + 1;
		int textY = (this.pictureBox1.Height - textHeight) / 2;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		// The text is added to a path and filled white with high-quality smoothing.
		GraphicsPath graphicsPath = new GraphicsPath();
		SolidBrush brush = new SolidBrush(Color.White);
		graphicsPath.AddString(this.GetMessageText(), FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, fontSize, new Point(textX, textY), StringFormat.GenericDefault);
		e.Graphics.FillPath(brush, graphicsPath);
		graphicsPath.Dispose();
		brush.Dispose();
		// Fits the label height to its wrapped text. The form height is that plus 167 scaled
		// pixels, plus 25 when the checkbox row is shown.
		Graphics graphics = this.lbMsg.CreateGraphics();
		this.lbMsg.Height = (int)graphics.MeasureString(this.lbMsg.Text, this.lbMsg.Font, this.lbMsg.Width).Height;
		graphics.Dispose();
		int formHeight = this.lbMsg.Height + Convert.ToInt32(167.0 * this.scaleFactor);
		if (this.IsDontDisplayEnabled())
		{
			// Places the checkbox 10 pixels below the label's bottom edge.
			this.dontDisplayAgain.Location = new Point(Convert.ToInt32(96.0 * this.scaleFactor), this.lbMsg.Height + this.lbMsg.Location.Y + 10);
			formHeight += 25;
		}
		base.Height = formHeight;
	}

	private void CfrmMsg_Shown(object sender, EventArgs e)
	{
		// Sets topmost again once the form is first shown.
		TopMost = true;
	}

	public bool IsDontDisplayEnabled()
	{
		return this.dontDisplayEnabled;
	}

	public void SetDontDisplayEnabled(bool enabled)
	{
		this.dontDisplayEnabled = enabled;
	}

	public string GetMessageText()
	{
		return this.messageText;
	}

	public void SetMessageText(string text)
	{
		this.messageText = text;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.btnOK = new Button();
		this.btnCancel = new Button();
		this.btnAppend = new Button();
		this.lbMsg = new Label();
		this.panel1 = new Panel();
		this.panel2 = new Panel();
		this.pbIconBottom = new PictureBox();
		this.dontDisplayAgain = new CheckBox();
		this.pictureBox1 = new PictureBox();
		this.panel1.SuspendLayout();
		this.panel2.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.pbIconBottom).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
		base.SuspendLayout();
		this.btnOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.btnOK.DialogResult = DialogResult.Cancel;
		this.btnOK.Location = new Point(344, 10);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new Size(75, 23);
		this.btnOK.TabIndex = 2;
		this.btnOK.Text = "OK";
		this.btnOK.UseVisualStyleBackColor = true;
		this.btnOK.Click += this.btnOK_Click;
		this.btnCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Enabled = false;
		this.btnCancel.Location = new Point(263, 10);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 3;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = true;
		this.btnCancel.Visible = false;
		this.btnCancel.Click += this.btnCancel_Click;
		this.btnAppend.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.btnAppend.Enabled = false;
		this.btnAppend.Location = new Point(182, 10);
		this.btnAppend.Name = "btnAppend";
		this.btnAppend.Size = new Size(75, 23);
		this.btnAppend.TabIndex = 0;
		this.btnAppend.Text = "Append";
		this.btnAppend.UseVisualStyleBackColor = true;
		this.btnAppend.Visible = false;
		this.btnAppend.Click += this.btnAppend_Click;
		this.lbMsg.Location = new Point(94, 20);
		this.lbMsg.Name = "lbMsg";
		this.lbMsg.Size = new Size(310, 200);
		this.lbMsg.TabIndex = 4;
		this.panel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.panel1.BackColor = Color.FromArgb(240, 240, 240);
		this.panel1.Controls.Add(this.btnOK);
		this.panel1.Controls.Add(this.btnCancel);
		this.panel1.Controls.Add(this.btnAppend);
		this.panel1.Location = new Point(0, 196);
		this.panel1.Name = "panel1";
		this.panel1.Size = new Size(457, 49);
		this.panel1.TabIndex = 5;
		this.panel2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this.panel2.BackColor = Color.FromArgb(226, 226, 226);
		this.panel2.Controls.Add(this.pbIconBottom);
		this.panel2.Controls.Add(this.lbMsg);
		this.panel2.Controls.Add(this.dontDisplayAgain);
		this.panel2.Location = new Point(0, 53);
		this.panel2.Name = "panel2";
		this.panel2.Size = new Size(457, 166);
		this.panel2.TabIndex = 5;
		this.pbIconBottom.Image = AppResources.IconAlt();
		this.pbIconBottom.Location = new Point(15, 1);
		this.pbIconBottom.Name = "pbIconBottom";
		this.pbIconBottom.Size = new Size(70, 24);
		this.pbIconBottom.TabIndex = 0;
		this.pbIconBottom.TabStop = false;
		this.dontDisplayAgain.Enabled = false;
		this.dontDisplayAgain.FlatStyle = FlatStyle.System;
		this.dontDisplayAgain.Location = new Point(94, 43);
		this.dontDisplayAgain.Name = "dontDisplayAgain";
		this.dontDisplayAgain.Size = new Size(600, 24);
		this.dontDisplayAgain.TabIndex = 23;
		this.dontDisplayAgain.Text = "Do not show this message again";
		this.dontDisplayAgain.UseVisualStyleBackColor = true;
		this.dontDisplayAgain.Visible = false;
		this.pictureBox1.BackColor = Color.Transparent;
		this.pictureBox1.BackgroundImage = AppResources.ToolbarAlt();
		this.pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
		this.pictureBox1.Location = new Point(0, 1);
		this.pictureBox1.Name = "pictureBox1";
		this.pictureBox1.Size = new Size(425, 53);
		this.pictureBox1.TabIndex = 2;
		this.pictureBox1.TabStop = false;
		this.pictureBox1.Paint += this.pictureBox1_Paint;
		base.AcceptButton = this.btnOK;
		this.BackColor = SystemColors.ControlLightLight;
		base.CancelButton = this.btnOK;
		base.ClientSize = new Size(425, 240);
		base.Controls.Add(this.pictureBox1);
		base.Controls.Add(this.panel1);
		base.Controls.Add(this.panel2);
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		base.KeyPreview = true;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CfrmMsg";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Viscosity";
		base.TopMost = true;
		this.Shown += this.CfrmMsg_Shown;
		this.panel1.ResumeLayout(false);
		this.panel2.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.pbIconBottom).EndInit();
		((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
		base.ResumeLayout(false);
	}

	public Button btnOK;

	public Button btnCancel;

	public Button btnAppend;

	public Label lbMsg;

	public Panel panel1;

	public Panel panel2;

	public PictureBox pictureBox1;

	public PictureBox pbIconBottom;

	public CheckBox dontDisplayAgain;

	/// <summary>
	/// Set through SetDontDisplayEnabled and read by the paint handler to decide on the checkbox
	/// row.
	/// </summary>
	private bool dontDisplayEnabled;

	/// <summary>
	/// Header text drawn by the paint handler, separate from the label's body text.
	/// </summary>
	private string messageText;
}
