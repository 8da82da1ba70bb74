/*
 * Builds a small always-on-top dialog with a masked text box. When the display is DPI-scaled, the
 * dialog is scaled once at construction. On load it translates its texts, extends the glass frame
 * over the header and puts the caret in the text box. ShowPrompt can still grow the label and the
 * form downward after scaling, because ScaleForDpi leaves the maximum height at 10000. The header
 * caption is drawn by pictureBox1_Paint on every repaint, sized by the same scaleFactor that the
 * glass margins use, while Enter and Escape reach OK and Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Asks for one string the server requests: a challenge response or a named value. Call ShowPrompt
/// with the prompt before showing it; the answer is read from tbPassword after OK.
/// </summary>
public sealed class CfrmStringRequest : Form
{
	/// <summary>
	/// Passed by reference to DwmExtendFrameIntoClientArea, so the field order left, right, top,
	/// bottom must stay as the native margins structure lays it out.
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

	public Button btnOK;

	public Button btnCancel;

	public Panel panel1;

	public Panel panel2;

	public TextBox tbPassword;

	public Label label3;

	public Label label1;

	public PictureBox pbIconBottom;

	public PictureBox pictureBox1;

	private double scaleFactor = 1.0;

	/// <summary>
	/// With PreserveSig false, a failing HRESULT from the native call is thrown as an exception
	/// instead of returned.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins margins);

	/// <summary>
	/// With PreserveSig false, the native out parameter becomes the return value and a failing
	/// HRESULT is thrown as an exception.
	/// </summary>
	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	public CfrmStringRequest()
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
			// Covers the 53-pixel header at the current scale plus 2; at scaleFactor 1.25 this is
			// Convert.ToInt32(66.25) + 2 = 68.
			glassMargins.Top = Convert.ToInt32(53.0 * scaleFactor) + 2;
			glassMargins.Bottom = 2;
			DwmExtendFrameIntoClientArea(base.Handle, ref glassMargins);
			// Inside the extended frame black client pixels render as glass, so the header behind
			// pictureBox1's transparent background shows it.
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
		// Limits are opened first so the ClientSize change below isn't clamped; then the width is
		// locked to the new size while the height may still grow, as ShowPrompt needs.
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);
		// Example: at scale 1.25 the 425 x 220 client area becomes 531 x 275; Convert.ToInt32
		// rounds halves to the even number.
		ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scaleFactor), Convert.ToInt32(ClientSize.Height * scaleFactor));
		MinimumSize = Size;
		MaximumSize = new Size(Size.Width, 10000);
		pbIconBottom.SizeMode = PictureBoxSizeMode.Zoom;
		// Only the children are scaled here; the form itself was resized above.
		ScaleControls(this, scaleFactor);
		btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		// At exactly 120 DPI the icon is moved 2 pixels right after scaling.
		if (AppUtilities.GetDpi() == 120)
		{
			pbIconBottom.Location = new Point(pbIconBottom.Location.X + 2, pbIconBottom.Location.Y);
		}
	}

	/// <summary>
	/// Recurses depth-first; each child's location is relative to its parent, so multiplying every
	/// level by the same factor keeps the layout. A control that throws while resizing keeps its
	/// old bounds, and its children are still scaled.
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
		return new Point(Convert.ToInt32(x * scaleFactor), Convert.ToInt32(y * scaleFactor));
	}

	private Size ScaleSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * scaleFactor), Convert.ToInt32(height * scaleFactor));
	}

	/// <summary>
	/// Runs before ScaleForDpi; ScaleControls changes only sizes and locations, so these point
	/// sizes are left as set here.
	/// </summary>
	private void ApplyFonts()
	{
		label3.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		tbPassword.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		label1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// Because ShowPrompt runs before the form is shown, the prompt in label1 is passed through
		// Translate here as well.
		LocalizeForm();
		ApplyGlassEffect();
		// Selecting the text box last puts the caret there, so the user can type at once.
		tbPassword.Select();
	}

	private void LocalizeForm()
	{
		if (Localizer.GetLanguage() != "English")
		{
			LocalizeControls(this);
		}
	}

	/// <summary>
	/// Every control's Text goes through Translate, including empty ones; a control whose
	/// translation throws keeps its text and its children are still visited.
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

	private void btnCancel_Click(object sender, EventArgs e)
	{
		// btnCancel also carries DialogResult.Cancel and is the CancelButton, so Escape and this
		// handler both end with Cancel.
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	/// <summary>
	/// Shows the prompt above the text box. A prompt longer than the label's two lines makes the
	/// label, and the form with it, taller.
	/// </summary>
	public void ShowPrompt(string prompt)
	{
		label1.Text = prompt;
		// Example: a measured height of 60.3 against a 46-pixel label gives extra 15. The label
		// grows to 61, the response row moves down 15 and the form grows 15. Text that fits gives
		// zero or less, and nothing changes.
		int extra = (int)Math.Ceiling(AppUtilities.MeasureString(prompt, label1.Font, label1.Width).Height) - label1.Height;
		if (extra > 0)
		{
			label1.Height += extra;
			label3.Top += extra;
			tbPassword.Top += extra;
			Height += extra;
		}
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		// Runs on every repaint. The font is used only to measure the caption for vertical
		// centring, while the path is built at 15 pixels times scaleFactor. At scale 1 the caption
		// starts at x = 18 + 70 + 1 = 89, reusing pbIconBottom's position within panel2 as an
		// offset in the header.
		string caption = Localizer.Translate("Information Required", string.Empty);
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
	/// Builds the layout at 96-DPI sizes. A 53-pixel header picture sits on top, panel2 holds the
	/// prompt and masked text box from y 53, and panel1 holds the buttons at the bottom. Both
	/// panels start at x -3 and are wider than the 425-pixel client area; ScaleForDpi later
	/// multiplies these values.
	/// </summary>
	public void InitializeComponent()
	{
		btnOK = new Button();
		btnCancel = new Button();
		panel1 = new Panel();
		panel2 = new Panel();
		label3 = new Label();
		tbPassword = new TextBox();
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
		btnOK.TabIndex = 2;
		btnOK.Text = "OK";
		btnOK.UseVisualStyleBackColor = true;
		btnOK.Click += new EventHandler(btnOK_Click);
		btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(344, 10);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 3;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new EventHandler(btnCancel_Click);
		panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel1.BackColor = Color.FromArgb(240, 240, 240);
		panel1.Controls.Add(btnOK);
		panel1.Controls.Add(btnCancel);
		panel1.Location = new Point(-3, 176);
		panel1.Name = "panel1";
		panel1.Size = new Size(457, 49);
		panel1.TabIndex = 0;
		panel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		panel2.BackColor = Color.FromArgb(226, 226, 226);
		panel2.Controls.Add(label3);
		panel2.Controls.Add(tbPassword);
		panel2.Controls.Add(label1);
		panel2.Controls.Add(pbIconBottom);
		panel2.Location = new Point(-3, 53);
		panel2.Name = "panel2";
		panel2.Size = new Size(457, 146);
		panel2.TabIndex = 0;
		label3.Location = new Point(54, 75);
		label3.Name = "label3";
		label3.Size = new Size(100, 23);
		label3.TabIndex = 0;
		label3.Text = "Response:";
		label3.TextAlign = ContentAlignment.MiddleRight;
		tbPassword.Location = new Point(159, 75);
		tbPassword.Name = "tbPassword";
		tbPassword.Size = new Size(208, 24);
		tbPassword.TabIndex = 1;
		tbPassword.UseSystemPasswordChar = true;
		label1.Location = new Point(94, 20);
		label1.Name = "label1";
		label1.Size = new Size(294, 46);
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
		base.ClientSize = new Size(425, 220);
		base.Controls.Add(pictureBox1);
		base.Controls.Add(panel1);
		base.Controls.Add(panel2);
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CfrmStringRequest";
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
