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
		SettingsStore.bool_0 = false;
	}
	
	[Fact]
	public void SettingsAndTreeAreReadBackByAFreshLoad()
	{
		SettingsStore.smethod_0();
		SettingsStore.smethod_9("Launch", "abc");
		SettingsStore.smethod_7("DetailsOnTop", true);
		ProfileData folder = new ProfileData("folder", "Work", null);
		folder.list_0.Add(new ProfileData("openvpn", "3", null));
		SettingsStore.smethod_12(new List<ProfileData> { folder });
		SettingsStore.smethod_13(new ProfileData("openvpn", "4", null));
		SettingsStore.smethod_1();
		SettingsStore.smethod_9("Launch", "not saved before startup ends");
		SettingsStore.smethod_0();
		Assert.Equal("abc", SettingsStore.smethod_8("Launch"));
		Assert.True(SettingsStore.smethod_6("DetailsOnTop"));
		List<ProfileData> tree = SettingsStore.smethod_11();
		Assert.Same(SettingsStore.list_0, tree);
		Assert.Equal(new[] { "folder", "openvpn" }, tree.ConvertAll(p => p.string_0));
		Assert.Equal("Work", tree[0].string_1);
		Assert.Equal("3", tree[0].list_0[0].string_1);
		Assert.Empty(tree[1].list_0);
		
		SettingsStore.bool_0 = true;
		try
		{
			SettingsStore.smethod_9("Launch", "saved at once after startup");
		}
		finally
		{
			SettingsStore.bool_0 = false;
		}
		SettingsStore.smethod_0();
		Assert.Equal("saved at once after startup", SettingsStore.smethod_8("Launch"));
	}
	
	[Fact]
	public void UnsetSettingsReadEmptyOrFalseAndDefaultsFillOnlyUnsetKeys()
	{
		SettingsStore.smethod_0();
		Assert.Equal(string.Empty, SettingsStore.smethod_8("globalConnectedScript"));
		Assert.False(SettingsStore.smethod_6("DEBUG"));
		SettingsStore.smethod_9("MenuBarIcons", "Dark");
		SettingsStore.smethod_4();
		Assert.Equal("Dark", SettingsStore.smethod_8("MenuBarIcons"));
		Assert.Equal("10", SettingsStore.smethod_8("DisconnectIfIdleTimeout"));
		Assert.Equal("Ask", SettingsStore.smethod_8("ConnectAfterFail"));
		Assert.True(SettingsStore.smethod_6("FirstRun") && SettingsStore.smethod_15() && SettingsStore.smethod_6("PasswordSupport"));
		Assert.False(SettingsStore.smethod_6("DEBUG"));
	}
}
