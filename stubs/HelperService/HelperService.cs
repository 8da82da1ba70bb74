// A stand-in for the privileged helper service, for running the client on Linux. The real helper is
// a Windows service and cannot run here. This console program serves the same named pipe
// (PipeClient.PipeName) and answers only the commands the client sends:
//   * startOpenVPN starts Debian's openvpn on the connection folder and streams its output back;
//   * killOpenVPNProcess ends an openvpn this program started;
//   * the adapter commands keep made-up adapters in memory;
//   * the commands that would change the machine's network settings are logged, answered OK and
//     change nothing.
// Usage: mono HelperService.exe [openvpn path] [idle seconds]
//   The openvpn path defaults to $HELPER_OPENVPN, then /usr/sbin/openvpn. With idle seconds it exits
//   once that long has passed with no request and no openvpn running.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

static class HelperService
{
	private static string openVpnPath = Environment.GetEnvironmentVariable("HELPER_OPENVPN") ?? "/usr/sbin/openvpn";

	private static readonly object sync = new object();
	// The openvpn processes started here and still running, by PID.
	private static readonly Dictionary<int, Process> running = new Dictionary<int, Process>();
	// The adapters "created" here: name -> enabled.
	private static readonly Dictionary<string, bool> adapters = new Dictionary<string, bool>();
	private static int adaptersCreated;
	private static DateTime lastActivity = DateTime.Now;

