using System;
using System.IO;

/// <summary>
/// Starts the main window as the program does, on a fresh per-user data folder holding the given
/// profiles as connections 1, 2, ...
/// </summary>
public static class TestProgram
{
	public static string Home;

	public static CMainForm Start(params string[] profiles)
	{
		return Start(1, profiles);
	}

	/// <summary>
	/// The same, numbering the connections from first (the management port is 6060 + the number).
	/// </summary>
	public static CMainForm Start(int first, params string[] profiles)
	{
		Home = Path.Combine(Path.GetTempPath(), "vpnclient-tests-" + Guid.NewGuid().ToString("N"));
		// Mono takes the application-data folder from XDG_CONFIG_HOME, so the user's own data stays untouched.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
		string connections = Path.Combine(Home, "VpnClient", "Connections");
		for (int i = 0; i < profiles.Length; i++)
		{
			Directory.CreateDirectory(Path.Combine(connections, (first + i).ToString()));
			File.WriteAllText(Path.Combine(connections, (first + i).ToString(), "config.conf"), profiles[i]);
		}
		SettingsStore.SaveOnChange = false;
		return new CMainForm();
	}
}
