using System;
using System.Runtime.InteropServices;

/// <summary>
/// How long the user has been away, for the disconnect-when-idle preference.
/// </summary>
public static class IdleTimer
{
	[StructLayout(LayoutKind.Sequential)]
	private struct LASTINPUTINFO
	{
		public uint cbSize;
		public uint dwTime;
	}

	[DllImport("user32.dll")]
	private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

	/// <summary>
	/// Milliseconds since the last keyboard or mouse input in this session. Both tick counts wrap
	/// together, so the unsigned difference stays right. 0 if the system cannot tell.
	/// </summary>
	public static uint GetIdleMilliseconds()
	{
		LASTINPUTINFO info = new LASTINPUTINFO();
		info.cbSize = (uint)Marshal.SizeOf(info);
		if (!GetLastInputInfo(ref info))
		{
			return 0;
		}
		return (uint)Environment.TickCount - info.dwTime;
	}
}
