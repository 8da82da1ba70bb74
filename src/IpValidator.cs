using System.Net;
using System.Net.Sockets;

/// <summary>
/// Picks out the pushed DNS servers that OpenVPN 2.3 cannot apply itself: IPv6 addresses.
/// </summary>
public static class IpValidator
{
	/// <summary>
	/// True when the text is a valid IPv6 address. IPv4 addresses and anything malformed give false.
	/// </summary>
	public static bool IsIpv6Address(string address)
	{
		IPAddress parsed;
		return IPAddress.TryParse(address, out parsed) && parsed.AddressFamily == AddressFamily.InterNetworkV6;
	}
}
