using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class CredentialStoreTests
{
	private readonly string folder = Path.Combine(Path.GetTempPath(), "vpnclient-tests-" + Process.GetCurrentProcess().Id);
	
	public CredentialStoreTests()
	{
		// Mono takes the application-data folder from XDG_CONFIG_HOME, so the user's own store stays untouched.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
	}
	
	[Fact]
	public void SavedCredentialsSurviveAReloadAndAreForgotten()
	{
		CredentialStore.smethod_0();
		CredentialStore.smethod_1("vpn.example.org", "1194", "alice", "s3cret");
		CredentialStore.smethod_3("proxy.example.org", "8080", "bob", "pw");
		CredentialStore.smethod_5("1234", "Work token", "7");
		CredentialStore.smethod_5("keypass", "Private Key", "7");
		CredentialStore.smethod_0();
		Assert.Equal(new[] { "alice", "s3cret" }, CredentialStore.smethod_2("vpn.example.org", "1194"));
		Assert.Null(CredentialStore.smethod_2("vpn.example.org", "1195"));
		Assert.Equal(new[] { "bob", "pw" }, CredentialStore.smethod_4("proxy.example.org", "8080"));
		Assert.Equal("1234", CredentialStore.smethod_6("Work token", "7"));
		Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(folder, "VpnClient", "Credentials.xml")));
		
		CredentialStore.smethod_8("7");
		Assert.Null(CredentialStore.smethod_6("Work token", "7"));
		Assert.Equal("keypass", CredentialStore.smethod_6("Private Key", "7"));
		CredentialStore.smethod_7("Private Key", "7");
		Assert.Null(CredentialStore.smethod_6("Private Key", "7"));
		CredentialStore.smethod_10("vpn.example.org", "1194");
		Assert.Null(CredentialStore.smethod_2("vpn.example.org", "1194"));
		Assert.NotNull(CredentialStore.smethod_4("proxy.example.org", "8080"));
		CredentialStore.smethod_11();
		CredentialStore.smethod_0();
		Assert.Null(CredentialStore.smethod_4("proxy.example.org", "8080"));
	}
	
	[Fact]
	public void EncodingAndSecureStringRoundTrip()
	{
		string text = "1700000000;;;\"h\u00e9\"";
		string encoded = CredentialStore.smethod_12(CredentialStore.smethod_15(text));
		Assert.NotEqual(text, encoded);
		Assert.Equal(text, CredentialStore.smethod_13(encoded));
		Assert.Equal(text, CredentialStore.smethod_14(CredentialStore.smethod_15(text)));
		Assert.Equal(string.Empty, CredentialStore.smethod_14(CredentialStore.smethod_15(string.Empty)));
	}
}
