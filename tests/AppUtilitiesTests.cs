using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The program keeps its state in static classes and one UI thread, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppUtilitiesTests
{
	[Fact]
	public void ConnectionsFolderIsCreatedInTheUsersDataFolder()
	{
		string home = Path.Combine(Path.GetTempPath(), "vpnclient-tests-" + Process.GetCurrentProcess().Id);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
		string expected = Path.Combine(home, "VpnClient", "Connections");
		if (Directory.Exists(expected))
		{
			Directory.Delete(expected, true);
		}
		Assert.Equal(expected, AppUtilities.GetConnectionsFolder());
		Assert.True(Directory.Exists(expected));
		Assert.Equal(Path.Combine(AppUtilities.GetProgramFolder(), "Resources", "sp.config"), AppUtilities.GetUnsafeCommandsFlagPath());
	}
}
