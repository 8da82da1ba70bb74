/*
 * Builds a connection editor whose controls are laid out in code at 96 DPI, scaled, then
 * translated, and filled from an AdapterNode profile. The constructor loads a fresh client
 * profile; EditConnection swaps in an existing one. On OK, btnOK_Click checks the General fields,
 * and SaveFields copies into the profile only the fields that differ from it. A new connection
 * then gets a numbered folder under the connections folder before SaveToFile. The main window then
 * adds the connection, or renames the edited row and refreshes its list. LoadFields must run
 * before SaveFields, because it sets the profile that SaveFields reads and changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// The connection editor. With IsNewConnection set it writes a new profile folder and adds it to the
/// main window; after EditConnection it edits the given profile. Only fields whose value differs from
/// the profile are written, and nothing is written on Cancel.
/// </summary>
public sealed class CfrmAddConnection : Form
{
	/// <summary>
	/// The four ints are in the order dwmapi reads its margins: left, right, top, bottom. A C#
	/// struct is laid out sequentially by default, so reordering the fields would shift the
	/// margins.
	/// </summary>
	public struct DwmMargins
	{
		public int Left;
		public int Right;
		public int Top;
		public int Bottom;
	}

	/// <summary>
	/// The client directives a new profile starts with; the Advanced tab shows none of them.
	/// </summary>
	private const string NewProfileText = "client\ndev tun\nnobind\npersist-key\npersist-tun\n";

	/// <summary>
	/// Index i matches the i-th script box in LoadFields and in the scripts array of SaveFields:
	/// before connect, after connect, after disconnect.
	/// </summary>
	private static readonly string[] ScriptKeys = new string[] { "beforeconnectedscript", "connectedscript", "disconnectedscript" };

	/// <summary>
	/// Kept as a field because DwmExtendFrameIntoClientArea takes it by ref.
	/// </summary>
	private CfrmAddConnection.DwmMargins glassMargins;

	private IContainer components;

	/// <summary>
	/// True when the dialog creates a new connection.
	/// </summary>
	public bool IsNewConnection;

	/// <summary>
	/// The profile LoadFields last set. SaveFields and btnOK_Click write to this object; for an
	/// edit, it is the caller's node.
	/// </summary>
	private AdapterNode config;

	/// <summary>
	/// Set only by EditConnection; btnOK_Click finds the edited row with it.
	/// </summary>
	private int rowHashCode;

	/// <summary>
	/// Stays 1 unless ScaleForDpi ran; the glass margin and the painted title use it.
	/// </summary>
	private double dpiScale = 1;

	public PictureBox pictureBox1;
	public Panel panel1;
	public Panel panel2;
	public Button btnOK;
	public Button btnCancel;
	public TabControl tabControl1;
	public TextBox tbName;
	public TextBox tbServer;
	public TextBox tbPort;
	public ComboBox cbProtocol;
	public ComboBox cbDevice;
	public CheckBox ckbStartOnOpen;
	public CheckBox ckbManageAdapter;
	public TextBox tbCA;
	public TextBox tbCert;
	public TextBox tbKey;
	public TextBox tbTlsAuth;
	public ComboBox cbTlsDirection;
	public CheckBox ckbUserPass;
	public TextBox tbDnsServers;
	public TextBox tbDnsDomains;
	public TextBox tbRoutes;
	public TextBox tbRoutesIpv6;
	public ComboBox cbProxy;
	public ComboBox cbProxyAuth;
	public CheckBox ckbProxyRetry;
	public TextBox tbBeforeScript;
	public TextBox tbConnectedScript;
	public TextBox tbDisconnectedScript;
	public TextBox tbAdvanced;

	public CfrmAddConnection()
	{
		this.InitializeComponent();
		this.ApplyFonts();
		if (AppUtilities.IsDpiScaled())
		{
			this.ScaleForDpi();
		}
		// Translated before any profile value is put in the boxes, so no value is taken for a key.
		this.TranslateForm();
		// A new connection starts from NewProfileText with no file path; btnOK_Click gives it one
		// once its folder number is chosen.
		this.LoadFields(new AdapterNode(null, true, NewProfileText));
	}

	#region Template
	private void ExtendGlassFrame()
	{
		// dwmapi.dll only exists from Windows Vista (major version 6) on, and not on Mono.
		if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
		{
			if (DwmIsCompositionEnabled())
			{
				this.panel1.BackColor = Color.FromArgb(254, 240, 240, 240);
				this.panel2.BackColor = Color.FromArgb(254, 226, 226, 226);
				this.glassMargins = default(CfrmAddConnection.DwmMargins);
				this.glassMargins.Left = 2;
				this.glassMargins.Right = 2;
				// The glass band covers the scaled 53-pixel header plus 2. At dpiScale 1.25, 66.25
				// rounds to 66, so Top is 68.
				this.glassMargins.Top = Convert.ToInt32(53.0 * this.dpiScale) + 2;
				this.glassMargins.Bottom = 2;
				CfrmAddConnection.DwmExtendFrameIntoClientArea(base.Handle, ref this.glassMargins);
				// Black client pixels inside the extended frame are drawn as glass by the desktop
				// window manager.
				this.BackColor = Color.Black;
			}
			else
			{
				this.BackColor = Color.Gray;
			}
			return;
		}
		this.BackColor = Color.Gray;
	}

	/// <summary>
	/// Minimum and maximum sizes are opened first so ClientSize can change, then both are pinned to
	/// the new size. At 1.25, the 460x440 client becomes 575x550.
	/// </summary>
	private void ScaleForDpi()
	{
		this.dpiScale = AppUtilities.GetDpiScale();
		base.MinimumSize = new Size(1, 1);
		base.MaximumSize = new Size(10000, 10000);
		base.ClientSize = this.ScaleSize(base.ClientSize.Width, base.ClientSize.Height);
		base.MinimumSize = base.Size;
		base.MaximumSize = base.Size;
		this.ScaleControls(this, this.dpiScale);
	}

	private void ScaleControls(Control parent, double scale)
	{
		// Child locations are relative to their parent, so each nesting level is scaled on its own.
		// Tab pages are sized by their TabControl.
		foreach (Control control in parent.Controls)
		{
			if (!(control is TabPage))
			{
				control.Size = this.ScaleSize(control.Size.Width, control.Size.Height);
				control.Location = this.ScalePoint(control.Location.X, control.Location.Y);
			}
			if (control.Controls.Count > 0)
			{
				this.ScaleControls(control, scale);
			}
		}
	}

	/// <summary>
	/// Convert.ToInt32 rounds halves to even: 53 * 1.5 = 79.5 gives 80, and 35 * 1.25 = 43.75 gives
	/// 44.
	/// </summary>
	private Point ScalePoint(int x, int y)
	{
		return new Point(Convert.ToInt32(x * this.dpiScale), Convert.ToInt32(y * this.dpiScale));
	}

	private Size ScaleSize(int width, int height)
	{
		return new Size(Convert.ToInt32(width * this.dpiScale), Convert.ToInt32(height * this.dpiScale));
	}

	private void ApplyFonts()
	{
		// The boxes, labels and check boxes on the pages take the font of their TabControl.
		this.tabControl1.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.btnOK.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.btnCancel.Font = FontFactory.CreateFont("Lucida Sans Unicode", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.tbAdvanced.Font = FontFactory.CreateFont("Courier New", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
	}

	private void TranslateForm()
	{
		// The control texts are already the English keys, so English needs no lookup.
		if (Localizer.GetLanguage() != "English")
		{
			this.TranslateControls(this);
		}
	}

	private void TranslateControls(Control parent)
	{
		foreach (Control control in parent.Controls)
		{
			// A failed lookup leaves that control's English text in place.
			try
			{
				// Each control's current English text is the lookup key.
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
	#endregion

	#region Profile
	/// <summary>
	/// Shows the profile's values. A profile without a server shows port 1194 over udp.
	/// </summary>
	private void LoadFields(AdapterNode node)
	{
		this.config = node;
		List<string> remotes = node.GetRemotes();
		// A remote line is read as "host port protocol" split on single spaces. For example,
		// "vpn.example.org 443 tcp-client" fills server, port 443 and protocol tcp-client.
		string[] remote = (remotes.Count > 0) ? remotes[0].Split(' ') : new string[] { string.Empty, "1194", "udp" };
		this.tbName.Text = node.GetViscositySetting("name");
		this.tbServer.Text = remote[0];
		this.tbPort.Text = remote[1];
		this.cbProtocol.SelectedItem = remote[2];
		this.cbDevice.SelectedItem = node.GetDeviceType();
		this.ckbStartOnOpen.Checked = node.GetStartOnOpen();
		this.ckbManageAdapter.Checked = node.ShouldManageAdapter();
		this.tbCA.Text = this.GetFileOption("ca")[0];
		this.tbCert.Text = this.GetFileOption("cert")[0];
		this.tbKey.Text = this.GetFileOption("key")[0];
		this.tbTlsAuth.Text = this.GetFileOption("tls-auth")[0];
		// The direction list starts with an empty item, so a tls-auth with no direction selects
		// the blank entry.
		this.cbTlsDirection.SelectedItem = this.GetFileOption("tls-auth")[1];
		this.ckbUserPass.Checked = node.ContainsOption("auth-user-pass");
		this.tbDnsServers.Text = string.Join("\r\n", node.GetDnsServers());
		this.tbDnsDomains.Text = string.Join("\r\n", node.GetDnsDomains());
		this.tbRoutes.Text = string.Join("\r\n", CfrmAddConnection.RouteLines(node.GetRoutes()));
		this.tbRoutesIpv6.Text = string.Join("\r\n", CfrmAddConnection.RouteLines(node.GetRoutesIpv6()));
		string[] proxy = node.GetSystemProxy();
		// The proxy setting is {type, auth, retry}. Index 0 is none, 1 is "HTTP", and any other
		// type selects 2.
		this.cbProxy.SelectedIndex = (proxy == null) ? 0 : ((proxy[0] == "HTTP") ? 1 : 2);
		this.cbProxyAuth.Text = (proxy == null) ? "auto" : proxy[1];
		this.ckbProxyRetry.Checked = proxy != null && proxy[2] == "True";
		this.tbBeforeScript.Text = node.GetViscositySetting(ScriptKeys[0]);
		this.tbConnectedScript.Text = node.GetViscositySetting(ScriptKeys[1]);
		this.tbDisconnectedScript.Text = node.GetViscositySetting(ScriptKeys[2]);
		this.tbAdvanced.Text = node.ToMultiValueText();
	}

	/// <summary>
	/// Edits an existing connection: key is its folder, rowHash its grid row and node the profile the
	/// connection uses, which is changed in place on OK.
	/// </summary>
	public void EditConnection(string key, int rowHash, AdapterNode node)
	{
		// Only the row hash and the profile are kept; the caller's node is the one SaveFields will
		// change.
		this.rowHashCode = rowHash;
		this.LoadFields(node);
	}

	/// <summary>
	/// Writes every field whose value differs from the profile's into the profile.
	/// </summary>
	private void SaveFields()
	{
		AdapterNode node = this.config;
		if (this.tbName.Text.Trim() != node.GetViscositySetting("name"))
		{
			node.SetName(this.tbName.Text.Trim());
		}
		// Only the first server is edited; any further remote lines stay as they are.
		List<string> remotes = node.GetRemotes();
		string remote = string.Join(" ", new string[] { this.tbServer.Text.Trim(), this.tbPort.Text.Trim(), (string)this.cbProtocol.SelectedItem });
		// With no remote, the new line is added and then set at index 0. Otherwise only the first
		// remote is replaced.
		if (remotes.Count == 0 || remotes[0] != remote)
		{
			if (remotes.Count == 0)
			{
				remotes.Add(remote);
			}
			remotes[0] = remote;
			node.SetRemotes(remotes);
		}
		if ((string)this.cbDevice.SelectedItem != node.GetDeviceType())
		{
			node.SetDevice((string)this.cbDevice.SelectedItem);
		}
		if (this.ckbStartOnOpen.Checked != node.GetStartOnOpen())
		{
			node.SetStartOnOpen(this.ckbStartOnOpen.Checked);
		}
		if (this.ckbManageAdapter.Checked != node.ShouldManageAdapter())
		{
			node.SetManageAdapter(this.ckbManageAdapter.Checked);
		}
		this.SetFileOption("ca", this.tbCA.Text.Trim(), string.Empty);
		this.SetFileOption("cert", this.tbCert.Text.Trim(), string.Empty);
		this.SetFileOption("key", this.tbKey.Text.Trim(), string.Empty);
		// No selected direction is treated as an empty one, which writes the file alone.
		this.SetFileOption("tls-auth", this.tbTlsAuth.Text.Trim(), (string)this.cbTlsDirection.SelectedItem ?? string.Empty);
		if (this.ckbUserPass.Checked != node.ContainsOption("auth-user-pass"))
		{
			if (this.ckbUserPass.Checked)
			{
				// Checked adds the bare directive; unchecked removes it.
				node.SetOption("auth-user-pass", null);
			}
			else
			{
				node.RemoveOption("auth-user-pass");
			}
		}
		// Lines trims each line and drops blank ones, so extra blank lines alone are not a change.
		if (!CfrmAddConnection.Lines(this.tbDnsServers).SequenceEqual(node.GetDnsServers()))
		{
			node.SetDnsServers(CfrmAddConnection.Lines(this.tbDnsServers));
		}
		if (!CfrmAddConnection.Lines(this.tbDnsDomains).SequenceEqual(node.GetDnsDomains()))
		{
			node.SetDnsDomains(CfrmAddConnection.Lines(this.tbDnsDomains));
		}
		if (!CfrmAddConnection.Lines(this.tbRoutes).SequenceEqual(CfrmAddConnection.RouteLines(node.GetRoutes())))
		{
			node.SetRoutes(CfrmAddConnection.Lines(this.tbRoutes).ConvertAll(line => CfrmAddConnection.Words(line)));
		}
		if (!CfrmAddConnection.Lines(this.tbRoutesIpv6).SequenceEqual(CfrmAddConnection.RouteLines(node.GetRoutesIpv6())))
		{
			node.SetRoutesIpv6(CfrmAddConnection.Lines(this.tbRoutesIpv6).ConvertAll(line => CfrmAddConnection.Words(line)));
		}
		string[] proxy = node.GetSystemProxy();
		// Built in the same {type, auth, retry} shape as GetSystemProxy. Auth is the first word of
		// the box, so "basic extra" gives "basic", and an empty box gives "none". The auth text is
		// kept even for SOCKS, where its box is disabled.
		string[] newProxy = (this.cbProxy.SelectedIndex == 0) ? null : new string[]
		{
			(this.cbProxy.SelectedIndex == 1) ? "HTTP" : "SOCKS",
			(CfrmAddConnection.Words(this.cbProxyAuth.Text).Count > 0) ? CfrmAddConnection.Words(this.cbProxyAuth.Text)[0] : "none",
			this.ckbProxyRetry.Checked ? "True" : "False"
		};
		// A change is one side null while the other is set, or two set values that differ in any
		// element.
		if ((proxy == null) ? (newProxy != null) : (newProxy == null || !proxy.SequenceEqual(newProxy)))
		{
			// The proxy lines the last connect wrote from the old setting are dropped; the next
			// connect writes them again from the new one.
			if (proxy != null)
			{
				foreach (string name in new string[] { "http-proxy", "http-proxy-retry", "socks-proxy", "socks-proxy-retry" })
				{
					node.RemoveOption(name);
				}
			}
			if (newProxy == null)
			{
				node.ClearSystemProxy();
			}
			else
			{
				node.SetSystemProxy(newProxy[0], newProxy[1], newProxy[2] == "True");
			}
		}
		TextBox[] scripts = new TextBox[] { this.tbBeforeScript, this.tbConnectedScript, this.tbDisconnectedScript };
		// An emptied box removes its setting, not writing an empty value.
		for (int i = 0; i < scripts.Length; i++)
		{
			string path = scripts[i].Text.Trim();
			if (path != node.GetViscositySetting(ScriptKeys[i]))
			{
				if (path.Length == 0)
				{
					node.RemoveViscositySetting(ScriptKeys[i]);
				}
				else
				{
					node.SetViscositySetting(ScriptKeys[i], path);
				}
			}
		}
		// A TextBox joins lines with \r\n, so carriage returns are stripped on both sides. Text
		// that differs only in line endings is not reloaded.
		if (this.tbAdvanced.Text.Replace("\r", string.Empty) != node.ToMultiValueText().Replace("\r", string.Empty))
		{
			node.LoadMultiValueOptions(this.tbAdvanced.Text);
		}
	}

	/// <summary>
	/// {file, direction} of a file option, without quotes; "" for a missing part.
	/// </summary>
	private string[] GetFileOption(string name)
	{
		// For example, tls-auth "my ta.key" 1 gives {"my ta.key", "1"}. Words past the second are
		// not returned.
		List<string> words = this.config.SplitArguments(this.config.GetOption(name) ?? string.Empty, false);
		return new string[] { words[0], (words.Count > 1) ? words[1] : string.Empty };
	}

	/// <summary>
	/// An empty file removes the option. A file name with spaces is written in quotes.
	/// </summary>
	private void SetFileOption(string name, string file, string direction)
	{
		string[] current = this.GetFileOption(name);
		// An unchanged option is left exactly as written, keeping its original quoting and any
		// words after the direction.
		if (current[0] == file && current[1] == direction)
		{
			return;
		}
		if (file.Length == 0)
		{
			this.config.RemoveOption(name);
			return;
		}
		string value = file.Contains(" ") ? ("\"" + file + "\"") : file;
		// For example, file "my ta.key" with direction "1" is written as "my ta.key" in quotes,
		// followed by 1.
		this.config.SetOption(name, (direction.Length == 0) ? value : (value + " " + direction));
	}

	private static List<string> Lines(TextBox box)
	{
		// Trimming after the split on \n also strips the \r of each \r\n line end.
		return box.Text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
	}

	private static List<string> Words(string line)
	{
		// Runs of spaces and tabs count as one separator.
		return line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
	}

	private static List<string> RouteLines(List<List<string>> routes)
	{
		// Null route entries are skipped, so they neither show nor count in the comparison in
		// SaveFields.
		return routes.Where(route => route != null).Select(route => string.Join(" ", route)).ToList();
	}
	#endregion

	#region Events
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// The glass margin depends on dpiScale, which the constructor has set.
		this.ExtendGlassFrame();
	}

	private void pictureBox1_Paint(object sender, PaintEventArgs e)
	{
		string title = this.IsNewConnection ? Localizer.Translate("New Connection", string.Empty) : Localizer.Translate("Edit Connection", string.Empty);
		// This font only measures the title height, to centre it vertically. At dpiScale 1.25, its
		// size is 19 pixels.
		Font font = FontFactory.CreateFont("Lucida Sans Unicode", Convert.ToInt32(15.0 * this.dpiScale), FontStyle.Regular, GraphicsUnit.Pixel, 0);
		int height = (int)e.Graphics.MeasureString(title, font, this.pictureBox1.Width).Height;
		e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
		using (GraphicsPath graphicsPath = new GraphicsPath())
		using (SolidBrush solidBrush = new SolidBrush(Color.White))
		{
			// The title is drawn as a filled path 18 pixels (scaled) from the left, in style 0
			// (regular).
			graphicsPath.AddString(title, FontFactory.GetFontFamily("Lucida Sans Unicode"), 0, Convert.ToInt32(15.0 * this.dpiScale), new Point(Convert.ToInt32(18.0 * this.dpiScale), (this.pictureBox1.Height - height) / 2), StringFormat.GenericDefault);
			e.Graphics.FillPath(solidBrush, graphicsPath);
		}
		font.Dispose();
	}

	private void cbProxy_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Only an HTTP proxy takes an authentication method, and no proxy takes a retry.
		this.cbProxyAuth.Enabled = this.cbProxy.SelectedIndex == 1;
		this.ckbProxyRetry.Enabled = this.cbProxy.SelectedIndex != 0;
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		// FileBox stores each browse button's text box in its Tag, so this one handler serves
		// every browse button.
		TextBox box = (TextBox)((Button)sender).Tag;
		using (OpenFileDialog dialog = new OpenFileDialog())
		{
			dialog.FileName = box.Text;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				box.Text = dialog.FileName;
			}
		}
	}

	/// <summary>
	/// A new connection gets the next free number as its folder and is added to the main window;
	/// an edited one has its row and menu items renamed.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		int port;
		// Checks for a non-empty name, a server of exactly one word, and a port from 1 to 65535
		// after trimming. For example, "a b" is refused as two words, and " 8080 " passes.
		if (this.tbName.Text.Trim().Length == 0 || CfrmAddConnection.Words(this.tbServer.Text).Count != 1 || !int.TryParse(this.tbPort.Text.Trim(), out port) || port < 1 || port > 65535)
		{
			AppUtilities.ShowMessageBox(Localizer.Translate("CONNDETAILSMISSING", "Connection Details Missing"), Localizer.Translate("CONNDETAILSMISSINGDESC", "Please enter a name, one server address and a port from 1 to 65535."), false, null, null, true, false, false, false, false, false);
			return;
		}
		// Fields are written into the profile before the save, so a failed save below still leaves
		// them in the profile.
		this.SaveFields();
		string key = null;
		if (this.IsNewConnection)
		{
			// The number is one more than the highest integer-named folder, and names that are not
			// integers are ignored. Folders 1, 2 and 5 give 6, and no folders give 1. Gaps are not
			// reused, unlike ImportConfig's first free number.
			int number = 1;
			foreach (string folder in Directory.GetDirectories(AppUtilities.GetConnectionsFolder()))
			{
				int existing;
				if (int.TryParse(Path.GetFileName(folder), out existing) && existing >= number)
				{
					number = existing + 1;
				}
			}
			key = number.ToString();
			Directory.CreateDirectory(Path.Combine(AppUtilities.GetConnectionsFolder(), key));
			this.config.SetFilePath(Path.Combine(AppUtilities.GetConnectionsFolder(), key, "config.conf"));
		}
		// If the save fails, the dialog stays open with nothing added or renamed.
		if (!this.config.SaveToFile())
		{
			return;
		}
		if (this.IsNewConnection)
		{
			CMainForm.ActiveForm.AddConnection(key);
		}
		else
		{
			// The edited row is found by the hash EditConnection stored, and it takes the possibly
			// renamed connection's name.
			CMainForm.conns.FindByHashCode(this.rowHashCode).UpdateMenuText(this.config.GetViscositySetting("name"));
			CMainForm.ActiveForm.RefreshConnectionList();
		}
		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.DialogResult = DialogResult.Cancel;
		this.Close();
	}
	#endregion

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// With PreserveSig false, a failing HRESULT from dwmapi is thrown as an exception, and
	/// DwmIsCompositionEnabled's out value becomes the return value.
	/// </summary>
	[DllImport("dwmapi.dll", PreserveSig = false)]
	public static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref CfrmAddConnection.DwmMargins margins);

	[DllImport("dwmapi.dll", PreserveSig = false)]
	public static extern bool DwmIsCompositionEnabled();

	/// <summary>
	/// Layout is in 96-DPI units that ScaleForDpi multiplies later. Add gives each control the next
	/// TabIndex on its parent, so tab order follows the order of the calls. Choice makes a fixed
	/// list, or for the proxy authentication an editable one. FileBox ties a browse button to its
	/// text box through Tag.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new Container();
		// Places a control on a parent; a label is right-aligned against the field after it.
		T Add<T>(T control, Control parent, string text, int x, int y, int width, int height) where T : Control
		{
			control.Text = text;
			control.Location = new Point(x, y);
			control.Size = new Size(width, height);
			control.TabIndex = parent.Controls.Count;
			Label label = control as Label;
			if (label != null)
			{
				label.TextAlign = ContentAlignment.MiddleRight;
			}
			parent.Controls.Add(control);
			return control;
		}
		TabPage Page(string text)
		{
			TabPage page = new TabPage(text);
			page.UseVisualStyleBackColor = true;
			this.tabControl1.TabPages.Add(page);
			return page;
		}
		ComboBox Choice(TabPage page, int x, int y, int width, bool fixedItems, params string[] items)
		{
			ComboBox box = Add(new ComboBox(), page, string.Empty, x, y, width, 21);
			box.DropDownStyle = fixedItems ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
			box.Items.AddRange(items);
			return box;
		}
		TextBox Multiline(TabPage page, int x, int y, int width, int height)
		{
			TextBox box = Add(new TextBox(), page, string.Empty, x, y, width, height);
			box.Multiline = true;
			box.AcceptsReturn = true;
			box.WordWrap = false;
			box.ScrollBars = ScrollBars.Both;
			return box;
		}
		TextBox FileBox(TabPage page, string text, int y, int width)
		{
			Add(new Label(), page, text, 5, y, 115, 21);
			TextBox box = Add(new TextBox(), page, string.Empty, 125, y, width, 21);
			Button browse = Add(new Button(), page, "...", 380, y - 1, 35, 23);
			browse.Tag = box;
			browse.Click += new EventHandler(this.btnBrowse_Click);
			return box;
		}
		base.SuspendLayout();
		this.pictureBox1 = new PictureBox();
		this.pictureBox1.BackColor = Color.Transparent;
		this.pictureBox1.BackgroundImage = AppResources.ToolbarAlt();
		this.pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
		this.pictureBox1.Location = new Point(0, 1);
		this.pictureBox1.Size = new Size(460, 53);
		this.pictureBox1.TabStop = false;
		this.pictureBox1.Paint += new PaintEventHandler(this.pictureBox1_Paint);
		this.panel2 = new Panel();
		this.panel2.BackColor = Color.FromArgb(226, 226, 226);
		this.panel2.Location = new Point(-3, 53);
		this.panel2.Size = new Size(466, 345);
		this.tabControl1 = Add(new TabControl(), this.panel2, string.Empty, 13, 10, 440, 328);

		TabPage page = Page("General");
		Add(new Label(), page, "Name:", 5, 15, 115, 21);
		this.tbName = Add(new TextBox(), page, string.Empty, 125, 15, 290, 21);
		Add(new Label(), page, "Server:", 5, 45, 115, 21);
		this.tbServer = Add(new TextBox(), page, string.Empty, 125, 45, 290, 21);
		Add(new Label(), page, "Port:", 5, 75, 115, 21);
		this.tbPort = Add(new TextBox(), page, string.Empty, 125, 75, 60, 21);
		Add(new Label(), page, "Protocol:", 190, 75, 75, 21);
		this.cbProtocol = Choice(page, 270, 75, 145, true, "udp", "tcp-client", "udp6", "tcp6-client");
		Add(new Label(), page, "Device type:", 5, 105, 115, 21);
		this.cbDevice = Choice(page, 125, 105, 60, true, "tun", "tap");
		this.ckbStartOnOpen = Add(new CheckBox(), page, "Connect when the program starts", 125, 140, 290, 21);
		this.ckbManageAdapter = Add(new CheckBox(), page, "Manage the network adapter", 125, 165, 290, 21);

		page = Page("Authentication");
		this.tbCA = FileBox(page, "CA:", 15, 250);
		this.tbCert = FileBox(page, "Certificate:", 45, 250);
		this.tbKey = FileBox(page, "Key:", 75, 250);
		this.tbTlsAuth = FileBox(page, "TLS Auth:", 105, 185);
		this.cbTlsDirection = Choice(page, 315, 105, 60, true, string.Empty, "0", "1");
		this.ckbUserPass = Add(new CheckBox(), page, "Use username/password authentication", 125, 140, 290, 21);

		page = Page("Networking");
		Add(new Label(), page, "DNS servers:", 5, 8, 205, 18).TextAlign = ContentAlignment.MiddleLeft;
		this.tbDnsServers = Multiline(page, 8, 28, 202, 95);
		Add(new Label(), page, "Domains:", 218, 8, 200, 18).TextAlign = ContentAlignment.MiddleLeft;
		this.tbDnsDomains = Multiline(page, 218, 28, 202, 95);
		Add(new Label(), page, "Routes:", 5, 130, 205, 18).TextAlign = ContentAlignment.MiddleLeft;
		this.tbRoutes = Multiline(page, 8, 150, 202, 95);
		Add(new Label(), page, "IPv6 routes:", 218, 130, 200, 18).TextAlign = ContentAlignment.MiddleLeft;
		this.tbRoutesIpv6 = Multiline(page, 218, 150, 202, 95);
		Add(new Label(), page, "One entry per line. Route: network netmask [gateway [metric]]", 5, 252, 415, 36).TextAlign = ContentAlignment.TopLeft;

		page = Page("Proxy");
		Add(new Label(), page, "Proxy:", 5, 15, 115, 21);
		this.cbProxy = Choice(page, 125, 15, 200, true, Localizer.Translate("None", string.Empty), Localizer.Translate("System HTTP proxy", string.Empty), Localizer.Translate("System SOCKS proxy", string.Empty));
		this.cbProxy.SelectedIndexChanged += new EventHandler(this.cbProxy_SelectedIndexChanged);
		Add(new Label(), page, "Authentication:", 5, 45, 115, 21);
		this.cbProxyAuth = Choice(page, 125, 45, 120, false, "auto", "none", "basic", "ntlm");
		this.ckbProxyRetry = Add(new CheckBox(), page, "Retry the proxy connection", 125, 80, 290, 21);

		page = Page("Advanced");
		this.tbBeforeScript = FileBox(page, "Before connect:", 12, 250);
		this.tbConnectedScript = FileBox(page, "After connect:", 40, 250);
		this.tbDisconnectedScript = FileBox(page, "After disconnect:", 68, 250);
		Add(new Label(), page, "Additional OpenVPN directives:", 5, 100, 410, 18).TextAlign = ContentAlignment.MiddleLeft;
		this.tbAdvanced = Multiline(page, 8, 120, 412, 175);

		this.panel1 = new Panel();
		this.panel1.BackColor = Color.FromArgb(240, 240, 240);
		this.panel1.Location = new Point(-3, 396);
		this.panel1.Size = new Size(466, 49);
		this.btnOK = Add(new Button(), this.panel1, "OK", 300, 13, 75, 23);
		this.btnOK.UseVisualStyleBackColor = true;
		this.btnOK.Click += new EventHandler(this.btnOK_Click);
		this.btnCancel = Add(new Button(), this.panel1, "Cancel", 378, 13, 75, 23);
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.UseVisualStyleBackColor = true;
		this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
		base.AcceptButton = this.btnOK;
		base.CancelButton = this.btnCancel;
		this.BackColor = Color.Gray;
		base.ClientSize = new Size(460, 440);
		base.Controls.Add(this.pictureBox1);
		base.Controls.Add(this.panel1);
		base.Controls.Add(this.panel2);
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CfrmAddConnection";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Connection";
		base.ResumeLayout(false);
	}
}
