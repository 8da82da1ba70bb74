using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// The Details window: a header over its inner stats form (Stats), which shows one connection.
/// Choose the connection with ShowConnection or ShowDefaultConnection, then Show it and call ShowStats.
/// Closing it only hides it, because CMainForm keeps it and the connection menu wired to it.
/// </summary>
public sealed class CfrmDetails : Form
{
	public struct GlassMargins
	{
		public int Left;

		public int Right;

		public int Top;

		public int Bottom;
	}

	private GlassMargins glassMargins;

	public CfrmStats Stats;

	public PictureBox pictureBox1;

	private double scaleFactor = 1.0;

	[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref GlassMargins margins);

	[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	/// <summary>
	/// Runs before CMainForm has loaded its connections, so it touches none of them.
	/// </summary>
	public CfrmDetails()
	{
		InitializeComponent();
		ApplyFonts();
		if (AppUtilities.IsDpiScaled())
		{
			ScaleForDpi();
		}
		LocalizeForm();
	}

	private void ApplyGlassEffect()
	{
		// DWM composition needs Windows Vista (major version 6) or later, so the dwmapi calls are
		// only reached there.
		if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
		{
			if (DwmIsCompositionEnabled())
			{
				foreach (Control page in Stats.Controls)
				{
					page.BackColor = Color.FromArgb(254, page.BackColor);
				}
				glassMargins = default(GlassMargins);
				glassMargins.Left = 2;
				glassMargins.Right = 2;
				glassMargins.Top = Convert.ToInt32(53.0 * scaleFactor) + 2;
				glassMargins.Bottom = 2;
				DwmExtendFrameIntoClientArea(base.Handle, ref glassMargins);
				// In the extended frame, DWM draws black client pixels as glass, so the header
				// area shows through.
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
		// Nothing is anchored to the right or bottom and the window keeps its size, so the
		// controls are placed by ScaleControls alone.
		MinimumSize = new Size(1, 1);
		MaximumSize = new Size(10000, 10000);
		ClientSize = new Size(Convert.ToInt32(ClientSize.Width * scaleFactor), Convert.ToInt32(ClientSize.Height * scaleFactor));
		MinimumSize = Size;
		MaximumSize = Size;
		ScaleControls(this, scaleFactor);
	}

	private void ScaleControls(Control parent, double scale)
	{
		foreach (Control item in parent.Controls)
		{
			// A control that fails to scale is skipped, and its children are still scaled.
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

	private void ApplyFonts()
	{
		// The inner form's controls take this font from it.
		Stats.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// The glass margin reads scaleFactor set by ScaleForDpi. The window handle exists by
		// OnLoad.
		ApplyGlassEffect();
	}

	private void LocalizeForm()
	{
		// Control texts are written in English, so there is nothing to translate for English.
		if (Localizer.GetLanguage() != "English")
		{
			Text = Localizer.Translate(Text, string.Empty);
			LocalizeControls(this);
		}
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
	/// Called after Show: shows the inner stats form, which CMainForm hides when the last
	/// connection is removed.
	/// </summary>
	public void ShowStats()
	{
		Stats.Show();
		Stats.BringToFront();
	}

	/// <summary>
	/// Keeps the shown connection while it still exists; otherwise shows the first running
	/// connection, else the first one, else none.
	/// </summary>
	public void ShowDefaultConnection()
	{
		OpenVpnConnection shown = Stats.comboBox1.SelectedItem as OpenVpnConnection;
		if (shown != null && CMainForm.Connections.ContainsKey(shown.GetConfigFolder()) && CMainForm.Connections[shown.GetConfigFolder()] == shown)
		{
			return;
		}
		OpenVpnConnection first = null;
		foreach (OpenVpnConnection connection in CMainForm.Connections.Values)
		{
			if (connection.IsRunning())
			{
				ShowConnection(connection);
				return;
			}
			if (first == null)
			{
				first = connection;
			}
		}
		if (first != null)
		{
			ShowConnection(first);
			return;
		}
		Stats.comboBox1.Items.Clear();
	}

	/// <summary>
	/// Shows the given connection; the chooser then holds only it.
	/// </summary>
	public void ShowConnection(OpenVpnConnection connection)
	{
		Stats.comboBox1.Items.Clear();
		Stats.comboBox1.Items.Add(connection);
		Stats.comboBox1.SelectedIndex = 0;
	}

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		// CMainForm reuses this window, and the connection menu items call into its stats form,
		// so a user close only hides it.
		if (e.CloseReason == CloseReason.UserClosing)
		{
			e.Cancel = true;
			Hide();
			return;
		}
		base.OnFormClosing(e);
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		string title = Localizer.Translate("Details", string.Empty);
		Font font = FontFactory.CreateFont("Lucida Sans Unicode", Convert.ToInt32(10.0 * scaleFactor), FontStyle.Regular, GraphicsUnit.Pixel, 0);
		int x = Convert.ToInt32(18.0 * scaleFactor);
		// Vertically centres the measured caption within the header.
		int y = (pictureBox1.Height - (int)e.Graphics.MeasureString(title, font, pictureBox1.Width).Height) / 2;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		GraphicsPath graphicsPath = new GraphicsPath();
		SolidBrush brush = new SolidBrush(Color.White);
		graphicsPath.AddString(title, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(15.0 * scaleFactor), new Point(x, y), StringFormat.GenericDefault);
		e.Graphics.FillPath(brush, graphicsPath);
		graphicsPath.Dispose();
		brush.Dispose();
	}

	public void InitializeComponent()
	{
		Stats = new CfrmStats();
		pictureBox1 = new System.Windows.Forms.PictureBox();
		((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
		SuspendLayout();
		pictureBox1.BackColor = System.Drawing.Color.Transparent;
		pictureBox1.BackgroundImage = AppResources.ToolbarAlt();
		pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
		pictureBox1.Location = new System.Drawing.Point(0, 1);
		pictureBox1.Name = "pictureBox1";
		pictureBox1.Size = new System.Drawing.Size(425, 53);
		pictureBox1.TabIndex = 100;
		pictureBox1.TabStop = false;
		pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(pictureBox1_Paint);
		Stats.Location = new System.Drawing.Point(0, 54);
		Stats.Name = "cfrmStats_0";
		Stats.Size = new System.Drawing.Size(425, 276);
		BackColor = System.Drawing.SystemColors.ControlLightLight;
		base.ClientSize = new System.Drawing.Size(425, 330);
		base.Controls.Add(pictureBox1);
		base.Controls.Add(Stats);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		base.MaximizeBox = false;
		base.Name = "CfrmDetails";
		base.ShowIcon = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Details";
		((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
		ResumeLayout(false);
	}
}
