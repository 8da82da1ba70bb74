using System.Net;

/// <summary>
/// One IPv6 route: the destination network, its prefix length and the interface it leaves by.
/// </summary>
public class RouteInfo
{
	private readonly IPAddress destination;

	private readonly int prefixLength;

	private readonly int interfaceIndex;

	public RouteInfo(IPAddress destination, int prefixLength, int interfaceIndex)
	{
		this.destination = destination;
		this.prefixLength = prefixLength;
		this.interfaceIndex = interfaceIndex;
	}

	public IPAddress GetDestination()
	{
		return destination;
	}

	public int GetPrefixLength()
	{
		return prefixLength;
	}

	public int GetInterfaceIndex()
	{
		return interfaceIndex;
	}
}
