/*
 * Runs the preferences window and tray presence for a set of VPN connections. It keeps a tree of
 * folders and connections in sync across the grid, the tray menu and stored settings, and it swaps
 * tray icons as connection states change. Startup order matters: InitializeClasses loads stored
 * data before the controls exist, then InitializeOther loads connections, applies preferences,
 * builds the lists and starts the pipe server and connect-at-login threads. Two static fields tie
 * everything together: Connections maps folder keys to live connection objects, and conns is the
 * root of the tree. Each grid row points back to a tree node through the node's hash code in its
 * hidden fourth cell. Work that starts on other threads, such as pipe requests, power events and
 * login connects, is passed to the UI thread through Invoke before it touches controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

public sealed class CMainForm : Form
{
    #region Helpers
    /// <summary>
    /// Set by the constructor after the toolbar style is applied and before InitializeOther runs,
    /// so it already refers to this form while connections load.
    /// </summary>
    public static CMainForm ConstructedForm;
    /// <summary>
    /// Root of the in-memory folder and connection tree, rebuilt by PopulateConnections. Grid rows
    /// find their node with conns.FindByHashCode using the value in cell 3, so the nodes must stay
    /// the same objects between grid rebuilds.
    /// </summary>
    public static ProfileNode conns;
    /// <summary>
    /// The seven animation frames loaded from 0.png to 6.png by LoadMenuIcons. animationTimer_Tick
    /// cycles through them while any connection is connecting.
    /// </summary>
    private List<Icon> _iconOffSet;
    /// <summary>
    /// LoadMenuIcons loads these from open.png and closed.png. SelectIcon shows the open icon while
    /// at least one connection is connected and the closed icon otherwise.
    /// </summary>
    private Icon _iconOpen, _iconClosed;

    /// <summary>
    /// Hides Form.ActiveForm with this instance, set in InitializeOther. HandleCommandLine reaches
    /// Tracker through it after a serial link registers.
    /// </summary>
    public static new CMainForm ActiveForm;

    /// <summary>
    /// True only between SetRegistered and ClearRegistration. While it is false, ToggleConnection
    /// runs CheckTrial before every connect or disconnect.
    /// </summary>
    private bool regState;
    /// <summary>
    /// Created in InitializeClasses with its feed address. PopulatePreferences and the auto-update
    /// checkbox switch its automatic checking, and ExitApplication(false) starts its installer.
    /// </summary>
    private SoftwareUpdater updater;
    /// <summary>
    /// Started by InitializeOther, asked for a check on every transition to connected, and told to
    /// reload its check times after a serial link registers.
    /// </summary>
    internal UpdateChecker Tracker;
    /// <summary>
    /// Created in InitializeOther. details_Click recreates it if it or its Stats window has been
    /// disposed.
    /// </summary>
    public CfrmDetails Details;
    #endregion

    #region Windows
    /// <summary>
    /// Captured after DPI rescaling and the pre-Vista resize. Every panel except Advanced restores
    /// the window to this size.
    /// </summary>
    private Size prefWinSize;
    #endregion

    #region DPI
    /// <summary>
    /// Stays 1.0 unless RescaleForm replaces it with the DPI factor. Toolbar padding, font and icon
    /// sizes are multiplied by it; at 1.25 the 33 px label offset becomes Convert.ToInt32(41.25) =
    /// 41.
    /// </summary>
    private double rescale = 1.0;
    #endregion

    #region Toolbar Styles
    /// <summary>
    /// Holds the Tag of the toolbar box whose panel is showing. The paint routines fill that box
    /// and draw its label in black, and pbAbout_Click compares against it to skip re-showing the
    /// current panel.
    /// </summary>
    private string currentHighlight = "Connections";
    #endregion

    #region Connection List State
    /// <summary>
    /// The disabled tray item that shows the running-connection count; PopulateActiveListCount
    /// rewrites its text.
    /// </summary>
    private ToolStripMenuItem activeConnections;
    /// <summary>
    /// The tray Details item; CheckIfDeleteWasTheCurrentSelection enables or disables it.
    /// </summary>
    private ToolStripMenuItem details;
    /// <summary>
    /// The number of rows added during the current AddNodeRows pass. While rows are being added it
    /// is also the index of the row just added.
    /// </summary>
    private int totConnsFromLastPopulate;
    /// <summary>
    /// Alternation flag for row shading. Only visible rows flip it, so rows hidden inside collapsed
    /// folders do not break the stripes.
    /// </summary>
    private bool groupColorRecorrigeix;
    /// <summary>
    /// Index of the tray animation frame now shown; it wraps to 0 past the last frame.
    /// </summary>
    private int gifNotifyBar;
    /// <summary>
    /// True while a drag hovers over the middle band of a folder row, meaning the drop puts the
    /// item inside that folder.
    /// </summary>
    private bool onSubFolder;
    /// <summary>
    /// Asks RowPostPaint to recompute the stripes during the next repaint. It is cleared once the
    /// last row has been painted.
    /// </summary>
    private bool executaPostPaint;
    /// <summary>
    /// Remembers whether the last folder hover was in the middle band (true) or near an edge
    /// (false). Only a change sets executaPostPaint, and while it is false DragOver computes an
    /// insertion row.
    /// </summary>
    private bool betweenFolders = true;
    /// <summary>
    /// Running-connection count from the last PopulateActiveListCount call; GetActiveCount returns
    /// it.
    /// </summary>
    private int currentActiveConnectionCount;
    /// <summary>
    /// A DragSize box centered on the mouse-down point. A drag starts only once the pointer leaves
    /// it, and it is Empty when the press missed every row.
    /// </summary>
    private Rectangle dragBoxFromMouseDown = Rectangle.Empty;
    private int rowIndexFromMouseDown = -1;
    /// <summary>
    /// Row the current drag would target. -1 means append at the end of the root.
    /// </summary>
    private int rowHoveringNum = -1;
    /// <summary>
    /// Previous value of rowHoveringNum, so DragOver invalidates the grid only when the target
    /// changes.
    /// </summary>
    private int rowHoveringNumBack = -1;

    /// <summary>
    /// Keyed by connection folder name. LoadConnections and AddConnection also parse that name as
    /// an int id, so only numeric folder names load.
    /// </summary>
    public static Dictionary<string, OpenVpnConnection> Connections;

    /// <summary>
    /// Order must match ddlOpenVPNVersion's items. The change handler maps index 1 to "2.3" and 2
    /// to "2.2", and PopulatePreferences maps a stored value back with IndexOf.
    /// </summary>
    private static List<string> _openVpnVersions = new List<string>() { "Automatic", "2.3", "2.2" };
    /// <summary>
    /// Icon set names, each a folder name without its extension. GetAvailableIcons fills this list
    /// and cbMenuIcons together, so a combo index is also an index here.
    /// </summary>
    private List<string> _iconNames = new List<string>();
    #endregion

    #region Controls
    private IContainer components;
    /// <summary>
    /// Fires every 30 s (the designer interval). DisconnectTimer_Tick disconnects everything once
    /// idle time passes the configured minutes.
    /// </summary>
    public System.Windows.Forms.Timer DisconnectTimer;
    /// <summary>
    /// Its ContextMenuStrip is detached when the trial expires. Code that shows the window first
    /// checks it is non-null.
    /// </summary>
    public NotifyIcon TrayIcon;
    public PreferencesPanel panelConnections;
    public Button btnRemove;
    public Button btnRegister;
    public Button btnPurchase;
    public Button btnOptionsDropDown;
    public Button btnAddDropDown;
    public CheckBox ckbKeepFileNames;
    public ComboBox cbMenuIcons;
    public Label lblCredentials;
    public Button btnClearCredentials;
    public Label label1;
    public Label label4;
    public Label label5;
    public Label label6;
    public Panel panelBorder;
    public CheckBox ckbAutoUpdate;
    public Button btnUpdateNow;
    public Button btnImportFromOpenVPN;
    public Label label2;
    public CheckBox ckbDetailsOnTop;
    public CheckBox ckbStartAtLogin;
    public CheckBox ckbReconnectOnWake;
    public Label label3;
    public Label label13;
    public Label lblRegisteredTo;
    public OpenFileDialog ImportFileDialog;
    public ContextMenuStrip contextMenuStrip1;
    public ToolStripMenuItem openToolStripMenuItem;
    public ToolStripMenuItem exitToolStripMenuItem;
    public ToolStripLabel toolStripLabel1;
    public PictureBox pbToolBarBack;
    public PictureBox pbConnections;
    public PictureBox pbGeneral;
    public PictureBox pbAppearance;
    public PictureBox pbAdvanced;
    public PictureBox pbAbout;
    public ContextMenuStrip cmsAdd;
    public ToolStripSeparator toolStripSeparator1;
    public ToolStripMenuItem importConnectionMenuPointerItem;
    public ToolStripMenuItem importConnectionFromFileToolStripMenuItem;
    public ToolStripMenuItem addNewFolderToolStripMenuItem;
    public ToolStripMenuItem importConnectionFromServerToolStripMenuItem;
    public SaveFileDialog ExportFileDialog;
    public ContextMenuStrip cmsOptions;
    public ToolStripMenuItem duplicateConnectionToolStripMenuItem;
    public ToolStripSeparator toolStripSeparator2;
    public ToolStripMenuItem exportConnectionToolStripMenuItem;
    public ToolStripMenuItem addConnectionToolStripMenuItem;
    public ToolStripMenuItem exportZippedConnectionToolStripMenuItem;
    public CheckBox ckbDisconnectIfIdle;
    public NumericUpDown nudDisconnectIfIdle;
    public Label lblDisconnectIfIdle;
    public PictureBox pbAboutAppIcon;
    public Label lblAboutTitle;
    public Label lblVersion;
    public RichTextBox rtbAbout;
    public DataGridViewCellStyle RightAlignedStyle;
    public DataGridViewCellStyle ShadedStyle;
    public DataGridViewCellStyle PlainStyle;
    /// <summary>
    /// Columns: 0 icon, 1 name, 2 state text or item count, 3 hidden node hash code. Code
    /// throughout reads Cells[3] to find the tree node.
    /// </summary>
    public ConnectionGrid dgvConnections;
    public Label SpareLabel;
    private DataGridViewImageColumn Column1;
    private DataGridViewTextBoxColumn Column2;
    private DataGridViewTextBoxColumn Column3;
    private DataGridViewTextBoxColumn Column4;
    private PreferencesPanel panelGeneral;
    private PreferencesPanel panelAppearance;
    private PreferencesPanel panelAdvanced;
    private PreferencesPanel panelAbout;
    public CheckBox ckbDisplayIPInMenu;
    /// <summary>
    /// Ticks every 200 ms while any connection is connecting and steps the tray frame.
    /// </summary>
    private System.Windows.Forms.Timer animationTimer;
    /// <summary>
    /// Its interval becomes the system double-click time, so a single left click acts only once a
    /// double click can no longer arrive.
    /// </summary>
    private System.Windows.Forms.Timer trayClickTimer;
    private ComboBox ddlOpenVPNVersion;
    private Label label7;
    public CheckBox ckbAllowUnsafeCommands;
    public CheckBox ckbCreateAdapterOnImport;
    public Button btnEdit;
    public CheckBox ckbSimDNS;
    private ContextMenuStrip cmsDGV;
    private ToolStripMenuItem cmsDGVConnect;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem cmsDGVDelete;
    private ToolStripMenuItem cmsDGVEdit;
    private ToolStripMenuItem cmsDGVDetails;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripMenuItem cmsDGVConnLog;
    public CheckBox ckbResetNetworkOnDisconnect;
    public Label label8;
    #endregion

    #region Windows Aero

    /// <summary>
    /// Field order Left, Right, Top, Bottom matches the native margins structure that
    /// DwmExtendFrameIntoClientArea reads, and sequential layout keeps that order when marshalled.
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
    /// With PreserveSig false, a failing HRESULT from the call is thrown as an exception instead of
    /// being returned.
    /// </summary>
    [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
    public static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref GlassMargins pMarInset);
    /// <summary>
    /// Kept as a field because the import takes it by ref; PopulateToolbarStyle fills it.
    /// </summary>
    private GlassMargins margins;

    /// <summary>
    /// PreserveSig false turns the native out parameter into the bool return value and throws on a
    /// failing HRESULT.
    /// </summary>
    [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
    public static extern bool DwmIsCompositionEnabled();

    #endregion

    /// <summary>
    /// animationTimer_Tick passes notifyBarGifAnimation through Invoke with this delegate type.
    /// </summary>
    private delegate void UiCallback();
    public delegate void NotifyDelegate();

    public CMainForm()
    {
        // Data folders, settings, credentials, network state and the updater are set up before any
        // control is built or filled.
        InitializeClasses();

        InitializeComponent();

        // UserPaint, Opaque and AllPaintingInWmPaint mean the form paints its own background in
        // OnPaint. Double buffering smooths repaints on resize.
        SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        DoubleBuffered = true;

        // Fonts go on after InitializeComponent, so scaling and layout below work with these final
        // fonts.
        InitializeControlsFonts();

        Graphics formGraphics;
        // Screen DPI is read from a temporary Graphics and handed on before IsDpiScaled decides
        // whether to rescale.
        formGraphics = this.CreateGraphics();
        // DpiX and DpiY come back as floats, such as 96.0 or 120.0, and are rounded to whole
        // numbers.
        AppUtilities.SetDpi(Convert.ToInt32(formGraphics.DpiX), Convert.ToInt32(formGraphics.DpiY));
        formGraphics.Dispose();

        // Translations are loaded here because InitializeLanguageApply and pbAbout_Paint look text
        // up through Localizer.
        Localizer.Load();

        // Rescaling runs before translation, so the German button width computed later through
        // rescaleControlSize already uses the scale factor.
        if (AppUtilities.IsDpiScaled())
        {
            RescaleForm();
        }
        InitializeLanguageApply();
        // Before Vista and without scaling, the window shrinks to 598x403 from the designer's
        // 606x403. When scaling applies, RescaleForm has already called CenterPanels, so neither
        // branch repeats it.
        if (!AppUtilities.IsVistaOrLater() && !AppUtilities.IsDpiScaled())
        {
            this.MinimumSize = new Size(598, 403);
            this.Size = this.MinimumSize;
            CenterPanels();
        }
        else if (!AppUtilities.IsDpiScaled())
        {
            CenterPanels();
        }
        // Taken after every size change above, so panel switching restores this final size.
        prefWinSize = this.MinimumSize;
        rtbAbout.Text = AppResources.RtbAboutText();
        // Needs pbToolBarBack's final height, because the glass margin at the top is that height
        // plus 2.
        PopulateToolbarStyle();
        ConstructedForm = this;
        // Draws all five toolbar boxes; only the Connections box is highlighted at this point.
        ShowToolbarHighlight();

        DrawToolbarBackground(pbToolBarBack);

        // Runs last because it needs every control, the Details window and the final layout.
        InitializeOther();
    }

    #region Windows API Code
    private void PopulateToolbarStyle()
    {
        // A Win32NT platform with major version 6 or higher means Vista or later, where DWM
        // composition may be on.
        if (System.Environment.OSVersion.Platform == PlatformID.Win32NT && System.Environment.OSVersion.Version.Major >= 6)
        {
            if (DwmIsCompositionEnabled())
            {
                margins = new GlassMargins()
                {
                    Left = 2,
                    Right = 2,
                    Top = pbToolBarBack.Height + 2,
                    Bottom = 2
                };
                // With glass extended into the frame, black client pixels show the glass, so the
                // toolbar strip looks see-through. Without composition the form falls back to
                // gray.
                this.BackColor = Color.Black;

                // Extends the frame 2 px on the left, right and bottom and toolbar height plus 2
                // px on top. OnPaint then fills only the area below the toolbar.
                DwmExtendFrameIntoClientArea(this.Handle, ref margins);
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
    #endregion

    /// <summary>
    /// Scales the form by the factor from GetDpiScale. Anchors are first set to Top|Left so resizing
    /// the client area does not move or stretch children before their own positions are scaled. The
    /// real anchors are restored afterwards.
    /// </summary>
    private void RescaleForm()
    {
        rescale = AppUtilities.GetDpiScale();
        #region Anchoring Fix

        panelConnections.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
        panelBorder.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));

        btnEdit.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
        btnRemove.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
        btnOptionsDropDown.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
        btnAddDropDown.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
        btnRegister.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
        btnPurchase.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));

        panelGeneral.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        panelAppearance.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        panelAdvanced.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
        panelAbout.Anchor = (AnchorStyles.Top | AnchorStyles.Left);

        dgvConnections.Anchor = (AnchorStyles.Top | AnchorStyles.Left);

        this.ResizeRedraw = true;
        // Minimum and maximum are loosened first, so the scaled ClientSize below is not clamped by
        // the designer's 606-wide limits.
        this.MinimumSize = new Size(1, 1);
        this.MaximumSize = new Size(10000, 10000);

        // For example, the designer's 590x365 at 1.5 becomes 885x548, since Convert.ToInt32 rounds
        // 547.5 to the even 548.
        this.ClientSize = new System.Drawing.Size(Convert.ToInt32(ClientSize.Width * rescale), Convert.ToInt32(ClientSize.Height * rescale));
        // The scaled window becomes the minimum, and width is locked while height may grow to
        // 10000.
        this.MinimumSize = Size;
        this.MaximumSize = new Size(Size.Width, 10000);

        // Zoom lets the toolbar images stretch with their boxes once their sizes are multiplied.
        pbConnections.SizeMode = PictureBoxSizeMode.Zoom;
        pbGeneral.SizeMode = PictureBoxSizeMode.Zoom;
        pbAppearance.SizeMode = PictureBoxSizeMode.Zoom;
        pbAdvanced.SizeMode = PictureBoxSizeMode.Zoom;
        pbAbout.SizeMode = PictureBoxSizeMode.Zoom;

        //rescale buttons backgrounds
        btnAddDropDown.BackgroundImageLayout = ImageLayout.Zoom;
        btnRemove.BackgroundImageLayout = ImageLayout.Zoom;
        btnOptionsDropDown.BackgroundImageLayout = ImageLayout.Zoom;
        btnEdit.BackgroundImageLayout = ImageLayout.Zoom;

        #endregion

        // Every child at every depth gets its size and location multiplied while the temporary
        // Top|Left anchors keep layout from shifting them.
        rescaleControlChildrenPositions(this, rescale);

        #region Anchoring Fix Revert

        panelConnections.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right));
        panelBorder.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right));

        btnEdit.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
        btnRemove.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
        btnOptionsDropDown.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
        btnAddDropDown.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
        btnRegister.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
        btnPurchase.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));

        panelGeneral.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        panelAppearance.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        panelAdvanced.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        panelAbout.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);

        dgvConnections.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
        #endregion

        // Runs after the real anchors are back, so pbAbout and the toolbar background line up with
        // the scaled client width.
        CenterPanels();
    }

    /// <summary>
    /// Scales each child's size before its location and then recurses into children. An exception
    /// on one child is swallowed and its children are still visited. The scale used is the rescale
    /// field, through the two helpers.
    /// </summary>
    private void rescaleControlChildrenPositions(Control ctr, double _rescale)
    {
        foreach (Control child in ctr.Controls)
        {
            try
            {
                child.Size = rescaleControlSize(child.Size.Width, child.Size.Height);
                child.Location = rescaleControlPosition(child.Location.X, child.Location.Y);
            }
            catch (Exception)
            {
            }

            if (child.Controls.Count > 0)
                this.rescaleControlChildrenPositions(child, _rescale);
        }
    }

    private Point rescaleControlPosition(int x, int y)
    {
        // Convert.ToInt32 rounds halves to even: at 1.5, x = 5 gives 7.5, which becomes 8, and x =
        // 3 gives 4.5, which becomes 4.
        return new Point(Convert.ToInt32(x * rescale), Convert.ToInt32(y * rescale));
    }

    private Size rescaleControlSize(int x, int y)
    {
        return new Size(Convert.ToInt32(x * rescale), Convert.ToInt32(y * rescale));
    }

    private void InitializeControlsFonts()
    {
        btnEdit.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnRegister.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnPurchase.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);

        lblCredentials.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label8.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label4.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label6.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label2.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label3.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label13.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);

        lblAboutTitle.Font = FontFactory.CreateFont("Lucida Sans Unicode", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblVersion.Font = FontFactory.CreateFont("Lucida Sans Unicode", 11.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        rtbAbout.Font = FontFactory.CreateFont("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);

        // The form font is set after the controls, so controls given their own fonts above keep
        // them.
        this.Font = FontFactory.CreateFont("Lucida Sans Unicode", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
    }

    /// <summary>
    /// Pins pbAbout to the right edge and stretches the toolbar background to meet it. With client
    /// width 590, pbAbout (70 wide) moves to x 520 and the background, starting at 320, becomes 200
    /// wide. Then the Connections panel is shown.
    /// </summary>
    private void CenterPanels()
    {
        pbAbout.Location = new Point(ClientSize.Width - pbAbout.Width, pbAbout.Location.Y);
        pbToolBarBack.Size = new Size(pbAbout.Location.X - pbToolBarBack.Location.X, pbToolBarBack.Size.Height);

        ShowPanel(panelConnections);
    }

    private void InitializeOther()
    {
        #region Resources Check
        // A missing resources folder only triggers a warning; startup continues.
        if (!Directory.Exists(AppUtilities.GetResourcesFolder()))
        {
            AppUtilities.ShowMessageBox("Viscosity Resources Not Detected", "Viscosity failed to detect the presense of its Resources directory. Many features will not work and Viscosity could become unstable. Please reinstall Viscosity to resolve this issue.", false, null, null, true, false, false, false, false, false);
        }
        #endregion

        #region Set Version Number
        lblVersion.Text = AppUtilities.GetVersionText(true, true);
        #endregion

        #region Timer Interval Init
        // Lets TrayIcon_MouseClick wait out a possible double click before opening the menu.
        trayClickTimer.Interval = SystemInformation.DoubleClickTime;
        #endregion

        #region Details Window
        // Created before PopulatePreferences sets its TopMost and before PopulateConnections hands
        // its Stats menu to the tree.
        Details = new CfrmDetails();
        #endregion

        #region Get all image set paths
        // Also fills cbMenuIcons, and LoadMenuIcons checks the stored set name against this list.
        _iconNames = GetAvailableIcons();
        #endregion

        #region Events
        // Suspend and resume notifications drive GoingToSleep and WakingUp.
        Microsoft.Win32.SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        #endregion

        ActiveForm = this;

        Bootstrapper.CreateConnectionsFolder();

        // Fills Connections and cleans the stored tree against the folders on disk; the root node
        // is built later.
        LoadConnections();

        // Defaults are applied after the connection load and before PopulatePreferences reads its
        // settings.
        SettingsStore.ApplyDefaults();

        PopulatePreferences();
        PopulateConnections();

        // Invoke and InvokeRequired need a window handle. Creating it here lets the pipe and login
        // threads call back before the form is ever shown.
        if (!this.IsHandleCreated)
            this.CreateControl();

        string[] cliArgs = Environment.GetCommandLineArgs();
        bool gotSerial = false;
        // A serial link is handled before Tracker.StartBackgroundCheck, so the stored license and
        // reset check times are in place when checking starts. Any other argument is handled
        // after.
        if (cliArgs.Length > 1 && cliArgs[1].StartsWith("viscosityserial://"))
        {
            HandleCommandLine(cliArgs);
            gotSerial = true;
        }

        Tracker.StartBackgroundCheck();

        if (!gotSerial)
        {
            HandleCommandLine(cliArgs);
        }

        // A background thread, so the endless accept loop does not keep the process alive.
        Thread namedPipeThread = new Thread(new ThreadStart(RunPipeServer));
        namedPipeThread.IsBackground = true;
        namedPipeThread.Start();

        // With false, this only enables or disables the tray Details item and hides the Details
        // windows when there are no connections.
        CheckIfDeleteWasTheCurrentSelection(false);

        try
        {
            // Setting SelectedIndex fires cbMenuIcons_DropDownClosed. At -1 it returns at once;
            // otherwise it saves the set and reloads icons. An exception falls back to the first
            // set and saves that name.
            cbMenuIcons.SelectedIndex = _iconNames.IndexOf(SettingsStore.GetString("MenuBarIcons"));
        }
        catch (Exception)
        {
            cbMenuIcons.SelectedIndex = 0;
            SettingsStore.SetString("MenuBarIcons", _iconNames[0]);
        }

        // RemoveContextMenu later detaches this when the trial has expired.
        SetContextMenu();
        TrayIcon.MouseClick += new MouseEventHandler(TrayIcon_MouseClick);
        TrayIcon.MouseDoubleClick += new MouseEventHandler(TrayIcon_MouseDoubleClick);

        if (SettingsStore.GetDisplayWelcome())
        {
            showRegFirstRun();
        }
        // Not a background thread, and it runs after the form handle exists, because it calls
        // Invoke on the form.
        new Thread(new ThreadStart(ConnectAtLoginThread)).Start();

        // Changes made from now on are saved as they happen; everything written during startup is
        // saved once by the next line.
        SettingsStore.SaveOnChange = true;
        SettingsStore.Save();
    }

    private void SetContextMenu()
    {
        TrayIcon.ContextMenuStrip = this.contextMenuStrip1;
    }

    private void RemoveContextMenu()
    {
        TrayIcon.ContextMenuStrip = null;
    }

    #region ConnectAtLogin
    /// <summary>
    /// Toggles every connection whose GetStartOnOpen is true. Each one first waits ConnectOnWakeDelay
    /// seconds: "5" with three connections takes 15 s. A non-numeric delay is ignored. Any
    /// exception ends the whole pass quietly.
    /// </summary>
    private void ConnectAtLoginThread()
    {
        try
        {
            // Iterates a copy of the values, so the dictionary may change on the UI thread during
            // the long sleeps.
            foreach (OpenVpnConnection connection in new List<OpenVpnConnection>(Connections.Values))
            {
                if (connection.GetStartOnOpen())
                {
                    // Reread for each connection, so every start-on-open connection pays its own
                    // delay.
                    string connectOnWakeDelay = SettingsStore.GetString("ConnectOnWakeDelay");
                    if (!string.IsNullOrEmpty(connectOnWakeDelay))
                    {
                        try
                        {
                            int delaySeconds = Convert.ToInt32(connectOnWakeDelay);
                            Thread.Sleep(delaySeconds * 1000);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Invoke blocks this thread until ToggleConnection, including any dialog it
                    // shows, has finished on the UI thread.
                    Invoke(new Action(() => ToggleConnection(connection, null)));
                }
            }
        }
        catch (Exception)
        {
        }
    }
    #endregion

    #region Initialize Classes
    /// <summary>
    /// The data folder and settings come first, then the connections folder, credentials, network
    /// state and the update objects.
    /// </summary>
    private void InitializeClasses()
    {
        AppUtilities.CreateDataFolder();
        SettingsStore.Load();
        AppUtilities.CreateConnectionsFolder();
        CredentialStore.Load();
        NetworkState.Refresh();
        updater = new SoftwareUpdater("http://www.gardarex.example/update/xml/viscositywin.xml");
        Tracker = new UpdateChecker();
    }
    #endregion

    #region Registration
    private void showRegFirstRun()
    {
        CfrmWelcome welcome = new CfrmWelcome();
        // The box is ticked only when FirstRun reads false. FirstRun is written false just after,
        // so only a showing that read true leaves it clear.
        if (SettingsStore.GetDisplayWelcome() && !SettingsStore.GetBool("FirstRun"))
        {
            welcome.checkBox1.Checked = true;
        }
        SettingsStore.SetBool("FirstRun", false);
        welcome.Show();
    }
    #endregion

    #region SystemEvent Callback
    private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        // Only Suspend and Resume are handled; StatusChange is ignored.
        if (e.Mode == PowerModes.Suspend)
        {
            GoingToSleep();
        }
        else if (e.Mode == PowerModes.Resume)
        {
            WakingUp();
        }
    }

    #region Sleep/Awake
    private void GoingToSleep()
    {
        try
        {
            // Every connection is told to disconnect, even idle ones; only those running now are
            // flagged to reconnect.
            foreach (OpenVpnConnection connection in Connections.Values)
            {
                if (connection.IsRunning())
                {
                    connection.SetAutoReconnect(true);
                }
                connection.OnDisconnect();
            }
        }
        catch (Exception)
        {
        }
        // Blocks the handler for 2 s after the disconnect requests.
        Thread.Sleep(2000);
    }

    private void WakingUp()
    {
        // Waits 5 s after resume before looking at the reconnect flags.
        Thread.Sleep(5000);
        try
        {
            foreach (OpenVpnConnection connection in Connections.Values)
            {
                if (connection.GetAutoReconnect())
                {
                    // The flag is cleared even when ReconnectOnWake is off, so it does not carry
                    // into the next wake.
                    connection.SetAutoReconnect(false);
                    if (SettingsStore.GetBool("ReconnectOnWake"))
                    {
                        string connectOnWakeDelay = SettingsStore.GetString("ConnectOnWakeDelay");
                        if (!string.IsNullOrEmpty(connectOnWakeDelay))
                        {
                            try
                            {
                                int delaySeconds = Convert.ToInt32(connectOnWakeDelay);
                                Thread.Sleep(delaySeconds * 1000);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Calls OnConnect directly, bypassing ToggleConnection and so the trial
                        // and adapter checks. SelectIcon(-1) then recounts states and rebuilds the
                        // list.
                        connection.OnConnect();
                        PopulateActiveListCount();
                        SelectIcon(-1);
                    }
                }
            }
        }
        catch (Exception)
        {
            // The first exception ends the whole loop, so any remaining connections are not
            // reconnected.
            AppUtilities.ShowMessageBox("Reconnection failed", "There was a problem reconnecting after waking from sleep, please try to connect manually", false, null, null, true, false, false, false, false, false);
        }
    }
    #endregion
    #endregion

    #region InitializeLang
    private void InitializeLanguageApply()
    {
        // English needs no pass. Every other language translates controls using their English text
        // as the key.
        if (Localizer.GetLanguage() != "English")
        {
            importConnectionFromServerToolStripMenuItem.Text = Localizer.Translate("From Server...", string.Empty);
            addNewFolderToolStripMenuItem.Text = Localizer.Translate("New Folder", string.Empty);
            importConnectionFromFileToolStripMenuItem.Text = Localizer.Translate("From File...", string.Empty);
            duplicateConnectionToolStripMenuItem.Text = Localizer.Translate("Duplicate Connection", string.Empty);
            exportConnectionToolStripMenuItem.Text = Localizer.Translate("Export Connection", string.Empty);
            addConnectionToolStripMenuItem.Text = Localizer.Translate("New Connection", string.Empty);
            exportZippedConnectionToolStripMenuItem.Text = Localizer.Translate("Export Zipped Connection", string.Empty);

            importConnectionMenuPointerItem.Text = Localizer.Translate("Import Connection", string.Empty);

            this.Text = Localizer.Translate("Preferences", string.Empty);

            //Update Versions
            ddlOpenVPNVersion.Items.Clear();
            foreach (string ver in _openVpnVersions)
            {
                ddlOpenVPNVersion.Items.Add(Localizer.Translate(ver, string.Empty));
            }

            // Grid menu items are translated from their current text; the Connect item's text is
            // set again on each right click.
            foreach (ToolStripItem toolsStrip in cmsDGV.Items)
            {
                toolsStrip.Text = Localizer.Translate(toolsStrip.Text, string.Empty);
            }

            // Layout tweaks for long strings: for "lv" the idle checkbox grows to 40 px high and
            // moves to 57,95 with unscaled numbers; for "de" the update button width goes through
            // rescaleControlSize.
            if (Localizer.GetLanguage() == "lv")
            {
                ckbDisconnectIfIdle.Size = new Size(215, 40);
                ckbDisconnectIfIdle.Location = new Point(57, 95);
            }
            else if (Localizer.GetLanguage() == "de")
            {
                btnUpdateNow.Size = rescaleControlSize(270, 25);
            }
            InitializeLanguageApplyHelper(this);
        }
    }

    /// <summary>
    /// Recursively translates each control's Text. A failure on one child is swallowed and its
    /// children are still visited.
    /// </summary>
    private void InitializeLanguageApplyHelper(Control ctr)
    {
        foreach (Control child in ctr.Controls)
        {
            try
            {
                child.Text = Localizer.Translate(child.Text, string.Empty);
            }
            catch (Exception)
            {
            }
            if (child.Controls.Count > 0)
                InitializeLanguageApplyHelper(child);
        }
    }
    #endregion

    #region Formstuffs
    private void CMainForm_Load(object sender, EventArgs e)
    {
    }

    public void ShowBalloonTip(string title, string content, int timeout)
    {
        TrayIcon.BalloonTipTitle = title;
        TrayIcon.BalloonTipText = content;
        // The timeout is in milliseconds, as NotifyIcon takes it.
        TrayIcon.ShowBalloonTip(timeout);
    }
    #endregion

    #region Events handlers
    #region BtnEdit Hover
    private void btnEdit_MouseDown(object sender, MouseEventArgs e)
    {
        btnEdit.BackgroundImage = AppResources.EditOn();
    }

    private void btnEdit_MouseUp(object sender, MouseEventArgs e)
    {
        btnEdit.BackgroundImage = AppResources.EditOff();
    }
    #endregion
    #region BtnRemove Hover
    private void btnRemove_MouseDown(object sender, MouseEventArgs e)
    {
        btnRemove.BackgroundImage = AppResources.RemoveOn();
    }

    private void btnRemove_MouseUp(object sender, MouseEventArgs e)
    {
        // With no rows the button keeps the image set on mouse-down.
        if (totConnsFromLastPopulate > 0)
        {
            btnRemove.BackgroundImage = AppResources.RemoveOff();
        }
        pbConnections.Select();
    }
    #endregion
    #region Purchase Button Click
    private void btnPurchase_Click(object sender, EventArgs e)
    {
        AppUtilities.OpenUrl("https://secure.gardarex.example/store/viscosity");
    }
    #endregion
    #region btnOptionsDropDown Click
    private void btnOptionsDropDown_Click(object sender, EventArgs e)
    {
        btnOptionsDropDown.BackgroundImage = AppResources.OtherOn();
        pbConnections.Select();
        // Opens the menu just below the button (y = button height). The On image stays until
        // cmsOptions_Closing puts back the Off image.
        cmsOptions.Show((Button)sender, new Point(0, btnOptionsDropDown.Height));
    }
    #endregion
    #region btnAddDropDown Click
    private void btnAddDropDown_Click(object sender, EventArgs e)
    {
        btnAddDropDown.BackgroundImage = AppResources.AddOn();
        pbConnections.Select();
        // Same pattern as the options button; cmsAdd_Closing restores the Off image.
        cmsAdd.Show((Button)sender, new Point(0, btnAddDropDown.Height));
    }
    #endregion
    #region cmsAdd Click
    #region New Folder
    private void addNewFolderToolStripMenuItem_Click(object sender, EventArgs e)
    {
        AddFolder();
    }
    #endregion
    #endregion

    #region pbAbout Hover Stuff and Click
    #region Label Hover
    /// <summary>
    /// Shared Paint handler for the five toolbar boxes. The label comes from the box's Tag,
    /// translated, in a font of 11 * rescale pixels rounded to a whole number. It is drawn as a
    /// filled path 33 * rescale px from the top, centered horizontally, in black on the highlighted
    /// box and white elsewhere.
    /// </summary>
    private void pbAbout_Paint(object sender, PaintEventArgs e)
    {
        var tagValue = (sender as PictureBox).Tag.ToString();
        var isHighlighted = String.Equals(tagValue, currentHighlight);

        var bottomPadding = Convert.ToInt32(33 * rescale);
        var leftPadding = 0;

        var fontSize = (float)Convert.ToInt32(11 * rescale);

        tagValue = Localizer.Translate(tagValue, string.Empty);

        var font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
        var size = e.Graphics.MeasureString(tagValue, font);
        var measuredWidth = (int)size.Width;

        // Shrinks the font 1 px at a time until the label fits; with a 70 px box, a label
        // measuring 76 px is redrawn at 10 px, then 9 px, until it fits.
        while (measuredWidth > (sender as PictureBox).Width)
        {
            fontSize -= 1;
            font = FontFactory.CreateFont("Lucida Sans Unicode", fontSize, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            measuredWidth = (int)e.Graphics.MeasureString(tagValue, font).Width;
        }

        // Centers the label: a 58 px label in a 70 px box gets (70 - 58) / 2 = 6.
        leftPadding = ((sender as PictureBox).Width - measuredWidth) / 2;

        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        SolidBrush brush;
        if (isHighlighted)
        {
            brush = new SolidBrush(Color.Black);
        }
        else
        {
            brush = new SolidBrush(Color.White);
        }

        GraphicsPath path = new GraphicsPath();
        path.AddString(Localizer.Translate(tagValue, string.Empty), FontFactory.GetFontFamily("Lucida Sans Unicode"), (int)FontStyle.Regular, fontSize, new Point(leftPadding, bottomPadding), StringFormat.GenericDefault);

        e.Graphics.FillPath(brush, path);
        brush.Dispose();
        path.Dispose();
    }
    #endregion
    #region Image Hover
    /// <summary>
    /// Paints a vertical gradient from translucent white to translucent black (alpha 100) as the
    /// toolbar strip's background. The path runs from -1 to size + 1, so the fill reaches every
    /// edge, and CornerStyle.None keeps the corners square.
    /// </summary>
    private void DrawToolbarBackground(PictureBox pictureBox)
    {
        Image background = new Bitmap(pictureBox.Width, pictureBox.Height);

        LinearGradientBrush brush = new LinearGradientBrush(
                         new Rectangle(0, 0, background.Width, background.Height),
                         Color.FromArgb(100, 255, 255, 255),
                         Color.FromArgb(100, 0, 0, 0),
                         LinearGradientMode.Vertical);
        try
        {
            using (Graphics g = Graphics.FromImage(background))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                GraphicsPath p = RoundedPathFactory.Create(-1, -1, background.Width + 1, background.Height + 1, 8, RoundedPathFactory.CornerStyle.None);
                g.FillPath(brush, p);
            }
        }
        finally
        {
            brush.Dispose();
        }

        pictureBox.BackgroundImage = background;
    }

    /// <summary>
    /// Builds two layers for a toolbar box. The background uses the same gradient as the strip,
    /// with rounded corners only at the toolbar's outer ends: the right of pbAbout and the left of
    /// pbConnections. The foreground holds the icon, plus an opaque white-to-light-gray rounded
    /// fill when the box's Tag equals currentHighlight.
    /// </summary>
    private void DrawToolStripDimIcon(PictureBox pictureBox)
    {
        var tagValue = pictureBox.Tag.ToString();
        var isHighlighted = String.Equals(tagValue, currentHighlight);

        Image background = new Bitmap(pictureBox.Width, pictureBox.Height);

        LinearGradientBrush brush = new LinearGradientBrush(
                         new Rectangle(0, 0, background.Width, background.Height),
                         Color.FromArgb(100, 255, 255, 255),
                         Color.FromArgb(100, 0, 0, 0),
                         LinearGradientMode.Vertical);
        try
        {
            using (Graphics g = Graphics.FromImage(background))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                RoundedPathFactory.CornerStyle floating = RoundedPathFactory.CornerStyle.None;
                if (pictureBox == pbAbout)
                {
                    floating = RoundedPathFactory.CornerStyle.Right;
                }
                else if (pictureBox == pbConnections)
                {
                    floating = RoundedPathFactory.CornerStyle.Left;
                }
                GraphicsPath p = RoundedPathFactory.Create(-1, -1, background.Width + 1, background.Height + 1, 8, floating);
                g.FillPath(brush, p);
            }
        }
        finally
        {
            brush.Dispose();
        }

        Image tmpImg = new Bitmap(pictureBox.Width, pictureBox.Height);
        using (LinearGradientBrush tmpBrush = new LinearGradientBrush(
                         new Rectangle(0, 0, tmpImg.Width, tmpImg.Height),
                         Color.FromArgb(255, 255, 255, 255),
                         Color.FromArgb(255, 226, 226, 226),
                         LinearGradientMode.Vertical))
        {
            using (Graphics g = Graphics.FromImage(tmpImg))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Transparent);
                if (isHighlighted)
                {
                    GraphicsPath p = RoundedPathFactory.Create(-1, -1, tmpImg.Width + 1, tmpImg.Height + 1, 8, RoundedPathFactory.CornerStyle.All);
                    g.FillPath(tmpBrush, p);
                }

                Image icon;
                if (pictureBox == pbAbout)
                {
                    icon = AppResources.ToolbarInfo2x();
                }
                else if (pictureBox == pbAdvanced)
                {
                    icon = AppResources.ToolbarAdvanced2x();
                }
                else if (pictureBox == pbAppearance)
                {
                    icon = AppResources.ToolbarAppearance2x();
                }
                else if (pictureBox == pbGeneral)
                {
                    icon = AppResources.ToolbarGeneral2x();
                }
                else
                {
                    icon = AppResources.ToolbarConn2x();
                }

                // The 32 px icon is scaled by rescale and centered: in an 86 px box at scale 1, x
                // = 43 - 16 = 27 and y = 4.
                int topPadding = Convert.ToInt32(4 * rescale);
                Size resource_32x32_size = new Size(32, 32);
                int resource_32x32_xPos = ((tmpImg.Width / 2) - (Convert.ToInt32(resource_32x32_size.Width * rescale) / 2));
                Rectangle resource_32x32_rect = new Rectangle(resource_32x32_xPos, topPadding, Convert.ToInt32(resource_32x32_size.Width * rescale), Convert.ToInt32(resource_32x32_size.Height * rescale));

                //Draw image twice so the icon blends darker
                g.DrawImage(icon, resource_32x32_rect);
                g.DrawImage(icon, resource_32x32_rect);
            }
        }
        pictureBox.BackgroundImage = background;
        pictureBox.Image = tmpImg;
        // A transparent back color lets the form's glass or black background show through the
        // box's rounded corners.
        pictureBox.BackColor = Color.Transparent;
    }

    /// <summary>
    /// All five boxes are redrawn each time, so the previous highlight is cleared as the new one is
    /// drawn.
    /// </summary>
    private void ShowToolbarHighlight()
    {
        DrawToolStripDimIcon(pbAbout);
        DrawToolStripDimIcon(pbAdvanced);
        DrawToolStripDimIcon(pbAppearance);
        DrawToolStripDimIcon(pbConnections);
        DrawToolStripDimIcon(pbGeneral);
    }
    #endregion
    #region Panels Handling
    /// <summary>
    /// Places the panel under the toolbar with 2 px margins, then makes it the only visible panel.
    /// With client 590x365 and a 55 px toolbar, the panel goes to (2, 57) at 586x306.
    /// </summary>
    private void ShowPanel(Panel panel)
    {
        panel.Location = new Point(2, pbToolBarBack.Height + 2);
        panel.Size = new Size(ClientSize.Width - 4, ClientSize.Height - pbToolBarBack.Height - 4);
        panel.Visible = true;
        panelAbout.Visible = panelAbout == panel;
        panelAdvanced.Visible = panelAdvanced == panel;
        panelAppearance.Visible = panelAppearance == panel;
        panelConnections.Visible = panelConnections == panel;
        panelGeneral.Visible = panelGeneral == panel;
    }
    #endregion
    #region Panels
    /// <summary>
    /// Shared click handler for the toolbar boxes. Each branch acts only when switching to a
    /// different panel. Advanced first lifts the maximum, then grows to 50 * rescale px taller than
    /// prefWinSize and locks there; Connections may grow up to 3000 px high; the rest lock to
    /// prefWinSize.
    /// </summary>
    private void pbAbout_Click(object sender, EventArgs e)
    {
        this.SuspendLayout();

        if (sender == pbAbout)
        {
            if (!String.Equals(currentHighlight, "About"))
            {
                Size = prefWinSize;
                this.MaximumSize = this.Size;

                currentHighlight = "About";
                ShowPanel(panelAbout);
            }
        }
        else if (sender == pbAdvanced)
        {
            if (!String.Equals(currentHighlight, "Advanced"))
            {
                this.MaximumSize = new Size(this.Width, 3000);
                Size = new Size(prefWinSize.Width, prefWinSize.Height + Convert.ToInt32(50 * rescale));
                this.MaximumSize = this.Size;

                currentHighlight = "Advanced";
                ShowPanel(panelAdvanced);
            }
        }
        else if (sender == pbAppearance)
        {
            if (!String.Equals(currentHighlight, "Appearance"))
            {
                Size = prefWinSize;
                this.MaximumSize = this.Size;

                currentHighlight = "Appearance";
                ShowPanel(panelAppearance);
            }
        }
        else if (sender == pbConnections)
        {
            if (!String.Equals(currentHighlight, "Connections"))
            {
                Size = prefWinSize;
                this.MaximumSize = new Size(this.Width, 3000);
                currentHighlight = "Connections";
                ShowPanel(panelConnections);
            }
        }
        else if (sender == pbGeneral)
        {
            if (!String.Equals(currentHighlight, "General"))
            {
                Size = prefWinSize;
                this.MaximumSize = this.Size;

                currentHighlight = "General";
                ShowPanel(panelGeneral);
            }
        }

        // Runs even when the same box was clicked again, redrawing all five boxes.
        ShowToolbarHighlight();

        this.ResumeLayout();
    }
    #endregion
    #endregion
    #region cmsAdd
    private void cmsAdd_Closing(object sender, ToolStripDropDownClosingEventArgs e)
    {
        btnAddDropDown.BackgroundImage = AppResources.AddOff();
    }
    #endregion
    #region cmsOptions
    private void cmsOptions_Closing(object sender, ToolStripDropDownClosingEventArgs e)
    {
        btnOptionsDropDown.BackgroundImage = AppResources.OtherOff();
    }
    #endregion
    private void CMainForm_Shown(object sender, EventArgs e)
    {
        // The designer starts with ShowInTaskbar false; the window joins the taskbar only once
        // shown.
        ShowInTaskbar = true;
        this.WindowState = FormWindowState.Normal;
        this.Show();
        PopulateToolbarStyle(); //fix no-aero color
    }

    private void CMainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Hides the window first in every case. Only a Windows shutdown or an Application.Exit
        // call goes on to exit; every other close, including the title-bar button, is cancelled so
        // the app keeps running in the tray.
        this.Hide();
        if (e.CloseReason == CloseReason.WindowsShutDown || e.CloseReason == CloseReason.ApplicationExitCall)
        {
            e.Cancel = false;
            // A shutdown exit passes true, so the updater's installer is not started.
            ExitApplication(true);
        }
        else
        {
            e.Cancel = true;
        }
    }

    public void ExitApplication(bool skipInstaller)
    {
        // Re-enters on the UI thread, since it touches the tray icon and may be called from the
        // pipe thread through HandleCommandLine.
        if (InvokeRequired)
        {
            Invoke(new Action(() => ExitApplication(skipInstaller)));
            return;
        }

        TrayIcon.Visible = false;
        // Hiding and clearing the icon removes it from the notification area before the process
        // ends.
        TrayIcon.Icon = null;
        foreach (OpenVpnConnection current in Connections.Values)
        {
            current.ClearHandlers();
            current.OnDisconnect();
            // Polls up to four times, one second apart, so one slow connection adds at most about
            // 4 s before the next is handled.
            for (int i = 3; i >= 0; i--)
            {
                if (current.GetState() == ConnectionMonitor.StateDisconnected)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
        }

        string[] arrParams;
        // Unless DisableAdapterCleanupOnExit is set, the helper is told to disable all network
        // adapters.
        if (!SettingsStore.GetBool("DisableAdapterCleanupOnExit"))
        {
            arrParams = new string[] { "disableAllNetworkAdapters" };
            AppUtilities.SendHelperCommand(arrParams, false);
        }
        if (!skipInstaller)
        {
            updater.StartInstaller();
        }
        try
        {
            SingleInstanceGuard.InstanceMutex.Dispose();
        }
        catch (Exception)
        {
        }
        // Ends the process immediately; nothing after this runs and no exception escapes.
        Environment.Exit(0);
    }

    private void TrayIcon_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            // Starting the timer defers the single-click action; a double click stops it first.
            trayClickTimer.Start();
        }
    }

    private void trayClickTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            trayClickTimer.Stop();
            // Runs the method returned by UiDispatcher.GetShowContextMenuMethod on TrayIcon, so a
            // single left click opens a menu. Any failure is ignored.
            UiDispatcher.GetShowContextMenuMethod().Invoke(TrayIcon, null);
        }
        catch (Exception)
        {
        }
    }

    private void TrayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Stops the pending single-click timer so the menu does not open as well.
        trayClickTimer.Stop();
        this.WindowState = FormWindowState.Normal;
        this.TopMost = true;
        this.Opacity = 1;
        this.ShowInTaskbar = true;
        // A detached tray menu means an expired trial, and the window is not shown. TopMost is set
        // on and then off to push it to the front.
        if (TrayIcon.ContextMenuStrip != null)
        {
            this.Show();
            this.BringToFront();
            this.TopMost = false;
        }
    }

    private void details_Click(object sender, EventArgs e)
    {
        // Does nothing while there are no connections.
        if (Connections.Count <= 0)
        {
            return;
        }
        if (Details == null || Details.IsDisposed)
        {
            Details = new CfrmDetails();
        }
        // If Stats has been disposed, the whole Details window is rebuilt. The TopMost value set
        // here is then replaced by the DetailsOnTop check below.
        if (Details.Stats == null || Details.Stats.IsDisposed)
        {
            Details.Dispose();
            Details = new CfrmDetails();
            Details.Stats.TopMost = true;
        }
        if (SettingsStore.GetBool("DetailsOnTop"))
        {
            Details.Stats.TopMost = true;
            Details.TopMost = true;
        }
        else
        {
            Details.Stats.TopMost = false;
            Details.TopMost = false;
        }
        // Grid menu clicks show the right-clicked row's connection, found through its node key;
        // the tray item shows the default connection.
        if (sender == cmsDGVDetails || sender == cmsDGVConnLog)
        {
            int rowHashCode = (int)dgvConnections.SelectedRows[0].Cells[3].Value;

            ProfileNode selectedNode = conns.FindByHashCode(rowHashCode);

            string currentRow_connID = selectedNode.GetProfileKey();
            OpenVpnConnection vpnConnection = Connections[currentRow_connID];
            Details.ShowConnection(vpnConnection);
        }
        else
        {
            Details.ShowDefaultConnection();
        }
        Details.Show();
        Details.ShowStats();
        Details.BringToFront();
        // The sender also picks the tab: the log item opens the log page, and the details item
        // opens the details page.
        if (sender == cmsDGVConnLog)
        {
            Details.Stats.ShowLogPage();
        }
        else if (sender == cmsDGVDetails)
        {
            Details.Stats.ShowDetailsPage();
        }
    }

    private void preferences_Click(object sender, EventArgs e)
    {
        this.WindowState = FormWindowState.Normal;
        this.Opacity = 1;
        this.ShowInTaskbar = true;
        // Closes the tray menu before restoring the window. HandleCommandLine's GiveFocus calls
        // this with null arguments.
        contextMenuStrip1.Close();
        if (TrayIcon.ContextMenuStrip != null)
        {
            this.Show();
            this.BringToFront();
        }
    }

    private void exit_Click(object sender, EventArgs e)
    {
        ExitApplication(false);
    }

    private void importConnectionFromServerToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CfrmServerImport cfrmServerImport_ = new CfrmServerImport();
        cfrmServerImport_.StartPosition = FormStartPosition.CenterParent;
        // Modal, centered on this form.
        cfrmServerImport_.ShowDialog();
    }

    private void exportConnectionToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // The export key is the node's profile key; the suggested file name is the display name
        // from cell 1.
        string profileKey = conns.FindByHashCode((int)dgvConnections.SelectedRows[0].Cells[3].Value).GetProfileKey();
        string path = dgvConnections.SelectedRows[0].Cells[1].Value.ToString();
        this.ExportFileDialog.Filter = "visc File (*.visc}|*.visc";
        this.ExportFileDialog.FileName = path;
        if (this.ExportFileDialog.ShowDialog() == DialogResult.OK)
        {
            AppUtilities.ExportConnection(profileKey, this.ExportFileDialog.FileName);
        }
    }

    private void exportZippedConnectionToolStripMenuItem_Click(object sender, EventArgs e)
    {
        string profileKey = conns.FindByHashCode((int)dgvConnections.SelectedRows[0].Cells[3].Value).GetProfileKey();
        string path = dgvConnections.SelectedRows[0].Cells[1].Value.ToString();
        this.ExportFileDialog.Filter = "visz File (*.visz)|*.visz";
        this.ExportFileDialog.FileName = path;
        if (this.ExportFileDialog.ShowDialog() == DialogResult.OK)
        {
            // The display name is also passed to the zipped export along with the chosen file.
            AppUtilities.ExportConnectionZipped(profileKey, path, this.ExportFileDialog.FileName);
        }
    }

    #region ImportFromOpenVPN
    /// <summary>
    /// Imports every config found in the default config folder after a yes/no prompt, counting
    /// successes. The final message has three forms: none, one, or a count, so 3 files with 2
    /// imported gives "2 ... Connections Imported". Declining the prompt does nothing, and a
    /// missing folder gets its own message.
    /// </summary>
    private void btnImportFromOpenVPN_Click(object sender, EventArgs e)
    {
        if (Directory.Exists(AppUtilities.GetOpenVpnConfigFolder()))
        {
            List<string> list = AppUtilities.FindConfigFiles(AppUtilities.GetOpenVpnConfigFolder(), false);
            if (list.Count <= 0)
            {
                AppUtilities.ShowMessageBox(Localizer.Translate("NOOPENVPNCONN", "No OpenVPN Connections Imported"), Localizer.Translate("NOOPENVPNCONNDESC", "There doesn't appear to be any connections to import from the default OpenVPN connections folder, but don't dispair, you can import connections manually!"), false, null, null, true, false, false, false, false, false);
                return;
            }

            string msg = Localizer.Translate("ASKIMPORTOPENVPN", "Import Connections From OpenVpn?");
            string description = Localizer.Translate("ASKIMPORTOPENVPNDESC", "An installation of OpenVPN was detected on your computer. Would you like Viscosity to automatically import connection configurations from it?");

            if ((bool)AppUtilities.ShowMessageBox(msg, description, true, null, null, true, false, false, false, false, false)[0])
            {
                int impNum = 0;
                int rowHash;
                string key;
                foreach (string current in list)
                {
                    if (AppUtilities.ImportConfig(current, out rowHash, out key, true, false, false, false, null, true))
                    {
                        impNum++;
                    }
                }
                if (impNum == 0)
                {
                    msg = Localizer.Translate("NOOPENVPNCONN", "No OpenVPN Connections Imported");
                    description = Localizer.Translate("NOOPENVPNCONNIMPORTEDDESC", "No valid client-side OpenVPN connections were found. But don't despair! You can use the Preferences section to manually set up or import a connection.");
                }
                else if (impNum == 1)
                {
                    msg = Localizer.Translate("OPENVPNIMPORTED", "OpenVPN Connection Imported");
                    description = Localizer.Translate("OPENVPNIMPORTEDDESC", "A connection was sucessfully imported from OpenVPN. If you have used advanced OpenVPN features or scripts please visit the Preferences section to ensure it was imported correctly.");
                }
                else
                {
                    msg = string.Format(Localizer.Translate("MULTIOPENVPNIMPORTED", "{0:d} OpenVPN Connections Imported"), impNum);
                    description = string.Format(Localizer.Translate("MULTIOPENVPNIMPORTEDDESC", "{0:d} connections were sucessfully imported from OpenVPN. If you have used advanced OpenVPN features or scripts please visit the Preferences section to ensure they were imported correctly."), impNum);
                }
                AppUtilities.ShowMessageBox(msg, description, false, null, null, true, false, false, false, false, false);
                return;
            }
        }
        else
        {
            AppUtilities.ShowMessageBox(Localizer.Translate("NOOPENVPNCONN", "No OpenVPN Connections Imported"), Localizer.Translate("NODEFAULTOPENVPNCONNDESC", "There doesn't appear to be any connections to import from the default OpenVPN connections folder, but don't dispair, you can import connections manually!"), false, null, null, true, false, false, false, false, false);
        }
    }
    #endregion
    #endregion

    #region Connection List/Management
    #region Initialize GUI List

    /// <summary>
    /// Rebuilds the tray menu from scratch. LoadMenuIcons loads the tray icon set first,
    /// then the tree is read from settings and saved back before the rows are added.
    /// </summary>
    private void PopulateConnections()
    {
        // Both the tray menu and the grid start empty, because the root node built next fills them
        // again from the stored tree.
        contextMenuStrip1.Items.Clear();
        dgvConnections.Rows.Clear();
        LoadMenuIcons();
        conns = new ProfileNode("Viscosity", "folder");
        conns.SetAltContextMenu(contextMenuStrip1);
        conns.SetContextMenu(Details.Stats.cmsConns);
        PopulateConnectionsScrollView();
    }

    private void PopulateConnectionsScrollView()
    {
        // ImportTree reads the stored tree into conns, and SaveTree writes the normalized result
        // straight back.
        conns.ImportTree(SettingsStore.Tree);
        conns.SaveTree();

        int connsCount = Connections.Count;

        // A fixed tail follows: separator, disabled active-count label, optional script items,
        // separator, Details, Preferences, separator, Exit.
        contextMenuStrip1.Items.Add(new ToolStripSeparator());
        connsCount++;

        activeConnections = new ToolStripMenuItem();
        activeConnections.Name = "activeConnections";
        activeConnections.Size = new System.Drawing.Size(103, 22);
        activeConnections.Text = string.Format(Localizer.Translate("ACTIVECONNECTIONS", "{0} Active Connections"), "0");
        // Disabled so it only displays; PopulateActiveListCount updates its text.
        activeConnections.Enabled = false;

        contextMenuStrip1.Items.Add(activeConnections);
        connsCount++;

        CreateShellScriptConnectionMenu();

        contextMenuStrip1.Items.Add(new ToolStripSeparator());
        connsCount++;

        details = new ToolStripMenuItem();
        details.Name = "details";
        details.Size = new System.Drawing.Size(103, 22);
        details.Text = Localizer.Translate("DETAILS", "Details...");
        details.Click += new EventHandler(details_Click);
        contextMenuStrip1.Items.Add(details);
        connsCount++;

        ToolStripMenuItem preferences = new ToolStripMenuItem();
        preferences.Name = "preferences";
        preferences.Size = new System.Drawing.Size(103, 22);
        preferences.Text = Localizer.Translate("PREFERENCES", "Preferences...");
        preferences.Click += new EventHandler(preferences_Click);
        contextMenuStrip1.Items.Add(preferences);
        connsCount++;

        contextMenuStrip1.Items.Add(new ToolStripSeparator());
        connsCount++;

        preferences = new ToolStripMenuItem();
        preferences.Name = "exit";
        preferences.Size = new System.Drawing.Size(103, 22);
        preferences.Text = Localizer.Translate("EXITVISCOSITY", "Exit Viscosity");
        preferences.Click += new EventHandler(exit_Click);
        contextMenuStrip1.Items.Add(preferences);
        connsCount++;

        RefreshConnectionList();
    }

    /// <summary>
    /// Adds a tray item for each subfolder of MenuItems whose name has a dot, whose second
    /// dot-separated part is the menu-item suffix, and that contains action.bat. A folder named
    /// "Flush DNS" plus the suffix becomes the item "Flush DNS". A single separator goes before the
    /// first such item; icon.png is optional, and a bad image is ignored.
    /// </summary>
    void CreateShellScriptConnectionMenu()
    {
        var dir = Path.Combine(AppUtilities.GetResourcesFolder(), "MenuItems");
        if (!Directory.Exists(dir)) return;
        bool added = false;
        string[] folders = Directory.GetDirectories(dir);
        for (int i = 0; i < folders.Length; i++)
        {
            string d = folders[i];
            var folderName = new FileInfo(d).Name;
            if (folderName.Split(new char[] { '.' }).Length > 1)
            {
                if (folderName.Split(new char[] { '.' })[1] == "viscositymenuitem" && File.Exists(Path.Combine(d, @"action.bat")))
                {
                    if (!added)
                    {
                        added = true;
                        contextMenuStrip1.Items.Add(new ToolStripSeparator());
                    }
                    ToolStripMenuItem thisMenuItem = new ToolStripMenuItem();
                    thisMenuItem.Name = folderName.Split(new char[] { '.' })[0];
                    thisMenuItem.Size = new System.Drawing.Size(103, 22);
                    thisMenuItem.Text = thisMenuItem.Name;
                    // The Tag carries the full path of action.bat for the click handler.
                    thisMenuItem.Tag = Path.Combine(d, @"action.bat");
                    thisMenuItem.Click += new EventHandler(shellScirpt_Menuitem_Click);
                    if (File.Exists(Path.Combine(d, @"icon.png")))
                    {
                        try
                        {
                            thisMenuItem.Image = Image.FromFile(Path.Combine(d, @"icon.png"));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    contextMenuStrip1.Items.Add(thisMenuItem);
                }
            }
        }
    }

    /// <summary>
    /// Runs the item's action.bat hidden, with its own folder as the working directory. If starting
    /// it throws, it is tried once more with the "runas" verb; a second failure is ignored.
    /// </summary>
    void shellScirpt_Menuitem_Click(object sender, EventArgs e)
    {
        string exe = ((ToolStripMenuItem)sender).Tag.ToString();

        Process p = new Process();
        p.StartInfo.FileName = exe;
        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        p.StartInfo.CreateNoWindow = true;
        try
        {
            p.StartInfo.WorkingDirectory = new FileInfo(exe).DirectoryName;
            p.Start();
        }
        catch (Exception)
        {
            try
            {
                p.StartInfo.Verb = "runas";
                p.Start();
            }
            catch (Exception)
            {
            }
        }
    }
    #endregion
    #region Connection Functions
    /// <summary>
    /// Rebuilds every grid row from conns while keeping the selection. The selected node's hash is
    /// saved first, and after the rebuild the first visible row with that hash becomes current and
    /// is scrolled to the top. If that node is now hidden in a collapsed folder, the saved
    /// selection is dropped.
    /// </summary>
    public void RefreshConnectionList()
    {
        if (this != null)
        {
            int selectedRowHashCode = -1;
            if (dgvConnections.SelectedRows != null && dgvConnections.SelectedRows.Count > 0)
            {
                selectedRowHashCode = (int)dgvConnections.SelectedRows[0].Cells[3].Value;
            }
            dgvConnections.Rows.Clear();
            AddNodeRows(conns, 0);
            EditButtonsToggle();
            if (selectedRowHashCode != -1)
            {
                foreach (DataGridViewRow row in dgvConnections.Rows)
                {
                    if (row.Visible)
                    {
                        if ((int)row.Cells[3].Value == selectedRowHashCode)
                        {
                            dgvConnections.FirstDisplayedScrollingRowIndex = row.Index;
                            dgvConnections.CurrentCell = row.Cells[0];
                            break;
                        }
                    }
                }
            }
        }
    }
    #region AddNodeRows()
    /// <summary>
    /// Adds rows depth-first, each folder followed by its contents, and the depth-0 call resets the
    /// row counter and stripe flag. Each row's Tag holds the node's index among its siblings, which
    /// DragDrop uses as an insert position. A row is visible only when every ancestor folder up to
    /// the top is expanded (IsSelected), and visible rows alternate between plain and light-blue
    /// shading.
    /// </summary>
    public void AddNodeRows(ProfileNode folder, int depth)
    {
        int siblingIndex = 0;
        if (depth == 0)
        {
            totConnsFromLastPopulate = 0;
            groupColorRecorrigeix = false;
        }
        this.SuspendLayout();
        foreach (ProfileNode entry in folder.GetChildren())
        {
            if (entry.GetNodeType() == "folder")
            {
                string itemCount = string.Format(Localizer.Translate("FOLDERITEMS", "{0} Items"), entry.GetChildren().Count.ToString());
                Image folderIcon;
                if (entry.IsSelected())
                {
                    folderIcon = AppResources.MenuFolderLargeOpen();
                }
                else
                {
                    folderIcon = AppResources.MenuFolderLargeClosed();
                }
                // Folder rows show an open or closed icon according to IsSelected, the folder
                // name, and a child count such as "3 Items".
                dgvConnections.Rows.Add(new object[] { folderIcon, entry.GetProfileKey(), itemCount, entry.GetHashCode() });
                // The icon cell is indented depth * 8 px and the name cell depth * 16 px: at depth
                // 2 that is 16 and 32 px.
                dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.Padding = Padding.Add(new Padding(depth * 16 - depth * 8, 0, 0, 0), dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.Padding);
                dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dgvConnections.Rows[totConnsFromLastPopulate].Cells[1].Style.Padding = Padding.Add(new Padding(depth * 16, 0, 0, 0), dgvConnections.Rows[totConnsFromLastPopulate].Cells[1].Style.Padding);
                dgvConnections.Rows[totConnsFromLastPopulate].Tag = siblingIndex;
                if (depth == 0)
                {
                    // Top-level folders replace the computed padding with a fixed 2 px on the
                    // left.
                    dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.Padding = new Padding(2, 0, 0, 0);
                }
                if (depth > 0)
                {
                    ProfileNode eConn = entry.GetParent();
                    bool flagIfParentExpanded = false;
                    // Climbs from the parent toward the root, one level per depth. Any collapsed
                    // ancestor hides the row.
                    for (int d = 0; d < depth; d++)
                    {
                        if (eConn.IsSelected())
                        {
                            flagIfParentExpanded = true;
                            eConn = eConn.GetParent();
                        }
                        else
                        {
                            flagIfParentExpanded = false;
                            break;
                        }
                    }
                    if (flagIfParentExpanded)
                    {
                        dgvConnections.Rows[totConnsFromLastPopulate].Visible = true;
                    }
                    else
                    {
                        dgvConnections.Rows[totConnsFromLastPopulate].Visible = false;
                    }
                }
                // The first visible row leaves the flag set, and the next visible row is shaded
                // light blue and clears it, giving every other visible row the shade.
                if (groupColorRecorrigeix)
                {
                    if (dgvConnections.Rows[totConnsFromLastPopulate].Visible)
                    {
                        groupColorRecorrigeix = false;
                        dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.BackColor = Color.FromArgb(241, 245, 252);
                        dgvConnections.Rows[totConnsFromLastPopulate].Cells[1].Style.BackColor = Color.FromArgb(241, 245, 252);
                        dgvConnections.Rows[totConnsFromLastPopulate].Cells[2].Style.BackColor = Color.FromArgb(241, 245, 252);
                    }
                }
                else
                {
                    if (dgvConnections.Rows[totConnsFromLastPopulate].Visible)
                    {
                        groupColorRecorrigeix = true;
                    }
                }
                totConnsFromLastPopulate++;
                // Recursion after the folder's own row puts its contents directly beneath it.
                AddNodeRows(entry, depth + 1);
            }
            else
            {
                try
                {
                    dgvConnections.Rows.Add(new object[] { Connections[entry.GetProfileKey()].GetStatusIcon(),
                        Connections[entry.GetProfileKey()].GetDisplayName(),
                        Localizer.Translate(Connections[entry.GetProfileKey()].GetStateText(), string.Empty),
                        entry.GetHashCode()
                    });
                }
                catch (Exception)
                {
                    // A node whose key is missing from Connections is skipped without counting a
                    // row, so totConnsFromLastPopulate stays equal to the next row index.
                    continue;
                }
                dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.Padding = Padding.Add(new Padding(depth * 16, 0, 0, 0), dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.Padding);
                dgvConnections.Rows[totConnsFromLastPopulate].Cells[1].Style.Padding = Padding.Add(new Padding(depth * 16, 0, 0, 0), dgvConnections.Rows[totConnsFromLastPopulate].Cells[1].Style.Padding);
                dgvConnections.Rows[totConnsFromLastPopulate].Tag = siblingIndex;

                if (depth > 0)
                {
                    ProfileNode eConn = entry.GetParent();
                    bool flagIfParentExpanded = false;
                    for (int d = 0; d < depth; d++)
                    {
                        if (eConn.IsSelected())
                        {
                            flagIfParentExpanded = true;
                            eConn = eConn.GetParent();
                        }
                        else
                        {
                            flagIfParentExpanded = false;
                            break;
                        }
                    }
                    if (flagIfParentExpanded)
                    {
                        dgvConnections.Rows[totConnsFromLastPopulate].Visible = true;
                    }
                    else
                    {
                        dgvConnections.Rows[totConnsFromLastPopulate].Visible = false;
                    }
                }
                if (groupColorRecorrigeix)
                {
                    if (dgvConnections.Rows[totConnsFromLastPopulate].Visible)
                    {
                        groupColorRecorrigeix = false;
                        dgvConnections.Rows[totConnsFromLastPopulate].Cells[0].Style.BackColor = Color.FromArgb(241, 245, 252);
                        dgvConnections.Rows[totConnsFromLastPopulate].Cells[1].Style.BackColor = Color.FromArgb(241, 245, 252);
                        dgvConnections.Rows[totConnsFromLastPopulate].Cells[2].Style.BackColor = Color.FromArgb(241, 245, 252);
                    }
                }
                else
                {
                    if (dgvConnections.Rows[totConnsFromLastPopulate].Visible)
                    {
                        groupColorRecorrigeix = true;
                    }
                }
                totConnsFromLastPopulate++;
            }
            siblingIndex++;
        }
        // Buttons are enabled whenever any row exists; RefreshConnectionList then narrows them to
        // the selection through EditButtonsToggle.
        if (totConnsFromLastPopulate > 0)
        {
            btnEdit.Enabled = true;
            btnEdit.BackgroundImage = AppResources.EditOff();
            btnOptionsDropDown.Enabled = true;
            btnOptionsDropDown.BackgroundImage = AppResources.OtherOff();
            btnRemove.Enabled = true;
            btnRemove.BackgroundImage = AppResources.RemoveOff();
        }
        else
        {
            btnEdit.Enabled = false;
            btnEdit.BackgroundImage = AppResources.EditDisabled();
            btnOptionsDropDown.Enabled = false;
            btnOptionsDropDown.BackgroundImage = AppResources.OtherDisabled();
            btnRemove.Enabled = false;
            btnRemove.BackgroundImage = AppResources.RemoveDisabled();
        }
        this.ResumeLayout();
    }
    #endregion
    #endregion
    #region Menu Icons
    /// <summary>
    /// Loads the tray icons from the set named in MenuBarIcons. A missing folder falls back to
    /// "Windows Default", and a name not in _iconNames falls back to the first valid set; both
    /// fallbacks rewrite the setting. If the final folder does not exist, it returns and the
    /// previous icons stay.
    /// </summary>
    private void LoadMenuIcons()
    {
        var tmp = Path.Combine(AppUtilities.GetMenuIconsFolder(), SettingsStore.GetString("MenuBarIcons") + ".ViscosityMenuIcons");
        if (!Directory.Exists(tmp))
        {
            tmp = Path.Combine(AppUtilities.GetMenuIconsFolder(), "Windows Default.ViscosityMenuIcons");
            SettingsStore.SetString("MenuBarIcons", "Windows Default");
        }
        var folderName = Path.GetFileName(tmp);
        // Cuts at the last dot, so dots inside a set name survive: "My.Set" plus the extension
        // gives "My.Set".
        var imageSetName = folderName.Substring(0, folderName.LastIndexOf('.'));

        if (!_iconNames.Contains(imageSetName) && _iconNames.Count > 0)
        {
            tmp = Path.Combine(AppUtilities.GetMenuIconsFolder(), _iconNames.First() + ".ViscosityMenuIcons");

            folderName = Path.GetFileName(tmp);
            imageSetName = folderName.Substring(0, folderName.LastIndexOf('.'));
            SettingsStore.SetString("MenuBarIcons", imageSetName);
        }

        if (!Directory.Exists(tmp))
            return;

        _iconOffSet = new List<Icon>();
        for (int i = 0; i < 7; i++)
        {
            string offsetFileName = Path.Combine(tmp, string.Format("{0}.png", i.ToString()));

            Bitmap offsetBmp = (Bitmap)Image.FromFile(offsetFileName);
            // Each PNG becomes an Icon through GetHicon, and the bitmap is disposed once the icon
            // handle exists.
            Icon offsetIcon = Icon.FromHandle(offsetBmp.GetHicon());
            offsetBmp.Dispose();
            _iconOffSet.Add(offsetIcon);
        }

        Bitmap openBmp = (Bitmap)Image.FromFile(Path.Combine(tmp, "open.png"));
        _iconOpen = Icon.FromHandle(openBmp.GetHicon());
        openBmp.Dispose();

        Bitmap closedBmp = (Bitmap)Image.FromFile(Path.Combine(tmp, "closed.png"));
        _iconClosed = Icon.FromHandle(closedBmp.GetHicon());
        closedBmp.Dispose();
    }

    /// <summary>
    /// Lists icon set folders that hold 0.png to 6.png, open.png, closed.png and preview.png and
    /// carry the icon-set extension. Each name is added to both the returned list and cbMenuIcons,
    /// in directory order.
    /// </summary>
    private List<string> GetAvailableIcons()
    {
        string[] availableSetDirectories = new string[0];

        if (Directory.Exists(AppUtilities.GetMenuIconsFolder()))
        {
            availableSetDirectories = Directory.GetDirectories(AppUtilities.GetMenuIconsFolder());
        }

        var iconNames = new List<string>();

        foreach (var availableSetDirectory in availableSetDirectories)
        {
            bool hasMenuIcons = true;
            for (int i = 0; i < 7; i++)
            {
                if (!File.Exists(Path.Combine(availableSetDirectory, string.Format("{0}.png", i.ToString()))))
                    hasMenuIcons = false;
            }

            if (hasMenuIcons && File.Exists(Path.Combine(availableSetDirectory, "closed.png")) && File.Exists(Path.Combine(availableSetDirectory, "open.png")))
            {
                var folderName = Path.GetFileName(availableSetDirectory);
                var imageSetName = folderName.Substring(0, folderName.LastIndexOf('.'));
                string ext = folderName.Substring(folderName.LastIndexOf('.'));
                if (ext == ".ViscosityMenuIcons")
                {
                    if (File.Exists(Path.Combine(availableSetDirectory, "preview.png")))
                    {
                        iconNames.Add(imageSetName);
                        cbMenuIcons.Items.Add(imageSetName);
                    }
                }
            }
        }

        return iconNames;
    }

    /// <summary>
    /// Owner-draws each combo entry: a 56x16 preview 3 px down, then the set name 60 px from the
    /// left. The preview is loaded from disk on every draw and disposed right after.
    /// </summary>
    private void cbMenuIcons_DrawItem(object sender, DrawItemEventArgs e)
    {
        if (e.Index != -1)
        {
            if (File.Exists(Path.Combine(AppUtilities.GetMenuIconsFolder(), cbMenuIcons.Items[e.Index].ToString() + ".ViscosityMenuIcons", "preview.png")))
            {
                e.DrawBackground();
                Image preview = Image.FromFile(Path.Combine(AppUtilities.GetMenuIconsFolder(), cbMenuIcons.Items[e.Index].ToString() + ".ViscosityMenuIcons", "preview.png"));
                e.Graphics.DrawImage(preview, e.Bounds.X, e.Bounds.Y + 3, 56, 16);
                preview.Dispose();
            }
            e.Graphics.DrawString(cbMenuIcons.Items[e.Index].ToString(), cbMenuIcons.Font, Brushes.Black, new Rectangle(e.Bounds.X + 60, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height));
            e.DrawFocusRectangle();
        }
    }

    #region SelectIcon
    /// <summary>
    /// Picks the tray icon. A Connected state is taken as one connected connection without
    /// scanning; otherwise every connection is counted. Connecting or pending-creation beats
    /// connected: one connecting and one connected still animates. With none of either, the closed
    /// icon shows. It always finishes by rebuilding the grid so row icons and state text update.
    /// </summary>
    private void SelectIcon(int state)
    {
        int connectedCount = 0;
        int connectingCount = 0;
        if (state == ConnectionMonitor.StateConnected)
        {
            connectedCount = 1;
            connectingCount = 0;
        }
        else
        {
            try
            {
                foreach (OpenVpnConnection current in Connections.Values)
                {
                    if (current.GetState() == ConnectionMonitor.StateConnected)
                    {
                        connectedCount++;
                    }
                    else if (current.GetState() == ConnectionMonitor.StateConnecting || current.GetState() == ConnectionMonitor.StateCreatingPending)
                    {
                        connectingCount++;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        if (connectingCount > 0)
        {
            animationTimer.Start();
            // Animation starts from frame 0; animationTimer_Tick advances from there.
            TrayIcon.Icon = _iconOffSet[0];
        }
        else if (connectedCount > 0)
        {
            animationTimer.Stop();
            TrayIcon.Icon = _iconOpen;
        }
        else
        {
            animationTimer.Stop();
            TrayIcon.Icon = _iconClosed;
        }
        RefreshConnectionList();
    }
    #endregion

    #region Tick animation for connection schedule
    private void animationTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            gifNotifyBar++;

            // With seven frames, index 6 steps to 7 and wraps back to 0.
            if (gifNotifyBar >= _iconOffSet.Count)
            {
                gifNotifyBar = 0;
            }
            // The timer already ticks on the UI thread, so this Invoke runs synchronously.
            // Exceptions, such as frames not loaded, are ignored.
            this.Invoke(new UiCallback(notifyBarGifAnimation));
        }
        catch (Exception)
        {
        }
    }

    private void notifyBarGifAnimation()
    {
        TrayIcon.Icon = _iconOffSet[gifNotifyBar];
    }
    #endregion

    #region PopulateActiveListCount
    /// <summary>
    /// Counts running connections and sets the tray label: exactly one uses the singular text, and
    /// any other count, 0 included, is formatted into "{0} Active Connections".
    /// </summary>
    private void PopulateActiveListCount()
    {
        int runningCount = 0;
        foreach (OpenVpnConnection current in Connections.Values)
        {
            if (current.IsRunning())
            {
                runningCount++;
            }
        }
        currentActiveConnectionCount = runningCount;
        if (currentActiveConnectionCount == 1)
        {
            activeConnections.Text = Localizer.Translate("ACTIVECONNECTION", "1 Active Connection");
            return;
        }
        activeConnections.Text = string.Format(Localizer.Translate("ACTIVECONNECTIONS", "{0} Active Connections"), currentActiveConnectionCount.ToString());
    }
    #endregion

    public int GetActiveCount()
    {
        return currentActiveConnectionCount;
    }
    #endregion

    #region Edit Buttons
    private void EditButtonsToggle()
    {
        // With no selection, remove, edit and options are all disabled.
        if (dgvConnections.SelectedRows.Count <= 0)
        {
            btnRemove.Enabled = false;
            btnRemove.BackgroundImage = AppResources.RemoveDisabled();
            btnEdit.Enabled = false;
            btnEdit.BackgroundImage = AppResources.EditDisabled();
            btnOptionsDropDown.Enabled = false;
            btnOptionsDropDown.BackgroundImage = AppResources.OtherDisabled();
        }
        else if (dgvConnections.SelectedRows.Count == 1)
        {
            int tmpHashCode = (int)dgvConnections.SelectedRows[0].Cells[3].Value;

            ProfileNode currentConnection = conns.FindByHashCode(tmpHashCode);

            // A busy node disables remove and edit but leaves the options button as it was.
            if (!currentConnection.IsNotBusy())
            {
                btnRemove.Enabled = false;
                btnRemove.BackgroundImage = AppResources.RemoveDisabled();
                btnEdit.Enabled = false;
                btnEdit.BackgroundImage = AppResources.EditDisabled();
            }
            else
            {
                if (currentConnection.GetNodeType() == "folder")
                {
                    //folder
                    btnRemove.Enabled = true;
                    btnRemove.BackgroundImage = AppResources.RemoveOff();
                    btnEdit.Enabled = true;
                    btnEdit.BackgroundImage = AppResources.EditOff();
                    // Folders can be removed and renamed, but the options menu (duplicate and
                    // export) is connection-only.
                    btnOptionsDropDown.Enabled = false;
                    btnOptionsDropDown.BackgroundImage = AppResources.OtherDisabled();
                }
                else
                {
                    //connection
                    btnRemove.Enabled = true;
                    btnRemove.BackgroundImage = AppResources.RemoveOff();
                    btnEdit.Enabled = true;
                    btnEdit.BackgroundImage = AppResources.EditOff();
                    btnOptionsDropDown.Enabled = true;
                    btnOptionsDropDown.BackgroundImage = AppResources.OtherOff();
                }
            }
        }
        else
        {
            // Any selection of more than one row disables all three buttons.
            btnRemove.Enabled = false;
            btnRemove.BackgroundImage = AppResources.RemoveDisabled();
            btnEdit.Enabled = false;
            btnEdit.BackgroundImage = AppResources.EditDisabled();
            btnOptionsDropDown.Enabled = false;
            btnOptionsDropDown.BackgroundImage = AppResources.OtherDisabled();
        }
    }

    void dgvConnections_MouseUp(object sender, MouseEventArgs e)
    {
    }
    #endregion
    #region DGV Selection
    void dgvConnections_SelectionChanged(object sender, EventArgs e)
    {
        EditButtonsToggle();
    }
    #endregion
    #region DGV Method_MouseDown
    void dgvConnections_MouseDown(object sender, MouseEventArgs e)
    {
        // Records the pressed row for a later drag; a press outside any row clears the drag box.
        rowIndexFromMouseDown = dgvConnections.HitTest(e.X, e.Y).RowIndex;
        int colum = dgvConnections.HitTest(e.X, e.Y).ColumnIndex;

        if (rowIndexFromMouseDown != -1)
        {
            Size dragSize = SystemInformation.DragSize;
            dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
        }
        else
        {
            dragBoxFromMouseDown = Rectangle.Empty;
        }
        // A press on a folder's icon column toggles its expanded state, makes that row current and
        // rebuilds, so its contents appear or vanish.
        if (colum == 0)
        {
            int rowHashCode = (int)dgvConnections.Rows[rowIndexFromMouseDown].Cells[3].Value;
            ProfileNode clickedNode = conns.FindByHashCode(rowHashCode);
            if (clickedNode.GetNodeType() == "folder")
            {
                clickedNode.SetSelected(!clickedNode.IsSelected());
                dgvConnections.CurrentCell = dgvConnections.Rows[rowIndexFromMouseDown].Cells[0];
                RefreshConnectionList();
            }
        }
    }
    #endregion
    #region DGV Method_MouseMove
    private void dgvConnections_MouseMove(object sender, MouseEventArgs e)
    {
        // A drag begins once the left button is held and the pointer leaves the drag box. The
        // pressed row object is the drag data.
        if ((e.Button == MouseButtons.Left) && (dragBoxFromMouseDown != Rectangle.Empty) && (!dragBoxFromMouseDown.Contains(e.X, e.Y)))
        {
            dgvConnections.DoDragDrop(dgvConnections.Rows[rowIndexFromMouseDown], DragDropEffects.Move);
        }
    }
    #endregion
    #region DGV Method_DragOver
    /// <summary>
    /// Works out the drop target. Over a folder, probes 6 px above and below: if both hit the same
    /// row, the pointer is in the middle band and the drop goes into the folder. Otherwise the drop
    /// is an insertion, and in the lower half of a row the target moves to the next visible row
    /// below; with none below it becomes -1, meaning the end of the root.
    /// </summary>
    private void dgvConnections_DragOver(object sender, DragEventArgs e)
    {
        e.Effect = DragDropEffects.Move;
        groupColorRecorrigeix = false;
        Point clientPoint = dgvConnections.PointToClient(new Point(e.X, e.Y));
        rowHoveringNum = dgvConnections.HitTest(clientPoint.X, clientPoint.Y).RowIndex;
        int normalRowHigh = dgvConnections.RowTemplate.Height;
        normalRowHigh = normalRowHigh / 2;
        onSubFolder = false;
        executaPostPaint = false;
        if (rowHoveringNum >= 0)
        {
            if (conns.FindByHashCode((int)dgvConnections.Rows[rowHoveringNum].Cells[3].Value).GetNodeType() == "folder")
            {
                if (rowHoveringNum == dgvConnections.HitTest(clientPoint.X, clientPoint.Y + 6).RowIndex &&
                    rowHoveringNum == dgvConnections.HitTest(clientPoint.X, clientPoint.Y - 6).RowIndex)
                {
                    onSubFolder = true;
                    if (!betweenFolders)
                    {
                        betweenFolders = true;
                        executaPostPaint = true;
                    }
                }
                else
                {
                    if (betweenFolders)
                    {
                        executaPostPaint = true;
                        betweenFolders = false;
                    }
                }
            }
            if (!betweenFolders)
            {
                int rowOffset = 0;
                bool noVisibleRowBelow = false;
                // With 30 px rows the probe is 15 px down: at 20 px into row 3 it reaches row 4,
                // so the insertion point is row 4 or the next visible row after it.
                if (rowHoveringNum != dgvConnections.HitTest(clientPoint.X, clientPoint.Y + normalRowHigh).RowIndex)
                {
                    rowOffset += 1;

                    try
                    {
                        // Hidden rows are skipped. Running past the last row throws, and that is
                        // how the absence of a visible row below is detected.
                        while (!dgvConnections.Rows[rowHoveringNum + rowOffset].Visible)
                        {
                            rowOffset += 1;
                        }
                    }
                    catch (Exception)
                    {
                        noVisibleRowBelow = true;
                    }
                    if (!noVisibleRowBelow)
                    {
                        rowHoveringNum += rowOffset;
                    }
                    else
                    {
                        rowHoveringNum = -1;
                    }
                }
            }
        }
        // Repaints only when the target row or the hover mode changed, not on every DragOver.
        if (rowHoveringNum != rowHoveringNumBack || executaPostPaint)
        {
            dgvConnections.Invalidate();
        }
        rowHoveringNumBack = rowHoveringNum;
    }
    #region DGV HiglightPosition() Method
    /// <summary>
    /// When executaPostPaint is set, recomputes the stripes in paint order with the same
    /// alternation as AddNodeRows, also resetting unshaded rows to the window color. It then marks
    /// the drop target: a solid highlight for a folder drop, or a 1 px line along the target row's
    /// top for an insertion.
    /// </summary>
    private void dgvConnections_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
    {
        this.SuspendLayout();
        if (executaPostPaint)
        {
            if (groupColorRecorrigeix)
            {
                if (dgvConnections.Rows[e.RowIndex].Visible)
                {
                    groupColorRecorrigeix = false;
                    dgvConnections.Rows[e.RowIndex].Cells[0].Style.BackColor = Color.FromArgb(241, 245, 252);
                    dgvConnections.Rows[e.RowIndex].Cells[1].Style.BackColor = Color.FromArgb(241, 245, 252);
                    dgvConnections.Rows[e.RowIndex].Cells[2].Style.BackColor = Color.FromArgb(241, 245, 252);
                }
            }
            else
            {
                if (dgvConnections.Rows[e.RowIndex].Visible)
                {
                    groupColorRecorrigeix = true;
                    dgvConnections.Rows[e.RowIndex].Cells[0].Style.BackColor = SystemColors.Window;
                    dgvConnections.Rows[e.RowIndex].Cells[1].Style.BackColor = SystemColors.Window;
                    dgvConnections.Rows[e.RowIndex].Cells[2].Style.BackColor = SystemColors.Window;
                }
            }
        }
        if (e.RowIndex == dgvConnections.RowCount - 1)
        {
            // Reaching the last row ends the stripe recompute for this repaint.
            executaPostPaint = false;
        }
        if (e.RowIndex == rowHoveringNum && rowHoveringNum <= dgvConnections.RowCount - 1)
        {
            if (onSubFolder)
            {
                dgvConnections.Rows[e.RowIndex].Cells[0].Style.BackColor = SystemColors.Highlight;
                dgvConnections.Rows[e.RowIndex].Cells[1].Style.BackColor = SystemColors.Highlight;
                dgvConnections.Rows[e.RowIndex].Cells[2].Style.BackColor = SystemColors.Highlight;
            }
            else
            {
                e.Graphics.DrawLine(new Pen(SystemColors.Highlight, 1), e.RowBounds.Left, e.RowBounds.Top, e.RowBounds.Right, e.RowBounds.Top);
            }
        }
        this.ResumeLayout();
    }
    #endregion
    #endregion
    #region DGV Method_DragDrop
    /// <summary>
    /// Moves each selected row's node. With no target it goes to the end of the root; in folder
    /// mode it goes to the end of the hovered folder, unless the folder is the dragged node itself.
    /// Otherwise it is inserted into the target row's parent at the target's sibling index.
    /// Afterwards all drag state resets and the grid is rebuilt.
    /// </summary>
    private void dgvConnections_DragDrop(object sender, DragEventArgs e)
    {
        dgvConnections.PointToClient(new Point(e.X, e.Y));
        if (e.Effect == DragDropEffects.Move)
        {
            foreach (DataGridViewRow dataGridViewRow in dgvConnections.SelectedRows)
            {
                int draggedHashCode = (int)dataGridViewRow.Cells[3].Value;
                if (rowHoveringNum == -1)
                {
                    MoveToNewParentFolder(draggedHashCode, conns, conns.GetChildren().Count);
                }
                else
                {
                    int targetHashCode = (int)dgvConnections.Rows[rowHoveringNum].Cells[3].Value;
                    ProfileNode connectionHits = conns.FindByHashCode(targetHashCode);
                    if (onSubFolder)
                    {
                        if (connectionHits.GetNodeType() == "folder" && connectionHits != conns.FindByHashCode((int)dataGridViewRow.Cells[3].Value))
                        {
                            MoveToNewParentFolder(draggedHashCode, connectionHits, connectionHits.GetChildren().Count);
                        }
                    }
                    else
                    {
                        // When the target is below the dragged row, detaching the dragged node
                        // shifts later siblings up, so the row above is used. Dragging root row 1
                        // before root row 4 uses row 3's index 3; after the detach, index 3 sits
                        // just before the old row 4.
                        if (rowHoveringNum > dataGridViewRow.Index)
                        {
                            rowHoveringNum--;
                            connectionHits = conns.FindByHashCode((int)dgvConnections.Rows[rowHoveringNum].Cells[3].Value);
                        }
                        MoveToNewParentFolder(draggedHashCode, connectionHits.GetParent(), (int)dgvConnections.Rows[rowHoveringNum].Tag);
                    }
                }
            }
        }
        rowHoveringNum = -1;
        rowIndexFromMouseDown = -1;
        rowHoveringNumBack = -1;
        dgvConnections.Invalidate();
        executaPostPaint = false;
        RefreshConnectionList();
        EditButtonsToggle();
    }

    /// <summary>
    /// nodeHashCode is the hash code of the node to move, and index is its insert position inside
    /// the new parent. A folder is never moved into a node it contains, which would cut the
    /// subtree out of the tree.
    /// </summary>
    private void MoveToNewParentFolder(int nodeHashCode, ProfileNode newParent, int index)
    {
        ProfileNode movedNode = conns.FindByHashCode(nodeHashCode);
        if (movedNode == null)
        {
            // A hash with no node only rebuilds the grid.
            RefreshConnectionList();
            return;
        }
        if (movedNode.GetNodeType() == "folder" && movedNode.ContainsNode(newParent))
        {
            RefreshConnectionList();
            return;
        }
        // Detached before inserting, so the index refers to the sibling list without the moved
        // node.
        movedNode.DetachFromParent();
        if (newParent == null)
        {
            newParent = conns;
        }
        else
        {
            // The receiving folder is expanded, so the moved item stays visible after the rebuild.
            newParent.SetSelected(true);
        }
        newParent.AddChild(movedNode, index);
        conns.SaveTree();
    }
    #endregion
    #region DGV Method_CellBeginEdit
    /// <summary>
    /// Mono begins an edit when the current cell is clicked again, whatever the EditMode, so a
    /// connection's name would go to CellEndEdit as a folder key. Only folder names are edited.
    /// </summary>
    private void dgvConnections_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
        // Cancels the edit unless the row's node is a folder.
        e.Cancel = conns.FindByHashCode((int)dgvConnections.Rows[e.RowIndex].Cells[3].Value).GetNodeType() != "folder";
    }
    #endregion
    #region DGV Method_CellEndEdit
    private void dgvConnections_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
        string name = (string)dgvConnections.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        // The edited text becomes the folder's key in the tree, which is saved at once.
        // CellBeginEdit has already stopped edits on connection rows.
        conns.FindByHashCode((int)dgvConnections.Rows[e.RowIndex].Cells[3].Value).SetProfileKey(name);
        conns.SaveTree();
    }
    #endregion
    #region DGV Method_DoubleClick
    private void dgvConnections_DoubleClick(object sender, EventArgs e)
    {
        // The DoubleClick EventArgs is cast to MouseEventArgs to hit-test the click position.
        int rowIndex = dgvConnections.HitTest(((MouseEventArgs)e).X, ((MouseEventArgs)e).Y).RowIndex;
        if (rowIndex != -1)
        {
            int colunmIndex = dgvConnections.HitTest(((MouseEventArgs)e).X, ((MouseEventArgs)e).Y).ColumnIndex;

            ProfileNode currentSelectedConnection = conns.FindByHashCode((int)dgvConnections.Rows[rowIndex].Cells[3].Value);

            // A double click on a folder's icon column does nothing here; MouseDown has already
            // toggled the folder.
            if (currentSelectedConnection.GetNodeType() == "folder" && colunmIndex <= 0)
            {
                return;
            }
            // Non-busy nodes open the editor: the connection dialog for a connection, or an inline
            // rename for a folder.
            if (currentSelectedConnection.IsNotBusy())
                btnEdit_Click(null, null);
        }
    }
    #endregion
    #region btn_Method_RemoveConnection
    private void btnRemove_Click(object sender, EventArgs e)
    {
        if (dgvConnections.SelectedRows.Count <= 0)
        {
            return;
        }

        ProfileNode tmpConn = conns.FindByHashCode((int)dgvConnections.SelectedRows[0].Cells[3].Value);
        string name = (string)dgvConnections.SelectedRows[0].Cells[1].Value;

        bool wasShownInDetails = false;
        string key = tmpConn.GetProfileKey();
        try
        {
            // Notes whether the Details statistics window currently shows this connection,
            // comparing its config folder with the node key, so the Details window can switch away
            // after deletion.
            if (Details.Stats.comboBox1.SelectedItem != null && ((OpenVpnConnection)Details.Stats.comboBox1.SelectedItem).GetConfigFolder() == tmpConn.GetProfileKey())
            {
                wasShownInDetails = true;
            }
        }
        catch (Exception)
        {
        }
        String msg = null;
        String title = null;
        // A folder's prompt depends on its child count: 0, exactly 1, or many, such as "its 4
        // items".
        if (tmpConn.GetNodeType() == "folder")
        {
            int items = tmpConn.GetChildren().Count;
            if (items <= 0)
            {
                msg = string.Format(Localizer.Translate("ASKDELETEFOLDER", "Are you sure you want to delete the folder '{0}'?"), name);
                title = Localizer.Translate("ASKDELETETITLEFOLDER", "Delete Folder");
            }
            else if (items == 1)
            {
                msg = string.Format(Localizer.Translate("ASKDELETEFOLDERWITHONEITEM", "Are you sure you want to delete the folder '{0}' and its 1 item?"), name);
                title = Localizer.Translate("ASKDELETEFOLDERANDCONNS", "Delete Folder and Connections");
            }
            else
            {
                msg = string.Format(Localizer.Translate("ASKDELETEFOLDERWITHITEMS", "Are you sure you want to delete the folder '{0}' and its {1} items?"), name, items.ToString());
                title = Localizer.Translate("ASKDELETEFOLDERANDCONNS", "Delete Folder and Connections");
            }
        }
        else
        {
            msg = string.Format(Localizer.Translate("ASKDELETE", "Are you sure you want to delete the connection '{0}'?"), name);
            title = Localizer.Translate("ASKDELETETITLE", "Delete Connection");
        }
        pbConnections.Select();

        // The first element of the returned array is the yes/no answer.
        if ((bool)AppUtilities.ShowMessageBox(title, msg, false, Location, Size, true, false, false, true, false, false)[0])
        {
            try
            {
                // Drops the stored login keyed by the first two values from the config's
                // GetFirstRemote. Failures, such as a folder key missing from Connections, are
                // ignored.
                OpenVpnConnection connection = Connections[key];
                string[] tmpStrings = connection.GetConfig().GetFirstRemote();
                CredentialStore.ForgetServerLogin(tmpStrings[0], tmpStrings[1]);
            }
            catch (Exception)
            {
            }
            // The node deletes itself, and then the tree is saved and the grid rebuilt.
            tmpConn.RequestDelete();

            conns.SaveTree();
            RefreshConnectionList();

            CheckIfDeleteWasTheCurrentSelection(wasShownInDetails);
        }
    }
    #endregion
    #region GetImport_FromFileSystem
    private void importConnectionFromFileToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ImportFileDialog.Reset();
        // With name validation and the file-exists check off, the user can accept a name that does
        // not exist, which the "This folder" choice relies on.
        ImportFileDialog.ValidateNames = false;
        ImportFileDialog.CheckFileExists = false;
        ImportFileDialog.CheckPathExists = true;

        ImportFileDialog.FileName = "config.conf";
        ImportFileDialog.Filter = "OpenVPN/Viscosity Config(*.conf,*.ovpn,*.visz)|*.conf;*.ovpn;*.visz|This folder|";

        if (ImportFileDialog.ShowDialog() == DialogResult.OK)
        {
            string fileName;
            try
            {
                fileName = ImportFileDialog.FileName;
            }
            catch (Exception ex)
            {
                AppUtilities.ShowMessageBox(Localizer.Translate("INVALIDCONFIG", "Connection Import Failed!"), ex.Message, false, Location, Size, true, false, false, false, false, false);
                return;
            }
            try
            {
                // FilterIndex is 1-based: 1 is the config-file filter and imports the chosen file.
                // Any other index, the "This folder" entry, imports the whole folder that contains
                // the chosen name.
                if (ImportFileDialog.FilterIndex == 1)
                {
                    if (AppUtilities.ImportFile(fileName, true, false))
                    {
                        AppUtilities.ShowMessageBox(Localizer.Translate("CONNIMPORTED", "Connection Imported"), Localizer.Translate("CONNIMPORTEDDESC", "Viscosity has successfully imported the connection. It is now available in your connection list."), false, Location, Size, true, false, false, false, false, false);
                    }
                    else
                    {
                        AppUtilities.ShowMessageBox(Localizer.Translate("INVALIDCONFIG", "Connection Import Failed!"), Localizer.Translate("INVALIDCONFIGDESC", "The connection failed to be imported. Please check the import file for consitency and try again."), false, Location, Size, true, false, false, false, false, false);
                    }
                }
                else
                {
                    string path = new FileInfo(fileName).Directory.ToString();
                    AppUtilities.ImportFolder(path);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                AppUtilities.ShowMessageBox("Access Denied", ex.Message + string.Format("\r\n\r\nPlease ensure you have read and write access to this path and restart {0}. Please contact your System Administrator for further assistance.", "Viscosity"), false, null, null, true, false, false, false, false, false);
            }
            catch (Exception)
            {
                AppUtilities.ShowMessageBox(Localizer.Translate("INVALIDCONFIG", "Connection Import Failed!"), Localizer.Translate("INVALIDCONFIGDESC", "The connection failed to be imported. Please check the import file for consitency and try again."), false, Location, Size, true, false, false, false, false, false);
            }
        }
        Console.WriteLine(Directory.GetCurrentDirectory());
    }
    #endregion
    #region DuplicateConnection
    /// <summary>
    /// Duplicates a connection by importing its own config.conf again through ImportConfig, which
    /// adds it as a new connection. The result and out values are not used.
    /// </summary>
    private void duplicateConnectionToolStripMenuItem_Click(object sender, EventArgs e)
    {
        if (dgvConnections.SelectedRows[0].Index < 0)
        {
            return;
        }
        string profileKey = conns.FindByHashCode((int)dgvConnections.SelectedRows[0].Cells[3].Value).GetProfileKey();

        string configPath = Path.Combine(AppUtilities.GetConnectionsFolder(), profileKey, "config.conf");

        int rowHash;
        string importedKey;
        AppUtilities.ImportConfig(configPath, out rowHash, out importedKey, false, false, false, false, null, true);
    }
    #endregion
    #region New_AddConnection
    private void addConnectionToolStripMenuItem_Click(object sender, EventArgs e)
    {
        CfrmAddConnection cfrmAddConnection_ = new CfrmAddConnection();
        // Opens the same editor used for editing, flagged as a new connection and shown modally.
        cfrmAddConnection_.IsNewConnection = true;
        cfrmAddConnection_.StartPosition = FormStartPosition.CenterParent;
        cfrmAddConnection_.ShowDialog();
    }
    #endregion
    #region btnEdit_Click
    private void btnEdit_Click(object sender, EventArgs e)
    {
        // When RestrictEditing is on, this executable is relaunched with the runas verb and
        // "testAdminPrivs" and waited for. A start that throws, such as a declined elevation
        // prompt, shows the access-denied message and ends the edit.
        if (SettingsStore.GetBool("RestrictEditing"))
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.Verb = "runas";
            info.FileName = Assembly.GetExecutingAssembly().Location;
            info.Arguments = "testAdminPrivs";
            try
            {
                Process.Start(info).WaitForExit();
            }
            catch (Exception)
            {
                AppUtilities.ShowMessageBox(Localizer.Translate("ACCESSDENIED", "Access Denied"), Localizer.Translate("ACCESSDENIEDMSG", "Your administrator has restricted access to this feature and a valid Administrator login was not entered. Please contact your administrator for further information or access."), false, null, null, true, false, false, false, false, false);
                return;
            }
        }
        if (dgvConnections.SelectedRows.Count <= 0)
        {
            return;
        }
        int tmpConnNum = (int)dgvConnections.SelectedRows[0].Cells[3].Value;
        ProfileNode tmpConnection = conns.FindByHashCode(tmpConnNum);
        if (tmpConnection.GetNodeType() == "openvpn")
        {
            CfrmAddConnection cfrmAddConnection_ = new CfrmAddConnection();
            string tmpConnectionString = tmpConnection.GetProfileKey();
            OpenVpnConnection foundRealConnection = Connections[tmpConnectionString];
            cfrmAddConnection_.EditConnection(tmpConnectionString, tmpConnNum, foundRealConnection.GetConfig());
            cfrmAddConnection_.StartPosition = FormStartPosition.CenterParent;
            pbConnections.Select();
            // After a successful edit, the Details statistics combo is reset to hold only the
            // edited connection, which is then selected.
            if (cfrmAddConnection_.ShowDialog() == DialogResult.OK)
            {
                Details.Stats.comboBox1.Items.Clear();
                Details.Stats.comboBox1.Items.Add(foundRealConnection);
                Details.Stats.comboBox1.SelectedIndex = 0;
            }
        }
        else
        {
            // Folders are renamed inline: the name cell becomes current and editing starts with
            // its text selected.
            dgvConnections.CurrentCell = dgvConnections[1, dgvConnections.SelectedRows[0].Index];
            dgvConnections.BeginEdit(true);
        }
    }
    #endregion
    #endregion

    #region List of Connections Methods

    /// <summary>
    /// Creates a connection for every folder in the connections directory that holds a config.conf.
    /// </summary>
    private void LoadConnections()
    {
        Connections = new Dictionary<string, OpenVpnConnection>();
        List<string> loadedFolders = new List<string>();
        foreach (string folderName in getFolderNames())
        {
            try
            {
                // The folder name is parsed as the connection's int id, so a non-numeric folder
                // name throws here and is skipped.
                Connections[folderName] = new OpenVpnConnection(folderName, Convert.ToInt32(folderName), false, false);
                loadedFolders.Add(folderName);
                Connections[folderName].AddStateChanged(new ConnectionMonitor.StateChangedHandler(OnConnectionStateChanged));
            }
            catch (Exception)
            {
            }
        }

        // First drops stored entries whose connection did not load, then appends each loaded
        // connection missing from the tree as a top-level entry.
        RemoveMissingConnections(SettingsStore.GetTree());
        foreach (string connectionItem in loadedFolders)
        {
            if (!ContainsConnection(connectionItem, SettingsStore.GetTree()))
            {
                SettingsStore.AddToTree(new ProfileData("openvpn", connectionItem, null));
            }
        }
    }

    /// <summary>
    /// Marshals to the UI thread. Only a Connected state is passed to SelectIcon, which then skips
    /// counting; every other state passes -1 so all connections are recounted. Each new connection
    /// also queues an update check.
    /// </summary>
    private void OnConnectionStateChanged(object connection, int state)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => OnConnectionStateChanged(connection, state)));
            return;
        }
        SelectIcon((state == ConnectionMonitor.StateConnected) ? state : -1);
        PopulateActiveListCount();
        if (state == ConnectionMonitor.StateConnected)
        {
            Tracker.QueueCheck();
        }
    }

    /// <summary>
    /// Returns the names of subfolders of the connections folder that contain config.conf; other
    /// subfolders are ignored.
    /// </summary>
    private string[] getFolderNames()
    {
        string[] folders = Directory.GetDirectories(AppUtilities.GetConnectionsFolder());
        List<string> actualConnections = new List<string>();
        foreach (string directory in folders)
        {
            string folderName = Path.GetFileName(directory);
            if (File.Exists(Path.Combine(AppUtilities.GetConnectionsFolder(), folderName, "config.conf")))
            {
                actualConnections.Add(folderName);
            }
        }
        return actualConnections.ToArray();
    }

    /// <summary>
    /// Prunes stored connection entries with no loaded connection, in place and through every
    /// folder level. The i-- after a removal keeps the next entry from being skipped. Each level's
    /// list is then written back with SetTree.
    /// </summary>
    private void RemoveMissingConnections(List<ProfileData> profiles)
    {
        for (int i = 0; i < profiles.Count; i++)
        {
            ProfileData profile = profiles[i];
            if (profile.NodeType == "openvpn")
            {
                if (!Connections.ContainsKey(profile.Key))
                {
                    profiles.Remove(profile);
                    i--;
                }
            }
            else if (profile.NodeType == "folder")
            {
                RemoveMissingConnections(profile.Children);
            }
        }
        SettingsStore.SetTree(profiles);
    }

    /// <summary>
    /// Searches the whole stored tree, recursing into every entry's Children, for a connection
    /// entry with this key.
    /// </summary>
    private bool ContainsConnection(string key, List<ProfileData> profiles)
    {
        foreach (ProfileData profile in profiles)
        {
            if (profile.NodeType == "openvpn" && profile.Key == key)
            {
                return true;
            }
            if (ContainsConnection(key, profile.Children))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks the stored tree depth-first. counter is passed by ref, so numbering continues across
    /// folders. Any entry that is not "openvpn" is treated as a folder and searched through Children.
    /// "Not Found" is the sentinel for no match.
    /// </summary>
    private string FindConnectionByIndex(int index, List<ProfileData> profiles, ref int counter)
    {
        // With counter starting at 1 as callers pass it, the tree [A, Folder[B, C], D] numbers A
        // 1, B 2, C 3, D 4, so index 3 returns C's key.
        foreach (ProfileData profile in profiles)
        {
            if (profile.NodeType == "openvpn")
            {
                if (index == counter)
                {
                    return profile.Key;
                }
                counter++;
            }
            else
            {
                string key = FindConnectionByIndex(index, profile.Children, ref counter);
                if (key != "Not Found")
                {
                    return key;
                }
            }
        }
        return "Not Found";
    }

    #region AddNewConnection
    /// <summary>
    /// Registers a new connection under its folder key, appends its node at the end of the root,
    /// saves, and rebuilds the grid. The new node is the root's last child and so the grid's last
    /// row, which is selected; its hash code is returned.
    /// </summary>
    public int AddConnection(string key)
    {
        Connections[key] = new OpenVpnConnection(key, Convert.ToInt32(key), false, false);
        Connections[key].AddStateChanged(new ConnectionMonitor.StateChangedHandler(OnConnectionStateChanged));
        conns.AddChild(new ProfileNode(key, "openvpn"), -1);
        conns.SaveTree();
        RefreshConnectionList();
        dgvConnections.CurrentCell = dgvConnections.Rows[totConnsFromLastPopulate - 1].Cells[0];
        CheckIfDeleteWasTheCurrentSelection(false);

        return (int)dgvConnections.SelectedRows[0].Cells[3].Value;
    }

    private void AddFolder()
    {
        // A new folder named by the translated "My Folder" is appended at the end of the root; its
        // row is last, so it is selected.
        conns.AddChild(new ProfileNode(Localizer.Translate("My Folder", string.Empty), "folder"), -1);
        conns.SaveTree();
        RefreshConnectionList();
        dgvConnections.CurrentCell = dgvConnections.Rows[dgvConnections.RowCount - 1].Cells[0];
        btnOptionsDropDown.Enabled = false;
        // The options menu is disabled because it only applies to connections, not folders.
        btnOptionsDropDown.BackgroundImage = AppResources.OtherDisabled();
    }
    #endregion

    #region Encode/Decode
    private string EncodeValue(string value)
    {
        // Converts to a secure string and encodes it through CredentialStore; DecodeValue reverses
        // this.
        return CredentialStore.EncodeSecret(CredentialStore.ToSecureString(value));
    }

    private string DecodeValue(string value)
    {
        return CredentialStore.DecodeSecret(value);
    }

    private string EncodeValueAlt(string value)
    {
        // Same encoding as EncodeValue, used for the registry copy.
        return EncodeValue(value);
    }
    #endregion

    #endregion

    #region Preferences
    private void ckbSimDNS_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("SimultaneousDNS", this.ckbSimDNS.Checked);
    }

    private void ckbReconnectOnWake_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("ReconnectOnWake", this.ckbReconnectOnWake.Checked);
    }

    private void ckbCreateAdapterOnImport_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("CreateAdapterOnImport", this.ckbCreateAdapterOnImport.Checked);
    }

    private void ckbResetNetworkOnDisconnect_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("ResetNetOnDisconnect", this.ckbResetNetworkOnDisconnect.Checked);
    }

    private void btnClearCredentials_Click(object sender, EventArgs e)
    {
        CredentialStore.ForgetAll();
        AppUtilities.ShowMessageBox(Localizer.Translate("CREDENTIALSCLEARED", "Credentials Cleared"), Localizer.Translate("CREDENTIALSCLEAREDDESC", "All saved credentials have been removed from Viscosity's password storage system"), false, Location, Size, true, false, false, false, false, false);
    }

    private void ckbDisconnectIfIdle_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("DisconnectIfIdle", ckbDisconnectIfIdle.Checked);
        nudDisconnectIfIdle.Enabled = ckbDisconnectIfIdle.Checked;
        // The idle timer runs only while the option is on.
        if (ckbDisconnectIfIdle.Checked)
        {
            DisconnectTimer.Start();
            return;
        }
        DisconnectTimer.Stop();
    }

    private void nudDisconnectIfIdle_ValueChanged(object sender, EventArgs e)
    {
        // Stored as a whole number of minutes in string form; DisconnectTimer_Tick multiplies it
        // by 60.
        SettingsStore.SetString("DisconnectIfIdleTimeout", Convert.ToInt32(nudDisconnectIfIdle.Value).ToString());
    }

    private void ckbKeepFileNames_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("KeepFileNames", ckbKeepFileNames.Checked);
    }

    /// <summary>
    /// Bound to both SelectedIndexChanged and DropDownClosed. It saves the chosen set by index,
    /// relying on the shared order of the combo and _iconNames, and reloads the icons. The tray
    /// then shows closed unless some connection is running.
    /// </summary>
    private void cbMenuIcons_DropDownClosed(object sender, EventArgs e)
    {
        if (cbMenuIcons.SelectedIndex == -1)
        {
            return;
        }
        SettingsStore.SetString("MenuBarIcons", _iconNames[cbMenuIcons.SelectedIndex]);
        LoadMenuIcons();
        TrayIcon.Icon = _iconClosed;
        foreach (OpenVpnConnection connection in Connections.Values)
        {
            if (connection.IsRunning())
            {
                TrayIcon.Icon = _iconOpen;
                break;
            }
        }
    }

    private void ddlOpenVPNVersion_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Index 1 stores "2.3", index 2 stores "2.2", and any other index, including 0, stores
        // "Automatic".
        if (ddlOpenVPNVersion.SelectedIndex == 1)
        {
            SettingsStore.SetString("OpenVPNVer", "2.3");
            return;
        }
        if (ddlOpenVPNVersion.SelectedIndex == 2)
        {
            SettingsStore.SetString("OpenVPNVer", "2.2");
            return;
        }
        SettingsStore.SetString("OpenVPNVer", "Automatic");
    }

    private void ckbDetailsOnTop_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("DetailsOnTop", ckbDetailsOnTop.Checked);
        // One assignment sets both the Details window and its Stats window.
        Details.TopMost = Details.Stats.TopMost = ckbDetailsOnTop.Checked;
    }

    private void ckbDisplayIPInMenu_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("DisplayIPInMenu", ckbDisplayIPInMenu.Checked);
    }

    private void ckbStartAtLogin_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("StartAtLogin", ckbStartAtLogin.Checked);
        // Besides storing the flag, the login-start registration itself is updated.
        AppUtilities.SetStartAtLogin(ckbStartAtLogin.Checked, false);
    }

    private void ckbAutoUpdate_CheckedChanged(object sender, EventArgs e)
    {
        SettingsStore.SetBool("AutoUpdate", ckbAutoUpdate.Checked);
        // Turns the updater's automatic checking on or off to match the box.
        updater.SetAutoCheck(ckbAutoUpdate.Checked);
    }

    private void btnUpdateNow_Click(object sender, EventArgs e)
    {
        updater.CheckForUpdates(true);
    }

    /// <summary>
    /// Every 30 s, compares idle time with the timeout. With a 10-minute timeout the limit is 600
    /// s: 601 idle seconds disconnects every running connection and sends the disable-adapters
    /// command. This repeats on each tick while idle; parse or other errors are ignored.
    /// </summary>
    private void DisconnectTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            if (SettingsStore.GetBool("DisconnectIfIdle"))
            {
                // The millisecond count is cast to int and divided by 1000, dropping the fraction:
                // 600999 ms gives 600 s.
                int idleSeconds = (int)IdleTimer.GetIdleMilliseconds() / 1000;
                if (Convert.ToInt32(SettingsStore.GetString("DisconnectIfIdleTimeout")) * 60 < idleSeconds)
                {
                    foreach (OpenVpnConnection connection in Connections.Values)
                    {
                        if (connection.IsRunning())
                        {
                            connection.OnDisconnect();
                        }
                    }
                    string[] arrParams = new string[1];
                    arrParams[0] = "disableAllNetworkAdapters";
                    AppUtilities.SendHelperCommand(arrParams, false);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    #region View_UserInterface
    /// <summary>
    /// Setting Checked raises each CheckedChanged handler, so loading writes the same values back.
    /// It also calls SetStartAtLogin and SetAutoCheck again.
    /// </summary>
    private void PopulatePreferences()
    {
        ckbReconnectOnWake.Checked = SettingsStore.GetBool("ReconnectOnWake");
        ckbCreateAdapterOnImport.Checked = SettingsStore.GetBool("CreateAdapterOnImport");
        ckbResetNetworkOnDisconnect.Checked = SettingsStore.GetBool("ResetNetOnDisconnect");
        ckbKeepFileNames.Checked = SettingsStore.GetBool("KeepFileNames");

        if (SettingsStore.GetBool("DetailsOnTop"))
        {
            Details.Stats.TopMost = true;
            ckbDetailsOnTop.Checked = true;
            Details.TopMost = true;
        }
        else
        {
            Details.Stats.TopMost = false;
            ckbDetailsOnTop.Checked = false;
            Details.TopMost = false;
        }
        ckbDisplayIPInMenu.Checked = SettingsStore.GetBool("DisplayIPInMenu");

        ckbStartAtLogin.Checked = SettingsStore.GetBool("StartAtLogin");

        ckbDisconnectIfIdle.Checked = SettingsStore.GetBool("DisconnectIfIdle");
        // The timer is started directly as well, since CheckedChanged does not fire when the value
        // matches the designer default.
        if (SettingsStore.GetBool("DisconnectIfIdle"))
        {
            this.DisconnectTimer.Start();
        }
        if (!ckbDisconnectIfIdle.Checked)
        {
            nudDisconnectIfIdle.Enabled = false;
        }
        // Setting Value fires ValueChanged, which writes the same timeout back.
        nudDisconnectIfIdle.Value = Convert.ToDecimal(SettingsStore.GetString("DisconnectIfIdleTimeout"));

        // A blank or unknown stored version selects index 0, whose handler then stores
        // "Automatic".
        if (!string.IsNullOrWhiteSpace(SettingsStore.GetString("OpenVPNVer")) && _openVpnVersions.Contains(SettingsStore.GetString("OpenVPNVer")))
        {
            ddlOpenVPNVersion.SelectedIndex = _openVpnVersions.IndexOf(SettingsStore.GetString("OpenVPNVer"));
        }
        else
        {
            ddlOpenVPNVersion.SelectedIndex = 0;
        }

        #region Updates
        if (SettingsStore.GetBool("AutoUpdate"))
        {
            updater.SetAutoCheck(true);
            // With auto-update on, a check also starts at load; false is passed here, while the
            // Check Now button passes true.
            updater.CheckForUpdates(false);
            ckbAutoUpdate.Checked = true;
        }
        else
        {
            updater.SetAutoCheck(false);
            ckbAutoUpdate.Checked = false;
        }
        #endregion

        // This box reflects whether sp.config exists in the resources folder, not a stored
        // setting.
        ckbAllowUnsafeCommands.Checked = File.Exists(Path.Combine(AppUtilities.GetResourcesFolder(), "sp.config"));
        ckbSimDNS.Checked = SettingsStore.GetBool("SimultaneousDNS");
    }
    #endregion
    #endregion

    #region Command Line
    /// <summary>
    /// Runs one request and returns a status string, which the pipe server sends back to its
    /// client. Background callers are marshalled to the UI thread and wait. Forms are checked in
    /// order: serial link, URL control, GiveFocus, exit, an existing file path to import, connect
    /// or disconnect, getname and getstate. Any exception or unmatched form returns "Invalid
    /// Argument/s".
    /// </summary>
    public string HandleCommandLine(string[] cliArgsReceived)
    {
        if (InvokeRequired)
        {
            return (string)Invoke(new Func<string>(() => HandleCommandLine(cliArgsReceived)));
        }

        try
        {
            if (cliArgsReceived.Length < 2)
            {
                return "Invalid Argument/s";
            }
            var cliArg = cliArgsReceived[1];
            // The serial-link prefix is 18 characters; the rest is split on '/' into URL-escaped
            // registrant and key.
            if (cliArg.Length > 18 && cliArg.StartsWith("viscosityserial://"))
            {
                string serialData = cliArg.Substring(18);
                string[] array = serialData.Split(new char[] { '/' });
                string registrant = Uri.UnescapeDataString(array[0]);
                string licenseKey = Uri.UnescapeDataString(array[1]);
                if (LicenseValidator.smethod_1(registrant, licenseKey, "viswin"))
                {
                    // The validated name and key are placed into a fixed text layout and encoded
                    // through LicenseDecoder.smethod_1 before storing.
                    string licenseText = string.Format("(dp0\nS'{0}'\np1\nS'{1}'\np2\nsS'{2}'\np3\nS'{3}'\np4\ns.", "key", licenseKey, "name", registrant);
                    SettingsStore.SetString("License", LicenseDecoder.smethod_1(Encoding.UTF8.GetBytes(licenseText)));
                    // The last check is set to one hour ago and the last successful check to seven
                    // days ago; the tracker reloads these next.
                    SettingsStore.SetString("LastVUpdateCheck", AppUtilities.ToUnixTime(DateTime.Now.AddHours(-1)).ToString());
                    SettingsStore.SetString("LastSuccessfulVUpdateCheck", AppUtilities.ToUnixTime(DateTime.Now.AddDays(-7)).ToString());

                    ActiveForm.Tracker.LoadCheckTimes();
                    SetRegistered(registrant);
                    AppUtilities.ShowMessageBox(Localizer.Translate("REGOSUCCESS", "Registration Successful"), Localizer.Translate("REGOSUCCESSDESC", "Registration was successful. All limits have been removed. Thank you for purchasing Viscosity!"), false, null, null, true, false, false, false, false, false);
                    return "Registration Successful";
                }
                AppUtilities.ShowMessageBox(Localizer.Translate("INVALIDLIC", "Invalid License"), Localizer.Translate("INVALIDLICLINKDESC", "The license key link you clicked was incomplete or invalid. Please try registering Viscosity by clicking Register in the About tab."), false, null, null, true, false, false, false, false, false);
                return "Invalid License";
            }
            // The URL-control prefix is 12 characters, and more than 13 are required. Requests
            // look like prefix + action/name[/value/value]: "connect/Office" asks the connection
            // named Office to connect. The whole form is refused unless AllowURLControl is set.
            if (cliArg.Length > 13 && cliArg.StartsWith("viscosity://"))
            {
                if (!SettingsStore.GetBool("AllowURLControl"))
                {
                    return "Disabled";
                }
                var cliArgParams = cliArg.Substring(12).Split(new char[] { '/' });
                var cliArg1 = Uri.UnescapeDataString(cliArgParams[0]);

                if (cliArg1 == "enc")
                {
                    // With "enc", everything after it is joined, Base64-decoded as UTF-8 and then
                    // parsed like a plain request.
                    string encoded = string.Join("/", cliArgParams, 1, cliArgParams.Length - 1);
                    string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
                    cliArgParams = decoded.Split(new char[] { '/' });
                    cliArg1 = Uri.UnescapeDataString(cliArgParams[0]);
                }

                var connectionString = Uri.UnescapeDataString(cliArgParams[1]);
                string serial1 = null;
                string serial2 = null;
                if (cliArgParams.Length > 2)
                {
                    serial1 = Uri.UnescapeDataString(cliArgParams[2]);
                }
                if (cliArgParams.Length > 3)
                {
                    serial2 = Uri.UnescapeDataString(cliArgParams[3]);
                }
                foreach (OpenVpnConnection connection in Connections.Values)
                {
                    // Names match case-insensitively against each connection's "name" setting, and
                    // the first match wins.
                    if (connection.GetConfig().GetViscositySetting("name").ToLower(CultureInfo.InvariantCulture) == connectionString.ToLower(CultureInfo.InvariantCulture))
                    {
                        // The two extra values are handed over as pending credentials only for
                        // "connect" and only when both are present.
                        if (cliArg1 == "connect" && serial1 != null && serial2 != null)
                        {
                            connection.SetPendingCredentials(serial1, serial2);
                        }
                        ToggleConnection(connection, cliArg1);
                        return "Connection \"" + connectionString + "\" told to " + cliArg;
                    }
                }
                return "Invalid Argument/s";
            }
            if (cliArg == "GiveFocus")
            {
                preferences_Click(null, null);
                return "Activated Viscosity";
            }
            if (cliArg.ToLower(CultureInfo.InvariantCulture) == "exit")
            {
                ExitApplication(false);
                return "Exited Viscosity";
            }
            // A path to an existing file is imported as a connection, with a success or failure
            // message.
            if (File.Exists(cliArg))
            {
                try
                {
                    if (AppUtilities.ImportFile(cliArg, true, false))
                    {
                        AppUtilities.ShowMessageBox(Localizer.Translate("CONNIMPORTED", "Connection Imported"), Localizer.Translate("CONNIMPORTEDDESC", "Viscosity has successfully imported the connection. It is now available in your connection list."), false, null, null, true, false, false, false, false, false);
                        return "Connection Imported";
                    }
                    AppUtilities.ShowMessageBox(Localizer.Translate("INVALIDCONFIG", "Connection Import Failed!"), Localizer.Translate("INVALIDCONFIGDESC", "The connection failed to be imported. Please check the import file for consitency and try again."), false, null, null, true, false, false, false, false, false);
                    return "Connection Import Failed";
                }
                catch (UnauthorizedAccessException ex)
                {
                    var message = ex.Message + string.Format("\r\n\r\nPlease ensure you have read and write access to this path and restart {0}. Please contact your System Administrator for further assistance.", "Viscosity");
                    AppUtilities.ShowMessageBox("Access Denied", message, false, null, null, true, false, false, false, false, false);
                }
                catch (Exception)
                {
                    AppUtilities.ShowMessageBox(Localizer.Translate("INVALIDCONFIG", "Connection Import Failed!"), Localizer.Translate("INVALIDCONFIGDESC", "The connection failed to be imported. Please check the import file for consitency and try again."), false, Location, Size, true, false, false, false, false, false);
                }
                return "Invalid Argument/s";
            }
            if (cliArg.ToLower(CultureInfo.InvariantCulture) == "connect" || cliArg.ToLower(CultureInfo.InvariantCulture) == "disconnect")
            {
                cliArg = cliArg.ToLower(CultureInfo.InvariantCulture);
                var cliArgTarPat = cliArgsReceived[2];
                // "all" connects only disconnected connections, or disconnects any that are not
                // disconnected; any other target is matched by name.
                if (cliArgTarPat.ToLower(CultureInfo.InvariantCulture) == "all")
                {
                    if (cliArg == "connect")
                    {
                        foreach (OpenVpnConnection current in Connections.Values)
                        {
                            if (current.GetState() == ConnectionMonitor.StateDisconnected)
                            {
                                ToggleConnection(current, cliArg);
                            }
                        }
                        return "All connections told to connect";
                    }
                    if (cliArg == "disconnect")
                    {
                        foreach (OpenVpnConnection current in Connections.Values)
                        {
                            if (current.GetState() != ConnectionMonitor.StateDisconnected)
                            {
                                current.OnDisconnect();
                            }
                        }
                        return "All connections told to disconnect";
                    }
                    return "Invalid Argument/s";
                }
                foreach (OpenVpnConnection current in Connections.Values)
                {
                    if (current.GetConfig().GetViscositySetting("name").ToLower(CultureInfo.InvariantCulture) == cliArgTarPat.ToLower(CultureInfo.InvariantCulture))
                    {
                        ToggleConnection(current, cliArg);
                        return "Connection \"" + cliArgTarPat + "\" told to " + cliArg;
                    }
                }
                return "Could not find connection \"" + cliArgTarPat + "\"";
            }
            if (cliArg.ToLower(CultureInfo.InvariantCulture) == "getname")
            {
                try
                {
                    var counter = 1;
                    int index = Convert.ToInt32(cliArgsReceived[2]);
                    // An index above the connection count answers "Not Found" without searching:
                    // with 5 connections, index 6 is rejected.
                    if (Connections.Count < index)
                    {
                        return "Not Found";
                    }
                    var key = FindConnectionByIndex(index, SettingsStore.GetTree(), ref counter);
                    return (key == "Not Found") ? key : Connections[key].GetDisplayName();
                }
                catch (Exception)
                {
                    return "Invalid Argument/s";
                }
            }
            if (cliArg.ToLower(CultureInfo.InvariantCulture) == "getstate")
            {
                // A name match is tried first; failing that, the argument is read as a 1-based
                // tree index as for getname.
                string target = cliArgsReceived[2];
                foreach (OpenVpnConnection current in Connections.Values)
                {
                    if (current.GetConfig().GetViscositySetting("name").ToLower(CultureInfo.InvariantCulture) == target.ToLower(CultureInfo.InvariantCulture))
                    {
                        return current.GetStateText();
                    }
                }
                try
                {
                    var counter = 1;
                    int index = Convert.ToInt32(cliArgsReceived[2]);
                    if (Connections.Count < index)
                    {
                        return "Not Found";
                    }
                    var key = FindConnectionByIndex(index, SettingsStore.GetTree(), ref counter);
                    return (key == "Not Found") ? key : Connections[key].GetStateText();
                }
                catch (Exception)
                {
                }
                return "Not Found";
            }
        }
        catch (Exception)
        {
        }
        return "Invalid Argument/s";
    }
    #endregion

    #region SetActive/DeactiveConnection
    public void OnConnectMenuClick(object sender, EventArgs e)
    {
        // The tray item's Tag holds the connection's key in Connections.
        OpenVpnConnection connection = Connections[((ToolStripMenuItem)sender).Tag.ToString()];
        ToggleConnection(connection, null);
    }

    // Both Connect and Disconnect happen here.
    private void ToggleConnection(OpenVpnConnection connection, string connectOrDisconnect)
    {
        // While unregistered, every toggle runs the trial check first, which may end the process.
        if (!regState)
        {
            CheckTrial();
        }
        string deviceNode = null;
        // The first dev-node value names the adapter; it stays null when the config has none.
        if (connection.GetConfig().GetOptionValues("dev-node") != null)
        {
            deviceNode = connection.GetConfig().GetOptionValues("dev-node")[0];
        }
        // With no explicit action the current state decides: disconnected connects, connected or
        // connecting disconnects, and any other state does nothing. An explicit "connect" or
        // "disconnect" applies regardless of state.
        if ((connectOrDisconnect == null && connection.GetState() == ConnectionMonitor.StateDisconnected) || (connectOrDisconnect != null && connectOrDisconnect == "connect"))
        {
            if (connection.GetConfig().ShouldManageAdapter())
            {
                // When AdapterExists returns false for the node and other connections are running,
                // the user is asked first. If the user agrees, they are disconnected and flagged
                // to reconnect. Declining returns without connecting.
                if (!AppUtilities.AdapterExists(deviceNode))
                {
                    var anyConnected = false;
                    foreach (OpenVpnConnection connection2 in Connections.Values)
                    {
                        if (connection2.IsRunning())
                        {
                            anyConnected = true;
                            break;
                        }
                    }
                    var proceed = true;
                    // With nothing else running, proceed stays true and no question is asked.
                    if (anyConnected)
                    {
                        proceed = (bool)AppUtilities.ShowMessageBox(Localizer.Translate("ADAPTERREQUIRED", "Adapter Required"), Localizer.Translate("ADAPTERREQUIREDDESC", "Viscosity has detected that this connection does not have an associated network adapter. Viscosity must disconnect your active connection/s to be able to create a network adapter for this connection. They will be automatically reconnected once the network adapter has been created.\r\n\r\nDo you wish to continue?"), true, null, null, true, false, false, false, false, false)[0];

                        if (proceed)
                        {
                            foreach (OpenVpnConnection connection3 in Connections.Values)
                            {
                                if (connection3.IsRunning())
                                {
                                    connection3.OnDisconnect();
                                    connection3.SetAutoReconnect(true);
                                }
                            }
                            // Waits up to 10 s for everything to report disconnected before the
                            // adapter is created.
                            WaitForDisconnect();
                        }
                    }
                    if (proceed)
                    {
                        try
                        {
                            // Marks the adapter as missing before connecting. Errors from either
                            // call are ignored, and the method returns either way.
                            connection.MarkAdapterMissing();
                            connection.OnConnect();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return;
                }
                connection.OnConnect();
                return;
            }
            connection.OnConnect();
            return;
        }
        else if ((connectOrDisconnect == null && (connection.GetState() == ConnectionMonitor.StateConnected || connection.GetState() == ConnectionMonitor.StateConnecting)) || (connectOrDisconnect != null && connectOrDisconnect == "disconnect"))
        {
            // Also reached for "disconnect" requests on a connection that is already disconnected.
            connection.OnDisconnect();
        }
    }
    #endregion

    #region Licensing & Registration
    /// <summary>
    /// Marks the app registered: shows "Registered To: name" and hides and disables the Register
    /// and Purchase buttons.
    /// </summary>
    private void SetRegistered(string registrant)
    {
        regState = true;
        this.lblRegisteredTo.Text = Localizer.Translate("REGISTEREDTO", "Registered To") + ": " + registrant;
        this.lblRegisteredTo.Visible = true;
        this.btnRegister.Visible = false;
        this.btnRegister.Enabled = false;
        this.btnPurchase.Enabled = false;
        this.btnPurchase.Visible = false;
    }

    /// <summary>
    /// Reverses SetRegistered, so ToggleConnection runs the trial check again.
    /// </summary>
    private void ClearRegistration()
    {
        this.regState = false;
        this.lblRegisteredTo.Visible = false;
        this.btnRegister.Visible = true;
        this.btnRegister.Enabled = true;
        this.btnPurchase.Enabled = true;
        this.btnPurchase.Visible = true;
    }

    private void btnRegister_Click(object sender, EventArgs e)
    {
        CfrmRegister cfrmRegister_ = new CfrmRegister();
        cfrmRegister_.StartPosition = FormStartPosition.CenterScreen;
        if (cfrmRegister_.ShowDialog() == DialogResult.OK)
        {
            // The name typed in the dialog becomes the registrant shown.
            SetRegistered(cfrmRegister_.tbName.Text);
            cfrmRegister_.Close();
            cfrmRegister_.Dispose();
            AppUtilities.ShowMessageBox(Localizer.Translate("REGOSUCCESS", "Registration Successful"), Localizer.Translate("REGOSUCCESSDESC", "Registration was successful. All limits have been removed. Thank you for purchasing Viscosity!"), false, null, null, true, false, false, false, false, false);
        }
    }

    #region Trial Period
    /// <summary>
    /// Works out days left in a 30-day trial from three stored copies of the first-use time: a
    /// hidden file, a current-user registry value and the "Launch" setting, each encoded. A missing
    /// copy is written with now, and an unreadable one counts as now. The earliest of the three is
    /// used and written over any later copy. Days left are 30 minus whole days since then, or 0
    /// when the clock reads earlier than that time.
    /// </summary>
    private void CheckTrial()
    {
        DateTime now = DateTime.Now;
        long num = AppUtilities.ToUnixTime(DateTime.Now);
        string path = AppUtilities.smethod_19();
        long trialLong1;
        long trialLong;
        long trialLong2;
        if (!File.Exists(path))
        {
            try
            {
                File.WriteAllText(path, this.EncodeValue(num.ToString()), Encoding.UTF8);
                // Random.Next excludes its upper bound, so the day is below today's day number (1
                // when today is the 1st), then capped at 28 for February and 30 otherwise.
                int day = new Random().Next(1, now.Day);
                int month = new Random().Next(1, now.Month);

                if (month == 2)
                {
                    if (day > 28)
                        day = 28;
                }
                else if (day > 30)
                    day = 30;

                DateTime dateTime = new DateTime(now.Year, month, day, now.Hour, now.Minute, now.Second);
                File.SetCreationTime(path, dateTime);
                File.SetLastAccessTime(path, dateTime);
                File.SetLastWriteTime(path, dateTime);
                // The new file's times are set to that earlier date in the current year, and it is
                // marked hidden.
                File.SetAttributes(path, FileAttributes.Hidden);
            }
            catch (Exception)
            {
            }
            trialLong1 = num;
        }
        else
        {
            try
            {
                trialLong1 = (long)Convert.ToDouble(this.DecodeValue(File.ReadAllText(path, Encoding.UTF8)));
            }
            catch (Exception)
            {
                trialLong1 = num;
            }
        }
        RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer");
        if (registryKey.GetValue("FileFoundBandHook") == null)
        {
            registryKey.SetValue("FileFoundBandHook", EncodeValueAlt(num.ToString()));
            trialLong2 = num;
        }
        else
        {
            try
            {
                trialLong2 = (long)Convert.ToDouble(DecodeValue((string)registryKey.GetValue("FileFoundBandHook")));
            }
            catch (Exception)
            {
                trialLong2 = num;
            }
        }
        if (SettingsStore.GetString("Launch") == String.Empty)
        {
            SettingsStore.SetString("Launch", EncodeValue(num.ToString()));
            trialLong = num;
        }
        else
        {
            try
            {
                trialLong = (long)Convert.ToDouble(DecodeValue(SettingsStore.GetString("Launch")));
            }
            catch (Exception)
            {
                trialLong = num;
            }
        }
        List<long> list = new List<long>(new long[] {
                            trialLong1,
                            trialLong,
                            trialLong2
                        });
        // After sorting ascending, list[0] is the earliest of the three times.
        list.Sort();
        long trialMax = list[0];
        if (trialLong1 > trialMax)
        {
            try
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.WriteAllText(path, this.EncodeValue(trialMax.ToString()));
                File.SetAttributes(path, FileAttributes.Hidden);
            }
            catch (Exception) { }
        }
        if (trialLong > trialMax)
        {
            SettingsStore.SetString("Launch", this.EncodeValue(trialMax.ToString()));
        }
        if (trialLong2 > trialMax)
        {
            try
            {
                registryKey.SetValue("FileFoundBandHook", this.EncodeValueAlt(trialMax.ToString()));
            }
            catch (Exception) { }
        }

        int num2 = 0;
        if (num < trialMax)
        {
            num2 = 0;
        }
        else
        {
            try
            {
                // 86400 s per day, with integer division: 10.5 days since first use gives 907200 /
                // 86400 = 10, leaving 20 days.
                num2 = Convert.ToInt32(30L - (num - trialMax) / 86400L);
            }
            catch (Exception)
            {
                num2 = 0;
            }
        }
        object obj = null;
        // At 0 or less the tray menu is detached and the expiry message shown. At 1 a warning
        // shows every time; at 5 or fewer and 10 or fewer a warning shows once each, remembered by
        // flags.
        if (num2 <= 0)
        {
            this.RemoveContextMenu();
            obj = AppUtilities.ShowMessageBox(Localizer.Translate("TRIALEXPIRED", "Trial Period Expired!"), Localizer.Translate("TRIALEXPIREDDESC", "Your trial period has expired. If you like Viscosity please purchase it for unrestricted use."), false, null, null, true, false, false, false, true, false)[0];
        }
        else if (num2 <= 1)
        {
            obj = AppUtilities.ShowMessageBox(Localizer.Translate("TRAILWARNING", "Please purchase Viscosity!"), Localizer.Translate("TRAILWARNING1DAYDESC", "Your trial period expires in 1 day! If you like Viscosity please purchase it for unrestricted use."), false, null, null, true, false, false, false, false, true)[0];
        }
        else if (num2 <= 5)
        {
            if (!SettingsStore.GetBool("5DayWarning"))
            {
                obj = AppUtilities.ShowMessageBox(Localizer.Translate("TRAILWARNING", "Please purchase Viscosity!"), string.Format(Localizer.Translate("TRAILWARNINGDESC", "Your trial period expires in {0:d} days. If you like Viscosity please purchase it for unrestricted use."), num2), false, null, null, true, false, false, false, false, true)[0];
                SettingsStore.SetBool("5DayWarning", true);
            }
        }
        else if (num2 <= 10)
        {
            if (!SettingsStore.GetBool("10DayWarning"))
            {
                obj = AppUtilities.ShowMessageBox(Localizer.Translate("TRAILWARNING", "Please purchase Viscosity!"), string.Format(Localizer.Translate("TRAILWARNINGDESC", "Your trial period expires in {0:d} days. If you like Viscosity please purchase it for unrestricted use."), num2), false, null, null, true, false, false, false, false, true)[0];
                SettingsStore.SetBool("10DayWarning", true);
            }
        }
        if (obj != null)
        {
            // A bool false from the dialog opens the store page. The string "Append" opens
            // registration: success re-attaches the tray menu and registers, and cancelling exits.
            if (obj.GetType() == typeof(bool))
            {
                if ((bool)obj == false)
                {
                    AppUtilities.OpenUrl("https://secure.gardarex.example/store/viscosity");
                }
            }
            else if (obj.GetType() == typeof(string))
            {
                if ((string)obj == "Append")
                {
                    CfrmRegister cfrmRegister = new CfrmRegister();
                    cfrmRegister.StartPosition = FormStartPosition.CenterScreen;
                    if (cfrmRegister.ShowDialog() == DialogResult.OK)
                    {
                        this.SetContextMenu();
                        this.SetRegistered(cfrmRegister.tbName.Text);
                        AppUtilities.ShowMessageBox(Localizer.Translate("REGOSUCCESS", "Registration Successful"), Localizer.Translate("REGOSUCCESSDESC", "Registration was successful. All limits have been removed. Thank you for purchasing Viscosity!"), false, null, null, true, false, false, false, false, false);
                        return;
                    }
                    Environment.Exit(-1);
                }
            }
        }
        if (num2 <= 0)
        {
            // An expired trial that was not registered above ends the process with code -1.
            Environment.Exit(-1);
        }
    }
    #endregion
    #endregion

    #region Named Pipe Server
    /// <summary>
    /// The per-user pipe name is this prefix plus the user name; Program is the client end.
    /// </summary>
    public const string PipeName = "VISCOSITYApPListenForCLIARGs123asd1dnc91bd732vb17234rhca8sd2";

    /// <summary>
    /// Loops forever, creating one server instance per client. A failure inside AcceptPipeClient is
    /// swallowed, and the loop simply tries again.
    /// </summary>
    public void RunPipeServer()
    {
        while (true)
        {
            AcceptPipeClient();
        }
    }

    public void AcceptPipeClient()
    {
        try
        {
            // The access rule added below grants only the current Windows user read and write
            // access to the pipe.
            PipeSecurity pipeSecurity = new PipeSecurity();
            // Mono can't map the user name to an account and throws, so the rule is Windows only.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            // 254 is the largest explicit instance count the pipe class accepts. Message mode and
            // 1024-byte buffers are used in both directions.
            // Mono supports neither message mode nor an access rule, so elsewhere the pipe is a plain
            // byte-mode pipe under the same per-user name.
            NamedPipeServerStream stream = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new NamedPipeServerStream(PipeName + Environment.UserName, PipeDirection.InOut, 254, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 1024, 1024, pipeSecurity)
                : new NamedPipeServerStream(PipeName + Environment.UserName, PipeDirection.InOut, 254, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024);
            // Blocks until a client connects. The stream goes to its own thread, and the loop
            // opens another instance, so several clients can be served at once.
            stream.WaitForConnection();
            Thread processer = new Thread(new ParameterizedThreadStart(ProcessClientThreads));
            processer.Start(stream);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Reads one string array from the client, runs it through HandleCommandLine, writes the result
    /// back as one line, and closes the stream. Any failure, including a rejected type, ends the
    /// exchange with no reply.
    /// </summary>
    private void ProcessClientThreads(object threadParam)
    {
        using (NamedPipeServerStream stream = (NamedPipeServerStream)threadParam)
        {
            try
            {
                BinaryFormatter serializer = new BinaryFormatter();
                // The binder limits deserialization to string arrays and strings.
                serializer.Binder = new StringArrayBinder();
                string[] cliArgsReceived = (string[])serializer.Deserialize(stream);
                // HandleCommandLine marshals to the UI thread, so this thread waits there until
                // the request is done.
                string callbackOnDisplayOnly = HandleCommandLine(cliArgsReceived);
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(callbackOnDisplayOnly);
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Accepts only the string[] and string type names and throws SerializationException for any
    /// other type, which stops deserialization.
    /// </summary>
    private sealed class StringArrayBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(string[]).FullName || typeName == typeof(string).FullName)
            {
                return Type.GetType(typeName);
            }
            throw new SerializationException("Unexpected type: " + typeName);
        }
    }
    #endregion

    #region Disconnect
    /// <summary>
    /// Polls AllDisconnected once a second, up to 10 times, so it returns after at most about 10 s
    /// whether or not everything has stopped.
    /// </summary>
    public void WaitForDisconnect()
    {
        int attempts = 0;
        while (attempts < 10)
        {
            if (AllDisconnected())
            {
                break;
            }
            attempts++;
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Requests disconnect of every connection that is not already disconnected, optionally waiting
    /// through WaitForDisconnect.
    /// </summary>
    public void DisconnectAll(bool wait)
    {
        foreach (OpenVpnConnection current in Connections.Values)
        {
            if (current.GetState() != ConnectionMonitor.StateDisconnected)
            {
                current.OnDisconnect();
            }
        }
        if (wait)
        {
            WaitForDisconnect();
        }
    }

    /// <summary>
    /// True when no connection reports a state other than disconnected, including when there are no
    /// connections.
    /// </summary>
    public bool AllDisconnected()
    {
        foreach (OpenVpnConnection current in Connections.Values)
        {
            if (current.GetState() != ConnectionMonitor.StateDisconnected)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Marshals to the UI thread, disconnects everything without waiting, clears registration and
    /// reruns the trial check, which may show an expiry message and exit.
    /// </summary>
    public void ResetSession()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(ResetSession));
            return;
        }
        DisconnectAll(false);
        regState = false;
        ClearRegistration();
        CheckTrial();
    }
    #endregion

    #region Dgv context menu
    private void cmsDGVEdit_Click(object sender, EventArgs e)
    {
        btnEdit_Click(null, null);
    }

    private void cmsDGVDelete_Click(object sender, EventArgs e)
    {
        btnRemove_Click(null, null);
    }

    private void cmsDGVConnect_Click(object sender, EventArgs e)
    {
        // MouseClick stores the right-clicked row's hash in the Tag; with no Tag the selected row
        // is used, and an unreadable Tag leaves -1.
        int rowHashCode = -1;
        if (((ToolStripMenuItem)sender).Tag == null)
        {
            rowHashCode = (int)dgvConnections.SelectedRows[0].Cells[3].Value;
        }
        else
        {
            try
            {
                rowHashCode = (int)((ToolStripMenuItem)sender).Tag;
            }
            catch (Exception) { }
        }
        ProfileNode tmpChosenConnection = conns.FindByHashCode(rowHashCode);
        if (tmpChosenConnection == null)
        {
            return;
        }
        // Only connection nodes toggle; folders are ignored.
        if (tmpChosenConnection.GetNodeType() == "openvpn")
        {
            string tmpConnectionString = tmpChosenConnection.GetProfileKey();
            OpenVpnConnection chosenConnection = Connections[tmpConnectionString];

            ToggleConnection(chosenConnection, null);
        }
    }

    private void dgvConnections_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click selects the row under the pointer first, so the menu and its
                // actions refer to that row.
                int row = dgvConnections.HitTest(e.X, e.Y).RowIndex;
                if (row >= 0 && row <= dgvConnections.Rows.Count)
                {
                    dgvConnections.CurrentCell = dgvConnections.Rows[row].Cells[0];
                    int rowHashCode = (int)dgvConnections.SelectedRows[0].Cells[3].Value;
                    ProfileNode tmpForCurrentConn = conns.FindByHashCode(rowHashCode);
                    if (tmpForCurrentConn == null)
                    {
                        return;
                    }
                    if (tmpForCurrentConn.GetNodeType() == "openvpn")
                    {
                        string tmpStringForCurrentConnKey = tmpForCurrentConn.GetProfileKey();
                        cmsDGVConnect.Tag = rowHashCode;
                        OpenVpnConnection tmpUnderLyingVpnCon = Connections[tmpStringForCurrentConnKey];

                        // The first item reads Disconnect for a running connection and Connect
                        // otherwise.
                        if (tmpUnderLyingVpnCon.IsRunning())
                        {
                            cmsDGVConnect.Text = Localizer.Translate("Disconnect", string.Empty);
                        }
                        else
                        {
                            cmsDGVConnect.Text = Localizer.Translate("Connect", string.Empty);
                        }
                        cmsDGVConnect.Enabled = true;
                        cmsDGVDetails.Enabled = true;
                        cmsDGVConnLog.Enabled = true;
                        if (tmpForCurrentConn.IsNotBusy())
                        {
                            cmsDGVEdit.Enabled = true;
                        }
                        else
                        {
                            cmsDGVEdit.Enabled = false;
                        }
                    }
                    else
                    {
                        // For folders, connect, details and log are disabled but edit (rename)
                        // stays enabled.
                        cmsDGVConnect.Text = Localizer.Translate("Connect", string.Empty);
                        cmsDGVConnect.Enabled = false;
                        cmsDGVDetails.Enabled = false;
                        cmsDGVConnLog.Enabled = false;
                        cmsDGVEdit.Enabled = true;
                    }
                    // Opens at the click point, converted to screen coordinates.
                    cmsDGV.Show(((Control)sender).PointToScreen(e.Location));
                }
            }
        }
        catch (Exception) { }
    }

    private void cmsDGVDetails_Click(object sender, EventArgs e)
    {
        // The sender decides in details_Click which connection and page are shown.
        details_Click(sender, null);
    }

    private void cmsDGVConnLog_Click(object sender, EventArgs e)
    {
        details_Click(sender, null);
    }
    #endregion

    #region Form_GraphicStuffs
    protected override void OnPaint(PaintEventArgs e)
    {
        this.SuspendLayout();
        using (var solidBrush = new SolidBrush(Color.FromArgb(255, 226, 226, 226)))
        {
            // Fills everything below the toolbar with the same 226 gray as the panels. The form is
            // opaque and user-painted, so the toolbar strip keeps the glass or black background.
            Rectangle rect = new Rectangle(0, pbToolBarBack.Height, ClientSize.Width, ClientSize.Height);
            e.Graphics.FillRectangle(solidBrush, rect);
        }
        base.OnPaint(e);

        this.ResumeLayout();
    }
    #endregion

    /// <summary>
    /// Disposes the designer's container, which owns the timers, tray icon and context menus
    /// created with it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region TestingAdminPrivs
    /// <summary>
    /// With AutoCheck on, Checked has already flipped before Click runs, so it is flipped back to
    /// the prior state first. Enabling asks for confirmation. The elevated helper gets "DisaBle"
    /// when the option was on and "EnaBle" when it was off. The final state comes from whether the
    /// file from GetUnsafeCommandsFlagPath exists.
    /// </summary>
    private void ckbAllowUnsafeCommands_Click(object sender, EventArgs e)
    {
        System.Console.WriteLine(this.ckbAllowUnsafeCommands.Checked.ToString());
        // Puts the box back to its state before the click, since Checked flips before Click runs.
        this.ckbAllowUnsafeCommands.Checked = !this.ckbAllowUnsafeCommands.Checked;
        bool proceed = true;
        // After the flip-back, an unchecked box means the user is turning the option on, and only
        // that direction asks for confirmation; declining leaves everything unchanged.
        if (!this.ckbAllowUnsafeCommands.Checked && !(bool)AppUtilities.ShowMessageBox(Localizer.Translate("ENABLEUNSAFECOMMANDSTITLE", "Enable unsafe OpenVPN Commands?"), Localizer.Translate("ENABLEUNSAFECOMMANDS", "Allowing unsafe OpenVPN commands can allow an attacker to cause damage to your computer or gain full Administrator privileges. Are you sure you wish to enable unsafe OpenVPN commands? You will need to pass UAC/Administrator checks to enable this option."), true, null, null, true, false, false, false, false, false)[0])
        {
            proceed = false;
        }
        if (proceed)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.Verb = "runas";
            processStartInfo.FileName = Assembly.GetExecutingAssembly().Location;
            processStartInfo.Arguments = "setBypassUnsafeCommands " + ((this.ckbAllowUnsafeCommands.Checked) ? "DisaBle" : "EnaBle");
            try
            {
                // Waits for the elevated helper, then sets the box from whether the flag file
                // exists. A failed or declined launch leaves the restored state.
                Process.Start(processStartInfo).WaitForExit();
                if (File.Exists(AppUtilities.GetUnsafeCommandsFlagPath()))
                {
                    this.ckbAllowUnsafeCommands.Checked = true;
                }
                else
                {
                    this.ckbAllowUnsafeCommands.Checked = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
    #endregion

    #region Details Window
    /// <summary>
    /// With no connections, disables the tray Details item and hides both Details windows.
    /// Otherwise it enables the item, and when the deleted connection was on show it switches
    /// Details to the default connection.
    /// </summary>
    private void CheckIfDeleteWasTheCurrentSelection(bool wasSelected)
    {
        if (Connections.Count == 0)
        {
            details.Enabled = false;
            Details.Stats.Hide();
            Details.Hide();
        }
        else
        {
            details.Enabled = true;
            if (wasSelected)
            {
                Details.ShowDefaultConnection();
            }
        }
    }
    #endregion

    #region Designer
    /// <summary>
    /// Designer-built layout: the form starts at client 590x365 with the size limited to 606x403 up
    /// to 606x3000. Five toolbar boxes share one Click and one Paint handler and tell panels apart
    /// by Tag. cbMenuIcons routes both SelectedIndexChanged and DropDownClosed to one handler. The
    /// grid edits only programmatically and hides a 3 px fourth column for node hashes.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        DataGridViewCellStyle column3Style = new DataGridViewCellStyle();
        this.DisconnectTimer = new System.Windows.Forms.Timer(this.components);
        this.TrayIcon = new NotifyIcon(this.components);
        this.cmsDGV = new ContextMenuStrip(this.components);
        this.cmsDGVConnect = new ToolStripMenuItem();
        this.toolStripSeparator4 = new ToolStripSeparator();
        this.cmsDGVConnLog = new ToolStripMenuItem();
        this.cmsDGVDetails = new ToolStripMenuItem();
        this.toolStripSeparator3 = new ToolStripSeparator();
        this.cmsDGVDelete = new ToolStripMenuItem();
        this.cmsDGVEdit = new ToolStripMenuItem();
        this.ImportFileDialog = new OpenFileDialog();
        this.contextMenuStrip1 = new ContextMenuStrip(this.components);
        this.openToolStripMenuItem = new ToolStripMenuItem();
        this.exitToolStripMenuItem = new ToolStripMenuItem();
        this.toolStripSeparator2 = new ToolStripSeparator();
        this.toolStripLabel1 = new ToolStripLabel();
        this.pbToolBarBack = new PictureBox();
        this.pbConnections = new PictureBox();
        this.pbGeneral = new PictureBox();
        this.pbAppearance = new PictureBox();
        this.pbAdvanced = new PictureBox();
        this.pbAbout = new PictureBox();
        this.cmsAdd = new ContextMenuStrip(this.components);
        this.addConnectionToolStripMenuItem = new ToolStripMenuItem();
        this.importConnectionMenuPointerItem = new ToolStripMenuItem();
        this.importConnectionFromFileToolStripMenuItem = new ToolStripMenuItem();
        this.importConnectionFromServerToolStripMenuItem = new ToolStripMenuItem();
        this.toolStripSeparator1 = new ToolStripSeparator();
        this.addNewFolderToolStripMenuItem = new ToolStripMenuItem();
        this.ExportFileDialog = new SaveFileDialog();
        this.cmsOptions = new ContextMenuStrip(this.components);
        this.duplicateConnectionToolStripMenuItem = new ToolStripMenuItem();
        this.exportConnectionToolStripMenuItem = new ToolStripMenuItem();
        this.exportZippedConnectionToolStripMenuItem = new ToolStripMenuItem();
        this.animationTimer = new System.Windows.Forms.Timer(this.components);
        this.trayClickTimer = new System.Windows.Forms.Timer(this.components);
        this.panelAppearance = new PreferencesPanel();
        this.ckbDisplayIPInMenu = new CheckBox();
        this.label4 = new Label();
        this.label5 = new Label();
        this.label6 = new Label();
        this.cbMenuIcons = new ComboBox();
        this.ckbDetailsOnTop = new CheckBox();
        this.panelAbout = new PreferencesPanel();
        this.pbAboutAppIcon = new PictureBox();
        this.lblAboutTitle = new Label();
        this.lblVersion = new Label();
        this.rtbAbout = new RichTextBox();
        this.lblRegisteredTo = new Label();
        this.btnRegister = new Button();
        this.btnPurchase = new Button();
        this.panelGeneral = new PreferencesPanel();
        this.label3 = new Label();
        this.label13 = new Label();
        this.ckbReconnectOnWake = new CheckBox();
        this.ckbStartAtLogin = new CheckBox();
        this.label2 = new Label();
        this.btnUpdateNow = new Button();
        this.btnImportFromOpenVPN = new Button();
        this.ckbAutoUpdate = new CheckBox();
        this.ckbDisconnectIfIdle = new CheckBox();
        this.nudDisconnectIfIdle = new NumericUpDown();
        this.lblDisconnectIfIdle = new Label();
        this.panelConnections = new PreferencesPanel();
        this.dgvConnections = new ConnectionGrid();
        this.Column1 = new DataGridViewImageColumn();
        this.Column2 = new DataGridViewTextBoxColumn();
        this.Column3 = new DataGridViewTextBoxColumn();
        this.Column4 = new DataGridViewTextBoxColumn();
        this.panelBorder = new Panel();
        this.btnEdit = new Button();
        this.btnRemove = new Button();
        this.btnOptionsDropDown = new Button();
        this.btnAddDropDown = new Button();
        this.panelAdvanced = new PreferencesPanel();
        this.label8 = new Label();
        this.ckbResetNetworkOnDisconnect = new CheckBox();
        this.ddlOpenVPNVersion = new ComboBox();
        this.label7 = new Label();
        this.lblCredentials = new Label();
        this.btnClearCredentials = new Button();
        this.ckbSimDNS = new CheckBox();
        this.ckbCreateAdapterOnImport = new CheckBox();
        this.ckbAllowUnsafeCommands = new CheckBox();
        this.label1 = new Label();
        this.ckbKeepFileNames = new CheckBox();
        this.cmsDGV.SuspendLayout();
        this.contextMenuStrip1.SuspendLayout();
        ((ISupportInitialize)this.pbToolBarBack).BeginInit();
        ((ISupportInitialize)this.pbConnections).BeginInit();
        ((ISupportInitialize)this.pbGeneral).BeginInit();
        ((ISupportInitialize)this.pbAppearance).BeginInit();
        ((ISupportInitialize)this.pbAdvanced).BeginInit();
        ((ISupportInitialize)this.pbAbout).BeginInit();
        this.cmsAdd.SuspendLayout();
        this.cmsOptions.SuspendLayout();
        this.panelAppearance.SuspendLayout();
        this.panelAbout.SuspendLayout();
        ((ISupportInitialize)this.pbAboutAppIcon).BeginInit();
        this.panelGeneral.SuspendLayout();
        ((ISupportInitialize)this.nudDisconnectIfIdle).BeginInit();
        this.panelConnections.SuspendLayout();
        ((ISupportInitialize)this.dgvConnections).BeginInit();
        this.panelAdvanced.SuspendLayout();
        this.SuspendLayout();
        //
        // DisconnectTimer
        //
        this.DisconnectTimer.Interval = 30000;
        this.DisconnectTimer.Tick += new EventHandler(this.DisconnectTimer_Tick);
        //
        // TrayIcon
        //
        this.TrayIcon.Icon = AppResources.NotifyIcon1();
        this.TrayIcon.Text = "Viscosity";
        this.TrayIcon.Visible = true;
        //
        // cmsDGV
        //
        this.cmsDGV.Items.AddRange(new ToolStripItem[] {
            this.cmsDGVConnect,
            this.toolStripSeparator4,
            this.cmsDGVConnLog,
            this.cmsDGVDetails,
            this.toolStripSeparator3,
            this.cmsDGVDelete,
            this.cmsDGVEdit});
        this.cmsDGV.Name = "cmsDGV";
        this.cmsDGV.RenderMode = ToolStripRenderMode.System;
        this.cmsDGV.Size = new Size(160, 126);
        //
        // cmsDGVConnect
        //
        this.cmsDGVConnect.Name = "cmsDGVConnect";
        this.cmsDGVConnect.Size = new Size(159, 22);
        this.cmsDGVConnect.Text = "Connect";
        this.cmsDGVConnect.Click += new EventHandler(this.cmsDGVConnect_Click);
        //
        // toolStripSeparator4
        //
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new Size(156, 6);
        //
        // cmsDGVConnLog
        //
        this.cmsDGVConnLog.Name = "cmsDGVConnLog";
        this.cmsDGVConnLog.Size = new Size(159, 22);
        this.cmsDGVConnLog.Text = "Connection Log";
        this.cmsDGVConnLog.Click += new EventHandler(this.cmsDGVConnLog_Click);
        //
        // cmsDGVDetails
        //
        this.cmsDGVDetails.Name = "cmsDGVDetails";
        this.cmsDGVDetails.Size = new Size(159, 22);
        this.cmsDGVDetails.Text = "Details";
        this.cmsDGVDetails.Click += new EventHandler(this.cmsDGVDetails_Click);
        //
        // toolStripSeparator3
        //
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new Size(156, 6);
        //
        // cmsDGVDelete
        //
        this.cmsDGVDelete.Name = "cmsDGVDelete";
        this.cmsDGVDelete.Size = new Size(159, 22);
        this.cmsDGVDelete.Text = "Delete";
        this.cmsDGVDelete.Click += new EventHandler(this.cmsDGVDelete_Click);
        //
        // cmsDGVEdit
        //
        this.cmsDGVEdit.Name = "cmsDGVEdit";
        this.cmsDGVEdit.Size = new Size(159, 22);
        this.cmsDGVEdit.Text = "Edit";
        this.cmsDGVEdit.Click += new EventHandler(this.cmsDGVEdit_Click);
        //
        // ImportFileDialog
        //
        this.ImportFileDialog.FileName = "config.conf";
        this.ImportFileDialog.Filter = "OpenVPN/Viscosity Config(*.conf,*.ovpn,*.visz)|*.conf;*.ovpn;*.visz|This folder|";
        //
        // contextMenuStrip1
        //
        this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.openToolStripMenuItem,
            this.exitToolStripMenuItem});
        this.contextMenuStrip1.Name = "contextMenuStrip1";
        this.contextMenuStrip1.Size = new Size(142, 48);
        //
        // openToolStripMenuItem
        //
        this.openToolStripMenuItem.Name = "openToolStripMenuItem";
        this.openToolStripMenuItem.Size = new Size(141, 22);
        this.openToolStripMenuItem.Text = "Open";
        //
        // exitToolStripMenuItem
        //
        this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
        this.exitToolStripMenuItem.Size = new Size(141, 22);
        this.exitToolStripMenuItem.Text = "Exit Viscosity";
        //
        // toolStripSeparator2
        //
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new Size(209, 6);
        //
        // toolStripLabel1
        //
        this.toolStripLabel1.Enabled = false;
        this.toolStripLabel1.Name = "toolStripLabel1";
        this.toolStripLabel1.Size = new Size(10, 15);
        this.toolStripLabel1.Text = " ";
        //
        // pbToolBarBack
        //
        this.pbToolBarBack.BackColor = Color.Transparent;
        this.pbToolBarBack.Location = new Point(320, 0);
        this.pbToolBarBack.Name = "pbToolBarBack";
        this.pbToolBarBack.Size = new Size(200, 55);
        this.pbToolBarBack.TabIndex = 0;
        this.pbToolBarBack.TabStop = false;
        //
        // pbConnections
        //
        this.pbConnections.BackColor = Color.Transparent;
        this.pbConnections.Location = new Point(0, 0);
        this.pbConnections.Name = "pbConnections";
        this.pbConnections.Size = new Size(86, 55);
        this.pbConnections.TabIndex = 0;
        this.pbConnections.TabStop = false;
        this.pbConnections.Tag = "Connections";
        this.pbConnections.Click += new EventHandler(this.pbAbout_Click);
        this.pbConnections.Paint += new PaintEventHandler(this.pbAbout_Paint);
        //
        // pbGeneral
        //
        this.pbGeneral.BackColor = Color.Transparent;
        this.pbGeneral.Location = new Point(86, 0);
        this.pbGeneral.Name = "pbGeneral";
        this.pbGeneral.Size = new Size(70, 55);
        this.pbGeneral.TabIndex = 0;
        this.pbGeneral.TabStop = false;
        this.pbGeneral.Tag = "General";
        this.pbGeneral.Click += new EventHandler(this.pbAbout_Click);
        this.pbGeneral.Paint += new PaintEventHandler(this.pbAbout_Paint);
        //
        // pbAppearance
        //
        this.pbAppearance.BackColor = Color.Transparent;
        this.pbAppearance.Location = new Point(156, 0);
        this.pbAppearance.Name = "pbAppearance";
        this.pbAppearance.Size = new Size(86, 55);
        this.pbAppearance.TabIndex = 0;
        this.pbAppearance.TabStop = false;
        this.pbAppearance.Tag = "Appearance";
        this.pbAppearance.Click += new EventHandler(this.pbAbout_Click);
        this.pbAppearance.Paint += new PaintEventHandler(this.pbAbout_Paint);
        //
        // pbAdvanced
        //
        this.pbAdvanced.BackColor = Color.Transparent;
        this.pbAdvanced.Location = new Point(242, 0);
        this.pbAdvanced.Name = "pbAdvanced";
        this.pbAdvanced.Size = new Size(78, 55);
        this.pbAdvanced.TabIndex = 0;
        this.pbAdvanced.TabStop = false;
        this.pbAdvanced.Tag = "Advanced";
        this.pbAdvanced.Click += new EventHandler(this.pbAbout_Click);
        this.pbAdvanced.Paint += new PaintEventHandler(this.pbAbout_Paint);
        //
        // pbAbout
        //
        this.pbAbout.BackColor = Color.Transparent;
        this.pbAbout.Location = new Point(520, 0);
        this.pbAbout.Name = "pbAbout";
        this.pbAbout.Size = new Size(70, 55);
        this.pbAbout.TabIndex = 0;
        this.pbAbout.TabStop = false;
        this.pbAbout.Tag = "About";
        this.pbAbout.Click += new EventHandler(this.pbAbout_Click);
        this.pbAbout.Paint += new PaintEventHandler(this.pbAbout_Paint);
        //
        // cmsAdd
        //
        this.cmsAdd.Items.AddRange(new ToolStripItem[] {
            this.addConnectionToolStripMenuItem,
            this.importConnectionMenuPointerItem,
            this.toolStripSeparator1,
            this.addNewFolderToolStripMenuItem});
        this.cmsAdd.Name = "cmsAdd";
        this.cmsAdd.RenderMode = ToolStripRenderMode.System;
        this.cmsAdd.Size = new Size(176, 76);
        this.cmsAdd.Closing += new ToolStripDropDownClosingEventHandler(this.cmsAdd_Closing);
        //
        // addConnectionToolStripMenuItem
        //
        this.addConnectionToolStripMenuItem.Name = "addConnectionToolStripMenuItem";
        this.addConnectionToolStripMenuItem.Size = new Size(175, 22);
        this.addConnectionToolStripMenuItem.Text = "New Connection";
        this.addConnectionToolStripMenuItem.Click += new EventHandler(this.addConnectionToolStripMenuItem_Click);
        //
        // importConnectionMenuPointerItem
        //
        this.importConnectionMenuPointerItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.importConnectionFromFileToolStripMenuItem,
            this.importConnectionFromServerToolStripMenuItem});
        this.importConnectionMenuPointerItem.Name = "importConnectionMenuPointerItem";
        this.importConnectionMenuPointerItem.Size = new Size(175, 22);
        this.importConnectionMenuPointerItem.Text = "Import Connection";
        //
        // importConnectionFromFileToolStripMenuItem
        //
        this.importConnectionFromFileToolStripMenuItem.Name = "importConnectionFromFileToolStripMenuItem";
        this.importConnectionFromFileToolStripMenuItem.Size = new Size(146, 22);
        this.importConnectionFromFileToolStripMenuItem.Text = "From File...";
        this.importConnectionFromFileToolStripMenuItem.Click += new EventHandler(this.importConnectionFromFileToolStripMenuItem_Click);
        //
        // importConnectionFromServerToolStripMenuItem
        //
        this.importConnectionFromServerToolStripMenuItem.Name = "importConnectionFromServerToolStripMenuItem";
        this.importConnectionFromServerToolStripMenuItem.Size = new Size(146, 22);
        this.importConnectionFromServerToolStripMenuItem.Text = "From Server...";
        this.importConnectionFromServerToolStripMenuItem.Click += new EventHandler(this.importConnectionFromServerToolStripMenuItem_Click);
        //
        // toolStripSeparator1
        //
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new Size(172, 6);
        //
        // addNewFolderToolStripMenuItem
        //
        this.addNewFolderToolStripMenuItem.Name = "addNewFolderToolStripMenuItem";
        this.addNewFolderToolStripMenuItem.Size = new Size(175, 22);
        this.addNewFolderToolStripMenuItem.Text = "New Folder";
        this.addNewFolderToolStripMenuItem.Click += new EventHandler(this.addNewFolderToolStripMenuItem_Click);
        //
        // cmsOptions
        //
        this.cmsOptions.Items.AddRange(new ToolStripItem[] {
            this.duplicateConnectionToolStripMenuItem,
            this.toolStripSeparator2,
            this.exportConnectionToolStripMenuItem,
            this.exportZippedConnectionToolStripMenuItem});
        this.cmsOptions.Name = "cmsOptions";
        this.cmsOptions.RenderMode = ToolStripRenderMode.System;
        this.cmsOptions.Size = new Size(213, 76);
        this.cmsOptions.Closing += new ToolStripDropDownClosingEventHandler(this.cmsOptions_Closing);
        //
        // duplicateConnectionToolStripMenuItem
        //
        this.duplicateConnectionToolStripMenuItem.Name = "duplicateConnectionToolStripMenuItem";
        this.duplicateConnectionToolStripMenuItem.Size = new Size(212, 22);
        this.duplicateConnectionToolStripMenuItem.Text = "Duplicate Connection";
        this.duplicateConnectionToolStripMenuItem.Click += new EventHandler(this.duplicateConnectionToolStripMenuItem_Click);
        //
        // exportConnectionToolStripMenuItem
        //
        this.exportConnectionToolStripMenuItem.Name = "exportConnectionToolStripMenuItem";
        this.exportConnectionToolStripMenuItem.Size = new Size(212, 22);
        this.exportConnectionToolStripMenuItem.Text = "Export Connection";
        this.exportConnectionToolStripMenuItem.Click += new EventHandler(this.exportConnectionToolStripMenuItem_Click);
        //
        // exportZippedConnectionToolStripMenuItem
        //
        this.exportZippedConnectionToolStripMenuItem.Name = "exportZippedConnectionToolStripMenuItem";
        this.exportZippedConnectionToolStripMenuItem.Size = new Size(212, 22);
        this.exportZippedConnectionToolStripMenuItem.Text = "Export Zipped Connection";
        this.exportZippedConnectionToolStripMenuItem.Click += new EventHandler(this.exportZippedConnectionToolStripMenuItem_Click);
        //
        // animationTimer
        //
        this.animationTimer.Interval = 200;
        this.animationTimer.Tick += new EventHandler(this.animationTimer_Tick);
        //
        // trayClickTimer
        //
        this.trayClickTimer.Tick += new EventHandler(this.trayClickTimer_Tick);
        //
        // panelAppearance
        //
        this.panelAppearance.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelAppearance.BackColor = Color.FromArgb(226, 226, 226);
        this.panelAppearance.Controls.Add(this.ckbDisplayIPInMenu);
        this.panelAppearance.Controls.Add(this.label4);
        this.panelAppearance.Controls.Add(this.label5);
        this.panelAppearance.Controls.Add(this.label6);
        this.panelAppearance.Controls.Add(this.cbMenuIcons);
        this.panelAppearance.Controls.Add(this.ckbDetailsOnTop);
        this.panelAppearance.Location = new Point(2, 56);
        this.panelAppearance.Name = "panelAppearance";
        this.panelAppearance.Size = new Size(586, 307);
        this.panelAppearance.TabIndex = 1;
        //
        // ckbDisplayIPInMenu
        //
        this.ckbDisplayIPInMenu.FlatStyle = FlatStyle.System;
        this.ckbDisplayIPInMenu.Location = new Point(50, 81);
        this.ckbDisplayIPInMenu.Name = "ckbDisplayIPInMenu";
        this.ckbDisplayIPInMenu.Size = new Size(507, 24);
        this.ckbDisplayIPInMenu.TabIndex = 106;
        this.ckbDisplayIPInMenu.Text = "Display IP address in menu";
        this.ckbDisplayIPInMenu.UseVisualStyleBackColor = true;
        this.ckbDisplayIPInMenu.CheckedChanged += new EventHandler(this.ckbDisplayIPInMenu_CheckedChanged);
        //
        // label4
        //
        this.label4.Location = new Point(20, 20);
        this.label4.Name = "label4";
        this.label4.Size = new Size(300, 20);
        this.label4.TabIndex = 105;
        this.label4.Text = "Menu:";
        this.label4.TextAlign = ContentAlignment.MiddleLeft;
        //
        // label5
        //
        this.label5.Location = new Point(0, 46);
        this.label5.Name = "label5";
        this.label5.Size = new Size(130, 20);
        this.label5.TabIndex = 30;
        this.label5.Text = "Menu Icons:";
        this.label5.TextAlign = ContentAlignment.MiddleRight;
        //
        // label6
        //
        this.label6.Location = new Point(20, 120);
        this.label6.Name = "label6";
        this.label6.Size = new Size(300, 20);
        this.label6.TabIndex = 31;
        this.label6.Text = "Details Window:";
        this.label6.TextAlign = ContentAlignment.MiddleLeft;
        //
        // cbMenuIcons
        //
        this.cbMenuIcons.DrawMode = DrawMode.OwnerDrawVariable;
        this.cbMenuIcons.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cbMenuIcons.FlatStyle = FlatStyle.System;
        this.cbMenuIcons.FormattingEnabled = true;
        this.cbMenuIcons.Location = new Point(136, 43);
        this.cbMenuIcons.Name = "cbMenuIcons";
        this.cbMenuIcons.Size = new Size(350, 21);
        this.cbMenuIcons.TabIndex = 0;
        this.cbMenuIcons.DrawItem += new DrawItemEventHandler(this.cbMenuIcons_DrawItem);
        this.cbMenuIcons.SelectedIndexChanged += new EventHandler(this.cbMenuIcons_DropDownClosed);
        this.cbMenuIcons.DropDownClosed += new EventHandler(this.cbMenuIcons_DropDownClosed);
        //
        // ckbDetailsOnTop
        //
        this.ckbDetailsOnTop.FlatStyle = FlatStyle.System;
        this.ckbDetailsOnTop.Location = new Point(50, 151);
        this.ckbDetailsOnTop.Name = "ckbDetailsOnTop";
        this.ckbDetailsOnTop.Size = new Size(507, 24);
        this.ckbDetailsOnTop.TabIndex = 32;
        this.ckbDetailsOnTop.Text = "Details window is always on top";
        this.ckbDetailsOnTop.UseVisualStyleBackColor = true;
        this.ckbDetailsOnTop.CheckedChanged += new EventHandler(this.ckbDetailsOnTop_CheckedChanged);
        //
        // panelAbout
        //
        this.panelAbout.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelAbout.BackColor = Color.FromArgb(226, 226, 226);
        this.panelAbout.Controls.Add(this.pbAboutAppIcon);
        this.panelAbout.Controls.Add(this.lblAboutTitle);
        this.panelAbout.Controls.Add(this.lblVersion);
        this.panelAbout.Controls.Add(this.rtbAbout);
        this.panelAbout.Controls.Add(this.lblRegisteredTo);
        this.panelAbout.Controls.Add(this.btnRegister);
        this.panelAbout.Controls.Add(this.btnPurchase);
        this.panelAbout.ForeColor = Color.Black;
        this.panelAbout.Location = new Point(2, 56);
        this.panelAbout.Name = "panelAbout";
        this.panelAbout.Size = new Size(586, 307);
        this.panelAbout.TabIndex = 1;
        //
        // pbAboutAppIcon
        //
        this.pbAboutAppIcon.Image = AppResources.AppIcon();
        this.pbAboutAppIcon.Location = new Point(10, 7);
        this.pbAboutAppIcon.Name = "pbAboutAppIcon";
        this.pbAboutAppIcon.Size = new Size(89, 88);
        this.pbAboutAppIcon.SizeMode = PictureBoxSizeMode.Zoom;
        this.pbAboutAppIcon.TabIndex = 0;
        this.pbAboutAppIcon.TabStop = false;
        //
        // lblAboutTitle
        //
        this.lblAboutTitle.Location = new Point(105, 16);
        this.lblAboutTitle.Name = "lblAboutTitle";
        this.lblAboutTitle.Size = new Size(137, 37);
        this.lblAboutTitle.TabIndex = 1;
        this.lblAboutTitle.Text = "Viscosity";
        this.lblAboutTitle.TextAlign = ContentAlignment.MiddleLeft;
        //
        // lblVersion
        //
        this.lblVersion.AutoSize = true;
        this.lblVersion.ForeColor = SystemColors.ControlDark;
        this.lblVersion.Location = new Point(110, 55);
        this.lblVersion.Name = "lblVersion";
        this.lblVersion.Size = new Size(0, 13);
        this.lblVersion.TabIndex = 2;
        //
        // rtbAbout
        //
        this.rtbAbout.BackColor = SystemColors.ControlLightLight;
        this.rtbAbout.Location = new Point(121, 94);
        this.rtbAbout.Name = "rtbAbout";
        this.rtbAbout.ReadOnly = true;
        this.rtbAbout.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
        this.rtbAbout.Size = new Size(435, 167);
        this.rtbAbout.TabIndex = 3;
        this.rtbAbout.Text = string.Empty;
        //
        // lblRegisteredTo
        //
        this.lblRegisteredTo.Location = new Point(256, 74);
        this.lblRegisteredTo.Name = "lblRegisteredTo";
        this.lblRegisteredTo.Size = new Size(300, 20);
        this.lblRegisteredTo.TabIndex = 28;
        this.lblRegisteredTo.TextAlign = ContentAlignment.MiddleRight;
        this.lblRegisteredTo.Visible = false;
        //
        // btnRegister
        //
        this.btnRegister.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnRegister.BackgroundImageLayout = ImageLayout.Center;
        this.btnRegister.FlatStyle = FlatStyle.Flat;
        this.btnRegister.Location = new Point(356, 23);
        this.btnRegister.Name = "btnRegister";
        this.btnRegister.Size = new Size(200, 24);
        this.btnRegister.TabIndex = 9;
        this.btnRegister.Text = "Register";
        this.btnRegister.UseVisualStyleBackColor = true;
        this.btnRegister.Click += new EventHandler(this.btnRegister_Click);
        //
        // btnPurchase
        //
        this.btnPurchase.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnPurchase.BackgroundImageLayout = ImageLayout.Center;
        this.btnPurchase.FlatStyle = FlatStyle.Flat;
        this.btnPurchase.Location = new Point(356, 53);
        this.btnPurchase.Name = "btnPurchase";
        this.btnPurchase.Size = new Size(200, 24);
        this.btnPurchase.TabIndex = 9;
        this.btnPurchase.Text = "Purchase License";
        this.btnPurchase.UseVisualStyleBackColor = true;
        this.btnPurchase.Click += new EventHandler(this.btnPurchase_Click);
        //
        // panelGeneral
        //
        this.panelGeneral.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelGeneral.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.panelGeneral.BackColor = Color.FromArgb(226, 226, 226);
        this.panelGeneral.Controls.Add(this.label3);
        this.panelGeneral.Controls.Add(this.label13);
        this.panelGeneral.Controls.Add(this.ckbReconnectOnWake);
        this.panelGeneral.Controls.Add(this.ckbStartAtLogin);
        this.panelGeneral.Controls.Add(this.label2);
        this.panelGeneral.Controls.Add(this.btnUpdateNow);
        this.panelGeneral.Controls.Add(this.btnImportFromOpenVPN);
        this.panelGeneral.Controls.Add(this.ckbAutoUpdate);
        this.panelGeneral.Controls.Add(this.ckbDisconnectIfIdle);
        this.panelGeneral.Controls.Add(this.nudDisconnectIfIdle);
        this.panelGeneral.Controls.Add(this.lblDisconnectIfIdle);
        this.panelGeneral.ForeColor = Color.Black;
        this.panelGeneral.Location = new Point(2, 56);
        this.panelGeneral.Name = "panelGeneral";
        this.panelGeneral.Size = new Size(586, 307);
        this.panelGeneral.TabIndex = 1;
        //
        // label3
        //
        this.label3.Location = new Point(20, 140);
        this.label3.Name = "label3";
        this.label3.Size = new Size(300, 21);
        this.label3.TabIndex = 24;
        this.label3.Text = "Updates:";
        this.label3.TextAlign = ContentAlignment.MiddleLeft;
        //
        // label13
        //
        this.label13.Location = new Point(20, 208);
        this.label13.Name = "label13";
        this.label13.Size = new Size(290, 21);
        this.label13.TabIndex = 24;
        this.label13.Text = "Import:";
        this.label13.TextAlign = ContentAlignment.MiddleLeft;
        //
        // ckbReconnectOnWake
        //
        this.ckbReconnectOnWake.Checked = true;
        this.ckbReconnectOnWake.CheckState = CheckState.Checked;
        this.ckbReconnectOnWake.FlatStyle = FlatStyle.System;
        this.ckbReconnectOnWake.Location = new Point(50, 74);
        this.ckbReconnectOnWake.Name = "ckbReconnectOnWake";
        this.ckbReconnectOnWake.Size = new Size(500, 24);
        this.ckbReconnectOnWake.TabIndex = 23;
        this.ckbReconnectOnWake.Text = "Reconnect active connections on wake";
        this.ckbReconnectOnWake.UseVisualStyleBackColor = true;
        this.ckbReconnectOnWake.CheckedChanged += new EventHandler(this.ckbReconnectOnWake_CheckedChanged);
        //
        // ckbStartAtLogin
        //
        this.ckbStartAtLogin.FlatStyle = FlatStyle.System;
        this.ckbStartAtLogin.Location = new Point(50, 44);
        this.ckbStartAtLogin.Name = "ckbStartAtLogin";
        this.ckbStartAtLogin.Size = new Size(500, 24);
        this.ckbStartAtLogin.TabIndex = 22;
        this.ckbStartAtLogin.Text = "Start Viscosity at Login";
        this.ckbStartAtLogin.UseVisualStyleBackColor = true;
        this.ckbStartAtLogin.CheckedChanged += new EventHandler(this.ckbStartAtLogin_CheckedChanged);
        //
        // label2
        //
        this.label2.Location = new Point(20, 20);
        this.label2.Name = "label2";
        this.label2.Size = new Size(300, 20);
        this.label2.TabIndex = 21;
        this.label2.Text = "General:";
        this.label2.TextAlign = ContentAlignment.MiddleLeft;
        //
        // btnUpdateNow
        //
        this.btnUpdateNow.DialogResult = DialogResult.OK;
        this.btnUpdateNow.FlatStyle = FlatStyle.System;
        this.btnUpdateNow.Location = new Point(310, 173);
        this.btnUpdateNow.Name = "btnUpdateNow";
        this.btnUpdateNow.Size = new Size(222, 25);
        this.btnUpdateNow.TabIndex = 20;
        this.btnUpdateNow.Text = "Check For Updates Now";
        this.btnUpdateNow.UseVisualStyleBackColor = true;
        this.btnUpdateNow.Click += new EventHandler(this.btnUpdateNow_Click);
        //
        // btnImportFromOpenVPN
        //
        this.btnImportFromOpenVPN.DialogResult = DialogResult.OK;
        this.btnImportFromOpenVPN.FlatStyle = FlatStyle.System;
        this.btnImportFromOpenVPN.Location = new Point(50, 234);
        this.btnImportFromOpenVPN.Name = "btnImportFromOpenVPN";
        this.btnImportFromOpenVPN.Size = new Size(269, 25);
        this.btnImportFromOpenVPN.TabIndex = 20;
        this.btnImportFromOpenVPN.Text = "Import OpenVPN Connections";
        this.btnImportFromOpenVPN.UseVisualStyleBackColor = true;
        this.btnImportFromOpenVPN.Click += new EventHandler(this.btnImportFromOpenVPN_Click);
        //
        // ckbAutoUpdate
        //
        this.ckbAutoUpdate.Checked = true;
        this.ckbAutoUpdate.CheckState = CheckState.Checked;
        this.ckbAutoUpdate.FlatStyle = FlatStyle.System;
        this.ckbAutoUpdate.Location = new Point(50, 164);
        this.ckbAutoUpdate.Name = "ckbAutoUpdate";
        this.ckbAutoUpdate.Size = new Size(258, 41);
        this.ckbAutoUpdate.TabIndex = 19;
        this.ckbAutoUpdate.Text = "Automatically check for updates";
        this.ckbAutoUpdate.UseVisualStyleBackColor = true;
        this.ckbAutoUpdate.CheckedChanged += new EventHandler(this.ckbAutoUpdate_CheckedChanged);
        //
        // ckbDisconnectIfIdle
        //
        this.ckbDisconnectIfIdle.FlatStyle = FlatStyle.System;
        this.ckbDisconnectIfIdle.Location = new Point(50, 104);
        this.ckbDisconnectIfIdle.Name = "ckbDisconnectIfIdle";
        this.ckbDisconnectIfIdle.Size = new Size(215, 24);
        this.ckbDisconnectIfIdle.TabIndex = 24;
        this.ckbDisconnectIfIdle.Text = "Disconnect connections after";
        this.ckbDisconnectIfIdle.UseVisualStyleBackColor = true;
        this.ckbDisconnectIfIdle.CheckedChanged += new EventHandler(this.ckbDisconnectIfIdle_CheckedChanged);
        //
        // nudDisconnectIfIdle
        //
        this.nudDisconnectIfIdle.Location = new Point(265, 105);
        this.nudDisconnectIfIdle.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        this.nudDisconnectIfIdle.Name = "nudDisconnectIfIdle";
        this.nudDisconnectIfIdle.Size = new Size(52, 20);
        this.nudDisconnectIfIdle.TabIndex = 25;
        this.nudDisconnectIfIdle.Value = new decimal(new int[] { 10, 0, 0, 0 });
        this.nudDisconnectIfIdle.ValueChanged += new EventHandler(this.nudDisconnectIfIdle_ValueChanged);
        //
        // lblDisconnectIfIdle
        //
        this.lblDisconnectIfIdle.Location = new Point(323, 108);
        this.lblDisconnectIfIdle.Name = "lblDisconnectIfIdle";
        this.lblDisconnectIfIdle.Size = new Size(250, 23);
        this.lblDisconnectIfIdle.TabIndex = 7;
        this.lblDisconnectIfIdle.Text = "minutes of inactivity";
        //
        // panelConnections
        //
        this.panelConnections.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelConnections.BackColor = Color.FromArgb(226, 226, 226);
        this.panelConnections.Controls.Add(this.dgvConnections);
        this.panelConnections.Controls.Add(this.panelBorder);
        this.panelConnections.Controls.Add(this.btnEdit);
        this.panelConnections.Controls.Add(this.btnRemove);
        this.panelConnections.Controls.Add(this.btnOptionsDropDown);
        this.panelConnections.Controls.Add(this.btnAddDropDown);
        this.panelConnections.ForeColor = Color.Black;
        this.panelConnections.Location = new Point(2, 56);
        this.panelConnections.Name = "panelConnections";
        this.panelConnections.Size = new Size(586, 307);
        this.panelConnections.TabIndex = 1;
        //
        // dgvConnections
        //
        this.dgvConnections.AllowDrop = true;
        this.dgvConnections.AllowUserToAddRows = false;
        this.dgvConnections.AllowUserToDeleteRows = false;
        this.dgvConnections.AllowUserToResizeColumns = false;
        this.dgvConnections.AllowUserToResizeRows = false;
        this.dgvConnections.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.dgvConnections.BackgroundColor = SystemColors.Window;
        this.dgvConnections.BorderStyle = BorderStyle.None;
        this.dgvConnections.CellBorderStyle = DataGridViewCellBorderStyle.None;
        this.dgvConnections.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
        this.dgvConnections.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
        this.dgvConnections.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        this.dgvConnections.ColumnHeadersVisible = false;
        this.dgvConnections.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4});
        this.dgvConnections.EditMode = DataGridViewEditMode.EditProgrammatically;
        this.dgvConnections.Location = new Point(21, 21);
        this.dgvConnections.Name = "dgvConnections";
        this.dgvConnections.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
        this.dgvConnections.RowHeadersVisible = false;
        this.dgvConnections.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        this.dgvConnections.RowTemplate.Height = 30;
        this.dgvConnections.ScrollBars = ScrollBars.Vertical;
        this.dgvConnections.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        this.dgvConnections.ShowCellErrors = false;
        this.dgvConnections.ShowCellToolTips = false;
        this.dgvConnections.ShowEditingIcon = false;
        this.dgvConnections.ShowRowErrors = false;
        this.dgvConnections.Size = new Size(548, 248);
        this.dgvConnections.TabIndex = 3;
        this.dgvConnections.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.dgvConnections_CellBeginEdit);
        this.dgvConnections.CellEndEdit += new DataGridViewCellEventHandler(this.dgvConnections_CellEndEdit);
        this.dgvConnections.RowPostPaint += new DataGridViewRowPostPaintEventHandler(this.dgvConnections_RowPostPaint);
        this.dgvConnections.SelectionChanged += new EventHandler(this.dgvConnections_SelectionChanged);
        this.dgvConnections.DragDrop += new DragEventHandler(this.dgvConnections_DragDrop);
        this.dgvConnections.DragOver += new DragEventHandler(this.dgvConnections_DragOver);
        this.dgvConnections.DoubleClick += new EventHandler(this.dgvConnections_DoubleClick);
        this.dgvConnections.MouseClick += new MouseEventHandler(this.dgvConnections_MouseClick);
        this.dgvConnections.MouseDown += new MouseEventHandler(this.dgvConnections_MouseDown);
        this.dgvConnections.MouseMove += new MouseEventHandler(this.dgvConnections_MouseMove);
        this.dgvConnections.MouseUp += new MouseEventHandler(this.dgvConnections_MouseUp);
        //
        // Column1
        //
        this.Column1.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.Column1.HeaderText = "Column1";
        this.Column1.MinimumWidth = 56;
        this.Column1.Name = "Column1";
        this.Column1.ReadOnly = true;
        this.Column1.Width = 56;
        //
        // Column2
        //
        this.Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        this.Column2.HeaderText = "Column2";
        this.Column2.MinimumWidth = 300;
        this.Column2.Name = "Column2";
        //
        // Column3
        //
        this.Column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        column3Style.Alignment = DataGridViewContentAlignment.MiddleRight;
        this.Column3.DefaultCellStyle = column3Style;
        this.Column3.HeaderText = "Column3";
        this.Column3.MinimumWidth = 120;
        this.Column3.Name = "Column3";
        this.Column3.ReadOnly = true;
        this.Column3.Width = 120;
        //
        // Column4
        //
        this.Column4.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        this.Column4.HeaderText = "Column4";
        this.Column4.MinimumWidth = 3;
        this.Column4.Name = "Column4";
        this.Column4.ReadOnly = true;
        this.Column4.Visible = false;
        this.Column4.Width = 3;
        //
        // panelBorder
        //
        this.panelBorder.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelBorder.BackColor = Color.FromArgb(190, 190, 190);
        this.panelBorder.Location = new Point(20, 20);
        this.panelBorder.Name = "panelBorder";
        this.panelBorder.Size = new Size(550, 250);
        this.panelBorder.TabIndex = 5;
        //
        // btnEdit
        //
        this.btnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnEdit.BackgroundImageLayout = ImageLayout.Center;
        this.btnEdit.FlatAppearance.BorderSize = 0;
        this.btnEdit.FlatAppearance.MouseDownBackColor = Color.FromArgb(226, 226, 226);
        this.btnEdit.FlatAppearance.MouseOverBackColor = Color.FromArgb(226, 226, 226);
        this.btnEdit.FlatStyle = FlatStyle.Flat;
        this.btnEdit.Location = new Point(499, 278);
        this.btnEdit.Name = "btnEdit";
        this.btnEdit.Size = new Size(70, 25);
        this.btnEdit.TabIndex = 9;
        this.btnEdit.Text = "Edit";
        this.btnEdit.TextAlign = ContentAlignment.TopCenter;
        this.btnEdit.UseVisualStyleBackColor = true;
        this.btnEdit.Click += new EventHandler(this.btnEdit_Click);
        this.btnEdit.MouseDown += new MouseEventHandler(this.btnEdit_MouseDown);
        this.btnEdit.MouseUp += new MouseEventHandler(this.btnEdit_MouseUp);
        //
        // btnRemove
        //
        this.btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btnRemove.BackgroundImageLayout = ImageLayout.Center;
        this.btnRemove.FlatAppearance.BorderSize = 0;
        this.btnRemove.FlatStyle = FlatStyle.Flat;
        this.btnRemove.Location = new Point(46, 280);
        this.btnRemove.Name = "btnRemove";
        this.btnRemove.Size = new Size(21, 20);
        this.btnRemove.TabIndex = 9;
        this.btnRemove.UseVisualStyleBackColor = true;
        this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
        this.btnRemove.MouseDown += new MouseEventHandler(this.btnRemove_MouseDown);
        this.btnRemove.MouseUp += new MouseEventHandler(this.btnRemove_MouseUp);
        //
        // btnOptionsDropDown
        //
        this.btnOptionsDropDown.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.btnOptionsDropDown.BackgroundImageLayout = ImageLayout.Center;
        this.btnOptionsDropDown.FlatAppearance.BorderSize = 0;
        this.btnOptionsDropDown.FlatStyle = FlatStyle.Flat;
        this.btnOptionsDropDown.Location = new Point(475, 280);
        this.btnOptionsDropDown.Name = "btnOptionsDropDown";
        this.btnOptionsDropDown.Size = new Size(25, 20);
        this.btnOptionsDropDown.TabIndex = 9;
        this.btnOptionsDropDown.UseVisualStyleBackColor = true;
        this.btnOptionsDropDown.Click += new EventHandler(this.btnOptionsDropDown_Click);
        //
        // btnAddDropDown
        //
        this.btnAddDropDown.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.btnAddDropDown.BackgroundImage = AppResources.AddOff();
        this.btnAddDropDown.BackgroundImageLayout = ImageLayout.Center;
        this.btnAddDropDown.FlatAppearance.BorderSize = 0;
        this.btnAddDropDown.FlatStyle = FlatStyle.Flat;
        this.btnAddDropDown.Location = new Point(20, 280);
        this.btnAddDropDown.Name = "btnAddDropDown";
        this.btnAddDropDown.Size = new Size(26, 20);
        this.btnAddDropDown.TabIndex = 9;
        this.btnAddDropDown.UseVisualStyleBackColor = true;
        this.btnAddDropDown.Click += new EventHandler(this.btnAddDropDown_Click);
        //
        // panelAdvanced
        //
        this.panelAdvanced.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.panelAdvanced.BackColor = Color.FromArgb(226, 226, 226);
        this.panelAdvanced.Controls.Add(this.label8);
        this.panelAdvanced.Controls.Add(this.ckbResetNetworkOnDisconnect);
        this.panelAdvanced.Controls.Add(this.ddlOpenVPNVersion);
        this.panelAdvanced.Controls.Add(this.label7);
        this.panelAdvanced.Controls.Add(this.lblCredentials);
        this.panelAdvanced.Controls.Add(this.btnClearCredentials);
        this.panelAdvanced.Controls.Add(this.ckbSimDNS);
        this.panelAdvanced.Controls.Add(this.ckbCreateAdapterOnImport);
        this.panelAdvanced.Controls.Add(this.ckbAllowUnsafeCommands);
        this.panelAdvanced.Controls.Add(this.label1);
        this.panelAdvanced.Controls.Add(this.ckbKeepFileNames);
        this.panelAdvanced.ForeColor = Color.Black;
        this.panelAdvanced.Location = new Point(2, 56);
        this.panelAdvanced.Name = "panelAdvanced";
        this.panelAdvanced.Size = new Size(586, 307);
        this.panelAdvanced.TabIndex = 1;
        //
        // label8
        //
        this.label8.Location = new Point(20, 20);
        this.label8.Name = "label8";
        this.label8.Size = new Size(300, 20);
        this.label8.TabIndex = 35;
        this.label8.Text = "Network Settings:";
        this.label8.TextAlign = ContentAlignment.MiddleLeft;
        //
        // ckbResetNetworkOnDisconnect
        //
        this.ckbResetNetworkOnDisconnect.FlatStyle = FlatStyle.System;
        this.ckbResetNetworkOnDisconnect.Location = new Point(50, 73);
        this.ckbResetNetworkOnDisconnect.Name = "ckbResetNetworkOnDisconnect";
        this.ckbResetNetworkOnDisconnect.Size = new Size(532, 24);
        this.ckbResetNetworkOnDisconnect.TabIndex = 34;
        this.ckbResetNetworkOnDisconnect.Text = "Reset network interfaces on disconnect";
        this.ckbResetNetworkOnDisconnect.UseVisualStyleBackColor = true;
        this.ckbResetNetworkOnDisconnect.CheckedChanged += new EventHandler(this.ckbResetNetworkOnDisconnect_CheckedChanged);
        //
        // ddlOpenVPNVersion
        //
        this.ddlOpenVPNVersion.DropDownStyle = ComboBoxStyle.DropDownList;
        this.ddlOpenVPNVersion.FormattingEnabled = true;
        this.ddlOpenVPNVersion.Items.AddRange(new object[] {
            "Automatic",
            "2.3",
            "2.2"});
        this.ddlOpenVPNVersion.Location = new Point(177, 221);
        this.ddlOpenVPNVersion.Name = "ddlOpenVPNVersion";
        this.ddlOpenVPNVersion.Size = new Size(182, 21);
        this.ddlOpenVPNVersion.TabIndex = 30;
        this.ddlOpenVPNVersion.SelectedIndexChanged += new EventHandler(this.ddlOpenVPNVersion_SelectedIndexChanged);
        //
        // label7
        //
        this.label7.Location = new Point(0, 222);
        this.label7.Name = "label7";
        this.label7.Size = new Size(171, 23);
        this.label7.TabIndex = 29;
        this.label7.Text = "OpenVPN Version:";
        this.label7.TextAlign = ContentAlignment.MiddleRight;
        //
        // lblCredentials
        //
        this.lblCredentials.Location = new Point(20, 262);
        this.lblCredentials.Name = "lblCredentials";
        this.lblCredentials.Size = new Size(300, 20);
        this.lblCredentials.TabIndex = 28;
        this.lblCredentials.Text = "Credentials:";
        this.lblCredentials.TextAlign = ContentAlignment.MiddleLeft;
        //
        // btnClearCredentials
        //
        this.btnClearCredentials.DialogResult = DialogResult.OK;
        this.btnClearCredentials.FlatStyle = FlatStyle.System;
        this.btnClearCredentials.Location = new Point(50, 288);
        this.btnClearCredentials.Name = "btnClearCredentials";
        this.btnClearCredentials.Size = new Size(230, 24);
        this.btnClearCredentials.TabIndex = 20;
        this.btnClearCredentials.Text = "Clear All Saved Credentials";
        this.btnClearCredentials.UseVisualStyleBackColor = true;
        this.btnClearCredentials.Click += new EventHandler(this.btnClearCredentials_Click);
        //
        // ckbSimDNS
        //
        this.ckbSimDNS.Checked = true;
        this.ckbSimDNS.CheckState = CheckState.Checked;
        this.ckbSimDNS.FlatStyle = FlatStyle.System;
        this.ckbSimDNS.Location = new Point(50, 102);
        this.ckbSimDNS.Name = "ckbSimDNS";
        this.ckbSimDNS.Size = new Size(532, 24);
        this.ckbSimDNS.TabIndex = 33;
        this.ckbSimDNS.Text = "Apply DNS simultaneously";
        this.ckbSimDNS.UseVisualStyleBackColor = true;
        this.ckbSimDNS.CheckedChanged += new EventHandler(this.ckbSimDNS_CheckedChanged);
        //
        // ckbCreateAdapterOnImport
        //
        this.ckbCreateAdapterOnImport.FlatStyle = FlatStyle.System;
        this.ckbCreateAdapterOnImport.Location = new Point(50, 44);
        this.ckbCreateAdapterOnImport.Name = "ckbCreateAdapterOnImport";
        this.ckbCreateAdapterOnImport.Size = new Size(532, 24);
        this.ckbCreateAdapterOnImport.TabIndex = 32;
        this.ckbCreateAdapterOnImport.Text = "Create VPN network adapter on import";
        this.ckbCreateAdapterOnImport.UseVisualStyleBackColor = true;
        this.ckbCreateAdapterOnImport.CheckedChanged += new EventHandler(this.ckbCreateAdapterOnImport_CheckedChanged);
        //
        // ckbAllowUnsafeCommands
        //
        this.ckbAllowUnsafeCommands.FlatStyle = FlatStyle.System;
        this.ckbAllowUnsafeCommands.Location = new Point(50, 186);
        this.ckbAllowUnsafeCommands.Name = "ckbAllowUnsafeCommands";
        this.ckbAllowUnsafeCommands.Size = new Size(532, 24);
        this.ckbAllowUnsafeCommands.TabIndex = 31;
        this.ckbAllowUnsafeCommands.Text = "Allow unsafe OpenVPN commands to be used";
        this.ckbAllowUnsafeCommands.UseVisualStyleBackColor = true;
        this.ckbAllowUnsafeCommands.Click += new EventHandler(this.ckbAllowUnsafeCommands_Click);
        //
        // label1
        //
        this.label1.Location = new Point(20, 134);
        this.label1.Name = "label1";
        this.label1.Size = new Size(300, 20);
        this.label1.TabIndex = 28;
        this.label1.Text = "OpenVPN:";
        this.label1.TextAlign = ContentAlignment.MiddleLeft;
        //
        // ckbKeepFileNames
        //
        this.ckbKeepFileNames.FlatStyle = FlatStyle.System;
        this.ckbKeepFileNames.Location = new Point(50, 157);
        this.ckbKeepFileNames.Name = "ckbKeepFileNames";
        this.ckbKeepFileNames.Size = new Size(532, 24);
        this.ckbKeepFileNames.TabIndex = 23;
        this.ckbKeepFileNames.Text = "Keep original certificate/key names on import";
        this.ckbKeepFileNames.UseVisualStyleBackColor = true;
        this.ckbKeepFileNames.CheckedChanged += new EventHandler(this.ckbKeepFileNames_CheckedChanged);
        //
        // CMainForm
        //
        this.AllowDrop = true;
        this.BackColor = Color.Black;
        this.ClientSize = new Size(590, 365);
        this.Controls.Add(this.pbToolBarBack);
        this.Controls.Add(this.pbGeneral);
        this.Controls.Add(this.pbAppearance);
        this.Controls.Add(this.pbAdvanced);
        this.Controls.Add(this.pbConnections);
        this.Controls.Add(this.pbAbout);
        this.Controls.Add(this.panelConnections);
        this.Controls.Add(this.panelAdvanced);
        this.Controls.Add(this.panelAppearance);
        this.Controls.Add(this.panelAbout);
        this.Controls.Add(this.panelGeneral);
        this.Icon = AppResources.FrmIcon();
        this.MaximizeBox = false;
        this.MaximumSize = new Size(606, 3000);
        this.MinimumSize = new Size(606, 403);
        this.Name = "CMainForm";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Preferences";
        this.FormClosing += new FormClosingEventHandler(this.CMainForm_FormClosing);
        this.Load += new EventHandler(this.CMainForm_Load);
        this.Shown += new EventHandler(this.CMainForm_Shown);
        this.cmsDGV.ResumeLayout(false);
        this.contextMenuStrip1.ResumeLayout(false);
        ((ISupportInitialize)this.pbToolBarBack).EndInit();
        ((ISupportInitialize)this.pbConnections).EndInit();
        ((ISupportInitialize)this.pbGeneral).EndInit();
        ((ISupportInitialize)this.pbAppearance).EndInit();
        ((ISupportInitialize)this.pbAdvanced).EndInit();
        ((ISupportInitialize)this.pbAbout).EndInit();
        this.cmsAdd.ResumeLayout(false);
        this.cmsOptions.ResumeLayout(false);
        this.panelAppearance.ResumeLayout(false);
        this.panelAbout.ResumeLayout(false);
        this.panelAbout.PerformLayout();
        ((ISupportInitialize)this.pbAboutAppIcon).EndInit();
        this.panelGeneral.ResumeLayout(false);
        ((ISupportInitialize)this.nudDisconnectIfIdle).EndInit();
        this.panelConnections.ResumeLayout(false);
        ((ISupportInitialize)this.dgvConnections).EndInit();
        this.panelAdvanced.ResumeLayout(false);
        this.ResumeLayout(false);
    }
    #endregion
}
