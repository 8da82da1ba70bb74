using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

/// <summary>
/// Reads the machine's IPv6 routing table. On Windows it comes from the IP Helper API
/// (GetIpForwardTable2); elsewhere from /proc/net/ipv6_route, with the interface index read from
/// /sys/class/net. On both, the loopback interface has index 1.
/// </summary>
public static class NetworkInfoProvider
{
	private const ushort AF_INET6 = 23;

	// MIB_IPFORWARD_TABLE2: NumEntries, then the rows from offset 8. MIB_IPFORWARD_ROW2 is 104 bytes:
	// InterfaceIndex at 8, the destination's sin6_addr at 20 and its PrefixLength at 40.
	private const int RowsOffset = 8;

	private const int RowSize = 104;

	[DllImport("iphlpapi.dll")]
	private static extern int GetIpForwardTable2(ushort family, out IntPtr table);

	[DllImport("iphlpapi.dll")]
	private static extern void FreeMibTable(IntPtr memory);

	/// <summary>
	/// Returns every IPv6 route. An unreadable table throws, so the caller can fall back to ping.
	/// </summary>
	public static List<RouteInfo> GetIpv6Routes()
	{
		List<RouteInfo> routes = new List<RouteInfo>();
		if (Environment.OSVersion.Platform == PlatformID.Win32NT)
		{
			IntPtr table;
			int error = GetIpForwardTable2(AF_INET6, out table);
			if (error != 0)
			{
				throw new System.ComponentModel.Win32Exception(error);
			}
			try
			{
				int count = Marshal.ReadInt32(table);
				for (int i = 0; i < count; i++)
				{
					IntPtr row = new IntPtr(table.ToInt64() + RowsOffset + (long)i * RowSize);
					byte[] destination = new byte[16];
					Marshal.Copy(new IntPtr(row.ToInt64() + 20), destination, 0, 16);
					routes.Add(new RouteInfo(new IPAddress(destination), Marshal.ReadByte(row, 40), Marshal.ReadInt32(row, 8)));
				}
			}
			finally
			{
				FreeMibTable(table);
			}
		}
		else
		{
			// Each line: destination (32 hex digits), prefix length (hex), source, source prefix,
			// next hop, metric, reference count, use count, flags, device name.
			foreach (string line in File.ReadAllLines("/proc/net/ipv6_route"))
			{
				string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length < 10)
				{
					continue;
				}
				byte[] destination = new byte[16];
				for (int i = 0; i < 16; i++)
				{
					destination[i] = byte.Parse(fields[0].Substring(i * 2, 2), NumberStyles.HexNumber);
				}
				int index = int.Parse(File.ReadAllText(Path.Combine("/sys/class/net", fields[9], "ifindex")).Trim());
				routes.Add(new RouteInfo(new IPAddress(destination), int.Parse(fields[1], NumberStyles.HexNumber), index));
			}
		}
		return routes;
	}
}
