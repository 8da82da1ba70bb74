/*
 * Keeps a cached snapshot of the usable network interfaces and the IPv4 default gateway, and
 * notifies subscribers only when the network has really changed. The first subscriber hooks the
 * system NetworkChange events and the last one to leave unhooks them. Each system event runs
 * IsNetworkChanged, which compares a fresh interface list with the snapshot and replaces it. The
 * MAC and gateway lookups need the snapshot filled first, and the route lookups query the Windows
 * route table through WMI.
 */
using System;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

static class NetworkState
{
	public delegate void NetworkChangedHandler(object sender, EventArgs e);
	/// <summary>
	/// Combined delegate of all subscribers; null means the system events are not hooked.
	/// </summary>
	private static NetworkChangedHandler networkChanged;
	
	/// <summary>
	/// Interfaces that are up and are neither tunnel nor loopback, as of the last Refresh or
	/// IsNetworkChanged call; null until one of them runs.
	/// </summary>
	private static NetworkInterface[] activeInterfaces;
	
	private static IPAddress defaultGateway;
	
	public static void Refresh()
	{
		NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
		activeInterfaces = allNetworkInterfaces.Where((NetworkInterface candidate) => candidate.OperationalStatus == OperationalStatus.Up && candidate.NetworkInterfaceType != NetworkInterfaceType.Tunnel && candidate.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
		defaultGateway = GetGatewayAddress();
		if (defaultGateway == null || !IPAddress.TryParse(defaultGateway.ToString(), out defaultGateway))
		{
			defaultGateway = IPAddress.Parse("0.0.0.0");
		}
	}
	
	/// <summary>
	/// Synchronized on a static method locks the type, so the first-subscriber check, the hook and
	/// the delegate update happen together.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void Subscribe(NetworkChangedHandler handler)
	{
		if (networkChanged == null)
		{
			NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
			NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
		}
		networkChanged = (NetworkChangedHandler)Delegate.Combine(networkChanged, handler);
	}
	
	[MethodImpl(MethodImplOptions.Synchronized)]
	public static void Unsubscribe(NetworkChangedHandler handler)
	{
		networkChanged = (NetworkChangedHandler)Delegate.Remove(networkChanged, handler);
		if (networkChanged == null)
		{
			NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
			NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
		}
	}
	
	private static void OnNetworkAddressChanged(object sender, EventArgs e)
	{
		RaiseNetworkChanged(sender);
	}
	
	private static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
	{
		RaiseNetworkChanged(sender);
	}
	
	private static void RaiseNetworkChanged(object sender)
	{
		// Read into a local so an Unsubscribe on another thread cannot null it between the check
		// and the call.
		NetworkChangedHandler handler = networkChanged;
		if (IsNetworkChanged(retry: true) && handler != null)
		{
			handler(sender, new EventArgs());
		}
	}
	
	/// <summary>
	/// Each call replaces the snapshot, so it reports changes since the previous call. With no
	/// network available, or on any unexpected exception, the result is false. The first call, made
	/// with no snapshot, just takes one and returns false.
	/// </summary>
	public static bool IsNetworkChanged(bool retry)
	{
		try
		{
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				if (activeInterfaces == null)
				{
					Refresh();
					return false;
				}
				NetworkInterface[] previousInterfaces = activeInterfaces;
				try
				{
					activeInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where((NetworkInterface candidate) => candidate.OperationalStatus == OperationalStatus.Up && candidate.NetworkInterfaceType != NetworkInterfaceType.Tunnel && candidate.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
				}
				catch (Exception)
				{
					// One failed read is retried once; if the retry fails too, the snapshot stays
					// as it was and the comparison goes on with it.
					if (retry)
					{
						return IsNetworkChanged(retry: false);
					}
				}
				if (activeInterfaces.Length != previousInterfaces.Length)
				{
					return true;
				}
				foreach (NetworkInterface networkInterface in activeInterfaces)
				{
					IPInterfaceProperties currentProperties = null;
					IPInterfaceProperties previousProperties = null;
					try
					{
						currentProperties = networkInterface.GetIPProperties();
						// The previous entry is matched by MAC address text; for a new interface
						// the empty result makes the indexing throw, and the catch reports a
						// change.
						previousProperties = previousInterfaces.Where((NetworkInterface candidate) => candidate.GetPhysicalAddress().ToString() == networkInterface.GetPhysicalAddress().ToString()).ToArray()[0].GetIPProperties();
					}
					catch (Exception)
					{
						return true;
					}
					if (previousProperties == null)
					{
						return true;
					}
					if (currentProperties == null)
					{
						return true;
					}
					UnicastIPAddressInformation[] sharedAddresses = currentProperties.UnicastAddresses.Join(previousProperties.UnicastAddresses, (UnicastIPAddressInformation info) => info.Address, (UnicastIPAddressInformation info) => info
						.Address, (UnicastIPAddressInformation current, UnicastIPAddressInformation previous) => current).ToArray();
					if (sharedAddresses.Length != currentProperties.UnicastAddresses.Count)
					{
						return true;
					}
					if (sharedAddresses.Length != previousProperties.UnicastAddresses.Count)
					{
						return true;
					}
				}
			}
		}
		catch (Exception)
		{
			return false;
		}
		return false;
	}

	/// <summary>
	/// Returns the MAC of the first snapshot interface whose lower-cased description contains none
	/// of the three names below, or null when all are excluded.
	/// </summary>
	public static string GetMacAddress()
	{
		foreach (NetworkInterface networkInterface in activeInterfaces)
		{
			if (!networkInterface.Description.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("vmware") && !networkInterface.Description.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("tap") && !networkInterface.Description.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("viscosity virtual adapter"))
			{
				return networkInterface.GetPhysicalAddress().ToString();
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the same filter in snapshot order; the first IPv4 gateway wins, and IPAddress.Any comes
	/// back when none is found.
	/// </summary>
	public static IPAddress GetGatewayAddress()
	{
		foreach (NetworkInterface networkInterface in activeInterfaces)
		{
			if (!networkInterface.Description.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("vmware") && !networkInterface.Description.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("tap") && !networkInterface.Description.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("viscosity virtual adapter"))
			{
				IPInterfaceProperties iPProperties = networkInterface.GetIPProperties();
				foreach (GatewayIPAddressInformation gatewayAddress in iPProperties.GatewayAddresses)
				{
					if (gatewayAddress.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						return gatewayAddress.Address;
					}
				}
			}
		}
		return IPAddress.Any;
	}

	public static string GetNextHopExcluding(List<string> excludedHops)
	{
		string nextHop = "0.0.0.0";
		try
		{
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_IP4RouteTable");
			ManagementObjectCollection results = searcher.Get();
			ManagementObjectCollection.ManagementObjectEnumerator enumerator = results.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ManagementObject managementObject = (ManagementObject)enumerator.Current;
					if (managementObject["Caption"].ToString() == "0.0.0.0" && managementObject["Mask"].ToString() == "0.0.0.0" && !excludedHops.Contains(managementObject["NextHop"].ToString()))
					{
						nextHop = managementObject["NextHop"].ToString();
						break;
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
				results.Dispose();
				searcher.Dispose();
			}
		}
		catch (ManagementException)
		{
		}
		catch (Exception)
		{
		}
		if (nextHop == "0.0.0.0")
		{
			return defaultGateway.ToString();
		}
		return nextHop;
	}

	public static bool HasRouteVia(string nextHop, int interfaceIndex)
	{
		if (nextHop == null)
		{
			return false;
		}
		try
		{
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_IP4RouteTable");
			ManagementObjectCollection results = searcher.Get();
			ManagementObjectCollection.ManagementObjectEnumerator enumerator = results.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ManagementObject managementObject = (ManagementObject)enumerator.Current;
					if (managementObject["Caption"].ToString() == "0.0.0.0" && (managementObject["Mask"].ToString() == "0.0.0.0" || managementObject["Mask"].ToString() == "128.0.0.0"))
					{
						if (managementObject["NextHop"].ToString() == nextHop)
						{
							return true;
						}
						if (managementObject["InterfaceIndex"].ToString() == interfaceIndex.ToString())
						{
							return true;
						}
					}
				}
				return false;
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
				results.Dispose();
				searcher.Dispose();
			}
		}
		catch (ManagementException)
		{
		}
		catch (Exception)
		{
		}
		return false;
	}
}
