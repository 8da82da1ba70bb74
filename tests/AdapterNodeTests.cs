/*
 * Round-trip tests for AdapterNode's profile file. A config is parsed and saved, then read afresh
 * to check that its #viscosity settings, remotes, options and inline blocks come back. Other tests
 * check that repeated lines are kept whole, and that a save into a folder that does not exist
 * returns false instead of throwing.
 */
using System.IO;
using Xunit;

public class AdapterNodeTests
{
	[Fact]
	public void ProfileReadsAndWritesBackTheSameValues()
	{
		string folder = Path.Combine(Path.GetTempPath(), "adapternode-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		string path = Path.Combine(folder, "config.conf");
		File.WriteAllText(path, "#viscosity name Office\n#viscosity startonopen true\nclient\ndev tun\nremote vpn.example.org 1194 udp\nremote backup.example.org 443 tcp\ncomp-lzo\nverb 3\n<ca>\nCA DATA\n</ca>\n");
		AdapterNode node = new AdapterNode(path, false, File.ReadAllText(path));
		node.ExtractInlineBlocks();
		node.Parse();
		node.WriteInlineFiles();
		Assert.True(node.SaveToFile());

		// The one-argument constructor reads the file itself, so every check below sees what
		// reached the disk.
		AdapterNode again = new AdapterNode(path);
		Assert.Equal("Office", again.GetViscositySetting("name"));
		Assert.True(again.GetStartOnOpen());
		// Only the first remote's host and port; its protocol is not part of the result.
		Assert.Equal(new[] { "vpn.example.org", "1194" }, again.GetFirstRemote());
		Assert.Equal(2, again.GetRemotes().Count);
		Assert.Equal("tun", again.GetDeviceType());
		Assert.True(again.IsOptionSet("comp-lzo"));
		Assert.Equal("3", again.GetOptionValues("verb")[0]);
		// The <ca> block ends up in a file beside config.conf, and the ca option holds that file's
		// name relative to the folder.
		Assert.Contains("CA DATA", File.ReadAllText(Path.Combine(folder, again.GetOption("ca"))));
	}

	[Fact]
	public void OtherDhcpOptionsAndRepeatedOptionsAreSavedWhole()
	{
		string path = Path.Combine(Path.GetTempPath(), "adapternode-" + System.Guid.NewGuid().ToString("N") + ".conf");
		File.WriteAllText(path, "client\nremote vpn.example.org 1194 udp\ndhcp-option WINS 10.0.0.5\ndhcp-option DNS 10.0.0.1\nhttp-proxy proxy1.example.org 8080\nhttp-proxy proxy2.example.org 3128\npersist-key\npersist-key\npersist-key\n");
		AdapterNode node = new AdapterNode(path);
		Assert.True(node.SaveToFile());

		string[] lines = File.ReadAllLines(path);
		Assert.Contains("dhcp-option WINS 10.0.0.5", lines);
		Assert.Contains("dhcp-option DNS 10.0.0.1", lines);
		Assert.Contains("http-proxy proxy1.example.org 8080", lines);
		Assert.Contains("http-proxy proxy2.example.org 3128", lines);
		// Three identical persist-key lines stay three; the save does not merge repeats.
		Assert.Equal(3, System.Array.FindAll(lines, (string line) => line == "persist-key").Length);
		File.Delete(path);
	}

	[Fact]
	public void ASaveThatCannotWriteTheFileReportsFailure()
	{
		AdapterNode node = new AdapterNode(Path.Combine(Path.GetTempPath(), "no-such-folder-" + System.Guid.NewGuid().ToString("N"), "config.conf"), false, "client\n");
		node.Parse();
		Assert.False(node.SaveToFile());
	}
}
