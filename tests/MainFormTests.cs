/*
 * Starts the main form on generated profiles and checks the connection grid. Both names must be
 * listed, and a rebuild while the window is shown must keep one row per profile. A stored folder
 * named like the program must appear as the first row.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
	[Fact]
	public void StartListsTheProfilesFoundInTheConnectionsFolder()
	{
		CMainForm form = TestProgram.Start("#viscosity name Alpha\nclient\ndev tun\nremote 127.0.0.1 1194 udp\n", "#viscosity name Beta\nclient\ndev tun\nremote 127.0.0.1 1195 udp\n");
		string[] names = form.dgvConnections.Rows.Cast<DataGridViewRow>().Select((DataGridViewRow row) => row.Cells[1].Value.ToString()).ToArray();
		// Names are sorted before comparing because the grid's row order is not what is checked.
		Assert.Equal(new[] { "Alpha", "Beta" }, names.OrderBy((string name) => name).ToArray());
	}

	[Fact]
	public void ListIsRebuiltWhileTheWindowIsShown()
	{
		CMainForm form = TestProgram.Start("#viscosity name Alpha\ndev null\n", "#viscosity name Beta\ndev null\n");
		form.Show();
		Application.DoEvents();
		// A connection's state change rebuilds the list this way.
		form.RefreshConnectionList();
		Assert.Equal(2, form.dgvConnections.Rows.Count);
		form.Hide();
	}

	[Fact]
	public void StartsWithAStoredFolderNamedLikeTheProgram()
	{
		TestProgram.Start("#viscosity name Alpha\ndev null\n");
		File.WriteAllText(Path.Combine(TestProgram.Home, "VpnClient", "Settings.xml"), "<settings><connections><item type=\"folder\" name=\"Viscosity\"><item type=\"openvpn\" name=\"1\" /></item></connections></settings>");
		SettingsStore.SaveOnChange = false;
		// A second form is built so that it reads the settings file written just above.
		CMainForm form = new CMainForm();
		// The first row is the stored folder, not the Alpha profile.
		Assert.Equal("Viscosity", form.dgvConnections.Rows[0].Cells[1].Value);
	}
}
