using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Turns a remote host (a name or a literal address) into addresses for the reachability check.
/// </summary>
public static class DnsResolver
{
	/// <summary>
	/// A literal address is returned as it is; a name is looked up through DNS when useDns is set
	/// (a failed lookup throws SocketException). ipv4Only / ipv6Only keep only that family.
	/// </summary>
	public static IPAddress[] Resolve(string host, bool useDns, bool ipv4Only, bool ipv6Only)
	{
		IPAddress literal;
		IPAddress[] addresses;
		if (IPAddress.TryParse(host, out literal))
		{
			addresses = new IPAddress[] { literal };
		}
		else if (useDns)
		{
			addresses = Dns.GetHostAddresses(host);
		}
		else
		{
			addresses = new IPAddress[0];
		}
		if (ipv4Only)
		{
			addresses = addresses.Where((IPAddress address) => address.AddressFamily == AddressFamily.InterNetwork).ToArray();
		}
		if (ipv6Only)
		{
			addresses = addresses.Where((IPAddress address) => address.AddressFamily == AddressFamily.InterNetworkV6).ToArray();
		}
		return addresses;
	}
}
