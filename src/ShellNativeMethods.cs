/*
 * Declares shell32's SHGetFileInfo and the struct it fills, through which a caller gets a file's
 * icon handle, icon index, attributes, display name and type name.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// shell32 declarations used to read a file's icon.
/// </summary>
internal static class ShellNativeMethods
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct ShellFileInfo
	{
		public IntPtr hIcon;
		public int iIcon;
		public uint dwAttributes;
		/// <summary>
		/// Fixed inline character buffers of 260 and 80, laid out as the native struct expects.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public string szTypeName;
	}

	[DllImport("shell32.dll", CharSet = CharSet.Auto)]
	public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref ShellFileInfo psfi, uint cbFileInfo, uint uFlags);
}
