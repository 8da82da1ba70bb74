/*
 * Checks that strings, flags and the profile tree survive Save and Load. A change made while
 * SaveOnChange is off is lost on reload, and one made while it is on is stored at once.
 * ApplyDefaults fills only keys that are still unset. The constructor runs before each test and
 * points XDG_CONFIG_HOME at a new temporary folder, so each test starts with empty settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class SettingsStoreTests
{
	public SettingsStoreTests()
	{
		// Mono takes the application-data folder from XDG_CONFIG_HOME, so the user's own settings stay untouched.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "vpnclient-tests-" + Guid.NewGuid().ToString("N")));
		// With this off, setters change only memory until Save is called.
		SettingsStore.SaveOnChange = false;
	}
	
	[Fact]
	public void SettingsAndTreeAreReadBackByAFreshLoad()
	{
		SettingsStore.Load();
		SettingsStore.SetString("Launch", "abc");
		SettingsStore.SetBool("DetailsOnTop", true);
		ProfileData folder = new ProfileData("folder", "Work", null);
		folder.Children.Add(new ProfileData("openvpn", "3", null));
		SettingsStore.SetTree(new List<ProfileData> { folder });
		// AddToTree appends at the top level, so the tree becomes folder "Work", then profile "4".
		SettingsStore.AddToTree(new ProfileData("openvpn", "4", null));
		SettingsStore.Save();
		// Set after Save with SaveOnChange off, this value exists only in memory, and the next
		// Load brings back "abc".
		SettingsStore.SetString("Launch", "not saved before startup ends");
		SettingsStore.Load();
		Assert.Equal("abc", SettingsStore.GetString("Launch"));
		Assert.True(SettingsStore.GetBool("DetailsOnTop"));
		List<ProfileData> tree = SettingsStore.GetTree();
		// GetTree hands back the same list as Tree, not a copy.
		Assert.Same(SettingsStore.Tree, tree);
		Assert.Equal(new[] { "folder", "openvpn" }, tree.ConvertAll(p => p.NodeType));
		Assert.Equal("Work", tree[0].Key);
		Assert.Equal("3", tree[0].Children[0].Key);
		Assert.Empty(tree[1].Children);
		
		SettingsStore.SaveOnChange = true;
		// The finally turns SaveOnChange off again even if SetString throws, so no later change in
		// this test is stored at once.
		try
		{
			SettingsStore.SetString("Launch", "saved at once after startup");
		}
		finally
		{
			SettingsStore.SaveOnChange = false;
		}
		SettingsStore.Load();
		Assert.Equal("saved at once after startup", SettingsStore.GetString("Launch"));
	}
	
	[Fact]
	public void UnsetSettingsReadEmptyOrFalseAndDefaultsFillOnlyUnsetKeys()
	{
		SettingsStore.Load();
		// Unset keys read as an empty string or false rather than throwing.
		Assert.Equal(string.Empty, SettingsStore.GetString("globalConnectedScript"));
		Assert.False(SettingsStore.GetBool("DEBUG"));
		SettingsStore.SetString("MenuBarIcons", "Dark");
		// "Dark" was already set, so it survives while unset keys get defaults such as "10" and
		// "Ask".
		SettingsStore.ApplyDefaults();
		Assert.Equal("Dark", SettingsStore.GetString("MenuBarIcons"));
		Assert.Equal("10", SettingsStore.GetString("DisconnectIfIdleTimeout"));
		Assert.Equal("Ask", SettingsStore.GetString("ConnectAfterFail"));
		Assert.True(SettingsStore.GetBool("FirstRun") && SettingsStore.GetDisplayWelcome() && SettingsStore.GetBool("PasswordSupport"));
		Assert.False(SettingsStore.GetBool("DEBUG"));
	}
}
