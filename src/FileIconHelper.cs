/*
 * Returns a managed copy of the shell icon for a path, using fixed attribute and flag values.
 */
using System.Drawing;
using System.Runtime.InteropServices;

public sealed class FileIconHelper
{
	public static Icon GetFileIcon(string path)
	{
		ShellNativeMethods.ShellFileInfo fileInfo = default(ShellNativeMethods.ShellFileInfo);
		ShellNativeMethods.SHGetFileInfo(path, 128u, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), 273u);
		// Clone gives the returned Icon its own copy, so the native handle can be destroyed on the
		// next line.
		Icon result = (Icon)Icon.FromHandle(fileInfo.hIcon).Clone();
		IconNativeMethods.DestroyIcon(fileInfo.hIcon);
		return result;
	}
}