	private static int Main(string[] args)
	{
		int idleSeconds = 0;
		foreach (string arg in args)
		{
			int number;
			if (int.TryParse(arg, out number))
			{
				idleSeconds = number;
			}
			else
			{
				openVpnPath = arg;
			}
		}

		Log("serving pipe " + PipeClient.PipeName + ", openvpn " + openVpnPath + (idleSeconds > 0 ? ", idle exit after " + idleSeconds + " s" : string.Empty));
		if (idleSeconds > 0)
		{
			new Thread(() => ExitWhenIdle(idleSeconds)) { IsBackground = true }.Start();
		}

		while (true)
		{
			NamedPipeServerStream pipe;
			try
			{
				// Byte mode and no PipeSecurity: Mono supports nothing else.
				pipe = new NamedPipeServerStream(PipeClient.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
				pipe.WaitForConnection();
			}
			catch (Exception e)
			{
				Log("cannot serve the pipe: " + e.Message);
				return 1;
			}
			new Thread(Serve) { IsBackground = true }.Start(pipe);
		}
	}

	private static void ExitWhenIdle(int idleSeconds)
	{
		while (true)
		{
			Thread.Sleep(1000);
			lock (sync)
			{
				if (running.Count == 0 && (DateTime.Now - lastActivity).TotalSeconds >= idleSeconds)
				{
					Log("idle for " + idleSeconds + " s, exiting");
					Environment.Exit(0);
				}
			}
		}
	}

	/// <summary>
	/// One request per connection: one serialized string[] in, text lines out, then the pipe is closed.
	/// </summary>
	private static void Serve(object state)
	{
		NamedPipeServerStream pipe = (NamedPipeServerStream)state;
		try
		{
			string[] request;
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new StringArrayBinder();
				request = (string[])formatter.Deserialize(pipe);
			}
			catch (Exception e)
			{
				Log("no readable request: " + e.Message);
				return;
			}
			Touch();
			Log("request: " + string.Join(" ", request.Select(a => a == null ? "(null)" : a.Contains(" ") ? "\"" + a + "\"" : a)));

			StreamWriter writer = new StreamWriter(pipe) { AutoFlush = true };
			string command = request.Length > 0 ? request[0] : null;
			string arg = request.Length > 1 ? request[1] : null;
			string reply;
			switch (command)
			{
				case "startOpenVPN":
					StartOpenVpn(arg, writer);
					return;
				case "killOpenVPNProcess":
					reply = KillOpenVpn(arg);
					break;
				case "createNetworkAdapter":
					lock (sync)
					{
						reply = "tap" + adaptersCreated++;
						adapters[reply] = true;
					}
					Log("made-up adapter " + reply + " created for " + (arg ?? "(null)"));
					break;
				case "removeNetworkAdapter":
					lock (sync)
					{
						reply = arg != null && adapters.Remove(arg) ? "OK" : "FAIL";
					}
					break;
				case "enableNetworkAdapter":
				case "disableNetworkAdapter":
					lock (sync)
					{
						reply = "FAIL";
						if (arg != null && adapters.ContainsKey(arg))
						{
							adapters[arg] = command == "enableNetworkAdapter";
							reply = "OK";
						}
					}
					break;
				case "disableAllNetworkAdapters":
					lock (sync)
					{
						foreach (string name in adapters.Keys.ToList())
						{
							adapters[name] = false;
						}
					}
					reply = "OK";
					break;
				case "clearArpCache":
				case "restoreDNS":
				case "setupDNS":
				case "addDNSSuffixSearchList":
				case "removeDNSSuffixSearchList":
				case "setIPv6DNSServers":
				case "setIPv4AddressInfo":
				case "setupRoutesAfterFail":
				case "resetNetworkInterfaces":
				case "installIPv6":
				case "stripHostsFile":
					Log(command + ": acknowledged, nothing changed");
					reply = "OK";
					break;
				default:
					reply = "FAIL";
					break;
			}
			writer.WriteLine(Log("reply: ", reply));
		}
		catch (IOException)
		{
			// A caller that does not wait for the reply may already have closed the pipe.
		}
		finally
		{
			try
			{
				pipe.Dispose();
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>
	/// Starts openvpn on the connection folder with the management port the client expects
	/// (6060 + the folder's number). The first line sent is "&lt;port&gt; &lt;banner&gt;", or
	/// "-1 &lt;first line&gt;" if openvpn exits before its banner, or FAIL if it printed nothing. The
	/// other output lines follow; the caller closes the pipe once openvpn has exited.
	/// </summary>
	private static void StartOpenVpn(string folder, StreamWriter writer)
	{
		int port;
		if (folder == null || !int.TryParse(Path.GetFileName(folder.TrimEnd('/', '\\')), out port))
		{
			Send(writer, Log("reply: ", "-1 The connection folder name is not a number: " + (folder ?? "(null)")));
			return;
		}
		port += 6060;

		// No --auth-retry: a profile that wants "auth-retry interact" says so itself. Without it a wrong
		// private-key password ends openvpn with the FATAL line the client handles.
		List<string> args = new List<string>
		{
			"--ignore-unknown-option", "ip-win32", "register-dns", "block-outside-dns",
			"--cd", folder, "--config", "config.conf", "--suppress-timestamps",
			"--management", "127.0.0.1", port.ToString(), "--management-hold", "--management-query-passwords"
		};
		if (UsesPkcs11(folder))
		{
			args.Add("--pkcs11-id-management");
		}

		Process process = new Process();
		process.StartInfo = new ProcessStartInfo(openVpnPath, string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			CreateNoWindow = true
		};
		BlockingCollection<string> lines = new BlockingCollection<string>();
		int openStreams = 2;
		DataReceivedEventHandler collect = (sender, e) =>
		{
			if (e.Data != null)
			{
				lines.Add(e.Data);
			}
			else if (Interlocked.Decrement(ref openStreams) == 0)
			{
				lines.CompleteAdding();
			}
		};
		process.OutputDataReceived += collect;
		process.ErrorDataReceived += collect;
		try
		{
			process.Start();
		}
		catch (Exception e)
		{
			Send(writer, Log("reply: ", "-1 Cannot start " + openVpnPath + ": " + e.Message));
			return;
		}
		int pid = process.Id;
		lock (sync)
		{
			running[pid] = process;
		}
		Log("started openvpn, pid " + pid + ": " + openVpnPath + " " + process.StartInfo.Arguments);
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();

		// Lines before the banner are held back until it is known whether openvpn keeps running.
		List<string> early = new List<string>();
		bool replied = false;
		bool clientGone = false;
		foreach (string line in lines.GetConsumingEnumerable())
		{
			// An empty line would end the client's reader.
			if (line.Length == 0 || clientGone)
			{
				continue;
			}
			if (!replied)
			{
				if (!line.StartsWith("OpenVPN "))
				{
					early.Add(line);
					continue;
				}
				replied = true;
				clientGone = !Send(writer, Log("reply: ", port + " " + line));
				foreach (string earlyLine in early)
				{
					clientGone = clientGone || !Send(writer, earlyLine);
				}
				continue;
			}
			clientGone = !Send(writer, line);
		}
		if (!replied)
		{
			Send(writer, Log("reply: ", early.Count == 0 ? "FAIL" : "-1 " + early[0]));
			foreach (string earlyLine in early.Skip(1))
			{
				Send(writer, earlyLine);
			}
		}

		process.WaitForExit();
		lock (sync)
		{
			running.Remove(pid);
			lastActivity = DateTime.Now;
		}
		Log("openvpn pid " + pid + " exited with code " + process.ExitCode);
	}

	private static bool UsesPkcs11(string folder)
	{
		try
		{
			return File.ReadLines(Path.Combine(folder, "config.conf")).Any(line => line.Trim().StartsWith("pkcs11-providers"));
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Ends an openvpn only if this program started it and it is still running.
	/// </summary>
	private static string KillOpenVpn(string pidText)
	{
		int pid;
		Process process;
		lock (sync)
		{
			if (!int.TryParse(pidText, out pid) || !running.TryGetValue(pid, out process))
			{
				return "FAIL";
			}
		}
		try
		{
			process.Kill();
			return "OK";
		}
		catch (Exception e)
		{
			Log("cannot end pid " + pid + ": " + e.Message);
			return "FAIL";
		}
	}

	private static bool Send(StreamWriter writer, string line)
	{
		try
		{
			writer.WriteLine(line);
			return true;
		}
		catch (IOException)
		{
			Log("the client closed the pipe");
			return false;
		}
	}

	private static void Touch()
	{
		lock (sync)
		{
			lastActivity = DateTime.Now;
		}
	}

	private static void Log(string text)
	{
		Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text);
	}

	/// <summary>
	/// Logs a line about to be sent, and returns it.
	/// </summary>
	private static string Log(string prefix, string line)
	{
		Log(prefix + line);
		return line;
	}

	/// <summary>
	/// Binds only string and string[], so nothing else can be deserialized from the pipe.
	/// </summary>
	private sealed class StringArrayBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(string[]).FullName || typeName == typeof(string).FullName)
			{
				return Type.GetType(typeName);
			}
			throw new SerializationException("Unexpected type: " + typeName);
		}
	}
}
