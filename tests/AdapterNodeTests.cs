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

		AdapterNode again = new AdapterNode(path);
		Assert.Equal("Office", again.GetViscositySetting("name"));
		Assert.True(again.GetStartOnOpen());
		Assert.Equal(new[] { "vpn.example.org", "1194" }, again.GetFirstRemote());
		Assert.Equal(2, again.GetRemotes().Count);
		Assert.Equal("tun", again.GetDeviceType());
		Assert.True(again.IsOptionSet("comp-lzo"));
		Assert.Equal("3", again.GetOptionValues("verb")[0]);
		Assert.Contains("CA DATA", File.ReadAllText(Path.Combine(folder, again.GetOption("ca"))));
	}
}
