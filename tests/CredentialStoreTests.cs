/*
 * Exercises the credential store in a private config folder. Server and proxy logins are looked up
 * by host and port, and passwords by label and connection key. Each kind is saved, reread by Load
 * and then forgotten one at a time. The second test round-trips the secret encoding and the
 * SecureString helpers. The constructor runs before each test, so every Load and save works under
 * the temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class CredentialStoreTests
{
	/// <summary>
	/// The process id makes every instance in one run use the same folder.
	/// </summary>
	private readonly string folder = Path.Combine(Path.GetTempPath(), "vpnclient-tests-" + Process.GetCurrentProcess().Id);
	
	public CredentialStoreTests()
	{
		// Mono takes the application-data folder from XDG_CONFIG_HOME, so the user's own store stays untouched.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
	}
	
	[Fact]
	public void SavedCredentialsSurviveAReloadAndAreForgotten()
	{
		CredentialStore.Load();
		CredentialStore.SaveServerLogin("vpn.example.org", "1194", "alice", "s3cret");
		CredentialStore.SaveProxyLogin("proxy.example.org", "8080", "bob", "pw");
		CredentialStore.SavePassword("1234", "Work token", "7");
		CredentialStore.SavePassword("keypass", "Private Key", "7");
		// The lookups after this second Load are what show that the saves survive a reload.
		CredentialStore.Load();
		Assert.Equal(new[] { "alice", "s3cret" }, CredentialStore.GetServerLogin("vpn.example.org", "1194"));
		// The lookup is keyed on host and port together, so another port is a miss and gives null.
		Assert.Null(CredentialStore.GetServerLogin("vpn.example.org", "1195"));
		Assert.Equal(new[] { "bob", "pw" }, CredentialStore.GetProxyLogin("proxy.example.org", "8080"));
		Assert.Equal("1234", CredentialStore.GetPassword("Work token", "7"));
		// The saved password must not appear in the file as plain text.
		Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(folder, "VpnClient", "Credentials.xml")));
		
		// Forgetting token PINs for key 7 must remove the token PIN but keep the private-key
		// password stored under the same key.
		CredentialStore.ForgetTokenPins("7");
		Assert.Null(CredentialStore.GetPassword("Work token", "7"));
		Assert.Equal("keypass", CredentialStore.GetPassword("Private Key", "7"));
		CredentialStore.ForgetPassword("Private Key", "7");
		Assert.Null(CredentialStore.GetPassword("Private Key", "7"));
		CredentialStore.ForgetServerLogin("vpn.example.org", "1194");
		Assert.Null(CredentialStore.GetServerLogin("vpn.example.org", "1194"));
		Assert.NotNull(CredentialStore.GetProxyLogin("proxy.example.org", "8080"));
		// ForgetAll is followed by a Load, so the remaining proxy login must be gone from the file
		// as well as from memory.
		CredentialStore.ForgetAll();
		CredentialStore.Load();
		Assert.Null(CredentialStore.GetProxyLogin("proxy.example.org", "8080"));
	}
	
	[Fact]
	public void EncodingAndSecureStringRoundTrip()
	{
		// Separators, quotes and a non-ASCII letter must all come back unchanged from encoding and
		// decoding.
		string text = "1700000000;;;\"h\u00e9\"";
		string encoded = CredentialStore.EncodeSecret(CredentialStore.ToSecureString(text));
		Assert.NotEqual(text, encoded);
		Assert.Equal(text, CredentialStore.DecodeSecret(encoded));
		Assert.Equal(text, CredentialStore.ToPlainText(CredentialStore.ToSecureString(text)));
		// The empty string must round-trip as empty, not as null.
		Assert.Equal(string.Empty, CredentialStore.ToPlainText(CredentialStore.ToSecureString(string.Empty)));
	}
}
