using System;
using System.Net;

/// <summary>
/// Turns an IPv6 route's prefix length into a mask for RouteMatcher.
/// </summary>
public static class NetmaskConverter
{
	/// <summary>
	/// Returns the 16-byte mask whose first prefixLength bits are set.
	/// Example: 64 gives ffff:ffff:ffff:ffff::, 0 gives ::.
	/// </summary>
	public static IPAddress PrefixToMask(int prefixLength)
	{
		byte[] mask = new byte[16];
		for (int i = 0; i < mask.Length; i++)
		{
			int bits = Math.Max(0, Math.Min(8, prefixLength - i * 8));
			mask[i] = (byte)(0xFF << (8 - bits));
		}
		return new IPAddress(mask);
	}
}
