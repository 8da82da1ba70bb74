using System.Net;

/// <summary>
/// Network-membership test shared by the IPv4 and IPv6 route checks.
/// </summary>
public static class RouteMatcher
{
	/// <summary>
	/// True when the address belongs to the network under the mask: all three are of the same
	/// family and the address and network agree on every bit the mask sets.
	/// Example: 192.168.1.20 is in 192.168.1.0 / 255.255.255.0, 192.168.2.20 is not.
	/// </summary>
	public static bool IsInNetwork(IPAddress address, IPAddress network, IPAddress mask)
	{
		byte[] addressBytes = address.GetAddressBytes();
		byte[] networkBytes = network.GetAddressBytes();
		byte[] maskBytes = mask.GetAddressBytes();
		if (addressBytes.Length != networkBytes.Length || addressBytes.Length != maskBytes.Length)
		{
			return false;
		}
		for (int i = 0; i < addressBytes.Length; i++)
		{
			if ((addressBytes[i] & maskBytes[i]) != (networkBytes[i] & maskBytes[i]))
			{
				return false;
			}
		}
		return true;
	}
}
