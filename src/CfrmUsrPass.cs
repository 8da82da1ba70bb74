/*
 * Shows a small sign-in dialog for a connection or proxy and keeps the entered username, password
 * and remember choice in public controls for the caller to read. The constructor builds the
 * controls, sets their fonts and, on scaled displays, multiplies every size and position by the
 * DPI factor. OnLoad then translates control text and extends the window frame as glass, using the
 * same factor for the header height, so scaling must happen first. Before showing the form, the
 * caller picks ShowConnectionPrompt or ShowProxyPrompt to set the message and the state of the
 * remember box. The dialog closes with OK only when a username is given, and with Cancel on the
 * Cancel button or Escape.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public sealed class CfrmUsrPass : Form
{
    /// <summary>
    /// Field order Left, Right, Top, Bottom matches the MARGINS layout that
    /// DwmExtendFrameIntoClientArea reads, so the fields must not be reordered.
    /// </summary>
    public struct DwmMargins
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }

    /// <summary>
    /// Kept as a field because it is passed by reference to the DWM call.
    /// </summary>
    private CfrmUsrPass.DwmMargins glassMargins;

    private IContainer components;

    public PictureBox pbIconBottom;

    public Button btnOK;

    public Button btnCancel;

    public Label label1;

    public Panel panel1;

    public Panel panel2;

    /// <summary>
    /// Public so the caller can read the entered username, password and remember choice after the
    /// dialog closes.
    /// </summary>
    public TextBox tbUsername;

    public TextBox tbPassword;

    public PictureBox pictureBox1;

    public CheckBox ckbRemember;

    public Label label2;

    public Label label3;

    public Label label4;

    /// <summary>
    /// Stays 1 unless ScaleForDpi runs, so the scale helpers and the glass margin leave values
    /// unchanged on unscaled displays.
    /// </summary>
    private double dpiScale = 1;
    /// <summary>
    /// Fonts are applied before scaling so that the control layout is scaled after the designer
    /// values are in place.
    /// </summary>
    public CfrmUsrPass()
    {
        this.InitializeComponent();
        this.ApplyFonts();
        if (AppUtilities.IsDpiScaled())
        {
            this.ScaleForDpi();
        }
        this.TopMost = true;
        this.TopLevel = true;
    }

    private void ExtendGlassFrame()
    {
        // Glass needs Windows NT 6 or later with composition on; otherwise the form falls back to
        // a plain gray background.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
        {
            if (DwmIsCompositionEnabled())
            {
                this.panel2.BackColor = System.Drawing.Color.FromArgb(254, 226, 226, 226);
                this.glassMargins = default(CfrmUsrPass.DwmMargins);
                this.glassMargins.Left = 2; //x
                this.glassMargins.Right = 2; //x
                // The top margin covers the header band plus 2 pixels. For example, at scale 1.25,
                // 53 becomes 66 and the margin is 68.
                this.glassMargins.Top = System.Convert.ToInt32(53.0 * this.dpiScale) + 2; //y
                this.glassMargins.Bottom = 2;//y
                CfrmUsrPass.DwmExtendFrameIntoClientArea(base.Handle, ref this.glassMargins);
                // A black client background is what DWM shows as glass inside the extended frame
                // area.
                this.BackColor = System.Drawing.Color.Black;
            }
            else
            {
                this.BackColor = System.Drawing.Color.Gray;
            }
            return;
        }
        this.BackColor = System.Drawing.Color.Gray;
    }

    /// <summary>
    /// The anchors are set to Top|Left while the client area grows, so the buttons and panels do
    /// not shift before their own scaling. The bottom anchors are restored afterwards.
    /// </summary>
    private void ScaleForDpi()
    {
        this.dpiScale = AppUtilities.GetDpiScale();
        this.btnOK.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        this.btnCancel.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        this.panel1.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        this.panel2.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        base.ResizeRedraw = true;
        // The size limits are loosened first so the new ClientSize is not clamped. For example,
        // 425×260 at 1.25 becomes 531×325, which then becomes the minimum size, and only the
        // height may grow.
        base.MinimumSize = new System.Drawing.Size(1, 1);
        base.MaximumSize = new System.Drawing.Size(10000, 10000);
        base.ClientSize = new System.Drawing.Size(System.Convert.ToInt32(base.ClientSize.Width * this.dpiScale), System.Convert.ToInt32(base.ClientSize.Height * this.dpiScale));
        base.MinimumSize = base.Size;
        base.MaximumSize = new System.Drawing.Size(base.Size.Width, 10000);
        this.pbIconBottom.SizeMode = PictureBoxSizeMode.Zoom;
        this.ScaleControls(this, this.dpiScale);
        this.btnOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
        this.btnCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
        this.panel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.panel2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        if (AppUtilities.GetDpi() == 120)
        {
            this.pbIconBottom.Location = new System.Drawing.Point(this.pbIconBottom.Location.X + 2, this.pbIconBottom.Location.Y);
        }
    }

    /// <summary>
    /// Walks the control tree recursively and scales each control's size and location by dpiScale.
    /// Child locations are relative to their parent, so scaling each level keeps the layout in
    /// proportion. A control that throws is skipped without stopping the rest.
    /// </summary>
    private void ScaleControls(Control parent, double scale)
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
                this.ScaleControls(control, scale);
            }
        }
    }

    private System.Drawing.Point ScalePoint(int x, int y)
    {
        return new System.Drawing.Point(System.Convert.ToInt32(x * this.dpiScale), System.Convert.ToInt32(y * this.dpiScale));
    }

    private System.Drawing.Size ScaleSize(int width, int height)
    {
        return new System.Drawing.Size(System.Convert.ToInt32(width * this.dpiScale), System.Convert.ToInt32(height * this.dpiScale));
    }

    private void ApplyFonts()
    {
        this.label1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.label3.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.label2.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.ckbRemember.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.tbPassword.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.tbUsername.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        this.label4.Font = FontFactory.CreateFont("Lucida Sans Unicode", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        this.TranslateForm();
        this.ExtendGlassFrame();
    }

    private void TranslateForm()
    {
        // Text is left as designed when the language is English.
        if (Localizer.GetLanguage() != "English")
        {
            this.TranslateControls(this);
        }
    }

    private void TranslateControls(Control parent)
    {
        foreach (Control control in parent.Controls)
        {
            try
            {
                // An empty fallback is passed to the localizer, and any exception leaves the text
                // unchanged.
                control.Text = Localizer.Translate(control.Text, string.Empty);
            }
            catch (Exception)
            {
            }
            if (control.Controls.Count > 0)
            {
                this.TranslateControls(control);
            }
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        // Closing with Cancel; the Escape key reaches here through CancelButton.
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    public void ShowConnectionPrompt(string connectionName)
    {
        this.label1.Text = string.Format(Localizer.Translate("The connection {0} requires a username and password.", string.Empty), connectionName);
        // When the PasswordSupport setting is off, the remember box is disabled and unchecked, so
        // the caller reads it as false.
        if (SettingsStore.GetBool("PasswordSupport"))
        {
            this.ckbRemember.Enabled = true;
        }
        else
        {
            this.ckbRemember.Enabled = false;
            this.ckbRemember.Checked = false;
        }
        if (SettingsStore.GetBool("RememberUsername"))
        {
            // A stored last username is filled in and focus moves to the password. With no stored
            // name, focus goes to the username box.
            if (!string.IsNullOrEmpty(SettingsStore.GetString("LastUsername")))
            {
                this.tbUsername.Text = SettingsStore.GetString("LastUsername");
                this.tbPassword.Focus();
                this.tbPassword.Select();
                return;
            }
            this.tbUsername.Focus();
            this.tbUsername.Select();
            return;
        }
        else
        {
            this.tbUsername.Focus();
            this.tbUsername.Select();
        }
    }

    public void ShowProxyPrompt()
    {
        // Uses a translation key with an English default instead of the English sentence as its
        // key.
        this.label1.Text = Localizer.Translate("ASKPROXYAUTH", "Please log into the HTTP Proxy server using your username and password.");
        if (SettingsStore.GetBool("PasswordSupport"))
        {
            this.ckbRemember.Enabled = true;
            return;
        }
        this.ckbRemember.Enabled = false;
        this.ckbRemember.Checked = false;
    }

    private void pictureBox1_Paint(object sender, PaintEventArgs e)
    {
        // The title's height is measured with a 10×scale pixel font and used to centre it
        // vertically. The path is then drawn at an em size of 15×scale.
        Font font = FontFactory.CreateFont("Lucida Sans Unicode", Convert.ToInt32(10.0 * this.dpiScale), FontStyle.Regular, GraphicsUnit.Pixel, 0);
        int height = (int)e.Graphics.MeasureString(Localizer.Translate("Username And Password Required", string.Empty), font, this.pictureBox1.Width).Height;
        font.Dispose();
        // At scale 1, the icon at x 18 with width 70 gives x = 89.
        int x = this.pbIconBottom.Location.X + this.pbIconBottom.Width + 1;
        int y = (this.pictureBox1.Height - height) / 2;
        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        GraphicsPath graphicsPath = new GraphicsPath();
        SolidBrush solidBrush = new SolidBrush(Color.White);
        graphicsPath.AddString(Localizer.Translate("Username And Password Required", string.Empty), FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(15.0 * this.dpiScale), new System.Drawing.Point(x, y), StringFormat.GenericDefault);
        e.Graphics.FillPath(solidBrush, graphicsPath);
        graphicsPath.Dispose();
        solidBrush.Dispose();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        string username = tbUsername.Text;
        // Only an exactly empty string is rejected. The message box is shown and the dialog stays
        // open.
        if (username == string.Empty)
        {
            AppUtilities.ShowMessageBox(Localizer.Translate("USERNAMEEMPTY", "Username is empty"), Localizer.Translate("USERNAMEEMPTYDESC", "This connection requires a Username and Password to continue"), false, null, null, true, false, false, false, false, false);
        }
        else
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// PreserveSig = false turns a failing HRESULT into a thrown exception instead of a return
    /// code.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = false)]
    public static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref CfrmUsrPass.DwmMargins margins);

    [DllImport("dwmapi.dll", PreserveSig = false)]
    public static extern bool DwmIsCompositionEnabled();

    /// <summary>
    /// Lays out a 53-pixel header image, a field panel from y 53 and a button panel from y 216.
    /// Enter triggers btnOK through AcceptButton, and tab order starts at the username, then the
    /// password.
    /// </summary>
    private void InitializeComponent()
    {
        this.pbIconBottom = new PictureBox();
        this.btnOK = new Button();
        this.btnCancel = new Button();
        this.label1 = new Label();
        this.panel1 = new Panel();
        this.panel2 = new Panel();
        this.label3 = new Label();
        this.label2 = new Label();
        this.ckbRemember = new CheckBox();
        this.tbPassword = new TextBox();
        this.tbUsername = new TextBox();
        this.pictureBox1 = new PictureBox();
        this.label4 = new Label();
        ((ISupportInitialize)this.pbIconBottom).BeginInit();
        this.panel1.SuspendLayout();
        this.panel2.SuspendLayout();
        ((ISupportInitialize)this.pictureBox1).BeginInit();
        base.SuspendLayout();
        this.pbIconBottom.Image = AppResources.IconAlt();
        this.pbIconBottom.Location = new System.Drawing.Point(18, 1);
        this.pbIconBottom.Name = "pbIconBottom";
        this.pbIconBottom.Size = new System.Drawing.Size(70, 24);
        this.pbIconBottom.TabIndex = 0;
        this.pbIconBottom.TabStop = false;
        this.btnOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
        this.btnOK.Location = new System.Drawing.Point(268, 10);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 2;
        this.btnOK.Text = "OK";
        this.btnOK.UseVisualStyleBackColor = true;
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.btnCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(345, 10);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.label1.Location = new System.Drawing.Point(94, 20);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(294, 46);
        this.label1.TabIndex = 4;
        this.label1.Text = "The connection {0} requires a username and password.";
        this.panel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.panel1.BackColor = System.Drawing.Color.FromArgb(254, 240, 240, 240);
        this.panel1.Controls.Add(this.btnOK);
        this.panel1.Controls.Add(this.btnCancel);
        this.panel1.Location = new System.Drawing.Point(-3, 216);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(457, 49);
        this.panel1.TabIndex = 5;
        this.panel2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.panel2.BackColor = System.Drawing.Color.FromArgb(226, 226, 226);
        this.panel2.Controls.Add(this.label3);
        this.panel2.Controls.Add(this.label2);
        this.panel2.Controls.Add(this.ckbRemember);
        this.panel2.Controls.Add(this.tbPassword);
        this.panel2.Controls.Add(this.tbUsername);
        this.panel2.Controls.Add(this.label1);
        this.panel2.Controls.Add(this.pbIconBottom);
        this.panel2.ForeColor = System.Drawing.Color.Black;
        this.panel2.Location = new System.Drawing.Point(-3, 53);
        this.panel2.Name = "panel2";
        this.panel2.Size = new System.Drawing.Size(457, 166);
        this.panel2.TabIndex = 5;
        this.label3.Location = new System.Drawing.Point(59, 97);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(100, 23);
        this.label3.TabIndex = 7;
        this.label3.Text = "Password:";
        this.label3.TextAlign = ContentAlignment.MiddleRight;
        this.label2.Location = new System.Drawing.Point(59, 65);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(100, 23);
        this.label2.TabIndex = 6;
        this.label2.Text = "Username:";
        this.label2.TextAlign = ContentAlignment.MiddleRight;
        this.ckbRemember.FlatStyle = FlatStyle.System;
        this.ckbRemember.Location = new System.Drawing.Point(165, 124);
        this.ckbRemember.Name = "ckbRemember";
        this.ckbRemember.Size = new System.Drawing.Size(248, 24);
        this.ckbRemember.TabIndex = 3;
        this.ckbRemember.Text = "  Remember my credentials";
        this.ckbRemember.UseVisualStyleBackColor = false;
        this.tbPassword.Location = new System.Drawing.Point(165, 97);
        this.tbPassword.Name = "tbPassword";
        this.tbPassword.Size = new System.Drawing.Size(208, 20);
        this.tbPassword.TabIndex = 1;
        this.tbPassword.UseSystemPasswordChar = true;
        this.tbUsername.Location = new System.Drawing.Point(165, 65);
        this.tbUsername.Name = "tbUsername";
        this.tbUsername.Size = new System.Drawing.Size(208, 20);
        this.tbUsername.TabIndex = 0;
        this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
        this.pictureBox1.BackgroundImage = AppResources.ToolbarAlt();
        this.pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
        this.pictureBox1.Location = new System.Drawing.Point(0, 1);
        this.pictureBox1.Name = "pictureBox1";
        this.pictureBox1.Size = new System.Drawing.Size(425, 53);
        this.pictureBox1.TabIndex = 2;
        this.pictureBox1.TabStop = false;
        this.pictureBox1.Paint += new PaintEventHandler(this.pictureBox1_Paint);
        this.label4.BackColor = System.Drawing.Color.Transparent;
        this.label4.ForeColor = System.Drawing.Color.White;
        this.label4.Location = new System.Drawing.Point(114, 6);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(325, 40);
        this.label4.TabIndex = 8;
        this.label4.Text = "Username And Password Required";
        this.label4.TextAlign = ContentAlignment.MiddleLeft;
        base.AcceptButton = this.btnOK;
        this.BackColor = System.Drawing.Color.Black;
        base.CancelButton = this.btnCancel;
        base.ClientSize = new System.Drawing.Size(425, 260);
        base.Controls.Add(this.pictureBox1);
        base.Controls.Add(this.panel1);
        base.Controls.Add(this.panel2);
        base.FormBorderStyle = FormBorderStyle.FixedSingle;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "CfrmUsrPass";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Viscosity";
        base.TopMost = true;
        ((ISupportInitialize)this.pbIconBottom).EndInit();
        this.panel1.ResumeLayout(false);
        this.panel2.ResumeLayout(false);
        this.panel2.PerformLayout();
        ((ISupportInitialize)this.pictureBox1).EndInit();
        base.ResumeLayout(false);
    }
}
