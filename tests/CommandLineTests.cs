using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Xunit;

public class CommandLineTests
{
	[Fact]
	public void SecondStartGetsTheRunningInstancesReplyOverThePipe()
	{
		string home = Path.Combine(Path.GetTempPath(), "vpnclient-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(home, "VpnClient", "Connections", "1"));
		File.WriteAllText(Path.Combine(home, "VpnClient", "Connections", "1", "config.conf"), "#viscosity name Alpha\ndev null\nremote 127.0.0.1 1194 udp\n");
		// The running instance is a program of its own under a user name of its own, so its pipe is
		// not shared with the forms other tests start or with other runs on the machine.
		string user = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
		Process running = Start(home, user, string.Empty);
		try
		{
			// The pipe server starts late in the window's start, on a thread of its own.
			using (NamedPipeClientStream probe = new NamedPipeClientStream(".", CMainForm.PipeName + user, PipeDirection.InOut))
			{
				probe.Connect(30000);
			}
			Assert.Equal("Disconnected", Reply(home, user, "getstate Alpha"));
			Assert.Equal("Alpha", Reply(home, user, "getname 1"));
			Assert.Equal("Invalid Argument/s", Reply(home, user, "bogus"));
			Reply(home, user, "exit");
			Assert.True(running.WaitForExit(20000));
		}
		finally
		{
			if (!running.HasExited)
			{
				running.Kill();
			}
		}
	}

	[Fact]
	public void ElevatedHelperSetsTheUnsafeCommandsFileOnlyForItsExactWords()
	{
		Program.Main(new[] { "setBypassUnsafeCommands", "EnaBle" });
		Assert.True(File.Exists(AppUtilities.GetUnsafeCommandsFlagPath()));
		Program.Main(new[] { "setBypassUnsafeCommands", "disable" });
		Assert.True(File.Exists(AppUtilities.GetUnsafeCommandsFlagPath()));
		Program.Main(new[] { "setBypassUnsafeCommands", "DisaBle" });
		Assert.False(File.Exists(AppUtilities.GetUnsafeCommandsFlagPath()));
	}

	private static Process Start(string home, string user, string arguments)
	{
		// The program beside the tests, not xunit's shadow copy, which lacks its .config file.
		ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppUtilities.GetProgramFolder(), "VpnClient.exe") + "\" " + arguments);
		info.UseShellExecute = false;
		info.RedirectStandardOutput = arguments.Length > 0;
		info.EnvironmentVariables["USER"] = user;
		info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
		info.EnvironmentVariables["HOME"] = home;
		info.EnvironmentVariables["VPN_HELPER_PIPE"] = user;
		return Process.Start(info);
	}

	private static string Reply(string home, string user, string arguments)
	{
		using (Process second = Start(home, user, arguments))
		{
			// A start that finds no running instance opens a window of its own and never ends.
			bool exited = second.WaitForExit(20000);
			if (!exited)
			{
				second.Kill();
			}
			Assert.True(exited);
			return second.StandardOutput.ReadToEnd().Trim();
		}
	}
}
