/*
 * Shows one VPN connection at a time: its details, a live traffic graph and its log, on three
 * stacked panels of which ShowPage leaves one visible. Choosing an entry in cmsConns makes it the
 * only item of comboBox1. The resulting selection change moves every event subscription to the new
 * connection, clears the graph samples and reloads the log. Connection events run each handler
 * again on the UI thread, which then updates the labels, the sample lists or the log box. Dispose
 * removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// The inner form of the Details window: a connection chooser and three pages (details, traffic
/// graph and log) for the chosen connection, which it follows live through the connection's
/// events. comboBox1 holds the shown connection; cmsConns, filled by ProfileNode, picks another.
/// </summary>
public sealed class CfrmStats : Form
{
	/// <summary>
	/// The graph keeps the newest 120 samples, one per second while connected.
	/// </summary>
	private const int GraphSamples = 120;

	private IContainer components;

	public ComboBox comboBox1;

	public ContextMenuStrip cmsConns;

	public Panel panelBar;

	public Button btnStats;

	public Button btnGraph;

	public Button btnLog;

	public Panel panelDetails;

	public Panel panelGraph;

	public Panel panelLog;

	public SmoothPictureBox pbState;

	public SmoothPictureBox pbClientIp;

	public SmoothPictureBox pbServerIp;

	public SmoothPictureBox pbConnTime;

	public Label label1;

	public Label label2;

	public Label label3;

	public Label label4;

	public Label label5;

	public Label label6;

	public Label label7;

	public Label lblState;

	public Label lblIpv4;

	public Label lblIpv6;

	public Label lblServerIp;

	public Label lblConnTime;

	public Label lblTrafficIn;

	public Label lblTrafficOut;

	public PictureBox pbGraph;

	public TextBox tbLog;

	public Button btnClearLog;

	private OpenVpnConnection connection;

	/// <summary>
	/// Received bytes per event, paired by index with samplesOut. Both lists are added to and
	/// trimmed together, so their lengths stay equal, which pbGraph_Paint relies on.
	/// </summary>
	private List<long> samplesIn = new List<long>();

	private List<long> samplesOut = new List<long>();

	public CfrmStats()
	{
		InitializeComponent();
		ShowDetailsPage();
	}

	#region Pages
	/// <summary>
	/// Shows the log page.
	/// </summary>
	public void ShowLogPage()
	{
		ShowPage(panelLog);
	}

	/// <summary>
	/// Shows the details page.
	/// </summary>
	public void ShowDetailsPage()
	{
		ShowPage(panelDetails);
	}

	private void ShowPage(Panel page)
	{
		// One comparison is true, so one panel shows. The three panels share position and size, so
		// the visible one fills the area under the bar.
		panelDetails.Visible = page == panelDetails;
		panelGraph.Visible = page == panelGraph;
		panelLog.Visible = page == panelLog;
		btnStats.Image = page == panelDetails ? AppResources.StatButtonOn() : AppResources.StatButtonOff();
		btnGraph.Image = page == panelGraph ? AppResources.GraphButtonOn() : AppResources.GraphButtonOff();
		btnLog.Image = page == panelLog ? AppResources.LogButtonOn() : AppResources.LogButtonOff();
		if (page == panelLog)
		{
			// Moving the caret to the end and scrolling shows the newest lines whenever the log
			// page opens.
			tbLog.SelectionStart = tbLog.TextLength;
			tbLog.ScrollToCaret();
		}
	}

	private void btnStats_Click(object sender, EventArgs e)
	{
		ShowDetailsPage();
	}

	private void btnGraph_Click(object sender, EventArgs e)
	{
		ShowPage(panelGraph);
	}

	private void btnLog_Click(object sender, EventArgs e)
	{
		ShowLogPage();
	}
	#endregion

	#region Connection choice
	/// <summary>
	/// Click of a connection's item in cmsConns: the item's Tag is the profile key.
	/// </summary>
	public void OnConnectionMenuClick(object sender, EventArgs e)
	{
		OpenVpnConnection chosen = CMainForm.Connections[(string)((ToolStripMenuItem)sender).Tag];
		// The combo box is emptied and refilled with only this connection. Setting SelectedIndex
		// raises SelectedIndexChanged, which does the rebinding.
		comboBox1.Items.Clear();
		comboBox1.Items.Add(chosen);
		comboBox1.SelectedIndex = 0;
	}

	private void comboBox1_DropDown(object sender, EventArgs e)
	{
		// The list holds only the shown connection; the choice is made in cmsConns, which holds
		// the whole connection tree, so it opens in place of the list.
		BeginInvoke(new MethodInvoker(delegate
		{
			// Deferred with BeginInvoke so it runs after the DropDown event returns. The list is
			// closed and the menu opens just below the combo box's left edge.
			comboBox1.DroppedDown = false;
			cmsConns.Show(comboBox1, 0, comboBox1.Height);
		}));
	}

	private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Handlers leave the old connection before the field changes; otherwise they would stay
		// attached to a connection no longer shown.
		Unsubscribe();
		connection = comboBox1.SelectedItem as OpenVpnConnection;
		samplesIn.Clear();
		samplesOut.Clear();
		if (connection != null)
		{
			connection.AddStateChanged(OnStateChanged);
			connection.AddStatus(OnStatusChanged);
			connection.AddMessage(OnMessage);
			connection.AddByteCount(OnByteCount);
			connection.AddLogMessage(OnLogMessage);
		}
		ShowDetails();
		// The whole stored log replaces the box's text, with the caret moved to the end so the
		// newest lines show.
		tbLog.Text = connection == null ? string.Empty : connection.GetLogText();
		tbLog.SelectionStart = tbLog.TextLength;
		tbLog.ScrollToCaret();
		pbGraph.Invalidate();
	}

	private void Unsubscribe()
	{
		if (connection != null)
		{
			connection.RemoveStateChanged(OnStateChanged);
			connection.RemoveStatus(OnStatusChanged);
			connection.RemoveMessage(OnMessage);
			connection.RemoveByteCount(OnByteCount);
			connection.RemoveLogMessage(OnLogMessage);
		}
	}
	#endregion

	#region Connection events
	// The events come from worker threads, so each handler re-runs itself on the UI thread. An
	// event from a connection that is no longer shown is dropped.
	private void OnStateChanged(object sender, int newState)
	{
		// Checked first because Invoke on a disposed form throws.
		if (IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			// Invoke blocks the calling thread until the UI thread has run the call. The repeated
			// call finds InvokeRequired false and continues below.
			Invoke(new MethodInvoker(delegate
			{
				OnStateChanged(sender, newState);
			}));
			return;
		}
		if (sender == connection)
		{
			ShowDetails();
		}
	}

	private void OnStatusChanged(object sender, string summary, string ipv4, string ipv6, string preferred)
	{
		if (IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			Invoke(new MethodInvoker(delegate
			{
				OnStatusChanged(sender, summary, ipv4, ipv6, preferred);
			}));
			return;
		}
		if (sender == connection)
		{
			ShowDetails();
		}
	}

	private void OnMessage(object sender, string text)
	{
		if (IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			Invoke(new MethodInvoker(delegate
			{
				OnMessage(sender, text);
			}));
			return;
		}
		if (sender == connection)
		{
			// The message text replaces the connected-for value, which ShowDetails otherwise fills
			// from GetUptimeText.
			lblConnTime.Text = text;
		}
	}

	private void OnByteCount(object sender, long deltaIn, long deltaOut)
	{
		if (IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			Invoke(new MethodInvoker(delegate
			{
				OnByteCount(sender, deltaIn, deltaOut);
			}));
			return;
		}
		if (sender != connection)
		{
			return;
		}
		samplesIn.Add(deltaIn);
		samplesOut.Add(deltaOut);
		// Example: with 120 samples held, the 121st pushes the oldest out of both lists, keeping
		// the newest 120.
		if (samplesIn.Count > GraphSamples)
		{
			samplesIn.RemoveAt(0);
			samplesOut.RemoveAt(0);
		}
		// These labels show the connection's running totals, not the per-event deltas just stored.
		lblTrafficIn.Text = FormatBytes(connection.bytesIn);
		lblTrafficOut.Text = FormatBytes(connection.bytesOut);
		pbGraph.Invalidate();
	}

	private void OnLogMessage(object sender, List<string> lines)
	{
		if (IsDisposed)
		{
			return;
		}
		if (InvokeRequired)
		{
			Invoke(new MethodInvoker(delegate
			{
				OnLogMessage(sender, lines);
			}));
			return;
		}
		if (sender != connection)
		{
			return;
		}
		foreach (string line in lines)
		{
			// Lines are joined with CRLF, with no separator before the first line of an empty box.
			tbLog.AppendText((tbLog.TextLength > 0 ? "\r\n" : string.Empty) + line);
		}
	}
	#endregion

	#region Details and graph
	/// <summary>
	/// Fills the details page from the shown connection. A connection reports Disconnected before
	/// it resets its addresses, so they are left blank in that state.
	/// </summary>
	private void ShowDetails()
	{
		if (connection == null)
		{
			pbState.Image = null;
			lblState.Text = lblIpv4.Text = lblIpv6.Text = lblServerIp.Text = lblConnTime.Text = string.Empty;
			lblTrafficIn.Text = lblTrafficOut.Text = string.Empty;
			return;
		}
		bool disconnected = connection.GetState() == ConnectionMonitor.StateDisconnected;
		pbState.Image = connection.GetStatusIcon();
		lblState.Text = connection.GetStateText();
		lblIpv4.Text = disconnected ? string.Empty : connection.GetIpv4Address();
		lblIpv6.Text = disconnected ? string.Empty : connection.GetIpv6Address();
		// The primary server address is IPv4 and the secondary IPv6; both are shown when known.
		string server = connection.GetPrimaryAddress();
		if (!string.IsNullOrEmpty(connection.GetSecondaryAddress()))
		{
			server = string.IsNullOrEmpty(server) ? connection.GetSecondaryAddress() : server + ", " + connection.GetSecondaryAddress();
		}
		lblServerIp.Text = disconnected ? string.Empty : server;
		// Uptime and traffic totals are filled in even when disconnected.
		lblConnTime.Text = connection.GetUptimeText();
		lblTrafficIn.Text = FormatBytes(connection.bytesIn);
		lblTrafficOut.Text = FormatBytes(connection.bytesOut);
	}

	/// <summary>
	/// For example, 1536 gives "1.5 KB" and 300 gives "300 B".
	/// </summary>
	private static string FormatBytes(long bytes)
	{
		string[] units = new string[] { "B", "KB", "MB", "GB", "TB" };
		double value = bytes;
		int unit = 0;
		// The loop stops at TB, so 2^50 bytes shows as "1024.0 TB". Bytes never get a decimal, and
		// 1048576 gives "1.0 MB" with the current culture's separator.
		while (value >= 1024.0 && unit < units.Length - 1)
		{
			value /= 1024.0;
			unit++;
		}
		return (unit == 0 ? value.ToString("0") : value.ToString("0.0")) + " " + units[unit];
	}

	/// <summary>
	/// Draws the per-second traffic in and out as two lines, newest at the right edge, scaled to
	/// the highest sample shown.
	/// </summary>
	private void pbGraph_Paint(object sender, PaintEventArgs e)
	{
		// One pixel is taken off each dimension so the last column and row still fall inside the
		// client area.
		int width = pbGraph.ClientSize.Width - 1;
		int height = pbGraph.ClientSize.Height - 1;
		// Starting at 1 keeps the division in DrawSamples defined when every sample is zero.
		long peak = 1;
		for (int i = 0; i < samplesIn.Count; i++)
		{
			peak = Math.Max(peak, Math.Max(samplesIn[i], samplesOut[i]));
		}
		e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
		using (Pen grid = new Pen(Color.FromArgb(226, 226, 226)))
		{
			for (int i = 1; i < 4; i++)
			{
				// Integer division puts the lines at a quarter, a half and three quarters of the
				// height.
				e.Graphics.DrawLine(grid, 0, height * i / 4, width, height * i / 4);
			}
		}
		DrawSamples(e.Graphics, samplesIn, Color.SeaGreen, peak, width, height);
		DrawSamples(e.Graphics, samplesOut, Color.RoyalBlue, peak, width, height);
		using (SolidBrush inBrush = new SolidBrush(Color.SeaGreen), outBrush = new SolidBrush(Color.RoyalBlue), textBrush = new SolidBrush(Color.DimGray))
		{
			// Reads "0 B/s" until two samples exist, the number DrawSamples needs to draw
			// anything.
			e.Graphics.DrawString(FormatBytes(samplesIn.Count > 1 ? peak : 0) + "/s", pbGraph.Font, textBrush, 4f, 4f);
			e.Graphics.DrawString(Localizer.Translate("In", string.Empty), pbGraph.Font, inBrush, 4f, height - 18);
			e.Graphics.DrawString(Localizer.Translate("Out", string.Empty), pbGraph.Font, outBrush, 44f, height - 18);
		}
	}

	private static void DrawSamples(Graphics graphics, List<long> samples, Color color, long peak, int width, int height)
	{
		if (samples.Count < 2)
		{
			return;
		}
		PointF[] points = new PointF[samples.Count];
		// A full 120 samples span the width exactly, so fewer fill only the right part. Example: a
		// width of 400 gives a step of about 3.36, and with 10 samples the oldest sits near x =
		// 369.75.
		float step = (float)width / (GraphSamples - 1);
		for (int i = 0; i < samples.Count; i++)
		{
			// A zero sample lies on the bottom edge and the peak 20 pixels below the top, leaving
			// room for the peak label.
			points[i] = new PointF(width - (samples.Count - 1 - i) * step, height - (float)samples[i] * (height - 20) / peak);
		}
		using (Pen pen = new Pen(color, 1.5f))
		{
			graphics.DrawLines(pen, points);
		}
	}
	#endregion

	private void btnClearLog_Click(object sender, EventArgs e)
	{
		if (connection != null)
		{
			connection.ClearLog();
		}
		// With no connection shown, only the box is emptied.
		tbLog.Clear();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Unsubscribing stops the connection from calling into this disposed form and from
			// keeping it reachable through the handler delegates.
			Unsubscribe();
			if (components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// components owns cmsConns and is disposed with the form. TopLevel false with no border lets
	/// this form sit inside another control. All three pages sit at (0, 34), just under the
	/// 34-pixel bar.
	/// </summary>
	public void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		comboBox1 = new System.Windows.Forms.ComboBox();
		cmsConns = new System.Windows.Forms.ContextMenuStrip(components);
		panelBar = new System.Windows.Forms.Panel();
		btnStats = new System.Windows.Forms.Button();
		btnGraph = new System.Windows.Forms.Button();
		btnLog = new System.Windows.Forms.Button();
		panelDetails = new System.Windows.Forms.Panel();
		panelGraph = new System.Windows.Forms.Panel();
		panelLog = new System.Windows.Forms.Panel();
		pbState = new SmoothPictureBox();
		pbClientIp = new SmoothPictureBox();
		pbServerIp = new SmoothPictureBox();
		pbConnTime = new SmoothPictureBox();
		label1 = new System.Windows.Forms.Label();
		label2 = new System.Windows.Forms.Label();
		label3 = new System.Windows.Forms.Label();
		label4 = new System.Windows.Forms.Label();
		label5 = new System.Windows.Forms.Label();
		label6 = new System.Windows.Forms.Label();
		label7 = new System.Windows.Forms.Label();
		lblState = new System.Windows.Forms.Label();
		lblIpv4 = new System.Windows.Forms.Label();
		lblIpv6 = new System.Windows.Forms.Label();
		lblServerIp = new System.Windows.Forms.Label();
		lblConnTime = new System.Windows.Forms.Label();
		lblTrafficIn = new System.Windows.Forms.Label();
		lblTrafficOut = new System.Windows.Forms.Label();
		pbGraph = new System.Windows.Forms.PictureBox();
		tbLog = new System.Windows.Forms.TextBox();
		btnClearLog = new System.Windows.Forms.Button();
		panelBar.SuspendLayout();
		panelDetails.SuspendLayout();
		panelGraph.SuspendLayout();
		panelLog.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)pbState).BeginInit();
		((System.ComponentModel.ISupportInitialize)pbClientIp).BeginInit();
		((System.ComponentModel.ISupportInitialize)pbServerIp).BeginInit();
		((System.ComponentModel.ISupportInitialize)pbConnTime).BeginInit();
		((System.ComponentModel.ISupportInitialize)pbGraph).BeginInit();
		SuspendLayout();
		comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		comboBox1.Location = new System.Drawing.Point(10, 7);
		comboBox1.Name = "comboBox1";
		comboBox1.Size = new System.Drawing.Size(190, 21);
		comboBox1.TabIndex = 0;
		comboBox1.DropDown += new System.EventHandler(comboBox1_DropDown);
		comboBox1.SelectedIndexChanged += new System.EventHandler(comboBox1_SelectedIndexChanged);
		cmsConns.Name = "cmsConns";
		cmsConns.Size = new System.Drawing.Size(61, 4);
		btnStats.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		btnStats.FlatAppearance.BorderSize = 0;
		btnStats.Location = new System.Drawing.Point(208, 4);
		btnStats.Name = "btnStats";
		btnStats.Size = new System.Drawing.Size(70, 26);
		btnStats.TabIndex = 1;
		btnStats.Text = "Details";
		btnStats.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
		btnStats.BackColor = System.Drawing.Color.Transparent;
		btnStats.Click += new System.EventHandler(btnStats_Click);
		btnGraph.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		btnGraph.FlatAppearance.BorderSize = 0;
		btnGraph.Location = new System.Drawing.Point(279, 4);
		btnGraph.Name = "btnGraph";
		btnGraph.Size = new System.Drawing.Size(70, 26);
		btnGraph.TabIndex = 2;
		btnGraph.Text = "Graph";
		btnGraph.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
		btnGraph.BackColor = System.Drawing.Color.Transparent;
		btnGraph.Click += new System.EventHandler(btnGraph_Click);
		btnLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		btnLog.FlatAppearance.BorderSize = 0;
		btnLog.Location = new System.Drawing.Point(350, 4);
		btnLog.Name = "btnLog";
		btnLog.Size = new System.Drawing.Size(70, 26);
		btnLog.TabIndex = 3;
		btnLog.Text = "Log";
		btnLog.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
		btnLog.BackColor = System.Drawing.Color.Transparent;
		btnLog.Click += new System.EventHandler(btnLog_Click);
		panelBar.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
		panelBar.BackgroundImage = AppResources.ButtonBar();
		panelBar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
		panelBar.Controls.Add(comboBox1);
		panelBar.Controls.Add(btnStats);
		panelBar.Controls.Add(btnGraph);
		panelBar.Controls.Add(btnLog);
		panelBar.Location = new System.Drawing.Point(0, 0);
		panelBar.Name = "panelBar";
		panelBar.Size = new System.Drawing.Size(425, 34);
		panelBar.TabIndex = 0;
		pbState.Location = new System.Drawing.Point(20, 18);
		pbState.Name = "pbState";
		pbState.Size = new System.Drawing.Size(16, 16);
		pbState.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		pbState.TabStop = false;
		pbClientIp.Image = AppResources.ClientIp();
		pbClientIp.Location = new System.Drawing.Point(20, 50);
		pbClientIp.Name = "pbClientIp";
		pbClientIp.Size = new System.Drawing.Size(16, 16);
		pbClientIp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		pbClientIp.TabStop = false;
		pbServerIp.Image = AppResources.ServerIp();
		pbServerIp.Location = new System.Drawing.Point(20, 104);
		pbServerIp.Name = "pbServerIp";
		pbServerIp.Size = new System.Drawing.Size(16, 16);
		pbServerIp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		pbServerIp.TabStop = false;
		pbConnTime.Image = AppResources.ConnTime();
		pbConnTime.Location = new System.Drawing.Point(20, 136);
		pbConnTime.Name = "pbConnTime";
		pbConnTime.Size = new System.Drawing.Size(16, 16);
		pbConnTime.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
		pbConnTime.TabStop = false;
		label1.Location = new System.Drawing.Point(44, 18);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(110, 18);
		label1.Text = "Status:";
		label2.Location = new System.Drawing.Point(44, 50);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(110, 18);
		label2.Text = "Client IPv4:";
		label3.Location = new System.Drawing.Point(44, 72);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(110, 18);
		label3.Text = "Client IPv6:";
		label4.Location = new System.Drawing.Point(44, 104);
		label4.Name = "label4";
		label4.Size = new System.Drawing.Size(110, 18);
		label4.Text = "Server IP:";
		label5.Location = new System.Drawing.Point(44, 136);
		label5.Name = "label5";
		label5.Size = new System.Drawing.Size(110, 18);
		label5.Text = "Connected for:";
		label6.Location = new System.Drawing.Point(44, 168);
		label6.Name = "label6";
		label6.Size = new System.Drawing.Size(110, 18);
		label6.Text = "Traffic In:";
		label7.Location = new System.Drawing.Point(44, 190);
		label7.Name = "label7";
		label7.Size = new System.Drawing.Size(110, 18);
		label7.Text = "Traffic Out:";
		lblState.Location = new System.Drawing.Point(160, 18);
		lblState.Name = "lblState";
		lblState.Size = new System.Drawing.Size(250, 18);
		lblIpv4.Location = new System.Drawing.Point(160, 50);
		lblIpv4.Name = "lblIpv4";
		lblIpv4.Size = new System.Drawing.Size(250, 18);
		lblIpv6.Location = new System.Drawing.Point(160, 72);
		lblIpv6.Name = "lblIpv6";
		lblIpv6.Size = new System.Drawing.Size(250, 18);
		lblServerIp.Location = new System.Drawing.Point(160, 104);
		lblServerIp.Name = "lblServerIp";
		lblServerIp.Size = new System.Drawing.Size(250, 18);
		lblConnTime.Location = new System.Drawing.Point(160, 136);
		lblConnTime.Name = "lblConnTime";
		lblConnTime.Size = new System.Drawing.Size(250, 18);
		lblTrafficIn.Location = new System.Drawing.Point(160, 168);
		lblTrafficIn.Name = "lblTrafficIn";
		lblTrafficIn.Size = new System.Drawing.Size(250, 18);
		lblTrafficOut.Location = new System.Drawing.Point(160, 190);
		lblTrafficOut.Name = "lblTrafficOut";
		lblTrafficOut.Size = new System.Drawing.Size(250, 18);
		panelDetails.BackColor = System.Drawing.Color.FromArgb(226, 226, 226);
		panelDetails.Controls.Add(pbState);
		panelDetails.Controls.Add(pbClientIp);
		panelDetails.Controls.Add(pbServerIp);
		panelDetails.Controls.Add(pbConnTime);
		panelDetails.Controls.Add(label1);
		panelDetails.Controls.Add(label2);
		panelDetails.Controls.Add(label3);
		panelDetails.Controls.Add(label4);
		panelDetails.Controls.Add(label5);
		panelDetails.Controls.Add(label6);
		panelDetails.Controls.Add(label7);
		panelDetails.Controls.Add(lblState);
		panelDetails.Controls.Add(lblIpv4);
		panelDetails.Controls.Add(lblIpv6);
		panelDetails.Controls.Add(lblServerIp);
		panelDetails.Controls.Add(lblConnTime);
		panelDetails.Controls.Add(lblTrafficIn);
		panelDetails.Controls.Add(lblTrafficOut);
		panelDetails.Location = new System.Drawing.Point(0, 34);
		panelDetails.Name = "panelDetails";
		panelDetails.Size = new System.Drawing.Size(425, 242);
		panelDetails.TabIndex = 1;
		pbGraph.BackColor = System.Drawing.Color.White;
		pbGraph.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		pbGraph.Location = new System.Drawing.Point(10, 10);
		pbGraph.Name = "pbGraph";
		pbGraph.Size = new System.Drawing.Size(405, 222);
		pbGraph.TabStop = false;
		pbGraph.Paint += new System.Windows.Forms.PaintEventHandler(pbGraph_Paint);
		panelGraph.BackColor = System.Drawing.Color.FromArgb(226, 226, 226);
		panelGraph.Controls.Add(pbGraph);
		panelGraph.Location = new System.Drawing.Point(0, 34);
		panelGraph.Name = "panelGraph";
		panelGraph.Size = new System.Drawing.Size(425, 242);
		panelGraph.TabIndex = 2;
		tbLog.BackColor = System.Drawing.Color.White;
		tbLog.Location = new System.Drawing.Point(10, 10);
		tbLog.Multiline = true;
		tbLog.Name = "tbLog";
		tbLog.ReadOnly = true;
		tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		tbLog.Size = new System.Drawing.Size(405, 192);
		tbLog.TabIndex = 0;
		tbLog.WordWrap = false;
		btnClearLog.Location = new System.Drawing.Point(340, 209);
		btnClearLog.Name = "btnClearLog";
		btnClearLog.Size = new System.Drawing.Size(75, 23);
		btnClearLog.TabIndex = 1;
		btnClearLog.Text = "Clear";
		btnClearLog.UseVisualStyleBackColor = true;
		btnClearLog.Click += new System.EventHandler(btnClearLog_Click);
		panelLog.BackColor = System.Drawing.Color.FromArgb(226, 226, 226);
		panelLog.Controls.Add(tbLog);
		panelLog.Controls.Add(btnClearLog);
		panelLog.Location = new System.Drawing.Point(0, 34);
		panelLog.Name = "panelLog";
		panelLog.Size = new System.Drawing.Size(425, 242);
		panelLog.TabIndex = 3;
		BackColor = System.Drawing.Color.FromArgb(226, 226, 226);
		base.ClientSize = new System.Drawing.Size(425, 276);
		base.Controls.Add(panelBar);
		base.Controls.Add(panelDetails);
		base.Controls.Add(panelGraph);
		base.Controls.Add(panelLog);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		base.Name = "CfrmStats";
		base.ShowInTaskbar = false;
		base.TopLevel = false;
		panelBar.ResumeLayout(false);
		panelDetails.ResumeLayout(false);
		panelGraph.ResumeLayout(false);
		panelLog.ResumeLayout(false);
		panelLog.PerformLayout();
		((System.ComponentModel.ISupportInitialize)pbState).EndInit();
		((System.ComponentModel.ISupportInitialize)pbClientIp).EndInit();
		((System.ComponentModel.ISupportInitialize)pbServerIp).EndInit();
		((System.ComponentModel.ISupportInitialize)pbConnTime).EndInit();
		((System.ComponentModel.ISupportInitialize)pbGraph).EndInit();
		ResumeLayout(false);
	}
}
