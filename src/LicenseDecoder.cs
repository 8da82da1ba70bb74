using System;

/// <summary>
/// Converts the licence text to the form kept in the "License" setting, and back.
/// </summary>
public static class LicenseDecoder
{
	/// <summary>
	/// Reads the stored licence back to its bytes. Text that was not written by smethod_1 throws
	/// FormatException.
	/// </summary>
	public static byte[] smethod_0(string stored)
	{
		return Convert.FromBase64String(stored);
	}

	/// <summary>
	/// The settings-safe form of the licence bytes.
	/// </summary>
	public static string smethod_1(byte[] data)
	{
		return Convert.ToBase64String(data);
	}
}
