using System;
using System.Runtime.InteropServices;

/// <summary>
/// user32 declaration that frees an icon handle.
/// </summary>
internal static class IconNativeMethods
{
	[DllImport("user32.dll", SetLastError = true)]
	public static extern bool DestroyIcon(IntPtr hIcon);
}
