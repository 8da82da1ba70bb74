/*
 * Shows a fixed-size welcome form built from a top content panel and a bottom bar, with most text
 * drawn by hand in Paint handlers. The constructor builds the controls, sets fonts, and scales
 * sizes and positions when DPI scaling is reported. It then extends the window glass and
 * translates control text, in that order, because the glass margin reads the scale. Paint handlers
 * fill translated strings as white or gray paths, shrinking fonts until wrapped text fits its box.
 * Closing the form stores the checkbox state under "DisplayWelcome".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

public sealed class CfrmWelcome : Form
{
  /// <summary>
  /// Fields must stay in Left, Right, Top, Bottom order with sequential layout, because DWM reads
  /// the struct by position.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
public struct GlassMargins
  {
    public int Left;
    public int Right;
    public int Top;
    public int Bottom;
  }

  /// <summary>
  /// With PreserveSig false, a failing HRESULT from DWM is thrown as an exception instead of being
  /// returned.
  /// </summary>
  [DllImport("dwmapi.dll", PreserveSig = false)]
  public static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref GlassMargins margins);

  /// <summary>
  /// With PreserveSig false, the native out parameter becomes this bool return value.
  /// </summary>
  [DllImport("dwmapi.dll", PreserveSig = false)]
  public static extern bool DwmIsCompositionEnabled();

  private GlassMargins glassMargins;

  /// <summary>
  /// Stays 1.0 unless ApplyScaling runs, so ScalePoint, ScaleSize and every scaled font size then
  /// return their base values unchanged.
  /// </summary>
  private double scale = 1.0;

  private System.ComponentModel.IContainer components;

  public Button btnClose;

  public Button btnGettingStarted;

  public Button btnDocumentation;

  public Panel panelBottom;

  public PictureBox pictureBox2;

  public CheckBox checkBox1;

  public Panel panelBlank;

  public CfrmWelcome()
  {
    this.InitializeComponent();
    this.SetFonts();
    // Scaling must happen before ExtendGlass, whose bottom margin is computed from scale.
    if (AppUtilities.IsDpiScaled())
    {
      this.ApplyScaling();
    }
    this.btnDocumentation.Image = AppResources.WelcomeIcon2();
    this.ExtendGlass();
    this.Localize();
    this.panelBlank.Select();
  }

  /// <summary>
  /// Extends the frame only on NT version 6 or later with composition on; in every other case the
  /// form gets a plain gray background.
  /// </summary>
  private void ExtendGlass()
  {
    if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
    {
      if (CfrmWelcome.DwmIsCompositionEnabled())
      {
        this.glassMargins = default(GlassMargins);
        this.glassMargins.Left = 5;
        this.glassMargins.Right = 5;
        this.glassMargins.Top = 2;
        // Example: scale 1.5 gives Convert.ToInt32(60.0) + 2 = 62 pixels of bottom margin.
        this.glassMargins.Bottom = (Convert.ToInt32(40.0 * this.scale) + 2);
        // Reading Handle forces the window handle to be created if it does not exist yet.
        CfrmWelcome.DwmExtendFrameIntoClientArea(this.Handle, ref this.glassMargins);
        // Black client pixels inside the extended frame show the glass through.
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

  /// <summary>
  /// Grows the form and every child by the DPI factor, then fixes the width while allowing any
  /// height up to 10000.
  /// </summary>
  private void ApplyScaling()
  {
    this.scale = AppUtilities.GetDpiScale();
    this.ResizeRedraw = true;
    // Size limits are loosened first so the new ClientSize is not clamped by limits set earlier.
    this.MinimumSize = new Size(1, 1);
    this.MaximumSize = new Size(10000, 10000);
    // Example: scale 1.25 turns the 640x435 client area into 800x544, since Convert.ToInt32 rounds
    // 543.75 up.
    this.ClientSize = new Size(Convert.ToInt32(this.ClientSize.Width * this.scale), Convert.ToInt32(this.ClientSize.Height * this.scale));
    this.MinimumSize = this.Size;
    this.MaximumSize = new Size(this.Size.Width, 10000);
    this.btnClose.BackgroundImageLayout = ImageLayout.Zoom;
    this.btnDocumentation.BackgroundImageLayout = ImageLayout.Zoom;
    this.btnGettingStarted.BackgroundImageLayout = ImageLayout.Zoom;
    // Zoom layouts stretch the unscaled images to the enlarged controls.
    this.pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
    this.panelBlank.BackgroundImageLayout = ImageLayout.Zoom;
    this.panelBottom.BackgroundImageLayout = ImageLayout.Zoom;
    this.ScaleControls(this, this.scale);
  }

  /// <summary>
  /// Walks the control tree depth first, multiplying each control's size and location by scale; a
  /// control that throws is left as is and its children are still visited.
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

  private Point ScalePoint(int x, int y)
  {
    // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
    return new Point(Convert.ToInt32(x * this.scale), Convert.ToInt32(y * this.scale));
  }

  private Size ScaleSize(int width, int height)
  {
    return new Size(Convert.ToInt32(width * this.scale), Convert.ToInt32(height * this.scale));
  }

  private void SetFonts()
  {
    this.btnClose.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
    this.btnGettingStarted.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
    this.btnDocumentation.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
    this.checkBox1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 11f, FontStyle.Regular, GraphicsUnit.Point, 0);
  }

  /// <summary>
  /// Only non-English languages are translated: the form title first, then every control's Text,
  /// recursively.
  /// </summary>
  private void Localize()
  {
    if (Localizer.GetLanguage() != "English")
    {
      this.Text = Localizer.Translate("Welcome to Viscosity", string.Empty);
      this.LocalizeControls(this);
    }
  }

  /// <summary>
  /// Errors from one control are swallowed so the rest of the tree is still translated.
  /// </summary>
  private void LocalizeControls(Control parent)
  {
    foreach (Control control in parent.Controls)
    {
      try
      {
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

  private void btnClose_MouseEnter(object sender, EventArgs e)
  {
    this.btnClose.BackgroundImage = AppResources.WelcomeHover();
  }

  /// <summary>
  /// If the pressed image is showing, it is left in place rather than switched to the off image.
  /// </summary>
  private void btnClose_MouseLeave(object sender, EventArgs e)
  {
    if (this.btnClose.BackgroundImage == AppResources.GlassButtonOn())
    {
      return;
    }
    this.btnClose.BackgroundImage = AppResources.GlassButtonOff();
  }

  private void btnClose_MouseDown(object sender, MouseEventArgs e)
  {
    this.btnClose.BackgroundImage = AppResources.GlassButtonOn();
  }

  private void btnClose_MouseUp(object sender, MouseEventArgs e)
  {
    this.btnClose.BackgroundImage = AppResources.GlassButtonOff();
  }

  /// <summary>
  /// Centers the translated caption by measuring it with a pixel-unit font, which matches the pixel
  /// em size passed to AddString.
  /// </summary>
  private void btnClose_Paint(object sender, PaintEventArgs e)
  {
    int fontSize = Convert.ToInt32(13.0 * this.scale);
    string text = Localizer.Translate("Close", string.Empty);
    Rectangle rectangle = new Rectangle(new Point(0, 0), this.btnClose.Size);
    Font font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
    SizeF textSize = AppUtilities.MeasureString(text, font, rectangle.Width);
    font.Dispose();
    // Example: a 99-pixel-wide button and 40-pixel-wide text give x = 49 - 20 = 29.
    int x = rectangle.Width / 2 - Convert.ToInt32(textSize.Width / 2f);
    int y = rectangle.Height / 2 - Convert.ToInt32(textSize.Height / 2f);
    e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
    GraphicsPath graphicsPath = new GraphicsPath();
    SolidBrush solidBrush = new SolidBrush(Color.White);
    graphicsPath.AddString(text, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, fontSize, new Point(x, y), StringFormat.GenericDefault);
    e.Graphics.FillPath(solidBrush, graphicsPath);
    graphicsPath.Dispose();
    solidBrush.Dispose();
  }

  /// <summary>
  /// Draws a fixed-size white title and a gray description whose font shrinks until it fits the
  /// area right of and below the scaled offset (60, 25).
  /// </summary>
  private void btnGettingStarted_Paint(object sender, PaintEventArgs e)
  {
    e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
    GraphicsPath titlePath = new GraphicsPath();
    GraphicsPath descriptionPath = new GraphicsPath();
    SolidBrush grayBrush = new SolidBrush(Color.Gray);
    SolidBrush whiteBrush = new SolidBrush(Color.White);
    string title = Localizer.Translate("Getting Started", string.Empty);
    string description = Localizer.Translate("Read the Getting Started guide to gain a quick overview of Viscosity.", string.Empty);
    titlePath.AddString(title, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(12.0 * this.scale), this.ScalePoint(60, 5), StringFormat.GenericDefault);
    Point point = this.ScalePoint(60, 25);
    Rectangle rect = new Rectangle(point, new Size(this.btnGettingStarted.Width - point.X, this.btnGettingStarted.Height - point.Y));
    float fontSize = Convert.ToInt32(11.0 * this.scale);
    bool fits = false;
    while (!fits)
    {
      // The size is reduced before the first measure, so at scale 1.0 the first size tried is 10,
      // not 11; the loop ends at the first size whose wrapped height is below rect.Height.
      fontSize -= 1f;
      using (Font font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0))
      {
        fits = (AppUtilities.MeasureString(description, font, rect.Width).Height < rect.Height);
      }
    }
    descriptionPath.AddString(description, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, fontSize, rect, StringFormat.GenericDefault);
    e.Graphics.FillPath(whiteBrush, titlePath);
    e.Graphics.FillPath(grayBrush, descriptionPath);
    titlePath.Dispose();
    whiteBrush.Dispose();
    descriptionPath.Dispose();
    grayBrush.Dispose();
  }

  private void btnGettingStarted_MouseEnter(object sender, EventArgs e)
  {
    this.btnGettingStarted.BackgroundImage = AppResources.WelcomeButtonBack();
  }

  private void btnGettingStarted_MouseLeave(object sender, EventArgs e)
  {
    this.btnGettingStarted.BackgroundImage = null;
  }

  private void btnGettingStarted_Click(object sender, EventArgs e)
  {
    // Clearing TopMost keeps this form from staying above whatever window OpenUrl opens.
    base.TopMost = false;
    this.panelBlank.Select();
    AppUtilities.OpenUrl("http://www.vendor.example/support/viswin_getting_started/");
  }

  private void btnDocumentation_MouseEnter(object sender, EventArgs e)
  {
    this.btnDocumentation.BackgroundImage = AppResources.WelcomeButtonBack();
  }

  private void btnDocumentation_MouseLeave(object sender, EventArgs e)
  {
    this.btnDocumentation.BackgroundImage = null;
  }

  /// <summary>
  /// Same layout and shrink-to-fit steps as btnGettingStarted_Paint, using this button's own size
  /// and strings.
  /// </summary>
  private void btnDocumentation_Paint(object sender, PaintEventArgs e)
  {
    e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
    GraphicsPath titlePath = new GraphicsPath();
    GraphicsPath descriptionPath = new GraphicsPath();
    SolidBrush grayBrush = new SolidBrush(Color.Gray);
    SolidBrush whiteBrush = new SolidBrush(Color.White);
    string title = Localizer.Translate("Documentation", string.Empty);
    string description = Localizer.Translate("Visit the support section online to view Viscosity's docs and get assistance.", string.Empty);
    titlePath.AddString(title, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(12.0 * this.scale), this.ScalePoint(60, 5), StringFormat.GenericDefault);
    Point point = this.ScalePoint(60, 25);
    Rectangle rect = new Rectangle(point, new Size(this.btnDocumentation.Width - point.X, this.btnDocumentation.Height - point.Y));
    float fontSize = Convert.ToInt32(11.0 * this.scale);
    bool fits = false;
    while (!fits)
    {
      fontSize -= 1f;
      using (Font font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0))
      {
        fits = (AppUtilities.MeasureString(description, font, rect.Width).Height < rect.Height);
      }
    }
    descriptionPath.AddString(description, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, fontSize, rect, StringFormat.GenericDefault);
    e.Graphics.FillPath(whiteBrush, titlePath);
    e.Graphics.FillPath(grayBrush, descriptionPath);
    titlePath.Dispose();
    whiteBrush.Dispose();
    descriptionPath.Dispose();
    grayBrush.Dispose();
  }

  private void btnDocumentation_Click(object sender, EventArgs e)
  {
    base.TopMost = false;
    this.panelBlank.Select();
    AppUtilities.OpenUrl("http://www.vendor.example/support/");
  }

  /// <summary>
  /// The label is drawn as a path at scaled (15, 2) instead of using the checkbox Text.
  /// </summary>
  private void checkBox1_Paint(object sender, PaintEventArgs e)
  {
    string text = Localizer.Translate("Show this window when Viscosity opens", string.Empty);
    e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
    GraphicsPath graphicsPath = new GraphicsPath();
    SolidBrush solidBrush = new SolidBrush(Color.White);
    graphicsPath.AddString(text, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(12.0 * this.scale), this.ScalePoint(15, 2), StringFormat.GenericDefault);
    e.Graphics.FillPath(solidBrush, graphicsPath);
    graphicsPath.Dispose();
    solidBrush.Dispose();
  }

  /// <summary>
  /// The intro text wraps into a box that runs from scaled (34, 209) to half the panel width,
  /// ending at the top of pictureBox2; the closing line is drawn at a fixed scaled point.
  /// </summary>
  private void panelBlank_Paint(object sender, PaintEventArgs e)
  {
    int left = 34;
    string intro = Localizer.Translate("To get started open the Viscosity menu from your menu bar. You should see the Viscosity menu near the bottom right on your screen, represented by the following icon:", string.Empty);
    string closing = Localizer.Translate("We hope you enjoy using Viscosity!", string.Empty);
    e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
    GraphicsPath graphicsPath = new GraphicsPath();
    SolidBrush solidBrush = new SolidBrush(Color.White);
    Point point = this.ScalePoint(34, 209);
    int width = this.panelBlank.Width / 2 - point.X;
    Point iconLocation = this.pictureBox2.Location;
    // pictureBox2 has already been moved by ScaleControls, so its Y is scaled; at scale 1.0 the
    // box is 286 wide and 295 - 209 = 86 tall.
    Rectangle rect = new Rectangle(point, new Size(width, iconLocation.Y - point.Y));
    float fontSize = Convert.ToInt32(13.0 * this.scale);
    bool fits = false;
    while (!fits)
    {
      fontSize -= 1f;
      using (Font font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0))
      {
        fits = (AppUtilities.MeasureString(intro, font, rect.Width).Height < rect.Height);
      }
    }
    graphicsPath.AddString(intro, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, fontSize, rect, StringFormat.GenericDefault);
    graphicsPath.AddString(closing, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(12.0 * this.scale), this.ScalePoint(left, 355), StringFormat.GenericDefault);
    e.Graphics.FillPath(solidBrush, graphicsPath);
    graphicsPath.Dispose();
    solidBrush.Dispose();
  }

  /// <summary>
  /// The checkbox state is saved before the form closes.
  /// </summary>
  private void btnClose_Click(object sender, EventArgs e)
  {
    SettingsStore.SetBool("DisplayWelcome", this.checkBox1.Checked);
    this.Close();
  }

  protected override void Dispose(bool disposing)
  {
    // The container is disposed only on an explicit dispose and only if it was created;
    // base.Dispose runs in every case.
    if (disposing && this.components != null)
    {
      this.components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Lays out controls at base coordinates: a 640x397 content panel above a 640x38 bottom bar,
  /// giving a 640x435 client area that ApplyScaling may later multiply.
  /// </summary>
  private void InitializeComponent()
  {
    this.btnClose = new Button();
    this.btnGettingStarted = new Button();
    this.btnDocumentation = new Button();
    this.panelBottom = new Panel();
    this.checkBox1 = new CheckBox();
    this.pictureBox2 = new PictureBox();
    this.panelBlank = new Panel();
    this.panelBottom.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)this.pictureBox2).BeginInit();
    this.panelBlank.SuspendLayout();
    base.SuspendLayout();
    this.btnClose.BackColor = Color.Transparent;
    this.btnClose.BackgroundImage = AppResources.GlassButtonOff();
    this.btnClose.BackgroundImageLayout = ImageLayout.Center;
    this.btnClose.FlatAppearance.BorderSize = 0;
    this.btnClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
    this.btnClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
    this.btnClose.FlatStyle = FlatStyle.Flat;
    this.btnClose.ForeColor = Color.Transparent;
    this.btnClose.Location = new Point(512, 6);
    this.btnClose.Name = "btnClose";
    this.btnClose.Size = new Size(99, 25);
    this.btnClose.TabIndex = 0;
    this.btnClose.UseVisualStyleBackColor = true;
    this.btnClose.Click += new EventHandler(this.btnClose_Click);
    this.btnClose.Paint += new PaintEventHandler(this.btnClose_Paint);
    this.btnClose.MouseDown += new MouseEventHandler(this.btnClose_MouseDown);
    this.btnClose.MouseEnter += new EventHandler(this.btnClose_MouseEnter);
    this.btnClose.MouseLeave += new EventHandler(this.btnClose_MouseLeave);
    this.btnClose.MouseUp += new MouseEventHandler(this.btnClose_MouseUp);
    this.btnGettingStarted.BackColor = Color.Transparent;
    this.btnGettingStarted.BackgroundImageLayout = ImageLayout.Center;
    this.btnGettingStarted.FlatAppearance.BorderSize = 0;
    this.btnGettingStarted.FlatAppearance.MouseDownBackColor = Color.Black;
    this.btnGettingStarted.FlatAppearance.MouseOverBackColor = Color.Transparent;
    this.btnGettingStarted.FlatStyle = FlatStyle.Flat;
    this.btnGettingStarted.Image = AppResources.WelcomeIcon1();
    this.btnGettingStarted.ImageAlign = ContentAlignment.MiddleLeft;
    this.btnGettingStarted.Location = new Point(392, 204);
    this.btnGettingStarted.Name = "btnGettingStarted";
    this.btnGettingStarted.Size = new Size(215, 75);
    this.btnGettingStarted.TabIndex = 0;
    this.btnGettingStarted.UseVisualStyleBackColor = false;
    this.btnGettingStarted.Click += new EventHandler(this.btnGettingStarted_Click);
    this.btnGettingStarted.Paint += new PaintEventHandler(this.btnGettingStarted_Paint);
    this.btnGettingStarted.MouseEnter += new EventHandler(this.btnGettingStarted_MouseEnter);
    this.btnGettingStarted.MouseLeave += new EventHandler(this.btnGettingStarted_MouseLeave);
    this.btnDocumentation.BackColor = Color.Transparent;
    this.btnDocumentation.BackgroundImageLayout = ImageLayout.Center;
    this.btnDocumentation.FlatAppearance.BorderSize = 0;
    this.btnDocumentation.FlatAppearance.CheckedBackColor = Color.Transparent;
    this.btnDocumentation.FlatAppearance.MouseDownBackColor = Color.Black;
    this.btnDocumentation.FlatAppearance.MouseOverBackColor = Color.Transparent;
    this.btnDocumentation.FlatStyle = FlatStyle.Flat;
    this.btnDocumentation.ForeColor = Color.Transparent;
    this.btnDocumentation.Image = AppResources.WelcomeIcon2();
    this.btnDocumentation.ImageAlign = ContentAlignment.MiddleLeft;
    this.btnDocumentation.Location = new Point(392, 291);
    this.btnDocumentation.Name = "btnDocumentation";
    this.btnDocumentation.Size = new Size(215, 75);
    this.btnDocumentation.TabIndex = 0;
    this.btnDocumentation.UseVisualStyleBackColor = false;
    this.btnDocumentation.Click += new EventHandler(this.btnDocumentation_Click);
    this.btnDocumentation.Paint += new PaintEventHandler(this.btnDocumentation_Paint);
    this.btnDocumentation.MouseEnter += new EventHandler(this.btnDocumentation_MouseEnter);
    this.btnDocumentation.MouseLeave += new EventHandler(this.btnDocumentation_MouseLeave);
    this.panelBottom.BackColor = Color.Transparent;
    this.panelBottom.BackgroundImage = AppResources.WelcomeBottom();
    this.panelBottom.Controls.Add(this.checkBox1);
    this.panelBottom.Controls.Add(this.btnClose);
    this.panelBottom.Location = new Point(0, 397);
    this.panelBottom.Name = "panelBottom";
    this.panelBottom.Size = new Size(640, 38);
    this.panelBottom.TabIndex = 1;
    this.checkBox1.BackColor = Color.Transparent;
    this.checkBox1.Location = new Point(34, 6);
    this.checkBox1.Name = "checkBox1";
    this.checkBox1.Size = new Size(350, 24);
    this.checkBox1.TabIndex = 6;
    this.checkBox1.UseVisualStyleBackColor = true;
    this.checkBox1.Paint += new PaintEventHandler(this.checkBox1_Paint);
    this.pictureBox2.BackColor = Color.Transparent;
    this.pictureBox2.Image = AppResources.WelcomeIconExample();
    this.pictureBox2.InitialImage = null;
    this.pictureBox2.Location = new Point(102, 295);
    this.pictureBox2.Name = "pictureBox2";
    this.pictureBox2.Size = new Size(198, 39);
    this.pictureBox2.TabIndex = 4;
    this.pictureBox2.TabStop = false;
    this.panelBlank.BackColor = Color.FromArgb(254, 226, 226, 226);
    this.panelBlank.BackgroundImage = AppResources.WelcomeBackground();
    this.panelBlank.Controls.Add(this.pictureBox2);
    this.panelBlank.Controls.Add(this.btnDocumentation);
    this.panelBlank.Controls.Add(this.btnGettingStarted);
    this.panelBlank.Location = new Point(0, 0);
    this.panelBlank.Name = "panelBlank";
    this.panelBlank.Size = new Size(640, 397);
    this.panelBlank.TabIndex = 0;
    this.panelBlank.Paint += new PaintEventHandler(this.panelBlank_Paint);
    this.ClientSize = new Size(640, 435);
    base.Controls.Add(this.panelBlank);
    base.Controls.Add(this.panelBottom);
    this.FormBorderStyle = FormBorderStyle.FixedSingle;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    base.Name = "CfrmWelcome";
    this.ShowIcon = false;
    this.ShowInTaskbar = false;
    this.SizeGripStyle = SizeGripStyle.Hide;
    this.StartPosition = FormStartPosition.CenterScreen;
    this.Text = "Welcome to Viscosity";
    base.TopMost = true;
    this.panelBottom.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)this.pictureBox2).EndInit();
    this.panelBlank.ResumeLayout(false);
    base.ResumeLayout(false);
  }
}
