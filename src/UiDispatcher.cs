using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Lets a left click on the tray icon open its menu, as a right click does.
/// </summary>
public static class UiDispatcher
{
	/// <summary>
	/// NotifyIcon's own non-public ShowContextMenu(), which opens the icon's menu at the cursor.
	/// Mono's NotifyIcon has no such method, so there this is null.
	/// </summary>
	public static MethodInfo GetShowContextMenuMethod()
	{
		return typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
