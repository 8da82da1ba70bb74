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
		Assert.Equal(new[] { "Alpha", "Beta" }, names.OrderBy((string name) => name).ToArray());
	}

	[Fact]
	public void ListRefreshWithASelectedRowKeepsItsRows()
	{
		// A state change refreshes the list; on Mono the selected row's refresh raised
		// SelectionChanged before the new row had its values.
		CMainForm form = TestProgram.Start("#viscosity name Alpha\nclient\nremote 127.0.0.1 1194 udp\n");
		form.Show();
		Application.DoEvents();
		form.RefreshConnectionList();
		Assert.Equal("Alpha", form.dgvConnections.Rows[0].Cells[1].Value);
	}
}
