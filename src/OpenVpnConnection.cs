/*
 * Runs one OpenVPN connection from start to teardown. It asks a helper service, over a named pipe,
 * to launch OpenVPN, then connects to OpenVPN's management interface on a localhost TCP port and
 * turns its messages into state changes, credential prompts, DNS and route setup, and traffic
 * counters. RunConnection runs on a background thread and owns the whole session: scripts, adapter
 * activation or repair, reachability, StartOpenVpn, up to five management connection attempts,
 * then ReadManagementOutput until the session ends, followed by cleanup and Reset. A foreground
 * thread reads the service pipe; its first line supplies the management port. Both reader loops
 * stop on the shared stopRequested flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;

/// <summary>
/// Builds on ConnectionMonitor, which supplies state, adapter, adapterId, adapterName, folderName,
/// autoReconnect, serverName and the address setters used here. Initialize sets most fields below
/// and is called again by Reset after every session, so one instance is reused across connects.
/// storedCredentialsRejected, openVpnPid and the management socket are not touched by Initialize
/// and keep their values into the next session.
/// </summary>
public sealed class OpenVpnConnection : ConnectionMonitor
{
    /// <summary>
    /// Counts one-second status ticks for the address poll in statusTimer_Elapsed; it stops rising
    /// once it passes 30 and is set back to 0 only by Initialize.
    /// </summary>
    int addressPollCount = 0;
    /// <summary>
    /// Starts as 6060 plus the port offset, but HandleServiceLine overwrites it with the first
    /// number in the service's reply; a value of -1 makes the connect loop in RunConnection skip
    /// every attempt.
    /// </summary>
    private int managementPort;
    private string managementHost;

    private int remotePort;

    /// <summary>
    /// Parsed config.conf of this connection's folder; StartOpenVpn writes proxy directives back
    /// into it before the service launches OpenVPN from the same file.
    /// </summary>
    private AdapterNode config;

    /// <summary>
    /// Shared by the service reader, the management reader and the connect loop; setting it ends
    /// each loop at its next check.
    /// </summary>
    private bool stopRequested;
    /// <summary>
    /// Set only by OnDisconnect and cleared by OnConnect; RunConnection tests it before launching
    /// OpenVPN and again right after the management socket connects.
    /// </summary>
    private bool disconnectRequested;
    /// <summary>
    /// Maps the normalised version setting to the folder argument sent with "startOpenVPN";
    /// StartOpenVpn only ever looks up "2.2" or "2.3", and "2.2" sends null.
    /// </summary>
    static Dictionary<string, string> openVpnFolders = new Dictionary<string, string>
    {
        { "2.2", null },
        { "2.3", "OpenVPN2.3" },
        { "2.4", "OpenVPN2.4" }
    };

    private TcpClient managementClient;
    private NetworkStream managementStream;
    /// <summary>
    /// Process id taken from the management "pid" reply; KillOpenVpnProcess uses it after the
    /// session to make sure the process has exited.
    /// </summary>
    private int openVpnPid;

    /// <summary>
    /// Holds the counters from the latest "status" reply under the keys TunTapRead, TunTapWrite,
    /// TcpUDPRead and TcpUdpWrite, with the exact casing ParseByteCounts writes.
    /// </summary>
    private Dictionary<string, long> byteCounts;
    private StreamWriter managementWriter;
    private StreamReader managementReader;
    private StreamReader serviceReader;

    private NamedPipeClientStream servicePipe;
    private System.Timers.Timer statusTimer;
    /// <summary>
    /// True until the first line arrives from the service; that line carries the management port
    /// and is handled differently from all later output lines.
    /// </summary>
    private bool awaitingServiceReply;
    /// <summary>
    /// Records whether the last username/password came from storage, so a later failure can tell
    /// stored details from typed ones.
    /// </summary>
    private bool usedStoredCredentials;
    private bool usedStoredPassword;
    /// <summary>
    /// Set when stored login details were rejected; the next prompt then shows the dialog filled
    /// with them instead of resending them automatically.
    /// </summary>
    private bool storedCredentialsRejected;
    private bool adapterMissing;
    private bool challengePending;
    /// <summary>
    /// One-shot [username, encoded password] pair from SetPendingCredentials; the next
    /// username/password prompt uses it and sets it back to null.
    /// </summary>
    private string[] pendingCredentials;

    /// <summary>
    /// Route text after "ADD " from ADD_ROUTES state lines, kept for the route repair in the
    /// CONNECTED handler.
    /// </summary>
    private List<string> pushedRoutes;
    private string assignedIpv4;
    private string assignedNetmask;
    private string assignedGateway;

    /// <summary>
    /// Pushed IPv4 DNS servers from ASSIGN_IP DNS_SERV lines, passed to the helper only when the
    /// address setup is repaired.
    /// </summary>
    private List<string> pushedDnsServers;
    /// <summary>
    /// DNS suffixes pushed by the server; they are added on connect and removed again on reconnect
    /// and teardown together with the configured ones.
    /// </summary>
    private List<string> pushedDomains;
    /// <summary>
    /// Pushed DNS servers that are IPv6 addresses; the CONNECTED handler applies them for version
    /// 2.3, and the LOG handler hides the matching options errors.
    /// </summary>
    private List<string> pushedDnsOptions;
    private string openVpnVersion;

    /// <summary>
    /// Secrets waiting for OpenVPN to acknowledge a username, keyed by auth type such as "Auth",
    /// plus the special key "challengeUser", which holds a whole username command for a dynamic
    /// challenge reply.
    /// </summary>
    private Dictionary<string, System.Security.SecureString> pendingSecrets;
    /// <summary>
    /// Static-challenge prompt text per auth type, captured when a password prompt ends in SC:0 or
    /// SC:1; its presence makes SendUsernamePassword ask for the challenge answer.
    /// </summary>
    private Dictionary<string, string> staticChallenges;

    public OpenVpnConnection(string folderName, int portOffset = 0, bool autoReconnect = false, bool reconnect = false)
    {
        Initialize(folderName, portOffset, autoReconnect, reconnect);
    }

    private void Initialize(string folderName, int portOffset, bool autoReconnect, bool reconnect)
    {
        // The offset lets several connections run side by side; Reset rebuilds the offset from the
        // current port, so a port assigned by the service survives a Reset.
        managementPort = 6060 + portOffset;
        managementHost = "127.0.0.1";
        state = ConnectionMonitor.StateDisconnected;

        this.folderName = folderName;
        remotePort = 0;

        addressPollCount = 0;

        // Loads the configuration from the connection's own folder inside the shared connections
        // folder, named by folderName.
        config = new AdapterNode(Path.Combine(AppUtilities.GetConnectionsFolder(), folderName, "config.conf"), true, null);

        stopRequested = false;
        debugLogging = SettingsStore.GetBool("DEBUG");
        challengePending = false;

        byteCounts = new Dictionary<string, long>();

        pendingSecrets = new Dictionary<string, System.Security.SecureString>();

        staticChallenges = new Dictionary<string, string>();

        disconnectRequested = false;

        usedStoredCredentials = false;
        usedStoredPassword = false;
        adapterMissing = false;
        // Marks that the next service line is the reply to "startOpenVPN" and holds the management
        // port, not log output.
        awaitingServiceReply = true;

        pendingCredentials = null;

        pushedDnsServers = new List<string>();
        pushedDomains = new List<string>();
        pushedDnsOptions = new List<string>();

        pushedRoutes = new List<string>();
        assignedIpv4 = null;
        assignedNetmask = null;
        assignedGateway = null;

        // Default until StartOpenVpn reads the OpenVPNVer setting; the CONNECTED handler checks
        // this value before applying IPv6 DNS servers.
        openVpnVersion = "2.3";

        InitializeDefaults();
    }

    public void Reset()
    {
        // Rebuilds the offset from the live port, so the port is kept: with managementPort 6063
        // the offset is 3 and Initialize sets 6060 + 3 = 6063 again, even when that port came from
        // the service.
        Initialize(folderName, managementPort - 6060, autoReconnect, shouldReconnect);
    }

    /// <summary>
    /// Runs on a thread-pool thread once a second after CONNECTED; it updates the uptime text and
    /// traffic, polls for adapter addresses during the first half minute, and asks OpenVPN for a
    /// "status" report.
    /// </summary>
    public void statusTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        RaiseMessage(GetUptimeText());

        if (adapter != null)
        {
            try
            {
                // The adapter counters are read fresh each tick; any failure, such as the adapter
                // disappearing, just skips this tick's traffic update.
                IPv4InterfaceStatistics ipv4NetworkInterfaceStatistics = adapter.GetIPv4Statistics();
                UpdateByteCounts(ipv4NetworkInterfaceStatistics.BytesSent, ipv4NetworkInterfaceStatistics.BytesReceived);
            }
            catch (Exception)
            {
            }
        }
        else if (byteCounts.ContainsKey("TcpUdpWrite"))
        {
            // With no adapter (dev null) the traffic is the link's, from the last "status" reply.
            UpdateByteCounts(byteCounts["TcpUDPRead"], byteCounts["TcpUdpWrite"]);
        }

        // Traces the poll: the count starts at 0, so tick 1 polls and makes it 1, the else branch
        // counts 1 to 5, and polls repeat at 5, 10, 15, 20, 25 and 30. The poll at 30 makes the
        // count 31 and applies the fallbacks, after which neither branch runs. Once both addresses
        // are known, the else branch keeps counting without polling.
        if (addressPollCount <= 30 && addressPollCount % 5 == 0 && adapter != null
            && (string.IsNullOrEmpty(GetIpv4Address()) || string.IsNullOrEmpty(GetIpv6Address())))
        {
            addressPollCount++;

            try
            {
                try
                {
                    NetworkInterface[] networkInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();
                    // NetworkInterface objects are snapshots, so the adapter is looked up again by
                    // Id to see addresses that were assigned after connecting.
                    NetworkInterface networkInterface = Enumerable.FirstOrDefault(Enumerable.Where(networkInterfaceArray, candidate => candidate.Id == adapter.Id));
                    if (networkInterface != null)
                    {
                        adapter = networkInterface;
                    }
                }
                catch (Exception)
                {
                }

                string fallbackIpv4 = string.Empty;
                string fallbackIpv6 = string.Empty;

                foreach (IPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (string.IsNullOrEmpty(GetIpv4Address()) && address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // Addresses starting with "0." or "169." are taken as not yet configured
                        // and kept only as fallbacks, in case nothing better appears by the last
                        // poll.
                        if (!address.Address.ToString().StartsWith("0.") && !address.Address.ToString().StartsWith("169."))
                        {
                            SetIpv4Address(address.Address.ToString());
                        }
                        else
                        {
                            fallbackIpv4 = address.Address.ToString();
                        }
                    }

                    else if (string.IsNullOrEmpty(GetIpv6Address()) && address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        // Link-local IPv6 addresses are always present on an interface, so they
                        // too are kept only as a fallback.
                        if (address.Address.IsIPv6LinkLocal)
                        {
                            fallbackIpv6 = address.Address.ToString();
                        }
                        else
                        {
                            SetIpv6Address(address.Address.ToString());
                        }
                    }
                }

                if (addressPollCount >= 30)
                {
                    if (string.IsNullOrEmpty(GetIpv4Address()) && fallbackIpv4 != string.Empty)
                    {
                        SetIpv4Address(fallbackIpv4);
                    }

                    if (string.IsNullOrEmpty(GetIpv6Address()) && fallbackIpv6 != string.Empty)
                    {
                        SetIpv6Address(fallbackIpv6);
                    }

                    if (string.IsNullOrEmpty(GetIpv4Address()) && string.IsNullOrEmpty(GetIpv6Address()))
                    {
                        SetIpv4Address("0.0.0.0");
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        else if (addressPollCount <= 30)
        {
            addressPollCount++;
        }

        try
        {
            // OpenVPN answers with an "OpenVPN STATISTICS" block, which ReadManagementOutput
            // parses into byteCounts for the no-adapter branch above; SendCommand does nothing
            // while the socket is closed.
            SendCommand("status");
        }
        catch (Exception)
        {

        }
    }

    public void StartOpenVpn()
    {
        // The service is given this folder so OpenVPN starts with the connection's own config.conf
        // and its relative files.
        string configFolder = Path.Combine(AppUtilities.GetConnectionsFolder(), folderName);

        // The proxy settings are [type, path or "auto", retry flag]. For HTTP or SOCKS, the
        // matching directive is written into the config before launch, or removed when no proxy
        // details are available. SaveToFile is called in every branch so the file on disk matches
        // before the service reads it.
        string[] proxySettings = GetConfig().GetSystemProxy();
        string proxyPath = string.Empty;
        string proxyRetry = string.Empty;
        string proxyType;
        if (proxySettings != null)
        {
            proxyType = proxySettings[0];
            proxyPath = proxySettings[1];
            proxyRetry = proxySettings[2];
        }
        else
        {
            proxyType = string.Empty;
        }

        if (proxyType == "HTTP")
        {
            string[] proxyDetails = AppUtilities.GetSystemProxyAddress();
            if (proxyDetails != null)
            {
                if (proxyPath == "auto")
                {
                    // With proxy details [host, 8080] and path "auto" the directive becomes "host
                    // 8080 auto"; with any other path it becomes "host 8080 stdin" followed by
                    // that path.
                    config.SetOption("http-proxy", string.Join(" ", new string[] { proxyDetails[0], proxyDetails[1], proxyPath }));
                }
                else
                {
                    config.SetOption("http-proxy", string.Join(" ", new string[] { proxyDetails[0], proxyDetails[1], "stdin", proxyPath }));
                }

                // Proxy settings arrive as strings, so the retry flag is compared with the text
                // "True".
                if (proxyRetry == "True")
                {
                    config.SetOption("http-proxy-retry", null);
                }

                config.SaveToFile();
            }
            else
            {
                config.RemoveOption("http-proxy");
                config.RemoveOption("http-proxy-retry");
                config.SaveToFile();
            }
        }

        else if (proxyType == "SOCKS")
        {
            string[] proxySocksUserDetails = AppUtilities.GetSystemProxyAddress();
            if (proxySocksUserDetails != null)
            {
                config.SetOption("socks-proxy", string.Join(" ", new string[] { proxySocksUserDetails[0], proxySocksUserDetails[1] }));
                if (proxyRetry == "True")
                {
                    config.SetOption("socks-proxy-retry", null);
                }

                config.SaveToFile();
            }
            else
            {
                config.RemoveOption("socks-proxy");
                config.RemoveOption("socks-proxy-retry");
                config.SaveToFile();
            }
        }

        // Normalises the setting so the lookup key is always "2.2" or "2.3": empty, "Automatic"
        // and every unknown value, including "2.4", become "2.3".
        openVpnVersion = SettingsStore.GetString("OpenVPNVer");
        if (string.IsNullOrEmpty(openVpnVersion) || openVpnVersion == "Automatic" || openVpnVersion == "2.3")
        {
            openVpnVersion = "2.3";
        }
        else if (openVpnVersion != "2.2")
        {
            openVpnVersion = "2.3";
        }
        
        bool allowUnsafeCommands;
        try
        {
            // Unsafe commands are allowed only when the flag file exists; an error while checking
            // counts as not allowed.
            allowUnsafeCommands = File.Exists(AppUtilities.GetUnsafeCommandsFlagPath());
        }
        catch (Exception)
        {
            allowUnsafeCommands = false;
        }
        if (!allowUnsafeCommands)
        {
            // FindScriptDirective returns a pair: element 0 is a bool saying a blocked directive
            // was found, and element 1 is that directive's name, used in the message.
            Object[] hasUnsafeCommand = config.FindScriptDirective();
            if ((bool)hasUnsafeCommand[0])
            {
                string unsafeCommand = hasUnsafeCommand[1].ToString();
                string title = Localizer.Translate("UNSAFECOMMANDFOUNDTITLE", "Error: Unsafe OpenVPN command detected");
                string message = string.Format(Localizer.Translate("UNSAFECOMMANDFOUNDDESC", "The connection could not be started as an unsafe OpenVPN command ('{0}') is present. Unsafe commands are blocked to ensure the security of your computer. Please edit your connection and remove the command from under the Advanced tab, or turn on the \'Allow Unsafe OpenVPN commands\' option in the Advanced Preferences area."), unsafeCommand);
                AppUtilities.ShowMessageBox(title, message, false, null, null, true, false, false, false, false, false);
                // OnDisconnect sets stopRequested, so when this method returns, the connect loop
                // in RunConnection gives up after its first failed attempt instead of waiting for
                // OpenVPN.
                OnDisconnect();
                return;
            }
        }


        // Asks the service to start OpenVPN. If the pipe cannot be opened and WaitForHelperService returns
        // true, the request is tried once more. Otherwise stopRequested stops the connect loop.
        if (PipeClient.TrySendRequest(new string[]
		{
			"startOpenVPN",
			configFolder,
			openVpnFolders[openVpnVersion]
		}, out servicePipe, out serviceReader, out StreamWriter serviceWriter))
		{
			// Not a background thread, so an open pipe read keeps the process alive until
			// ReadServiceOutput ends on FAIL, "Exiting", an empty line or a pipe error.
			new Thread(new ThreadStart(ReadServiceOutput))
			{
				IsBackground = false
			}.Start();
		}
		else if (AppUtilities.WaitForHelperService())
		{
			if (PipeClient.TrySendRequest(new string[]
			{
				"startOpenVPN",
				configFolder,
				openVpnFolders[openVpnVersion]
			}, out servicePipe, out serviceReader, out serviceWriter))
			{
				new Thread(new ThreadStart(ReadServiceOutput))
				{
					IsBackground = false
				}.Start();
			}
		}
		else
		{
			AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("Unable to communicate with service.", string.Empty));
			// With no service, stopRequested makes the management connect loop in RunConnection
			// stop after its first failed attempt.
			stopRequested = true;
		}
	}

	public void MarkAdapterMissing()
	{
		// The next RunConnection creates a new adapter before connecting and then clears this
		// flag.
		adapterMissing = true;
	}

	/// <summary>
	/// Chooses what to probe: the preferred address if it is a literal IP, otherwise the proxy host
	/// from system settings or from the config, otherwise every remote in the config.
	/// </summary>
	public override bool IsAddressReachable()
	{
		IPAddress address;
		if (IPAddress.TryParse(GetPreferredAddress(), out address))
		{
			return ProbeConnections(new List<string>
			{
				GetPreferredAddress()
			});
		}

		string[] proxySettings = config.GetSystemProxy();
		string proxyHost = null;
		string[] proxyDetails = null;
		if (proxySettings != null)
		{
			// A system proxy of any other type leaves proxyDetails null, so the remotes are probed
			// instead.
			if (proxySettings[0] == "HTTP" || proxySettings[0] == "SOCKS")
			{
				proxyDetails = AppUtilities.GetSystemProxyAddress();
			}
		}
		else
		{
			// Without a system proxy setting, a proxy directive already in the config is used; its
			// first space-separated token is the host.
			string proxyLine = config.GetOption("http-proxy");
			if (proxyLine != null)
			{
				proxyDetails = proxyLine.Split(new char[] { ' ' });
			}
			else
			{
				proxyLine = config.GetOption("socks-proxy");
				if (proxyLine != null)
				{
					proxyDetails = proxyLine.Split(new char[] { ' ' });
				}
			}
		}

		if (proxyDetails != null)
		{
			proxyHost = proxyDetails[0];
			// A host of one character or less is not probed; such a proxy falls through to probing
			// the remotes.
			if (proxyHost != null && proxyHost != "" && proxyHost.Length > 1)
			{
				return ProbeConnections(new List<string>
				{
					proxyHost
				});
			}
		}

		return ProbeConnections(GetConfig().GetRemotes());
	}

	public override void OnConnect()
	{
		// Only a fully disconnected connection can start, so repeated connect requests while
		// connecting or connected are ignored.
		if (state != ConnectionMonitor.StateDisconnected)
		{
			return;
		}

		disconnectRequested = false;
		SetState(ConnectionMonitor.StateConnecting);
		stopRequested = false;
		ConnectInBackground();
	}

	public void ConnectInBackground()
	{
		// A background thread, so a session in progress does not keep the process alive on exit.
		new Thread(new ThreadStart(RunConnection))
		{
			IsBackground = true
		}.Start();
	}

	/// <summary>
	/// Blocks for the whole session: every early failure path sets the state to disconnected and
	/// returns, and the normal path ends only after ReadManagementOutput returns and cleanup has
	/// run.
	/// </summary>
	public void RunConnection()
	{
		AppendLog(AppUtilities.GetLogTimestamp() + AppUtilities.GetVersionText(false, false));
		AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + string.Format(Localizer.Translate("RUNNINGON", "Running on {0}"), AppUtilities.GetOsDescription()));

		// A before-connect script that prints the marker string stops the attempt here; Reset then
		// readies the instance for another try.
		if (config.GetViscositySetting("beforeconnectedscript") != string.Empty && !RunBeforeConnectScript())
		{
			AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("BEFORESCRIPTDISCONNECT", "Before Connect script terminated connection attempt."));
			SetState(ConnectionMonitor.StateDisconnected);
			string title = string.Format(Localizer.Translate("GROWLDISCONNECTED", "{0} Is Disconnected"), GetDisplayName());
			string message = string.Format(Localizer.Translate("GROWLDISCONNECTEDDESC", "The connection {0} has been disconnected."), GetDisplayName());
			AppUtilities.ShowBalloonTip(title, message, 5000);
			Reset();
			return;
		}

		// On systems before Vista with no IPv6 stack, IPv6 is installed through the helper before
		// connecting a config that uses IPv6.
		if (!AppUtilities.IsVistaOrLater() && GetConfig().UsesIpv6() && !Socket.OSSupportsIPv6)
		{
			AppUtilities.SendHelperCommand(new string[]
			{
				"installIPv6"
			}, true);
		}

		if (adapterMissing)
		{
			AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("NOADAPTERFOUNDLOG", "No associated network adapter was found, creating one. This process may take up to a minute or two."));
			// Creates the adapter before going on; the attempt continues even if creation did not
			// produce a usable adapter, because the dev-node check below handles that.
			new TapCreator(folderName, -1, true).StartCreation(true);
			AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("ADAPTERCREATEDLOG", "Network adapter created. Proceeding with connection attempt"));
			SetState(ConnectionMonitor.StateConnecting);
		}
		adapterMissing = false;

		AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("INTERFACEUP", "Bringing up interface..."));
		// When the adapter is managed, the dev-node named in the config is enabled and its result
		// checked; otherwise the adapter is enabled without checking the result.
		if (config.ShouldManageAdapter())
		{
			if (config.GetOptionValues("dev-node") != null && config.GetOptionValues("dev-node").Count > 0)
			{
				adapterId = config.GetOptionValues("dev-node")[0];
				// The result string is compared against "NOSERVICE" and "FAIL"; any other value
				// counts as success.
				string interfaceResult = AppUtilities.SetAdapterEnabled(adapterId, true, true);
				if (interfaceResult == "NOSERVICE")
				{
					AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("Unable to communicate with service.", string.Empty));
					AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("INTERFACEUPFAIL", "Unable to activate interface, cancelling connection attempt."));
					SetState(ConnectionMonitor.StateDisconnected);
				}
				else if (interfaceResult == "FAIL")
				{
					// Repair path: the old dev-node is dropped from the config, a new adapter is
					// created, the old adapter is removed through the helper, and the dev-node
					// then present is enabled.
					AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("INTERFACEUPFAILREPAIR", "There was a problem activing the interface, Viscosity will attempt to repair it. This process may take a minute or two."));
					string oldDevNode = string.Empty;
					if (config.GetOptionValues("dev-node") != null && config.GetOptionValues("dev-node").Count > 0)
					{
						oldDevNode = config.GetOptionValues("dev-node")[0];
						config.RemoveMultiValueOption("dev-node");
					}
					new TapCreator(folderName, -1, true).StartCreation(true);
					try
					{
						AppUtilities.SendHelperCommand(new string[]
						{
							"removeNetworkAdapter",
							oldDevNode
						}, false);
					}
					catch (Exception)
					{
					}
					if (config.GetOptionValues("dev-node") != null && config.GetOptionValues("dev-node").Count > 0)
					{
						adapterId = config.GetOptionValues("dev-node")[0];
						interfaceResult = AppUtilities.SetAdapterEnabled(adapterId, true, true);
					}
					// If no dev-node is present after creation, interfaceResult still holds "FAIL"
					// from the first try, so the attempt is cancelled here.
					if (interfaceResult == "FAIL")
					{
						AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("INTERFACEREPAIRFAIL", "Unable to repair interface, cancelling connection attempt."));
						SetState(ConnectionMonitor.StateDisconnected);
						return;
					}
					AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("INTERFACEREPAIRSUCCESS", "The interface is now responding, proceeding with connection attempt."));
					SetState(ConnectionMonitor.StateConnecting);
				}
			}
			else
			{
				AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("NODEVNODEFOUND", "A dev-node for this connection was not found in the configuration file. Viscosity will attempt to connect without one."));
			}
		}
		else if (config.GetOptionValues("dev-node") != null && config.GetOptionValues("dev-node").Count > 0)
		{
			adapterId = config.GetOptionValues("dev-node")[0];
			AppUtilities.SetAdapterEnabled(adapterId, true, true);
		}

		AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("REACHABLESTATUSLOGCHECK", "Checking reachability status of connection..."));
		// Probed before OpenVPN starts, so an unreachable server or proxy ends the attempt without
		// a service request; disconnect scripts still run, and HandleConnectFailure is called
		// after Reset.
		if (!IsAddressReachable())
		{
			AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("REACHABLESTATUSLOGFAIL", "Connection is not reachable. Disconnecting."));
			SetState(ConnectionMonitor.StateDisconnected);
			string title = string.Format(Localizer.Translate("GROWLDISCONNECTED", "{0} Is Disconnected"), GetDisplayName());
			string message = string.Format(Localizer.Translate("GROWLDISCONNECTEDDESC", "The connection {0} has been disconnected."), GetDisplayName());
			AppUtilities.ShowBalloonTip(title, message, 5000);
			if (SettingsStore.GetString("globalDisconnectedScript") != string.Empty)
			{
				RunGlobalDisconnectedScript();
			}
			if (config.GetViscositySetting("disconnectedscript") != string.Empty)
			{
				RunDisconnectedScript();
			}
			Reset();
			HandleConnectFailure();
			return;
		}
		AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + Localizer.Translate("REACHABLESTATUSLOGGOOD", "Connection is reachable. Starting connection attempt."));
		// Checkpoint for a disconnect requested during the adapter and reachability steps; the
		// adapter enabled above is turned off again.
		if (disconnectRequested)
		{
			AppUtilities.SetAdapterEnabled(adapterId, false, true);
			SetState(ConnectionMonitor.StateDisconnected);
			return;
		}
		StartOpenVpn();
		// Up to five attempts to reach the management port, each after a 250 ms pause and each
		// waiting up to 5 seconds for the TCP connect. The service thread may change
		// managementPort during this loop. A failed attempt ends the loop only once stopRequested
		// is set.
		for (int i = 0; i < 5; i++)
		{
			Thread.Sleep(250);
			managementClient = new TcpClient();
			if (managementPort != -1 && managementClient != null)
			{
				try
				{
					IAsyncResult asyncResult = managementClient.BeginConnect(managementHost, managementPort, null, null);
					using (WaitHandle asyncWaitHandle = asyncResult.AsyncWaitHandle)
					{
						try
						{
							// On timeout the client is closed and the TimeoutException is caught
							// just below, so the attempt counts as failed like any other connect
							// error.
							if (!asyncResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5.0), false))
							{
								managementClient.Close();
								throw new TimeoutException();
							}
							managementClient.EndConnect(asyncResult);
							if (managementClient.Connected)
							{
								break;
							}
						}
						catch (Exception)
						{
							managementClient.Close();
							if (stopRequested)
							{
								break;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}
		// The reader and writer share one NetworkStream; SendCommand locks the writer because the
		// timer thread and the reader thread both send commands.
		if (managementClient != null && managementClient.Connected)
		{
			managementStream = managementClient.GetStream();
			managementReader = new StreamReader(managementStream);
			managementWriter = new StreamWriter(managementStream);
			// A disconnect requested while connecting is honoured here by telling OpenVPN to exit
			// before any messages are read.
			if (disconnectRequested)
			{
				SendCommand("signal SIGTERM");
				managementClient.Close();
				SetState(ConnectionMonitor.StateDisconnected);
				return;
			}
			// Blocks until the session ends; OpenVPN's hold, prompts and state changes are all
			// handled on this thread inside ProcessManagementLine.
			ReadManagementOutput();
			try
			{
				managementReader.Close();
				managementWriter.Close();
				managementStream.Close();
				managementClient.Close();
			}
			catch (Exception)
			{
			}
			// The socket is closed first, then the OpenVPN process is given up to five seconds to
			// exit before the helper is asked to kill it.
			KillOpenVpnProcess();
		}
		else
		{
			// No management connection after five attempts means OpenVPN did not start or did not
			// listen; stopRequested also ends the service reader.
			stopRequested = true;
			string subsystemError = "\r\n" + Localizer.Translate("SUBSYSTEMERROR", "The OpenVPN subsystem could not be started. Please check the following:\r\n- Check for any error messages above this notification.\r\n- Ensure ViscosityService is running.\r\n- Make sure the configuration is valid if this is a Custom Gateway.") + "\r\n";
			AppendLog(subsystemError);
		}
		// Counters are cleared so the no-adapter traffic branch in statusTimer_Elapsed finds no
		// stale values on the next session.
		byteCounts = new Dictionary<string, long>();
		if (config.GetOptionValues("dev-node") != null && config.GetOptionValues("dev-node").Count > 0)
		{
            AppUtilities.SetAdapterEnabled(config.GetOptionValues("dev-node")[0], false, true);
		}

		// The last argument is "true" only when this is the only active connection, as counted by
		// GetActiveCount, presumably so the helper restores DNS fully when nothing else is
		// connected.
		AppUtilities.SendHelperCommand(new string[]
		{
			"restoreDNS",
			adapter?.Id ?? string.Empty,
			CMainForm.ActiveForm.GetActiveCount() <= 1 ? "true" : "false"
		}, false);

		// Removes both configured and pushed suffixes that the CONNECTED handler may have added.
		if (GetConfig().GetDnsDomains().Count > 0 || pushedDomains.Count > 0)
		{
			List<string> domains = new List<string>();
			domains.AddRange(GetConfig().GetDnsDomains());
			domains.AddRange(pushedDomains);
			AppUtilities.SendHelperCommand(new string[]
			{
				"removeDNSSuffixSearchList",
				string.Join(",", domains.ToArray())
			}, false);
		}

		if (SettingsStore.GetString("globalDisconnectedScript") != string.Empty)
		{
			RunGlobalDisconnectedScript();
		}

		if (config.GetViscositySetting("disconnectedscript") != string.Empty)
		{
			RunDisconnectedScript();
		}

		// A network reset runs only when the setting is on and no other connection is active.
		if (CMainForm.ActiveForm.GetActiveCount() <= 1 && SettingsStore.GetBool("ResetNetOnDisconnect"))
		{
			AppUtilities.SendHelperCommand(new string[]
			{
				"resetNetworkInterfaces"
			}, true);
		}

		SetState(ConnectionMonitor.StateDisconnected);
		AppUtilities.ShowBalloonTip(string.Format(Localizer.Translate("GROWLDISCONNECTED", "{0} Is Disconnected"), GetDisplayName()), string.Format(Localizer.Translate("GROWLDISCONNECTEDDESC", "The connection {0} has been disconnected."), GetDisplayName()), 5000);
		// Reset runs last, after the disconnected state and notification, so the next OnConnect
		// starts from fresh counters, lists and flags.
		Reset();
	}

    public override void OnDisconnect()
    {
        // Only a connecting, connected or disconnecting session is stopped; disconnected and
        // creating states are ignored.
        if (!IsRunning())
        {
            return;
        }

        // Both flags are set before SIGTERM so that RunConnection, if still before its
        // checkpoints, aborts, and the reader loops stop at their next check.
        stopRequested = true;
        disconnectRequested = true;

        SetState(ConnectionMonitor.StateDisconnecting);
        // OpenVPN confirms with "signal SIGTERM thrown", which sets stopRequested in
        // ProcessManagementLine; if the socket is not open yet, the command is silently dropped.
        SendCommand("signal SIGTERM");

        if (statusTimer != null)
        {
            statusTimer.Stop();
            statusTimer.Dispose();
        }

        // The adapter is disabled right away instead of waiting for the teardown in RunConnection,
        // which disables it again.
        if (config.GetOptionValues("dev-node") != null && config.GetOptionValues("dev-node").Count > 0)
        {
            AppUtilities.SetAdapterEnabled(config.GetOptionValues("dev-node")[0], false, true);
        }
    }

    /// <summary>
    /// Returns false only when the script's output contains the marker string checked below; a
    /// missing file, an unsupported extension or any error returns true, so the connection
    /// proceeds.
    /// </summary>
    private bool RunBeforeConnectScript()
    {
        try
        {
            string scriptPath;
            // A second character of ':' is taken as a drive-letter path and used as given;
            // anything else is relative to the connection's folder. A one-character setting throws
            // here, which the catch turns into true.
            if (config.GetViscositySetting("beforeconnectedscript")[1] == ':')
            {
                scriptPath = config.GetViscositySetting("beforeconnectedscript");
            }
            else
            {
                scriptPath = Path.Combine(AppUtilities.GetConnectionsFolder(), folderName, config.GetViscositySetting("beforeconnectedscript"));
            }

            if (!File.Exists(scriptPath))
            {
                return true;
            }

            string script;
            string args = string.Empty;
            // Only .bat files run directly and .vbs files through cscript with the path quoted;
            // other extensions are skipped.
            if (new FileInfo(scriptPath).Extension == ".bat")
            {
                script = scriptPath;
            }
            else if (new FileInfo(scriptPath).Extension == ".vbs")
            {
                script = "cscript";
                args = "//Nologo \"" + scriptPath + "\"";
            }
            else
            {
                return true;
            }

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WorkingDirectory = config.GetDirectory();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = script;
            process.StartInfo.Arguments = args;
            process.Start();

            // Reading to the end blocks until the script closes its output, so RunConnection waits
            // for the script before continuing.
            string output = process.StandardOutput.ReadToEnd();
            process.Dispose();
            if (output.Contains("ViscosityNoConnect"))
            {
                return false;
            }

            return true;
        }
        catch(Exception)
        {
        }

        return true;
    }

    private void RunGlobalConnectedScript()
    {
        try
        {
            // The global script setting is used as a full path, with no folder-relative
            // resolution, unlike the per-connection scripts.
            string script = SettingsStore.GetString("globalConnectedScript");

            if (!File.Exists(script))
            {
                return;
            }

            string scriptToRun;
            string scriptToRunArgs = string.Empty;
            if (new FileInfo(script).Extension == ".bat")
            {
                scriptToRun = script;
            }
            else if (new FileInfo(script).Extension == ".vbs")
            {
                scriptToRun = "cscript";
                scriptToRunArgs = "//Nologo \"" + script + "\"";
            }
            else
            {
                return;
            }

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WorkingDirectory = config.GetDirectory();
            process.StartInfo.FileName = scriptToRun;
            process.StartInfo.Arguments = scriptToRunArgs;
            // Started without waiting or reading output, so the connection carries on while the
            // script runs.
            process.Start();
            process.Dispose();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Same resolution rules as RunBeforeConnectScript, but the result is ignored and the script is
    /// not awaited.
    /// </summary>
    private void RunConnectedScript()
    {
        try
        {
            string scriptPath;
            if (config.GetViscositySetting("connectedscript")[1] == ':')
            {
                scriptPath = config.GetViscositySetting("connectedscript");
            }
            else
            {
                scriptPath = Path.Combine(AppUtilities.GetConnectionsFolder(), folderName, config.GetViscositySetting("connectedscript"));
            }

            if (!File.Exists(scriptPath))
            {
                return;
            }

            string script;
            string args = string.Empty;
            if (new FileInfo(scriptPath).Extension == ".bat")
            {
                script = scriptPath;
            }
            else if (new FileInfo(scriptPath).Extension == ".vbs")
            {
                script = "cscript";
                args = "//Nologo \"" + scriptPath + "\"";
            }
            else
            {
                return;
            }

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WorkingDirectory = config.GetDirectory();
            process.StartInfo.FileName = script;
            process.StartInfo.Arguments = args;
            process.Start();
            process.Dispose();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Fire-and-forget global script run at disconnect, with the same extension rules as the other
    /// runners.
    /// </summary>
    private void RunGlobalDisconnectedScript()
    {
        try
        {
            string script = SettingsStore.GetString("globalDisconnectedScript");

            if (!File.Exists(script))
            {
                return;
            }

            string scriptToRun;
            string scriptToRunArgs = string.Empty;
            if (new FileInfo(script).Extension == ".bat")
            {
                scriptToRun = script;
            }
            else if (new FileInfo(script).Extension == ".vbs")
            {
                scriptToRun = "cscript";
                scriptToRunArgs = "//Nologo \"" + script + "\"";
            }
            else
            {
                return;
            }

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WorkingDirectory = config.GetDirectory();
            process.StartInfo.FileName = scriptToRun;
            process.StartInfo.Arguments = scriptToRunArgs;
            process.Start();
            process.Dispose();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Per-connection disconnect script, resolved from a drive path or from the connection folder
    /// like the others and not awaited.
    /// </summary>
    private void RunDisconnectedScript()
    {
        try
        {
            string scriptPath;
            if (config.GetViscositySetting("disconnectedscript")[1] == ':')
            {
                scriptPath = config.GetViscositySetting("disconnectedscript");
            }
            else
            {
                scriptPath = Path.Combine(AppUtilities.GetConnectionsFolder(), folderName, config.GetViscositySetting("disconnectedscript"));
            }

            if (!File.Exists(scriptPath))
            {
                return;
            }

            string script;
            string args = string.Empty;
            if (new FileInfo(scriptPath).Extension == ".bat")
            {
                script = scriptPath;
            }
            else if (new FileInfo(scriptPath).Extension == ".vbs")
            {
                script = "cscript";
                args = "//Nologo \"" + scriptPath + "\"";
            }
            else
            {
                return;
            }

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.WorkingDirectory = config.GetDirectory();
            process.StartInfo.FileName = script;
            process.StartInfo.Arguments = args;
            process.Start();
            process.Dispose();
        }
        catch (Exception)
        {
        }
    }

	/// <summary>
	/// Called on the management reader thread with the state name, detail and address fields of a
	/// STATE message; CONNECTED does most of the post-connect setup, while other states update
	/// state, IPv4 details or routes.
	/// </summary>
	public void HandleStateChange(string stateName, string stateDetail, string stateAddress)
	{
		if (stateName == "CONNECTED")
		{
			storedCredentialsRejected = false;
			connectedSince = DateTime.Now;
			// The address reported with CONNECTED is used to find the adapter only when neither
			// its id nor its name is known yet.
			string connectedAddress = (!string.IsNullOrEmpty(stateAddress)) ? stateAddress : string.Empty;
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				try
				{
					// A match on the known id or name wins and stops the search; adapter, id and
					// name are then updated from the live interface.
					if (networkInterface.Id == adapterId || networkInterface.Name == adapterName)
					{
						adapter = networkInterface;
						adapterId = networkInterface.Id;
						adapterName = networkInterface.Name;
						break;
					}

					if (string.IsNullOrEmpty(adapterId) && string.IsNullOrEmpty(adapterName))
					{
						foreach (IPAddressInformation addressInformation in networkInterface.GetIPProperties().UnicastAddresses)
						{
							if (addressInformation.Address.ToString() == connectedAddress)
							{
								adapter = networkInterface;
								adapterId = networkInterface.Id;
								adapterName = networkInterface.Name;
								// This break leaves only the inner address loop; the outer
								// interface loop continues and may pick a later interface that
								// matches by id or name.
								break;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}

			if (adapter != null)
			{
				// The adapter's IPv4 and IPv6 support decides which address families setupDNS is
				// told about and which interface index is used for route repair.
				supportsIpv4 = adapter.Supports(NetworkInterfaceComponent.IPv4);
				supportsIpv6 = adapter.Supports(NetworkInterfaceComponent.IPv6);
				foreach (IPAddressInformation addressInformation in adapter.GetIPProperties().UnicastAddresses)
				{
					if (string.IsNullOrEmpty(GetIpv4Address()) && addressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					{
						SetIpv4Address(addressInformation.Address.ToString());
					}
					else if (string.IsNullOrEmpty(GetIpv6Address()) && addressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && !addressInformation.Address.IsIPv6LinkLocal)
					{
						SetIpv6Address(addressInformation.Address.ToString());
					}
				}
				foreach (GatewayIPAddressInformation gatewayInformation in adapter.GetIPProperties().GatewayAddresses)
				{
					if (gatewayInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && defaultRoute == "0.0.0.0")
					{
						defaultRoute = gatewayInformation.Address.ToString();
					}
					else if (gatewayInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && defaultRouteV6 == "::/0")
					{
						defaultRouteV6 = gatewayInformation.Address.ToString();
					}
				}
				// The IPv4 index is preferred; the IPv6 index is used only on an adapter without
				// IPv4.
				if (supportsIpv4)
				{
					interfaceIndex = adapter.GetIPProperties().GetIPv4Properties().Index;
				}
				else if (supportsIpv6)
				{
					interfaceIndex = adapter.GetIPProperties().GetIPv6Properties().Index;
				}
				// IPv6 is treated as unsupported when the config does not use it, which stops
				// setupDNS from configuring IPv6 DNS.
				if (supportsIpv6 && !GetConfig().UsesIpv6())
				{
					supportsIpv6 = false;
				}
			}

			// When OpenVPN reports CONNECTED with detail "error" on a tun device, the pushed IPv4
			// address is checked on the adapter; a missing address means DHCP setup failed.
			if (adapter != null && supportsIpv4 && stateDetail.ToLower(CultureInfo.InvariantCulture) == "error" && GetConfig().GetDeviceType() == "tun")
			{
				bool addressMissing = true;
				IPAddress assignedAddress;
				// Without a parsable pushed address and netmask there is nothing to apply, so no
				// repair is attempted.
				if (IPAddress.TryParse(assignedIpv4, out assignedAddress) && assignedNetmask != null)
				{
					foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
					{
						if (unicastIPAddressInformation.Address.ToString() == assignedAddress.ToString())
						{
							addressMissing = false;
							break;
						}
					}
				}
				else
				{
					addressMissing = false;
				}

				if (addressMissing)
				{
					AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("DHCPFAILURE", "Detected a failure in DHCP setup, Viscosity will attempt to configure the network interface."));
					AppUtilities.SendHelperCommand(new string[]
					{
						"setIPv4AddressInfo",
						adapter.Id,
						assignedIpv4,
						assignedNetmask,
						null,
						string.Join(",", pushedDnsServers.ToArray())
					}, true);
					AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("DHCPFAILUREROUTES", "Configuring Routes. The following routes will be repaired:"));
					List<string> routesToRepair = new List<string>();
					foreach (string route in pushedRoutes)
					{
						// Routes that contain the preferred address or the current gateway are
						// left out of the repair; every other pushed route is logged and
						// reapplied.
						if (!route.Contains(GetPreferredAddress()) && !route.Contains(NetworkState.GetGatewayAddress().ToString()))
						{
							routesToRepair.Add(route);
							AppendLog(route);
						}
					}
					// Two seconds pass after the address is set and before routes are sent, giving
					// the interface time to take the address.
					Thread.Sleep(2000);
					AppUtilities.SendHelperCommand(new string[]
					{
						"setupRoutesAfterFail",
						AppUtilities.JoinRoutes(routesToRepair.ToArray()),
						interfaceIndex.ToString()
					}, true);
					AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("DHCPFAILURESETUP", "Network Interface configured by Viscosity, please check your connectivity."));
				}
			}

			// Pushed IPv6 DNS servers and the config's own are merged and deduplicated, then
			// applied only when the version setting is 2.3.
			if (openVpnVersion == "2.3" && pushedDnsOptions.Count > 0)
			{
				List<string> dnsServers = new List<string>(pushedDnsOptions);
				dnsServers.AddRange(GetConfig().DnsServersIpv6);
				dnsServers = dnsServers.Distinct<string>().ToList<string>();
				AppUtilities.SendHelperCommand(new string[]
				{
					"setIPv6DNSServers",
					(adapter != null) ? adapter.Name : string.Empty,
					(adapter != null) ? adapter.Id : string.Empty,
					string.Join(" ", dnsServers.ToArray())
				}, !SettingsStore.GetBool("SimultaneousDNS"));
			}

			if (GetConfig().GetDnsDomains().Count > 0 || pushedDomains.Count > 0)
			{
				List<string> domains = new List<string>();
				domains.AddRange(GetConfig().GetDnsDomains());
				domains.AddRange(pushedDomains);
				domains = domains.Distinct<string>().ToList<string>();
				// The suffix list is sent only when at least two distinct domains exist; a single
				// configured or pushed domain is not added here.
				if (domains.Count > 1)
				{
					AppUtilities.SendHelperCommand(new string[]
					{
						"addDNSSuffixSearchList",
						string.Join(",", domains.ToArray()),
						(adapter != null) ? adapter.Id : string.Empty
					}, false);
				}
			}

			// The helper's DNS setup runs here only when the SimultaneousDNS setting is off; the
			// same setting decides whether the IPv6 DNS call above waits.
			if (!SettingsStore.GetBool("SimultaneousDNS"))
			{
				AppUtilities.SendHelperCommand(new string[]
				{
					"setupDNS",
					(adapter != null) ? adapter.Id : string.Empty,
					supportsIpv4 ? "yes" : "no",
					supportsIpv6 ? "yes" : "no"
				}, false);
			}

			if (adapter == null)
			{
				AppendLog(AppUtilities.GetLogTimestamp() + Localizer.Translate("Unable to locate adapter used for this connection.", string.Empty));
			}

			// A timer left from an earlier CONNECTED is disposed first, so a reconnect within one
			// session never leaves two timers running.
			if (statusTimer != null)
			{
				statusTimer.Dispose();
			}
			statusTimer = new System.Timers.Timer(1000.0);
			statusTimer.Elapsed += new ElapsedEventHandler(statusTimer_Elapsed);
			statusTimer.Start();
			connectedSince = DateTime.Now;
			SetState(ConnectionMonitor.StateConnected);
			string title = string.Format(Localizer.Translate("GROWLCONNECTED", "{0} Is Connected"), GetDisplayName());
			string message;
			if (GetAddressSummary() == string.Empty)
			{
				message = string.Format(Localizer.Translate("GROWLCONNECTEDDESC", "The connection {0} has connected."), GetDisplayName());
			}
			else
			{
				message = string.Format(Localizer.Translate("GROWLCONNECTEDDESCIP", "The connection {0} has connected with an IP address of {1}."), GetDisplayName(), GetAddressSummary());
			}
			AppUtilities.ShowBalloonTip(title, message, 5000);

			// Connected scripts run after the notification and are not awaited, so they never
			// delay state handling.
			if (SettingsStore.GetString("globalConnectedScript") != string.Empty)
			{
				RunGlobalConnectedScript();
			}

			if (config.GetViscositySetting("connectedscript") != string.Empty)
			{
				RunConnectedScript();
			}
		}
		else if (stateName == "CONNECTING")
		{
			SetState(ConnectionMonitor.StateConnecting);
		}
		else if (stateName == "RECONNECTING")
		{
			// DNS changes made on connect are undone while OpenVPN reconnects; the next CONNECTED
			// applies them again.
			SetState(ConnectionMonitor.StateConnecting);
			AppUtilities.SendHelperCommand(new string[]
			{
				"restoreDNS",
				(adapter != null) ? adapter.Id : string.Empty,
				CMainForm.ActiveForm.GetActiveCount() <= 1 ? "true" : "false"
			}, true);

			if (GetConfig().GetDnsDomains().Count > 0 || pushedDomains.Count > 0)
			{
				List<string> domains = new List<string>();
				domains.AddRange(GetConfig().GetDnsDomains());
				domains.AddRange(pushedDomains);
				AppUtilities.SendHelperCommand(new string[]
				{
					"removeDNSSuffixSearchList",
					string.Join(",", domains.ToArray())
				}, false);
			}

			// After a TLS error this thread waits up to ten seconds, or until the state leaves
			// connecting, and reads no management lines meanwhile.
			if (stateDetail == "tls-error")
			{
				for (int i = 10; i > 0; i--)
				{
					if (GetState() != ConnectionMonitor.StateConnecting)
					{
						break;
					}
					Thread.Sleep(1000);
				}
			}
		}
		else if (stateName == "WAIT" || stateName == "AUTH" || stateName == "GET_CONFIG")
		{
			return;
		}
		else if (stateName == "ASSIGN_IP")
		{
			// ASSIGN_IP lines carry the pushed IPv4 setup one field at a time: an empty detail
			// with an address is the address, and the detail names any other field.
			if (stateDetail == string.Empty && !string.IsNullOrEmpty(stateAddress))
			{
				assignedIpv4 = stateAddress;
			}
			else if (stateDetail == "IPV4_NETMASK")
			{
				assignedNetmask = stateAddress;
			}
			else if (stateDetail == "IPV4_GATEWAY")
			{
				assignedGateway = stateAddress;
			}
			else if (stateDetail == "DNS_SERV")
			{
				pushedDnsServers.Add(stateAddress);
			}
		}
		else if (stateName == "ADD_ROUTES")
		{
			if (!string.IsNullOrEmpty(stateDetail) && stateDetail.Contains("ADD "))
			{
				// Keeps the text after "ADD ", so a detail "route ADD x y" stores "x y".
				pushedRoutes.Add(stateDetail.Substring(stateDetail.IndexOf("ADD ") + 4));
			}
		}
		else if (stateName == "EXITING" && statusTimer != null)
		{
			statusTimer.Stop();
			statusTimer.Dispose();
		}
	}

	public bool GetStartOnOpen()
	{
		return config.GetStartOnOpen();
	}

    /// <summary>
    /// Expects "name,value" lines; four names are stored and others ignored. A line without a comma
    /// or a non-numeric value throws, which ends parsing and keeps the counters stored before it.
    /// </summary>
    public void ParseByteCounts(string statistics)
    {
        string[] lines = statistics.Split(new char[] { '\n' });

        try
        {
            foreach (string line in lines)
            {
                string[] fields = line.Split(new char[] { ',' });

                if (fields[0] == "TUN/TAP read bytes")
                {
                    byteCounts["TunTapRead"] = Convert.ToInt64(fields[1]);
                }
                else if (fields[0] == "TUN/TAP write bytes")
                {
                    byteCounts["TunTapWrite"] = Convert.ToInt64(fields[1]);
                }
                else if (fields[0] == "TCP/UDP read bytes")
                {
                    byteCounts["TcpUDPRead"] = Convert.ToInt64(fields[1]);
                }
                else if (fields[0] == "TCP/UDP write bytes")
                {
                    byteCounts["TcpUdpWrite"] = Convert.ToInt64(fields[1]);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public Dictionary<string, long> GetByteCounts()
    {
        // Returns the live dictionary, not a copy; RunConnection and Initialize replace it with a
        // new one, so a caller's reference can go stale.
        return byteCounts;
    }

    public bool IsRunning()
    {
        // Connecting, connected and disconnecting count as running, and only disconnected and
        // creating do not.
        if (GetState() != ConnectionMonitor.StateDisconnected && GetState() != ConnectionMonitor.StateCreating)
        {
            return true;
        }

        return false;
    }

	public override AdapterNode GetConfig()
	{
		return config;
	}

    public int GetManagementPort()
    {
        return managementPort;
    }

    public void SetAutoReconnect(bool autoReconnect)
    {
        this.autoReconnect = autoReconnect;
    }

	public bool GetAutoReconnect()
	{
		return autoReconnect;
	}

    public override string GetDisplayName()
    {
        // The config's "name" setting wins; an empty setting falls back to the folder name.
        string name = config.GetViscositySetting("name");

        if (name != string.Empty)
        {
            return name;
        }

        return folderName;
    }

    public string GetDisplayName2()
    {
        return GetDisplayName();
    }

    public override string ToString()
    {
        return GetDisplayName();
    }

    public string GetConfigFolder()
    {
        return folderName;
    }

    public Image GetStatusIcon()
    {
        if (GetState() == ConnectionMonitor.StateConnected)
        {
            return AppResources.MenuConnected();
        }
        else if (GetState() == ConnectionMonitor.StateDisconnected)
        {
            return AppResources.MenuDisconnected();
        }
        else if (GetState() == ConnectionMonitor.StateCreating)
        {
            return AppResources.MenuDisconnected();
        }
        else
        {
            return AppResources.MenuConnecting();
        }
    }

    public void SetPendingCredentials(string username, string password)
    {
        // Both values must be non-empty, or the call is ignored and any earlier pending pair is
        // kept; the password is stored encoded and decoded only when the prompt uses it.
        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
        {
            string protectedPassword = CredentialStore.EncodeSecret(CredentialStore.ToSecureString(password));

            pendingCredentials = new string[] { username, protectedPassword };
        }
    }

    private void SendCommand(string command)
    {
        // Commands sent before the socket connects or after it closes are dropped, and write
        // errors are swallowed, so callers cannot tell whether OpenVPN received a command.
        try
        {
            if (managementClient != null && managementClient.Connected)
            {
                lock (managementWriter)
                {
                    managementWriter.WriteLine(command);
                    managementWriter.Flush();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void ReadServiceOutput()
    {
        // Ends on stopRequested, a read error, or an empty or null line, which is how the service
        // closing the pipe appears.
        while (!stopRequested)
        {
            string line;

            try
            {
                line = serviceReader.ReadLine();
            }
            catch (Exception)
            {
                break;
            }

            if (line == null || line == string.Empty)
            {
                break;
            }

            HandleServiceLine(line);
        }
    }

    private void HandleServiceLine(string line)
    {
        if (debugLogging)
        {
            AppendLog("Process - " + line);
        }

        // The first service line is "port text": "FAIL" stops everything, and a first token that
        // is not a number is logged while the reply is still awaited.
        if (awaitingServiceReply)
        {
            if (line == "FAIL")
            {
                stopRequested = true;
                return;
            }

            string[] splitResponse = line.Split(new char[] { ' ' }, 2);
            try
            {
                // A reply starting with "-1 " parses as port -1, so the connect loop in
                // RunConnection makes no attempts, and the rest of the line is logged after its
                // first three characters are removed.
                managementPort = Convert.ToInt32(splitResponse[0]);
            }
            catch (Exception)
            {
                AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + (line.StartsWith("-1 ") ? line.Remove(0,3) : line));

                return;
            }

            string info = splitResponse[1];
            info = info.Replace("\n", string.Empty).Replace("\r", string.Empty);
            // Lines mentioning OpenVPN are logged from that word onward; others are logged whole,
            // minus a leading "-1 ".
            if (!line.Contains("OpenVPN"))
            {
                AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + (line.StartsWith("-1 ") ? line.Remove(0, 3) : line));
            }
            else if (line != string.Empty && line != "Use --help for more information.")
            {
                AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + line.Substring(line.IndexOf("OpenVPN")));
            }

            awaitingServiceReply = false;
            return;
        }

        // Later service lines may hold several output lines; any one containing "Exiting" ends
        // both reader loops.
        string outputString = line.Replace("\r", string.Empty);
        string[] outputLines = outputString.Split(new char[] { '\n' });

        foreach (string outputLine in outputLines)
        {
            AppendLog(DateTime.Now.ToString("MMM dd hh:mm:ss: ") + line);
            if (outputLine.Contains("Exiting"))
            {
                stopRequested = true;
            }
        }
    }

    /// <summary>
    /// The main loop of a session: it reads management lines until the socket closes or
    /// stopRequested is set, passing each to ProcessManagementLine apart from statistics blocks.
    /// </summary>
    private void ReadManagementOutput()
    {
        while (!stopRequested)
        {
            string line;

            try
            {
                line = managementReader.ReadLine();
            }
            catch (Exception)
            {
                line = null;
            }

            if (line == null)
            {
                break;
            }

            line = line.Replace("\n", string.Empty).Replace("\r", string.Empty);

            if (line == string.Empty)
            {
                continue;
            }

            // A "status" reply is a header line followed by more lines; the line after the header
            // is discarded and the next four are joined with newlines for ParseByteCounts.
            if (line.Length >= 18 && line.Substring(0, 18) == "OpenVPN STATISTICS")
            {
                try
                {
                    int count = 0;
                    string statsResult = string.Empty;
                    statsResult = managementReader.ReadLine();
                    statsResult = string.Empty;

                    while (count < 4)
                    {
                        count++;
                        statsResult = statsResult + managementReader.ReadLine() + "\n";
                    }

                    ParseByteCounts(statsResult);
                }
                catch (Exception)
                {
                    // A read failure in a statistics block ends the whole session loop, not only
                    // this block.
                    break;
                }
            }
            else
            {
                try
                {
                    ProcessManagementLine(line);
                }
                catch (Exception)
                {
                }
            }
        }
    }

	/// <summary>
	/// Parses a management line such as "&gt;STATE:1,CONNECTED,SUCCESS,ADDR": the '&gt;' is
	/// dropped, the text before the first ':' is the command, and the rest, colon included, is
	/// split on commas. Here parts becomes [":1", "CONNECTED", "SUCCESS", "ADDR"].
	/// </summary>
	public void ProcessManagementLine(string line)
	{
		if (debugLogging)
		{
			AppendLog(line);
		}

		if (line.Length > 0 && line[0] == '>')
		{
			line = line.Substring(1);
		}

		int separatorIndex = line.IndexOf(':');
		if (separatorIndex == -1)
		{
			return;
		}

		string command = line.Substring(0, separatorIndex);
		// The substring keeps the ':' so parts[0] starts with it; that is why the SUCCESS texts
		// below are compared as ": real-time ...".
		string rest = line.Substring(separatorIndex);
		string[] parts = rest.Split(new char[] { ',' });

		if (command == "STATE")
		{
			// OpenVPN may send fewer fields; missing detail and address fields are passed as empty
			// strings, and a STATE line with no comma is ignored.
			if (parts.Length >= 4)
			{
				HandleStateChange(parts[1], parts[2], parts[3]);
			}
			else if (parts.Length == 3)
			{
				HandleStateChange(parts[1], parts[2], string.Empty);
			}
			else if (parts.Length == 2)
			{
				HandleStateChange(parts[1], string.Empty, string.Empty);
			}
		}
		else if (command == "HOLD")
		{
			if (parts[0].Contains("Waiting for hold release"))
			{
				// Startup handshake: the hold prompt requests the pid, the pid reply turns on log
				// messages, that reply turns on state messages, and that reply releases the hold
				// so OpenVPN starts connecting. Each step waits for the previous reply.
				SendCommand("pid");
			}
		}
		else if (command == "SUCCESS")
		{
			if (parts[0].Contains("pid="))
			{
				string[] pidParts = parts[0].Split(new char[] { '=' });
				openVpnPid = Convert.ToInt32(pidParts[pidParts.Length - 1]);
				SendCommand("log on");
			}
			else if (parts[0] == ": real-time state notification set to ON")
			{
				Thread.Sleep(100);
				SendCommand("hold release\n");
			}
			else if (parts[0] == ": real-time log notification set to ON")
			{
				Thread.Sleep(100);
				SendCommand("state on\n");
			}
			else if (parts[0].Contains("username entered"))
			{
				// The auth type is the text between the first pair of single quotes, for example
				// "Auth" from "... 'Auth' username entered ...".
				string authType = parts[0].Split(new char[] { '\'' })[1].Replace("'", string.Empty);
				if (pendingSecrets.ContainsKey(authType))
				{
					string passwordCommand = string.Format("password \"{0}\" \"{1}\"\n", authType, CredentialStore.ToPlainText(pendingSecrets[authType]));
					// Passwords and challenge secrets are held back until OpenVPN confirms the
					// username, then sent once and removed so they cannot be resent.
					Thread.Sleep(500);
					SendCommand(passwordCommand);
					pendingSecrets.Remove(authType);
				}
			}
			else if (parts[0].Contains("signal SIGTERM thrown"))
			{
				// OpenVPN has accepted the stop request, so the reader loop ends after this line.
				stopRequested = true;
			}
		}
		else if (command == "LOG")
		{
			// Peer address parsing runs only while serverName is empty. For "connection
			// established with [AF_INET]host:1194", everything after the last ':' is the port,
			// 1194, and the text after ']' is the host.
			if (string.IsNullOrEmpty(serverName) && parts.Length >= 3)
			{
				int markerIndex = parts[2].IndexOf("connection established with ");
				if (markerIndex > -1)
				{
					// 28 is the length of "connection established with ". The "Peer Connection
					// Initiated with " branch below uses 31, that marker's length. Change these
					// together with the marker strings.
					string peer = parts[2].Substring(markerIndex + 28);
					// The last colon is used because IPv6 addresses contain colons of their own.
					int portIndex = peer.LastIndexOf(':');
					remotePort = Convert.ToInt32(peer.Substring(portIndex + 1));
					peer = peer.Substring(0, portIndex);
					if (peer.Contains("[AF_INET6]"))
					{
						serverAddressFamily = 6;
						SetAddressForKind(peer.Split(new char[] { ']' }, 2)[1], 6);
					}
					else if (peer.Contains("[AF_INET]"))
					{
						serverAddressFamily = 4;
						SetAddressForKind(peer.Split(new char[] { ']' }, 2)[1], 4);
					}
					else
					{
						serverAddressFamily = 4;
						SetAddressForKind(peer, 4);
					}
				}
				else
				{
					markerIndex = parts[2].IndexOf("Peer Connection Initiated with ");
					if (markerIndex > -1)
					{
						string peer = parts[2].Substring(markerIndex + 31);
						int portIndex = peer.LastIndexOf(':');
						remotePort = Convert.ToInt32(peer.Substring(portIndex + 1));
						peer = peer.Substring(0, portIndex);
						if (peer.Contains("[AF_INET6]"))
						{
							string[] peerParts = peer.Split(new char[] { ']' }, 2);
							serverAddressFamily = 6;
							SetAddressForKind(peerParts[1], 6);
						}
						else if (peer.Contains("[AF_INET]"))
						{
							serverAddressFamily = 4;
							SetAddressForKind(peer.Split(new char[] { ']' }, 2)[1], 4);
						}
						else
						{
							serverAddressFamily = 4;
							SetAddressForKind(peer, 4);
						}
					}
				}
			}

			// A wrong PIN is acted on only when it came from storage, so saved PINs are forgotten
			// and the user is warned; a locked token always disconnects.
			if (parts[2].StartsWith("PKCS#11"))
			{
				if (parts[2].Contains("CKR_PIN_INCORRECT") && usedStoredPassword)
				{
					CredentialStore.ForgetTokenPins(folderName);
					string title = Localizer.Translate("VERFAILED", "Verification Failed");
					string message = Localizer.Translate("VERFAILEDPKCS11DESC", "The saved password for your PKCS#11 device was rejected. Your saved password has been reset. Multiple incorrect password attempts could potentially lock your token preventing further use. Please reconnect to try again.");
					OnDisconnect();
					AppUtilities.ShowMessageBox(title, message, false, null, null, true, false, false, false, false, false);
				}
				if (parts[2].Contains("CKR_PIN_LOCKED"))
				{
					CredentialStore.ForgetTokenPins(folderName);
					string title = Localizer.Translate("VERFAILED", "Verification Failed");
					string message = Localizer.Translate("VERFAILEDPKCS11LOCKEDDESC", "The PKCS#11 device you are attempting to use is locked. Please contact your device provider for further assistance.");
					OnDisconnect();
					AppUtilities.ShowMessageBox(title, message, false, null, null, true, false, false, false, false, false);
				}
			}

			// Options errors about a DNS address already collected as an IPv6 DNS server are not
			// logged, since those servers are applied by the CONNECTED handler.
			if (parts[1] == "N" && parts[2].StartsWith("Options error:"))
			{
				string pattern = "Options error: dhcp-option parameter DNS '(?<IP>.*?)' must be an IP address";
				Regex regex = new Regex(pattern, RegexOptions.Singleline);
				if (regex.IsMatch(parts[2]))
				{
					try
					{
						Match match = regex.Match(line);
						if (pushedDnsOptions.Contains(match.Groups["IP"].ToString()))
						{
							return;
						}
					}
					catch (Exception)
					{
					}
				}
			}

			// The message is rejoined from parts[2] onward because log text that contains commas
			// was split across several parts.
			string[] logParts = new string[parts.Length - 2];
			Array.Copy(parts, 2, logParts, 0, parts.Length - 2);
			string logLine = DateTime.Now.ToString("MMM d hh:mm:ss: ") + string.Join(",", logParts);
			AppendLog(logLine);
		}
		else if (command == "PASSWORD")
		{
			// Auth-Token prompts are ignored; for other PASSWORD lines the auth type is the first
			// quoted text.
			if (parts[0].IndexOf("Auth-Token:") == -1)
			{
				string authType = parts[0].Split(new char[] { '\'' })[1];
				string fullMessage = string.Join(",", parts);
				// A dynamic challenge has the form CRV1:flags:state id:base64 username:prompt. The
				// username is base64-decoded, and the "R" flag means a response must be typed,
				// otherwise an empty response is sent.
				if (parts[0].Contains("Verification Failed") && fullMessage.Contains("CRV1:"))
				{
					string pattern = "\\['CRV1:(?<flags>.+?):(?<stateid>.+?):(?<username>.+?):(?<message>.+?)'\\]";
					Match match = Regex.Match(fullMessage, pattern, RegexOptions.Singleline);
					if (match.Success)
					{
						string[] flags = match.Groups["flags"].Value.Split(new char[] { ',' });
						string stateId = match.Groups["stateid"].Value;
						string username = Encoding.UTF8.GetString(Convert.FromBase64String(match.Groups["username"].Value));
						string challengeText = match.Groups["message"].Value;
						if (flags.Contains("R"))
						{
							// challengePending makes the next PASSWORD prompt send the stored
							// "challengeUser" username command instead of asking the user.
							challengePending = true;
							CfrmStringRequest stringRequest = new CfrmStringRequest();
							stringRequest.ShowPrompt(challengeText);
							stringRequest.ShowDialog();
							if (stringRequest.DialogResult == DialogResult.Cancel)
							{
								OnDisconnect();
							}
							else if (stringRequest.DialogResult == DialogResult.OK)
							{
								SendChallengeResponse(stringRequest.tbPassword.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""), stateId, username);
							}
							stringRequest.Dispose();
						}
						else
						{
							SendChallengeResponse(string.Empty, stateId, username);
						}
					}
				}
				else if (parts[0].Contains("Verification Failed"))
				{
					string title = null;
					string message = null;
					if (authType == "Auth")
					{
						bool sessionExpired = false;
						// A server session expiry, when the config has no auth-nocache, shows no
						// error message.
						if (parts[0].Contains("SESSION: Your session has expired") && parts.Length > 1 && parts[1].Contains("please reauthenticate") && !config.HasMultiValueOption("auth-nocache"))
						{
							sessionExpired = true;
						}
						if (!sessionExpired)
						{
							if (usedStoredCredentials)
							{
								title = Localizer.Translate("AUTHFAILED", "Authentication Failed");
								message = Localizer.Translate("AUTHFAILEDPASSSTOREDESC", "The username and/or password in your password store was incorrect. Your stored credentials for this connection has been reset. Please reconnect to try again.");
								storedCredentialsRejected = true;
							}
							else
							{
								title = Localizer.Translate("AUTHFAILED", "Authentication Failed");
								message = Localizer.Translate("AUTHFAILEDDESC", "The username and/or password entered was incorrect. Please reconnect to try again.");
								string[] keychainDetails = config.GetFirstRemote();
								CredentialStore.ForgetServerLogin(keychainDetails[0], keychainDetails[1]);
							}
						}
					}
					else if (usedStoredCredentials)
					{
						title = Localizer.Translate("VERFAILED", "Verification Failed");
						message = Localizer.Translate("VERFAILEDPASSSTOREDESC", "OpenVPN Verification Failed using the details in your password store. Your password store for this connection has been reset. Please reconnect to try again.");
						CredentialStore.ForgetPassword(authType, folderName);
					}
					else
					{
						title = Localizer.Translate("VERFAILED", "Verification Failed");
						message = Localizer.Translate("VERFAILEDDESC", "OpenVPN Verification Failed. Please reconnect to try again.");
						CredentialStore.ForgetPassword(authType, folderName);
					}
					if (!string.IsNullOrEmpty(title))
					{
						AppUtilities.ShowMessageBox(title, message, false, null, null, true, false, false, false, false, false);
					}
				}
				else if (!challengePending)
				{
					// A "username/password" prompt needs both; any other PASSWORD prompt needs
					// only a password and goes to the else branch.
					int promptIndex = parts[0].IndexOf("username/password");
					if (promptIndex > -1)
					{
						string username = null;
						string password = null;
						// A prompt ending in SC:0 or SC:1 carries a static challenge; the text
						// after the first comma is kept as its prompt.
						if (parts[0].EndsWith("SC:0") || parts[0].EndsWith("SC:1"))
						{
							staticChallenges[authType] = string.Join(",", parts, 1, parts.Length - 1);
						}
						// Source order: the one-shot pending pair, then, if password storage is
						// enabled, the stored proxy login or server login, and otherwise the
						// dialog below.
						if (pendingCredentials != null && pendingCredentials.Length > 1)
						{
							username = pendingCredentials[0];
							password = CredentialStore.DecodeSecret(pendingCredentials[1]);
							pendingCredentials = null;
						}
						else if (SettingsStore.GetBool("PasswordSupport"))
						{
							if (authType == "HTTP Proxy")
							{
								string proxyHost = string.Empty;
								string proxyPort = string.Empty;
								try
								{
									string proxyLine = config.GetOptionValues("http-proxy")[0];
									if (proxyLine != string.Empty)
									{
										proxyHost = proxyLine.Split(new char[] { ' ' })[0];
										proxyPort = proxyLine.Split(new char[] { ' ' })[1];
									}
								}
								catch (Exception)
								{
								}
								string[] proxyCredentials = CredentialStore.GetProxyLogin(proxyHost, proxyPort);
								if (proxyCredentials != null)
								{
									username = proxyCredentials[0];
									password = proxyCredentials[1];
								}
							}
							else
							{
								string[] keychainDetails = config.GetFirstRemote();
								string[] storedCredentials = CredentialStore.GetServerLogin(keychainDetails[0], keychainDetails[1]);
								// Stored details already rejected in this session are not sent
								// again; the dialog is shown instead.
								if (storedCredentials != null && !storedCredentialsRejected)
								{
									username = storedCredentials[0];
									password = storedCredentials[1];
								}
							}
						}
						else
						{
							username = null;
							password = null;
						}

						// Any non-empty username is sent automatically, with a missing password
						// sent as empty.
						if (username != null && username != string.Empty)
						{
							if (password == null)
							{
								password = string.Empty;
							}
							SendUsernamePassword(username, password, authType, false);
							usedStoredCredentials = true;
						}
						else
						{
							CfrmUsrPass usrPassForm = new CfrmUsrPass();
							if (authType == "HTTP Proxy")
							{
								usrPassForm.ShowProxyPrompt();
							}
							else
							{
								usrPassForm.ShowConnectionPrompt(GetDisplayName());
								// After a rejection the dialog is filled with the stored details
								// and remember is ticked; the flag is then cleared so the next
								// prompt behaves normally.
								if (storedCredentialsRejected)
								{
									string[] keychainDetails = config.GetFirstRemote();
									string[] storedCredentials = CredentialStore.GetServerLogin(keychainDetails[0], keychainDetails[1]);
									if (storedCredentials != null)
									{
										usrPassForm.tbUsername.Text = storedCredentials[0];
										usrPassForm.tbPassword.Text = storedCredentials[1];
										usrPassForm.tbPassword.Focus();
										usrPassForm.tbPassword.Select();
										usrPassForm.ckbRemember.Checked = true;
									}
									storedCredentialsRejected = false;
								}
							}
							usrPassForm.ShowDialog();
							if (usrPassForm.DialogResult == DialogResult.Cancel)
							{
								OnDisconnect();
							}
							else if (usrPassForm.DialogResult == DialogResult.OK)
							{
								usedStoredCredentials = false;
								// Typed text is prepared for a quoted management argument: CR and
								// LF are removed, then backslash and quote are escaped, so a"b\c
								// becomes a\"b\\c.
								SendUsernamePassword(usrPassForm.tbUsername.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""), usrPassForm.tbPassword.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""), authType, usrPassForm.ckbRemember.Checked);
							}
							usrPassForm.Dispose();
						}
					}
					else
					{
						string storedPassword = null;
						if (SettingsStore.GetBool("PasswordSupport"))
						{
							storedPassword = CredentialStore.GetPassword(authType, folderName);
						}
						else
						{
							storedPassword = null;
						}

						// A non-empty stored password is sent without a prompt, and
						// usedStoredPassword lets a PKCS#11 PIN failure forget it.
						if (storedPassword != null && storedPassword != string.Empty)
						{
							SendPassword(storedPassword, authType, false);
							usedStoredPassword = true;
						}
						else
						{
							CfrmPassword passwordForm = new CfrmPassword();
							passwordForm.ShowConnectionPrompt(GetDisplayName());
							passwordForm.ShowDialog();
							if (passwordForm.DialogResult == DialogResult.Cancel)
							{
								OnDisconnect();
							}
							else if (passwordForm.DialogResult == DialogResult.OK)
							{
								usedStoredPassword = false;
								SendPassword(passwordForm.tbPassword.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""), authType, passwordForm.ckbRemember.Checked);
							}
							passwordForm.Dispose();
						}
					}
				}
				else if (challengePending && pendingSecrets.ContainsKey("challengeUser"))
				{
					challengePending = false;
					SendCommand(CredentialStore.ToPlainText(pendingSecrets["challengeUser"]));
					pendingSecrets.Remove("challengeUser");
				}
			}
		}
		else if (command == "NEED-STR")
		{
			int pkcs11Index = parts[0].IndexOf("Need 'pkcs11-id-request' string");
			if (pkcs11Index > -1)
			{
				string providers = config.GetOption("pkcs11-providers");
				// An empty separator array splits on whitespace; each provider path, with
				// surrounding quotes removed, gets its own certificate selection dialog.
				string[] providerList = providers.Split(new char[0]);
				foreach (string provider in providerList)
				{
					string providerPath = provider;
					if (provider[0] == '"' && provider[provider.Length - 1] == '"')
					{
						providerPath = provider.Substring(1, provider.Length - 2);
					}
					CfrmPKCS11SelectDefine selectForm = new CfrmPKCS11SelectDefine();
					selectForm.StartPosition = FormStartPosition.CenterScreen;
					selectForm.ListCertificates(providerPath);
					selectForm.ShowDialog();
					if (selectForm.DialogResult == DialogResult.Cancel)
					{
						OnDisconnect();
					}
					else if (selectForm.DialogResult == DialogResult.OK)
					{
						string pkcs11Id = selectForm.tbPKCS11DefineCert.Text.Replace("\\", "\\\\").Replace("\"", "\\\"");
						SendPkcs11Id(pkcs11Id);
					}
					selectForm.Dispose();
				}
			}
			else
			{
				string request;
				string prompt;
				if (parts[0].Contains("MSG:"))
				{
					// A "MSG:" part carries the server's own prompt text; without it a generic
					// prompt naming the requested field is built.
					string[] messageParts = Regex.Split(parts[0], "MSG:");
					request = messageParts[0];
					prompt = messageParts[1];
				}
				else
				{
					request = parts[0];
					prompt = null;
				}
				string fieldName = request.Split(new char[] { '\'' })[1];
				if (prompt == null)
				{
					prompt = string.Format("The OpenVPN server you are connecting to requires that you enter a \"{0}\" below.", fieldName);
				}
				CfrmStringRequest stringRequest = new CfrmStringRequest();
				stringRequest.ShowPrompt(prompt);
				stringRequest.ShowDialog();
				if (stringRequest.DialogResult == DialogResult.Cancel)
				{
					OnDisconnect();
				}
				else if (stringRequest.DialogResult == DialogResult.OK)
				{
					SendNeedStr(stringRequest.tbPassword.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""), fieldName);
				}
				stringRequest.Dispose();
			}
		}
		else if (command == "FATAL")
		{
			// A failed private key password always forgets the stored key password and shows a
			// message; both branches differ only in wording.
			int keyFailIndex = parts[0].IndexOf("private key password verification failed");
			if (keyFailIndex > -1)
			{
				string authType = "Private Key";
				string title;
				string message;
				if (usedStoredCredentials)
				{
					title = Localizer.Translate("VERFAILED", "Verification Failed");
					message = Localizer.Translate("VERFAILEDPASSSTOREDESC", "OpenVPN Verification Failed using the details in your password store. Your password store for this connection has been reset. Please reconnect to try again.");
					CredentialStore.ForgetPassword(authType, folderName);
				}
				else
				{
					title = Localizer.Translate("VERFAILED", "Verification Failed");
					message = Localizer.Translate("VERFAILEDDESC", "OpenVPN Verification Failed. Please reconnect to try again.");
					CredentialStore.ForgetPassword(authType, folderName);
				}
				AppUtilities.ShowMessageBox(title, message, false, null, null, true, false, false, false, false, false);
			}
		}
		else if (command == "PUSH-OPTION" && parts.Length > 2 && parts[0].EndsWith("dhcp-option"))
		{
			if (parts[1] == "DOMAIN")
			{
				pushedDomains.Add(parts[2]);
			}
			if (parts[1] == "DNS")
			{
				string dnsServer = parts[2];
				if (IpValidator.IsIpv6Address(dnsServer))
				{
					pushedDnsOptions.Add(dnsServer);
				}
			}
		}
	}

    /// <summary>
    /// Saves the login when asked, stages the password or static-challenge secret, and sends only
    /// the username; the staged secret goes out when OpenVPN acknowledges the username.
    /// </summary>
    private void SendUsernamePassword(string username, string password, string authType, bool remember)
    {
        if (remember)
        {
            // Proxy logins are stored by the host and port of the first http-proxy directive;
            // other logins are stored by the first remote.
            if (authType == "HTTP Proxy")
            {
                string proxyHost = string.Empty;
                string proxyPort = string.Empty;
                try
                {
                    string proxyLine = config.GetOptionValues("http-proxy")[0];

                    if (proxyLine != string.Empty)
                    {
                        proxyHost = proxyLine.Split(new char[] { ' ' })[0];
                        proxyPort = proxyLine.Split(new char[] { ' ' })[1];
                    }
                }
                catch (Exception)
                {
                }

                CredentialStore.SaveProxyLogin(proxyHost, proxyPort, username, password);
            }
            else
            {
                usedStoredCredentials = true;

                string[] keychainDetails = config.GetFirstRemote();
                CredentialStore.SaveServerLogin(keychainDetails[0], keychainDetails[1], username, password);
            }
        }

        if (SettingsStore.GetBool("RememberUsername"))
        {
            SettingsStore.SetString("LastUsername", username);
        }

        // With a static challenge the staged secret is the SCRV1 form built by
        // PromptStaticChallenge instead of the plain password.
        if (staticChallenges.ContainsKey(authType))
        {
            PromptStaticChallenge(username, password, authType);
        }
        else
        {
            pendingSecrets[authType] = CredentialStore.ToSecureString(password);
        }

        SendCommand(string.Format("username \"{0}\" \"{1}\"", authType, username));
    }

	/// <summary>
	/// Asks for the static challenge answer and stages "SCRV1:" followed by the base64 password and
	/// base64 answer, joined by ':'. Cancelling or entering nothing disconnects, and no secret is
	/// staged.
	/// </summary>
	private void PromptStaticChallenge(string username, string password, string authType)
	{
		CfrmStringRequest stringRequest = new CfrmStringRequest();
		stringRequest.ShowPrompt(staticChallenges[authType]);
		stringRequest.ShowDialog();
		string response = null;
		if (stringRequest.DialogResult == DialogResult.Cancel)
		{
			OnDisconnect();
		}
		else if (stringRequest.DialogResult == DialogResult.OK)
		{
			response = stringRequest.tbPassword.Text.Replace("\r", string.Empty).Replace("\n", string.Empty);
		}
		stringRequest.Dispose();

		if (string.IsNullOrEmpty(response))
		{
			OnDisconnect();
			return;
		}

		try
		{
			authType = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(authType));
		}
		catch (Exception)
		{
		}
		try
		{
			username = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(username));
		}
		catch (Exception)
		{
		}
		try
		{
			password = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(password));
		}
		catch (Exception)
		{
		}
		try
		{
			response = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(response));
		}
		catch (Exception)
		{
		}
		// The password arrives escaped for a quoted management argument; base64 needs the text as typed.
		password = password.Replace("\\\"", "\"").Replace("\\\\", "\\");
		// Both values are base64-encoded from UTF-8 bytes, so colons or quotes in them cannot
		// break the SCRV1 format.
		string challengeSecret = string.Format("SCRV1:{0}:{1}", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), Convert.ToBase64String(Encoding.UTF8.GetBytes(response)));
		pendingSecrets[authType] = CredentialStore.ToSecureString(challengeSecret);
	}

    private void SendPassword(string password, string authType, bool remember)
    {
        // Unlike the username path, a password-only prompt is answered at once, with no wait for
        // an acknowledgement.
        SendCommand(string.Format("password \"{0}\" \"{1}\"", authType, password));

        if (remember)
        {
            CredentialStore.SavePassword(password, authType, folderName);
        }
    }

    public void SendPkcs11Id(string pkcs11Id)
    {
        // The id has already had backslashes and quotes escaped by the caller for the quoted
        // argument.
        SendCommand(string.Format("needstr pkcs11-id-request \"{0}\"", pkcs11Id));
    }

    public void SendNeedStr(string response, string fieldName)
    {
        SendCommand(string.Format("needstr \"{0}\" \"{1}\"", fieldName, response));
    }

    /// <summary>
    /// Stages both halves of a dynamic challenge reply: the username command sent at the next
    /// PASSWORD prompt, and the "CRV1::state::response" password sent after OpenVPN acknowledges
    /// that username.
    /// </summary>
    public void SendChallengeResponse(string response, string stateId, string username)
    {
        pendingSecrets["challengeUser"] = CredentialStore.ToSecureString(string.Format("username \"Auth\" \"{0}\"", username));
        pendingSecrets["Auth"] = CredentialStore.ToSecureString("CRV1::" + stateId + "::" + response);
    }

    public void KillOpenVpnProcess()
    {
        int pid;
        try
        {
            pid = openVpnPid;
        }
        catch (Exception)
        {
            return;
        }

        int count = 0;

        // Checks the pid up to five times, one second apart; it returns as soon as the process is
        // gone or the pid now belongs to a process with another name.
        while (count < 5)
        {
            try
            {
                Process process = Process.GetProcessById(pid);
                if (process.ProcessName != "openvpn")
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            count++;
            Thread.Sleep(1000);
        }

        // Reached only when an "openvpn" process still holds the pid after about five seconds; the
        // helper is then asked to kill it.
        AppUtilities.SendHelperCommand(new string[] { "killOpenVPNProcess", pid.ToString() }, true);
    }
}
