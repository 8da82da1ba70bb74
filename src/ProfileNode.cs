/*
 * Models a tree of folders and connection profiles and mirrors each node as two menu items. The
 * main item goes into the root's alt context menu or the parent's main drop-down, and the context
 * item goes into the root's context menu or the parent's context drop-down. The parameterless
 * constructor builds the root with its own menus, while keyed nodes get their items from the
 * parent when AddChild places them. Connection nodes find their connection in
 * CMainForm.Connections by key and update icon and text from its state and status events. The tree
 * round-trips through ProfileData lists held by SettingsStore.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

public sealed class ProfileNode
{
	/// <summary>
	/// For connection nodes this is the key into CMainForm.Connections and the folder name under
	/// the connections folder; for folders it is the displayed name.
	/// </summary>
	private string profileKey;
	
	/// <summary>
	/// "rootObject" for the root, otherwise "folder" or "openvpn"; the menu code handles only the
	/// last two.
	/// </summary>
	private string nodeType;
	
	private List<ProfileNode> children;
	
	/// <summary>
	/// Stays null for a keyed node until the parent's CreateMenuItems sets it; UpdateMenuText and
	/// AddChild use that null to tell whether items exist yet.
	/// </summary>
	private ToolStripMenuItem mainMenuItem;
	
	private ProfileNode parent;
	
	private ToolStripMenuItem contextMenuItem;
	
	private ContextMenuStrip contextMenu;
	
	/// <summary>
	/// Only the root's copy is used, as the menu that its children's main items go into. The root
	/// constructor leaves it null, so SetAltContextMenu must run before the root gets children.
	/// </summary>
	private ContextMenuStrip altContextMenu;
	
	private bool selected;
	
	public ProfileNode()
	{
		profileKey = string.Empty;
		nodeType = "rootObject";
		children = new List<ProfileNode>();
		mainMenuItem = new ToolStripMenuItem();
		parent = null;
		contextMenuItem = new ToolStripMenuItem();
		contextMenu = new ContextMenuStrip();
		selected = false;
	}
	
	public ProfileNode(string key, string type = "openvpn")
	{
		profileKey = key;
		nodeType = type;
		children = new List<ProfileNode>();
		mainMenuItem = null;
		parent = null;
		contextMenuItem = null;
		contextMenu = null;
		selected = false;
	}
	
	/// <summary>
	/// Folders are never busy; a connection is busy while its state is StateCreating or
	/// StateCreatingPending.
	/// </summary>
	public bool IsNotBusy()
	{
		if (nodeType == "folder")
		{
			return true;
		}
		if (CMainForm.Connections[GetProfileKey()].GetState() != ConnectionMonitor.StateCreating && CMainForm.Connections[GetProfileKey()].GetState() != ConnectionMonitor.StateCreatingPending)
		{
			return true;
		}
		return false;
	}
	
	public string GetNodeType()
	{
		return nodeType;
	}
	
	public string GetProfileKey()
	{
		return profileKey;
	}
	
	public void SetProfileKey(string key)
	{
		profileKey = key;
		UpdateMenuText(key);
	}
	
	public void UpdateMenuText(string text)
	{
		// A node whose items are not built yet has nothing to rename.
		if (mainMenuItem == null)
		{
			return;
		}
		if (GetNodeType() == "folder")
		{
			contextMenuItem.Text = text;
			mainMenuItem.Text = text;
		}
		else if (GetNodeType() == "openvpn")
		{
			contextMenuItem.Text = text;
			// A connection's main item text depends on its state, so it is not set here; the
			// connection's current state is applied again instead.
			CMainForm.Connections[profileKey].SetState(CMainForm.Connections[profileKey].GetState());
		}
	}
	
	public List<ProfileNode> GetChildren()
	{
		return children;
	}
	
	public void SetParent(ProfileNode node)
	{
		parent = node;
	}
	
	public ProfileNode GetParent()
	{
		return parent;
	}
	
	public ToolStripMenuItem GetMainMenuItem()
	{
		return mainMenuItem;
	}
	
	public void SetMainMenuItem(ToolStripMenuItem menuItem)
	{
		mainMenuItem = menuItem;
	}
	
	public ToolStripMenuItem GetContextMenuItem()
	{
		return contextMenuItem;
	}
	
	public void SetContextMenuItem(ToolStripMenuItem menuItem)
	{
		contextMenuItem = menuItem;
	}
	
	public ContextMenuStrip GetContextMenu()
	{
		return contextMenu;
	}
	
	public void SetContextMenu(ContextMenuStrip menu)
	{
		contextMenu = menu;
	}
	
	public ContextMenuStrip GetAltContextMenu(ContextMenuStrip menu)
	{
		return altContextMenu;
	}
	
	public void SetAltContextMenu(ContextMenuStrip menu)
	{
		altContextMenu = menu;
	}
	
	public void SetSelected(bool value)
	{
		selected = value;
	}
	
	public bool IsSelected()
	{
		return selected;
	}
	
	private void OnStateChanged(object source, int state)
	{
		if (CMainForm.ActiveForm.InvokeRequired)
		{
			CMainForm.ActiveForm.Invoke(new MethodInvoker(delegate
			{
				OnStateChanged(source, state);
			}));
			return;
		}
		EnableMenu();
		if (state == ConnectionMonitor.StateConnected)
		{
			contextMenuItem.Image = AppResources.MenuConnected();
			mainMenuItem.Image = AppResources.MenuConnected();
			if (SettingsStore.GetBool("DisplayIPInMenu"))
			{
				mainMenuItem.Text = string.Format(Localizer.Translate("DISCONNECT", "Disconnect {0}"), ((ConnectionMonitor)source).GetDisplayName() + string.Format(" ({0})", ((ConnectionMonitor)source).GetAddressSummary()));
			}
			else
			{
				mainMenuItem.Text = string.Format(Localizer.Translate("DISCONNECT", "Disconnect {0}"), ((OpenVpnConnection)source).GetDisplayName());
			}
		}
		else if (state == ConnectionMonitor.StateConnecting)
		{
			contextMenuItem.Image = AppResources.MenuConnecting();
			mainMenuItem.Image = AppResources.MenuConnecting();
			mainMenuItem.Text = string.Format(Localizer.Translate("DISCONNECT", "Disconnect {0}"), ((OpenVpnConnection)source).GetDisplayName());
		}
		else if (state == ConnectionMonitor.StateCreating || state == ConnectionMonitor.StateCreatingPending)
		{
			DisableMenu();
			mainMenuItem.Text = string.Format(Localizer.Translate("CREATING", "Creating {0}"), ((OpenVpnConnection)source).GetDisplayName());
		}
		else
		{
			contextMenuItem.Image = AppResources.MenuDisconnected();
			mainMenuItem.Image = AppResources.MenuDisconnected();
			mainMenuItem.Text = string.Format(Localizer.Translate("CONNECT", "Connect {0}"), ((OpenVpnConnection)source).GetDisplayName());
		}
	}
	
	/// <summary>
	/// Only the first detail is used, and only while connected with DisplayIPInMenu on, where it
	/// goes in brackets after the name; other updates are ignored.
	/// </summary>
	private void OnStatusChanged(object source, string detailOne, string detailTwo, string detailThree, string detailFour)
	{
		if (CMainForm.ActiveForm.InvokeRequired)
		{
			CMainForm.ActiveForm.Invoke(new MethodInvoker(delegate
			{
				OnStatusChanged(source, detailOne, detailTwo, detailThree, detailFour);
			}));
		}
		else if (SettingsStore.GetBool("DisplayIPInMenu") && ((OpenVpnConnection)source).GetState() == ConnectionMonitor.StateConnected)
		{
			mainMenuItem.Text = string.Format(Localizer.Translate("DISCONNECT", "Disconnect {0}"), ((ConnectionMonitor)source).GetDisplayName() + string.Format(" ({0})", detailOne));
		}
	}
	
	/// <summary>
	/// Out-of-range indexes append: with three children, -1 and 7 both become 3.
	/// </summary>
	public void AddChild(ProfileNode node, int index)
	{
		if (index < 0)
		{
			index = children.Count;
		}
		else if (index > children.Count)
		{
			index = children.Count;
		}
		if (node.GetMainMenuItem() == null)
		{
			// CreateMenuItems inserts at the current child count, so a new node's menu items are
			// taken out again and inserted at the index below.
			CreateMenuItems(node);
			RemoveMenuItems(node);
		}
		// The menu items and the list entry use the same clamped index.
		InsertMenuItems(node, index);
		node.SetParent(this);
		children.Insert(index, node);
	}
	
	public void InsertChildNoop(ProfileNode node, int index)
	{
	}
	
	public void DeleteNode(ProfileNode node)
	{
		// Deleting a connection disconnects it if it is running, asks the helper to remove the
		// adapter named by its first dev-node option, deletes its profile folder and drops it from
		// CMainForm.Connections. Failures of the helper call and the folder deletion are ignored.
		if (node.GetNodeType() == "openvpn")
		{
			OpenVpnConnection connection = CMainForm.Connections[node.GetProfileKey()];
			if (connection.IsRunning())
			{
				connection.OnDisconnect();
			}
			try
			{
				AppUtilities.SendHelperCommand(new string[] { "removeNetworkAdapter", connection.GetConfig().GetOptionValues("dev-node")[0] }, false);
			}
			catch (Exception)
			{
			}
			try
			{
				Directory.Delete(Path.Combine(AppUtilities.GetConnectionsFolder(), node.GetProfileKey()), recursive: true);
			}
			catch (Exception)
			{
			}
			CMainForm.Connections.Remove(node.GetProfileKey());
		}
		// Children are deleted first, depth-first; each call removes children[0] from the list, so
		// the loop ends.
		while (node.children.Count > 0)
		{
			node.DeleteNode(node.children[0]);
		}
		RemoveMenuItems(node);
		children.Remove(node);
	}
	
	public void RequestDelete()
	{
		// Needs a parent; the root has none.
		GetParent().DeleteNode(this);
	}
	
	/// <summary>
	/// Unlike DeleteNode, this keeps the connection, its files and the node's own menu items, so
	/// the node can be added elsewhere and AddChild reuses those items.
	/// </summary>
	public void RemoveChild(ProfileNode node)
	{
		children.Remove(node);
		RemoveMenuItems(node);
		node.SetParent(null);
	}
	
	public void DetachFromParent()
	{
		GetParent().RemoveChild(this);
	}
	
	/// <summary>
	/// Recurses into every child, so a connection node exports with an empty child list.
	/// </summary>
	public List<ProfileData> ExportTree()
	{
		List<ProfileData> list = new List<ProfileData>();
		foreach (ProfileNode current in children)
		{
			list.Add(new ProfileData(current.GetNodeType(), current.GetProfileKey(), current.ExportTree()));
		}
		return list;
	}
	
	/// <summary>
	/// Each entry is appended and only folders recurse. An openvpn key must already be in
	/// CMainForm.Connections, because building its menu items looks it up.
	/// </summary>
	public void ImportTree(List<ProfileData> items)
	{
		foreach (ProfileData current in items)
		{
			ProfileNode node = new ProfileNode(current.Key, current.NodeType);
			AddChild(node, -1);
			if (node.GetNodeType() == "folder")
			{
				node.ImportTree(current.Children);
			}
		}
	}
	
	public void SaveTree()
	{
		SettingsStore.SetTree(ExportTree());
	}
	
	/// <summary>
	/// Builds the child's main and context items and inserts them at position children.Count. Types
	/// other than "openvpn" and "folder" get no items.
	/// </summary>
	public void CreateMenuItems(ProfileNode node)
	{
		if (node.GetNodeType() == "openvpn")
		{
			OpenVpnConnection connection = CMainForm.Connections[node.GetProfileKey()];
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem.Size = new Size(103, 22);
			toolStripMenuItem.Text = string.Format(Localizer.Translate("CONNECT", "Connect {0}"), connection.GetDisplayName());
			toolStripMenuItem.Click += CMainForm.ActiveForm.OnConnectMenuClick;
			toolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			toolStripMenuItem.Tag = node.GetProfileKey();
			// The root, the node with no parent, places items straight in the two menus; other nodes
			// use their own items' drop-downs.
			if (parent == null)
			{
				altContextMenu.Items.Insert(children.Count, toolStripMenuItem);
			}
			else
			{
				mainMenuItem.DropDownItems.Insert(children.Count, toolStripMenuItem);
			}
			node.SetMainMenuItem(toolStripMenuItem);
			toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem.Size = new Size(103, 22);
			toolStripMenuItem.Text = connection.GetDisplayName();
			toolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			toolStripMenuItem.Click += CMainForm.ActiveForm.Details.Stats.OnConnectionMenuClick;
			toolStripMenuItem.Tag = node.GetProfileKey();
			if (parent == null)
			{
				contextMenu.Items.Insert(children.Count, toolStripMenuItem);
			}
			else
			{
				contextMenuItem.DropDownItems.Insert(children.Count, toolStripMenuItem);
			}
			node.SetContextMenuItem(toolStripMenuItem);
			// The event handlers are attached to the child node, not this one. The call with
			// StateDisconnected sets the initial icon and text.
			connection.AddStateChanged(node.OnStateChanged);
			connection.AddStatus(node.OnStatusChanged);
			node.OnStateChanged(connection, ConnectionMonitor.StateDisconnected);
		}
		else if (node.GetNodeType() == "folder")
		{
			// Folder items get the folder icon and no click handler, and their text is the key.
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem.Size = new Size(103, 22);
			toolStripMenuItem.Text = node.GetProfileKey();
			toolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			toolStripMenuItem.Image = AppResources.MenuFolder();
			if (parent == null)
			{
				altContextMenu.Items.Insert(children.Count, toolStripMenuItem);
			}
			else
			{
				mainMenuItem.DropDownItems.Insert(children.Count, toolStripMenuItem);
			}
			node.SetMainMenuItem(toolStripMenuItem);
			toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem.Size = new Size(103, 22);
			toolStripMenuItem.Text = node.GetProfileKey();
			toolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			toolStripMenuItem.Image = AppResources.MenuFolder();
			if (parent == null)
			{
				contextMenu.Items.Insert(children.Count, toolStripMenuItem);
			}
			else
			{
				contextMenuItem.DropDownItems.Insert(children.Count, toolStripMenuItem);
			}
			node.SetContextMenuItem(toolStripMenuItem);
		}
	}
	
	/// <summary>
	/// Both items go in at the same index, in the root's two menus or in this node's two
	/// drop-downs, so the two menus stay in step.
	/// </summary>
	public void InsertMenuItems(ProfileNode node, int index)
	{
		if (parent == null)
		{
			altContextMenu.Items.Insert(index, node.GetMainMenuItem());
			contextMenu.Items.Insert(index, node.GetContextMenuItem());
		}
		else
		{
			mainMenuItem.DropDownItems.Insert(index, node.GetMainMenuItem());
			contextMenuItem.DropDownItems.Insert(index, node.GetContextMenuItem());
		}
	}
	
	public void RemoveMenuItems(ProfileNode node)
	{
		if (parent == null)
		{
			altContextMenu.Items.Remove(node.GetMainMenuItem());
			contextMenu.Items.Remove(node.GetContextMenuItem());
		}
		else
		{
			mainMenuItem.DropDownItems.Remove(node.GetMainMenuItem());
			contextMenuItem.DropDownItems.Remove(node.GetContextMenuItem());
		}
	}
	
	/// <summary>
	/// Searches depth-first, each node before its children. Default object hash codes can collide,
	/// and the first match wins.
	/// </summary>
	public ProfileNode FindByHashCode(int hashCode)
	{
		foreach (ProfileNode current in GetChildren())
		{
			if (current.GetHashCode() == hashCode)
			{
				return current;
			}
			ProfileNode found = current.FindByHashCode(hashCode);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches the main item's text, which for a connection is the Connect or Disconnect caption
	/// rather than the key; every child must have a main item.
	/// </summary>
	public ProfileNode FindByMenuText(string text)
	{
		foreach (ProfileNode current in GetChildren())
		{
			if (current.mainMenuItem.Text == text)
			{
				return current;
			}
			ProfileNode found = current.FindByMenuText(text);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches by reference at any depth below this node; the node itself is not counted.
	/// </summary>
	public bool ContainsNode(ProfileNode node)
	{
		foreach (ProfileNode current in GetChildren())
		{
			if (current == node)
			{
				return true;
			}
			if (current.ContainsNode(node))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only the main item is toggled; the context item is not touched.
	/// </summary>
	public void EnableMenu()
	{
		mainMenuItem.Enabled = true;
	}
	
	public void DisableMenu()
	{
		mainMenuItem.Enabled = false;
	}

	public delegate void RefreshHandler();
}
