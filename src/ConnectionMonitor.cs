/*
 * Tracks one connection's state, addresses, traffic counters and a capped log, and publishes
 * changes to subscribers through five delegate lists that are added to and removed from without
 * locks. When the network changes, OnNetworkChanged runs under a one-slot semaphore and asks
 * ProbeConnections whether the primary address is reachable over a route outside the excluded
 * interface, pinging when the route table can't be read. A connection that has become unreachable
 * is dropped through HandleDropOut on the UI thread. A disconnected one with a reconnect pending
 * is brought back through OnConnect. The connect and disconnect work itself lives in overrides of
 * the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.Management;

public class ConnectionMonitor
{
	/// <summary>
	/// Hook that OnNetworkChanged calls to bring the connection back once the address is reachable
	/// again; the base does nothing, so reconnecting only has an effect in a subclass that
	/// overrides it.
	/// </summary>
	public virtual void OnConnect()
	{

	}


	/// <summary>
	/// Hook called first by HandleDropOut, before any dialog, to take the connection down; the base
	/// does nothing.
	/// </summary>
	public virtual void OnDisconnect()
	{
	}

	private Dictionary<int, List<Delegate>> stateHandlers;
	/// <summary>
	/// Display names for the state codes, read by GetStateText and by the state-change log line;
	/// both creating states share one text.
	/// </summary>
	private Dictionary<int, string> stateNames = new Dictionary<int, string>(5)
	{
		{
			ConnectionMonitor.StateConnected,
			"Connected"
		},
		{
			ConnectionMonitor.StateConnecting,
			"Connecting"
		},
		{
			ConnectionMonitor.StateDisconnected,
			"Disconnected"
		},
		{
			ConnectionMonitor.StateDisconnecting,
			"Disconnecting"
		},
		{
			ConnectionMonitor.StateAuthenticating,
			"Authenticating"
		},
		{
			ConnectionMonitor.StateCreating,
			"Creating..."
		},
		{
			ConnectionMonitor.StateCreatingPending,
			"Creating..."
		}
	};

	public ConnectionMonitor()
	{
		// InitializeDefaults runs while shouldReconnect still holds its default of false, so no
		// resume thread starts during construction.
		this.InitializeDefaults();
		this.folderName = string.Empty;
		this.logEntries = new List<string>();
		this.profileType = "generic";
		this.shouldReconnect = false;
		this.semaphores = new List<Semaphore>();
		this.stateHandlers = new Dictionary<int, List<Delegate>>();
		this.stateLock = new Semaphore(1, 1);
		// Subscribed last, after stateLock exists, because OnNetworkChanged waits on that
		// semaphore as soon as the first network change arrives.
		NetworkState.Subscribe(new NetworkState.NetworkChangedHandler(this.OnNetworkChanged));

	}

	public static int StateConnected = 0;//"Connected";
	public static int StateConnecting = 1;//"Connecting";
	public static int StateDisconnected = 2;//"Disconnected";
	public static int StateDisconnecting = 3;//"Disconnecting";
	public static int StateAuthenticating = 4;//"Authenticating";
	public static int StateCreating = 5;//"Creating...";
	public static int StateCreatingPending = 6;//"Creating...";
	public static int ModeZero = 0;
	public static int ModeOne = 1;
	public static int ModeTwo = 2;
	public static int ModeThree = 3;
	public static int ModeFour = 4;
	public static int ModeFive = 5;
	public static int ModeSix = 6;
	public static int ModeSeven = 7;

	/// <summary>
	/// One of the State* codes; SetState writes it and notifies subscribers.
	/// </summary>
	public int state;
	public string folderName;
	public string displayName;
	public string label;
	public DateTime connectedSince;
	private string ipv4Address;
	private string ipv6Address;
	public string serverName;
	public string clientAddress;
	private string primaryAddress;
	private string secondaryAddress;
	public int serverAddressFamily;
	public string defaultRoute;
	public string defaultRouteV6;
	public string adapterName;
	public string adapterId;
	/// <summary>
	/// Index of the interface that reachability checks skip; -1 means none, and ProbeConnections
	/// then passes null as the excluded interface.
	/// </summary>
	public int interfaceIndex;
	/// <summary>
	/// AppendLog keeps only the 1000 newest lines here and locks on this list while changing it.
	/// </summary>
	public List<string> logEntries;
	public string profileType;
	public NetworkInterface adapter;
	public string statusText;
	public bool supportsIpv4;
	public bool supportsIpv6;
	/// <summary>
	/// Last cumulative byte totals accepted by UpdateByteCounts, the base for each reported delta.
	/// </summary>
	public long bytesIn;
	public long bytesOut;
	public List<Semaphore> semaphores;
	/// <summary>
	/// Marks a pending reconnect; OnNetworkChanged clears it just before calling OnConnect.
	/// </summary>
	public bool shouldReconnect;
	public bool debugLogging;
	public bool autoReconnect;
	/// <summary>
	/// One-slot semaphore that lets only one OnNetworkChanged run at a time, whether it came from
	/// the network event or from a check thread.
	/// </summary>
	public Semaphore stateLock;
	private int lastState;

	/// <summary>
	/// Held by ProbeConnections around each probe, so probes on this instance run one after
	/// another.
	/// </summary>
	public readonly object syncRoot = new object();

	public string GetIpv4Address()
	{
		return this.ipv4Address;
	}

	/// <summary>
	/// Each address setter notifies status subscribers so they can show the new summary.
	/// </summary>
	public void SetIpv4Address(string value)
	{
		this.ipv4Address = value;
		this.RaiseStatus();
	}
	public string GetIpv6Address()
	{
		return this.ipv6Address;
	}

	public void SetIpv6Address(string value)
	{
		this.ipv6Address = value;
		this.RaiseStatus();
	}

	public int GetState()
	{
		return this.state;
	}

	/// <summary>
	/// The Dictionary indexer throws KeyNotFoundException when state holds a code outside 0 to 6.
	/// </summary>
	public string GetStateText()
	{
		return Localizer.Translate(this.stateNames[this.state], string.Empty);
	}

	public void ClearStatus()
	{
	}

	public string GetFolderName()
	{
		return this.folderName;
	}

	public void SetFolderName(string value)
	{
		this.folderName = value;
	}

	public virtual string GetDisplayName()
	{
		return this.displayName;
	}

	public void SetDisplayName(string value)
	{
		this.displayName = value;
	}

	public void ReportStatus(string status, string detail, string extra)
	{
	}

	/// <summary>
	/// Counts from connectedSince, truncated toward zero, so 90.7 seconds gives 90; any state other
	/// than connected or connecting gives 0.
	/// </summary>
	public int GetConnectedSeconds()
	{
		if (this.GetState() != ConnectionMonitor.StateConnected && this.GetState() != ConnectionMonitor.StateConnecting)
		{
			return 0;
		}
		return (int)(DateTime.Now - this.connectedSince).TotalSeconds;
	}

	/// <summary>
	/// Only the connected state yields text; every other state returns an empty string.
	/// </summary>
	public string GetUptimeText()
	{
		if (this.GetState() != ConnectionMonitor.StateConnected)
		{
			return string.Empty;
		}
		TimeSpan timeSpan = DateTime.Now - this.connectedSince;
		string dayText;
		// For example, a span of 3 days 2 hours shows "3 days, 2 hours, ...", and any span under
		// a day shows no day part.
		if (timeSpan.Days <= 0)
		{
			dayText = string.Empty;
		}
		else if (timeSpan.Days == 1)
		{
			dayText = "1 " + Localizer.Translate("DAY", "day") + ", ";
		}
		else
		{
			dayText = string.Concat(new object[]
			{
				timeSpan.Days,
				" ",
				Localizer.Translate("DAYS", "days"),
				", "
			});
		}
		string hourText;
		if (timeSpan.Hours == 0)
		{
			hourText = string.Empty;
		}
		else if (timeSpan.Hours == 1)
		{
			hourText = "1 " + Localizer.Translate("HOUR", "hour") + ", ";
		}
		else
		{
			hourText = string.Concat(new object[]
			{
				timeSpan.Hours,
				" ",
				Localizer.Translate("HOURS", "hours"),
				", "
			});
		}
		string minuteText;
		if (timeSpan.Minutes == 0)
		{
			minuteText = string.Empty;
		}
		else if (timeSpan.Minutes == 1)
		{
			minuteText = "1 " + Localizer.Translate("MINUTE", "minute") + ", ";
		}
		else
		{
			minuteText = string.Concat(new object[]
			{
				timeSpan.Minutes,
				" ",
				Localizer.Translate("MINUTES", "minutes"),
				", "
			});
		}
		// Seconds always appear: exactly 2 hours shows "2 hours, 0 seconds", and 1 day 0 hours 5
		// minutes 1 second shows "1 day, 5 minutes, 1 second".
		string secondText;
		if (timeSpan.Seconds == 1)
		{
			secondText = "1 " + Localizer.Translate("SECOND", "second");
		}
		else
		{
			secondText = timeSpan.Seconds.ToString() + " " + Localizer.Translate("SECONDS", "seconds");
		}
		return dayText + hourText + minuteText + secondText;
	}
	public string GetServerName()
	{
		return this.serverName;
	}
	public string GetClientAddress()
	{
		return this.clientAddress;
	}
	public string GetPrimaryAddress()
	{
		return this.primaryAddress;
	}
	public string GetSecondaryAddress()
	{
		return this.secondaryAddress;
	}
	public int GetServerAddressFamily()
	{
		return this.serverAddressFamily;
	}
	/// <summary>
	/// The primary address, stored by SetAddressForKind with kind 4, wins over the secondary one
	/// from kind 6; with neither set the result is empty.
	/// </summary>
	public string GetPreferredAddress()
	{
		if (!string.IsNullOrEmpty(this.primaryAddress))
		{
			return this.primaryAddress;
		}
		if (!string.IsNullOrEmpty(this.secondaryAddress))
		{
			return this.secondaryAddress;
		}
		return string.Empty;
	}
	/// <summary>
	/// A kind other than 4 or 6 stores nothing, yet status subscribers are still notified.
	/// </summary>
	public void SetAddressForKind(string address, int kind)
	{
		if (kind == 4)
		{
			this.primaryAddress = address;
		}
		else if (kind == 6)
		{
			this.secondaryAddress = address;
		}
		this.RaiseStatus();
	}

	/// <summary>
	/// With both addresses set the result is "A, B" for IPv4 address A and IPv6 address B;
	/// otherwise it is whichever one is set, or empty.
	/// </summary>
	public string GetAddressSummary()
	{
		string summary = string.Empty;
		if (!string.IsNullOrEmpty(this.GetIpv4Address()))
		{
			summary = this.GetIpv4Address();
			if (!string.IsNullOrEmpty(this.GetIpv6Address()))
			{
				summary = summary + ", " + this.GetIpv6Address();
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(this.GetIpv6Address()))
			{
				summary = this.GetIpv6Address();
			}
		}
		return summary;
	}

	/// <summary>
	/// Takes the same lock as AppendLog so the list isn't changed while it is joined; lines are
	/// separated by CRLF.
	/// </summary>
	public string GetLogText()
	{
		lock (this.logEntries)
		{
			return string.Join("\r\n", logEntries);
		}
	}

	/// <summary>
	/// Overrides supply the connection's configuration; ProbeConnections reads its proto option
	/// when an entry names no protocol.
	/// </summary>
	public virtual AdapterNode GetConfig()
	{
		return null;
	}

	public string GetProfileType()
	{
		return this.profileType;
	}

	/// <summary>
	/// Only the flag changes; a pending reconnect is acted on by the next OnNetworkChanged run.
	/// </summary>
	public void SetReconnect(bool enabled)
	{
		this.shouldReconnect = enabled;
	}

	public bool IsReconnectEnabled()
	{
		return this.shouldReconnect;
	}

	public delegate void LogHandler(object sender, List<string> lines);

	public delegate void StateChangedHandler(object sender, int newState);

	public delegate void StatusHandler(object sender, string summary, string ipv4, string ipv6, string preferred);

	public delegate void MessageHandler(object sender, string text);

	public delegate void ByteCountHandler(object sender, long deltaIn, long deltaOut);

	private StateChangedHandler stateChanged;

	/// <summary>
	/// Adds without a lock: the combined delegate is swapped in only if the field still holds the
	/// value it was built from, and otherwise the loop rebuilds it from the newer value, so two
	/// concurrent adds don't lose one another. The other Add and Remove methods follow the same
	/// pattern.
	/// </summary>
	public void AddStateChanged(StateChangedHandler handler)
	{
		StateChangedHandler current = stateChanged;
		StateChangedHandler previous;
		do
		{
			previous = current;
			StateChangedHandler value = (StateChangedHandler)global::System.Delegate.Combine(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.stateChanged, value, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Removing a handler that isn't subscribed leaves the list unchanged; removing the last one
	/// sets the field to null, which the Raise method treats as having no subscribers.
	/// </summary>
	public void RemoveStateChanged(StateChangedHandler handler)
	{
		StateChangedHandler current = stateChanged;
		StateChangedHandler previous;
		do
		{
			previous = current;
			StateChangedHandler value = (StateChangedHandler)global::System.Delegate.Remove(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.stateChanged, value, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// The log line is written only when a handler is attached, so with no subscribers a state
	/// change leaves no log entry.
	/// </summary>
	protected virtual void RaiseStateChanged(int newState)
	{
		if (this.stateChanged != null)
		{
			this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format(Localizer.Translate("STATECHANGEDTO", "State changed to {0}"), this.stateNames[newState]));
			this.stateChanged(this, newState);
		}
	}

	private LogHandler logMessage;

	public void AddLogMessage(LogHandler handler)
	{
		LogHandler current = logMessage;
		LogHandler previous;
		do
		{
			previous = current;
			LogHandler value = (LogHandler)global::System.Delegate.Combine(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.logMessage, value, previous);
		}
		while (current != previous);
	}

	public void RemoveLogMessage(LogHandler handler)
	{
		LogHandler current = this.logMessage;
		LogHandler previous;
		do
		{
			previous = current;
			LogHandler value = (LogHandler)global::System.Delegate.Remove(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.logMessage, value, previous);
		}
		while (current != previous);
	}

	protected virtual void RaiseLogMessage(List<string> lines)
	{
		if (this.logMessage != null)
		{
			this.logMessage(this, lines);
		}
	}

	private ByteCountHandler byteCount;

	public void AddByteCount(ByteCountHandler handler)
	{
		ByteCountHandler current = byteCount;
		ByteCountHandler previous;
		do
		{
			previous = current;
			ByteCountHandler value = (ByteCountHandler)global::System.Delegate.Combine(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.byteCount, value, previous);
		}
		while (current != previous);
	}

	public void RemoveByteCount(ByteCountHandler handler)
	{
		ByteCountHandler current = byteCount;
		ByteCountHandler previous;
		do
		{
			previous = current;
			ByteCountHandler value = (ByteCountHandler)global::System.Delegate.Remove(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.byteCount, value, previous);
		}
		while (current != previous);
	}

	protected virtual void RaiseByteCount(long deltaIn, long deltaOut)
	{
		if (this.byteCount != null)
		{
			this.byteCount(this, deltaIn, deltaOut);
		}
	}

	private MessageHandler message;

	public void AddMessage(MessageHandler handler)
	{
		MessageHandler current = message;
		MessageHandler previous;
		do
		{
			previous = current;
			MessageHandler value = (MessageHandler)global::System.Delegate.Combine(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.message, value, previous);
		}
		while (current != previous);
	}

	public void RemoveMessage(MessageHandler handler)
	{
		MessageHandler current = message;
		MessageHandler previous;
		do
		{
			previous = current;
			MessageHandler value = (MessageHandler)global::System.Delegate.Remove(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.message, value, previous);
		}
		while (current != previous);
	}

	protected virtual void RaiseMessage(string text)
	{
		if (this.message != null)
		{
			this.message(this, text);
		}
	}

	private StatusHandler status;

	public void AddStatus(StatusHandler handler)
	{
		StatusHandler current = status;
		StatusHandler previous;
		do
		{
			previous = current;
			StatusHandler value = (StatusHandler)global::System.Delegate.Combine(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.status, value, previous);
		}
		while (current != previous);
	}

	public void RemoveStatus(StatusHandler handler)
	{
		StatusHandler current = status;
		StatusHandler previous;
		do
		{
			previous = current;
			StatusHandler value = (StatusHandler)global::System.Delegate.Remove(previous, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref this.status, value, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Builds the same summary as GetAddressSummary and passes it along with both addresses and the
	/// result of GetPreferredAddress.
	/// </summary>
	protected virtual void RaiseStatus()
	{
		if (this.status != null)
		{
			string summary = string.Empty;
			if (!string.IsNullOrEmpty(this.GetIpv4Address()))
			{
				summary = this.GetIpv4Address();
				if (!string.IsNullOrEmpty(this.GetIpv6Address()))
				{
					summary = summary + ", " + this.GetIpv6Address();
				}
			}
			else if (!string.IsNullOrEmpty(this.GetIpv6Address()))
			{
				summary = this.GetIpv6Address();
			}

			this.status(this, summary, this.GetIpv4Address(), this.GetIpv6Address(), this.GetPreferredAddress());
		}
	}

	/// <summary>
	/// Detaches every subscriber of the five events at once; the stateHandlers dictionary is left
	/// alone.
	/// </summary>
	public void ClearHandlers()
	{
		this.stateChanged = null;
		this.logMessage = null;
		this.byteCount = null;
		this.message = null;
		this.status = null;
	}

	/// <summary>
	/// Returns the connection fields to the disconnected defaults; the log, profile type and
	/// subscribers are kept.
	/// </summary>
	public void InitializeDefaults()
	{
		this.state = ConnectionMonitor.StateDisconnected;
		this.connectedSince = DateTime.Now;
		this.ipv4Address = string.Empty;
		this.ipv6Address = string.Empty;
		this.serverName = string.Empty;
		this.clientAddress = string.Empty;
		this.primaryAddress = string.Empty;
		this.secondaryAddress = string.Empty;
		this.serverAddressFamily = 4;
		this.defaultRoute = "0.0.0.0";
		this.defaultRouteV6 = "::/0";
		this.interfaceIndex = -1;
		this.adapterId = string.Empty;
		this.adapterName = string.Empty;
		this.adapter = null;
		this.supportsIpv4 = false;
		this.supportsIpv6 = false;
		this.statusText = string.Empty;
		this.bytesOut = 0L;
		this.bytesIn = 0L;

		// With a reconnect pending, a background check starts so the connection can come back if
		// the address is already reachable.
		if (IsReconnectEnabled() == true)
		{
            System.Threading.Thread thread = new System.Threading.Thread(ResumeCheck);
			thread.Start();
		}
	}

	/// <summary>
	/// Subscribers are notified on every call, even when newState equals the current state.
	/// </summary>
	public void SetState(int newState)
	{
		this.state = newState;
		this.RaiseStateChanged(this.state);
	}

	public void AppendLog(string line)
	{
		lock (this.logEntries)
		{
			logEntries.Add(line);
			// Drops the oldest lines until 1000 remain, so adding a 1001st line removes entry 0.
			while (this.logEntries.Count > 1000)
			{
				this.logEntries.RemoveAt(0);
			}
		}
		// Raised after the lock is released, so subscribers run without holding it; they receive
		// only the new line.
		this.RaiseLogMessage(new List<string>() { line });
	}

	public void ClearLog()
	{
		this.logEntries = new List<string>();
	}

	/// <summary>
	/// The arguments are cumulative totals, and subscribers get only the growth since the last
	/// accepted totals: with 1000 stored, a totalIn of 1500 reports 500 and stores 1500.
	/// </summary>
	public void UpdateByteCounts(long totalIn, long totalOut)
	{
		long deltaIn = totalIn - this.bytesIn;
		long deltaOut = totalOut - this.bytesOut;
		// A total below the stored one, say 200 after 1000, reports 0 and keeps 1000, so deltas
		// resume only once the total passes 1000 again.
		if (deltaIn >= 0L)
		{
			this.bytesIn = totalIn;
		}
		else
		{
			deltaIn = 0L;
		}
		if (deltaOut >= 0L)
		{
			this.bytesOut = totalOut;
		}
		else
		{
			deltaOut = 0L;
		}
		this.RaiseByteCount(deltaIn, deltaOut);
	}

	public void OnIdle()
	{
	}

	/// <summary>
	/// Resolves host, sorts the addresses by family and matches them against the route tables;
	/// reachable stays false unless a check finds a match. It runs on a probe thread that
	/// ProbeConnections aborts after ten seconds.
	/// </summary>
	public void CheckReachability(string host, string excludedInterface, out bool reachable, bool preferIpv6, bool preferIpv4)
	{
		reachable = false;
		try
		{
			Console.WriteLine("Getting IPs for: " + host);
			IPAddress[] addresses = DnsResolver.Resolve(host, true, false, false);
			if (addresses != null && addresses.Length > 0)
			{
				List<IPAddress> ipv4Addresses = new List<IPAddress>();
				List<IPAddress> ipv6Addresses = new List<IPAddress>();
				using (IEnumerator<IPAddress> enumerator = addresses.Cast<IPAddress>().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IPAddress address = enumerator.Current;
						if (address.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetwork)
						{
							ipv4Addresses.Add(address);
						}
						else if (address.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetworkV6)
						{
							ipv6Addresses.Add(address);
						}
					}
				}
				if (preferIpv6)
				{
					this.CheckIpv6Routes(ipv6Addresses.ToArray(), excludedInterface, out reachable);
				}
				else if (preferIpv4)
				{
					this.CheckIpv4Routes(ipv4Addresses.ToArray(), excludedInterface, out reachable);
				}
				// This family-based choice sets the final result: only IPv4 addresses go to the
				// IPv4 routes, only IPv6 ones to the IPv6 routes, and otherwise IPv6 is tried
				// first with IPv4 as the fallback, which gives false when both lists are empty.
				if (ipv6Addresses.Count <= 0 && ipv4Addresses.Count > 0)
				{
					this.CheckIpv4Routes(ipv4Addresses.ToArray(), excludedInterface, out reachable);
				}
				else if (ipv4Addresses.Count <= 0 && ipv6Addresses.Count > 0)
				{
					this.CheckIpv6Routes(ipv6Addresses.ToArray(), excludedInterface, out reachable);
				}
				else
				{
					this.CheckIpv6Routes(ipv6Addresses.ToArray(), excludedInterface, out reachable);
					if (!reachable)
					{
						this.CheckIpv4Routes(ipv4Addresses.ToArray(), excludedInterface, out reachable);
					}
				}
			}
			else
			{
					// A resolution that returns no addresses is logged and leaves reachable false.
					this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format("Reachability check failed for {0} - Host name is valid, but no addresses were returned", host)); 
			}
		}
		catch (Exception ex)
		{
			// A SocketException is logged as a DNS failure unless its message is the text for a
			// valid name with no data; other exceptions fall to the branches below.
			bool dnsFailed = ex.GetType() == typeof(global::System.Net.Sockets.SocketException) && ex.Message != "The requested name is valid, but no data of the requested type was found";
			if (dnsFailed)
			{
					this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format("Reachability check failed for {0} - Failed DNS Resolution", host)); 
			}
			else if (ex.GetType() == typeof(ThreadAbortException))
			{
					this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format("Reachability check failed for {0} - Reachability Check Timed Out", host)); 
			}
			else
			{
					this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format("Reachability check failed for {0}", host)); 
			}
			Console.WriteLine("DNS Resolution Failed for " + host);
			reachable = false;
		}
	}

	/// <summary>
	/// Scans the IPv4 route table through WMI; reachable becomes true as soon as one address lies
	/// in the network of a route on an interface that isn't skipped. A failing row or address is
	/// passed over silently.
	/// </summary>
	public void CheckIpv4Routes(IPAddress[] addresses, string excludedInterface, out bool reachable)
	{
		reachable = false;
		try
		{
			ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_IP4RouteTable");

			foreach (ManagementObject managementObject in managementObjectSearcher.Get())
			{
				try
				{
					if (managementObject["InterfaceIndex"].ToString() == "1") //let's skip the loopback interface
					{
						continue;
					}

					// Interface indexes are compared as text, so excludedInterface must be the
					// decimal index as ProbeConnections formats it.
					if (excludedInterface != null && managementObject["InterfaceIndex"].ToString() == excludedInterface)
					{
						continue;
					}
					IPAddress network = global::System.Net.IPAddress.Parse(managementObject["Destination"].ToString()); //parse destination
					IPAddress mask = global::System.Net.IPAddress.Parse(managementObject["Mask"].ToString());

					foreach (IPAddress address in addresses)
					{

						try
						{
							Console.WriteLine(reachable.ToString());
							Console.WriteLine(managementObject["Description"].ToString());
							// Each test overwrites reachable, so it stays true only through the
							// early return.
							reachable = RouteMatcher.IsInNetwork(address, network, mask);
							if (reachable)
							{
								return;
							}
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception)
				{
				}
			}

		}
		catch (ThreadAbortException)
		{
		}
		catch (Exception)
		{
				// A failure of the WMI query itself switches to pinging the same addresses; a
				// thread abort, caught just above, does not.
				this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + "Failed route lookup, switching to ping."); 
			this.PingAddresses(addresses, out reachable);

		}
	}

	/// <summary>
	/// Same matching as CheckIpv4Routes, with routes from NetworkInfoProvider and each route's
	/// prefix length turned into a mask.
	/// </summary>
	public void CheckIpv6Routes(IPAddress[] addresses, string excludedInterface, out bool reachable)
	{
		reachable = false;
		try
		{
			List<RouteInfo> routes = NetworkInfoProvider.GetIpv6Routes();
			foreach (RouteInfo route in routes)
			{
				try
				{
					if (route.GetInterfaceIndex() == 1)
					{
						continue;
					}

					// A non-numeric excludedInterface makes Convert throw here, and the catch then
					// skips every route, leaving reachable false.
					if (excludedInterface != null && route.GetInterfaceIndex() == Convert.ToInt32(excludedInterface))
					{
						continue;
					}
					IPAddress mask = NetmaskConverter.PrefixToMask(route.GetPrefixLength());

					foreach (IPAddress address in addresses)
					{
						try
						{
							reachable = RouteMatcher.IsInNetwork(address, route.GetDestination(), mask);
							if (reachable)
							{
								return;
							}
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}
		catch (ThreadAbortException)
		{
		}
		catch (Exception)
		{
				this.AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + "Failed ipv6 route lookup, switching to ping."); 
			this.PingAddresses(addresses, out reachable);

		}

	}

	/// <summary>
	/// Tries each address in turn with a one-second timeout and stops at the first that counts as
	/// reachable. A Send that returns counts as reachable whatever its reply status; only a
	/// PingException is examined.
	/// </summary>
	public void PingAddresses(IPAddress[] addresses, out bool reachable)
	{
		reachable = false;
		try
		{
			foreach (IPAddress item in addresses)
			{
				Ping ping = new Ping();
				try
				{
					ping.Send(item, 1000);
					reachable = true;
					break;
				}
				catch (PingException ex)
				{
					// If the inner exception isn't a Win32Exception, this cast throws
					// InvalidCastException, which the outer catch absorbs, ending the loop with
					// reachable false.
					int nativeErrorCode = ((System.ComponentModel.Win32Exception)ex.InnerException).NativeErrorCode;
					Console.WriteLine("Ping Fail Errorcode - " + nativeErrorCode.ToString());
					// These native codes mark the address unreachable and move on to the next one;
					// any other code counts as reachable.
					if (nativeErrorCode == 1231 || nativeErrorCode == 1232 || nativeErrorCode == 1241 || nativeErrorCode == 1256 || nativeErrorCode == 1222)
					{
						reachable = false;
						AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format("Reachability check failed for {0}", item.ToString()));
					}
					else
					{
						reachable = true;
						break;
					}
				}
				finally
				{
					ping.Dispose();
				}
			}

		}
		catch (Exception)
		{

		}
	}

	/// <summary>
	/// Returns true at the first entry whose host proves reachable, and false once all fail or for
	/// an empty list. Each entry is a space-separated line whose first field is the host and whose
	/// optional third field is the protocol, as in "host 1194 udp6".
	/// </summary>
	public bool ProbeConnections(List<string> entries)
	{
		try
		{
                // Clears the ARP cache and flushes DNS before the checks; ipconfig isn't waited
                // for, and failures here are ignored.
                AppUtilities.SendHelperCommand(new string[] { "clearArpCache" }, true);
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
			info.CreateNoWindow = true;
			info.UseShellExecute = false;
			info.FileName = "ipconfig";
			info.Arguments = "-flushdns";
			System.Diagnostics.Process.Start(info);
		}
		catch (Exception)
		{
		}
		foreach (string entry in entries)
		{
			string host = entry.Split(new char[]
			{
				' '
			})[0];

			bool ipv6 = false;
			bool ipv4 = false;

			try
			{
				string proto = string.Empty;
				string[] fields = entry.Split(new char[]
				{
					' '
				});
				if (fields.Length > 2)
				{
					proto = fields[2];
				}
				else
				{
					// This throws when GetConfig returns null, as the base class does, and the
					// catch then leaves both flags false.
					proto = GetConfig().GetOption("proto");
				}
				if (!string.IsNullOrEmpty(proto))
				{
					// Protocol names ending in 6 restrict the check to IPv6, and the plain ones to
					// IPv4. Any other value leaves both flags false and the family choice to
					// CheckReachability.
					if (proto == "tcp6" || proto == "udp6" || proto == "tcp6-client")
					{
						ipv6 = true;
					}
					else if (proto == "tcp" || proto == "udp" || proto == "tcp-client")
					{
						ipv4 = true;
					}
				}
			}
			catch (Exception)
			{

			}

			bool success = false;
			// The lock runs probes from several threads one at a time; returning from inside it
			// releases it.
			lock (syncRoot)
			{
				Thread thread = new Thread(delegate(object o)
				{
					// success is captured by the closure and is read only after Join, once the
					// thread has finished or the wait has run out.
					CheckReachability(host, (interfaceIndex == -1 ? null : interfaceIndex.ToString()), out success, ipv6, ipv4);
				});
				thread.IsBackground = true;
				thread.Start();
				// Waits at most ten seconds; Abort then stops a probe that is still running, and
				// CheckReachability logs that as a timeout.
				thread.Join(10000);
				try
				{
					thread.Abort();
					thread = null;
				}
				catch (Exception)
				{
				}
				if (success)
				{
					return true;
				}
			}

		}
		return false;
	}

	/// <summary>
	/// Probes only when primaryAddress parses as an IP address; any value that doesn't parse counts
	/// as reachable and no probe runs.
	/// </summary>
	public virtual bool IsAddressReachable()
	{
		IPAddress ipaddress;
		if (IPAddress.TryParse(this.primaryAddress, out ipaddress))
		{
			List<string> list = new List<string>();
			list.Add(this.primaryAddress);
			return this.ProbeConnections(list);
		}
		return true;
	}

	private void OnNetworkChanged(object sender, EventArgs e)
	{
		stateLock.WaitOne();
		try
		{
			Thread.Sleep(500); //allow OS to get IP table updated
			if (this.GetState() != ConnectionMonitor.StateConnected && this.GetState() != ConnectionMonitor.StateConnecting) //if NOT connected or connecting
			{
				// Reconnects only if a reconnect is pending, the address is reachable, the flag is
				// still set after the slow probe, and the state is still disconnected. Clearing
				// the flag first keeps a later event from connecting a second time.
				if (this.IsReconnectEnabled() && this.IsAddressReachable() && this.IsReconnectEnabled() && this.GetState() == ConnectionMonitor.StateDisconnected)//reachable again and still disconnected.
				{
					this.SetReconnect(false);
					this.OnConnect();
				}
			}
			else if (this.GetConnectedSeconds() > 5)
			{
				// Reached only for a connection that has been up more than five seconds, so one
				// that has just started isn't probed.
				if (!this.IsAddressReachable())
				{
					if (this.GetState() != ConnectionMonitor.StateDisconnected)
					{
						// HandleDropOut shows a dialog, so it is run on the UI thread; Invoke
						// blocks until it returns, and stateLock stays held meanwhile.
						CMainForm.ActiveForm.Invoke(new System.Action(()=>HandleDropOut()),null);
					}
				}
			}
		}
		finally
		{
			stateLock.Release();
		}
	}

	/// <summary>
	/// Thread entry point; the argument is unused, and the check runs as if the network had
	/// changed.
	/// </summary>
	private void ResumeCheck(object state)
	{
		this.OnNetworkChanged(null, null);
	}


	/// <summary>
	/// Acts on the ConnectAfterFail setting: Ask shows a dialog, AutoConnect arms a reconnect and
	/// starts a check, and any other value leaves the connection as it is.
	/// </summary>
	public void HandleConnectFailure()
	{
		string value = SettingsStore.GetString("ConnectAfterFail");
		if (value == "Ask")
		{
			var answer = AppUtilities.ShowMessageBox(string.Format(Localizer.Translate("REACHABLEALERTTITLE", "{0} Could Not Be Connected"), this.GetDisplayName()), Localizer.Translate("REACHABLEALERTDESC", "A valid network to the remote server does not exist. Please make sure your computer has a valid network connection and try again. Viscosity can leave this connection disconnected, or it can automatically connect it when a valid network becomes available."), false, null, null, true, false, true, false, false, false);
			// The first result chooses staying disconnected and the second asks to remember the
			// choice, which is then stored so later failures skip the dialog.
			bool stayDisconnected = (bool)answer[0];
			bool remember = (bool)answer[1];
			if (stayDisconnected)
			{
				value = "Disconnect";
				if (remember)
				{
					SettingsStore.SetString("ConnectAfterFail", value);
				}
			}
			else
			{
				value = "AutoConnect";
				if (remember)
				{
					SettingsStore.SetString("ConnectAfterFail", value);
				}
			}
		}
		if (value == "AutoConnect")
		{
			this.SetReconnect(true);
			// The check runs on its own thread, as after a drop-out: it blocks on stateLock and on
			// the reachability probe, and the holder of stateLock may be waiting on the UI thread.
			new Thread(new ParameterizedThreadStart(this.ResumeCheck)).Start();
		}
	}

	/// <summary>
	/// Disconnects first, then settles ReconnectAfterDropOut: an unset or Ask value shows a dialog,
	/// and AutoReconnect arms a reconnect.
	/// </summary>
	public void HandleDropOut()
	{
		this.OnDisconnect();

		string value = "Disconnect";
		if (SettingsStore.GetString("ReconnectAfterDropOut") == string.Empty || SettingsStore.GetString("ReconnectAfterDropOut") == "Ask")
		{
			var answer = AppUtilities.ShowMessageBox(string.Format(Localizer.Translate("REACHABLEALERTTITLE2", "{0} Has Been Disconnected"), this.GetDisplayName()), string.Format(Localizer.Translate("REACHABLEALERTDESC2", "{0} has been disconnected as a valid network to the remote server no longer exists. Viscosity can leave this connection disconnected, or it can automatically reconnect it when a valid network is available again."), this.GetDisplayName()), false, null, null, true, false, true, false, false, false);
			bool remember = (bool)answer[1];
			// Anything but a boolean true in the first result means reconnect automatically.
			if (answer[0].GetType() == typeof(bool) && (bool)answer[0] == true)
			{
				value = "Disconnect";
			}
			else
			{
				value = "AutoReconnect";
			}
			if (remember)
			{
				SettingsStore.SetString("ReconnectAfterDropOut", value);
			}
			if (value == "AutoReconnect")
			{
				// After the dialog a check thread starts at once, so a network that is already
				// back reconnects without waiting for another change.
				this.SetReconnect(true);
				Thread thread = new Thread(new ParameterizedThreadStart(this.ReconnectCheck));
				thread.Start();
			}
		}
		else
		{
			value = SettingsStore.GetString("ReconnectAfterDropOut");
			if (value == "AutoReconnect")
			{
				// With the choice already stored, only the flag is set and no check thread starts,
				// so the reconnect waits for a later OnNetworkChanged run.
				this.SetReconnect(true);
			}
		}
	}

	/// <summary>
	/// Same as ResumeCheck; started by HandleDropOut after the dialog.
	/// </summary>
	private void ReconnectCheck(object state)
	{
		this.OnNetworkChanged(null, null);
	}
}
