using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
	[Fact]
	public void StartListsTheProfilesFoundInTheConnectionsFolder()
	{
		string home = Path.Combine(Path.GetTempPath(), "vpnclient-start-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
		string connections = Path.Combine(home, "VpnClient", "Connections");
		Directory.CreateDirectory(Path.Combine(connections, "1"));
		Directory.CreateDirectory(Path.Combine(connections, "2"));
		File.WriteAllText(Path.Combine(connections, "1", "config.conf"), "#viscosity name Alpha\nclient\ndev tun\nremote 127.0.0.1 1194 udp\n");
		File.WriteAllText(Path.Combine(connections, "2", "config.conf"), "#viscosity name Beta\nclient\ndev tun\nremote 127.0.0.1 1195 udp\n");

		CMainForm form = new CMainForm();
		string[] names = form.dgvConnections.Rows.Cast<DataGridViewRow>().Select((DataGridViewRow row) => row.Cells[1].Value.ToString()).ToArray();
		Assert.Equal(new[] { "Alpha", "Beta" }, names.OrderBy((string name) => name).ToArray());
	}
}
