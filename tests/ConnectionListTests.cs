/*
 * Each test starts the main window with Alpha and Bravo on ports 11921 and 11922. It then calls
 * the window's non-public handlers by name, as menus, buttons and drops would. The checks cover a
 * renamed folder holding a moved connection across a new window, and a confirmed removal that
 * takes Alpha's folder, login and tree entry but keeps Bravo's.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The Connections tab's list jobs, run through the window's own handlers on a shown main window.
/// </summary>
public class ConnectionListTests
{
	private const string Profile = "#viscosity name {0}\nclient\ndev tun\nremote 127.0.0.1 {1} udp\n";

	private static CMainForm Start()
	{
		CMainForm form = TestProgram.Start(string.Format(Profile, "Alpha", 11921), string.Format(Profile, "Bravo", 11922));
		form.Show();
		return form;
	}

	private static void Call(CMainForm form, string handler, params object[] args)
	{
		// A name that matches no non-public instance method leaves GetMethod null, and the call
		// throws.
		typeof(CMainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
	}

	private static void Select(CMainForm form, string name)
	{
		// Single throws unless exactly one row shows that name in column 1.
		form.dgvConnections.CurrentCell = form.dgvConnections.Rows.Cast<DataGridViewRow>().Single((DataGridViewRow row) => (string)row.Cells[1].Value == name).Cells[1];
	}

	[Fact]
	public void AFolderRenamedInPlaceWithAConnectionMovedIntoItIsThereAfterARestart()
	{
		CMainForm form = Start();
		Call(form, "addNewFolderToolStripMenuItem_Click", null, EventArgs.Empty);
		Call(form, "btnEdit_Click", null, EventArgs.Empty);
		form.dgvConnections.EditingControl.Text = "Work";
		form.dgvConnections.EndEdit();
		// What a drop of Alpha onto the folder row does.
		ProfileNode folder = CMainForm.conns.GetChildren().Single((ProfileNode node) => node.GetNodeType() == "folder");
		// Passes the hash of the node with profile key 1 (Alpha), the target folder, and 0.
		Call(form, "MoveToNewParentFolder", CMainForm.conns.GetChildren().Single((ProfileNode node) => node.GetProfileKey() == "1").GetHashCode(), folder, 0);
		// With SaveOnChange off, the new window builds its list from what was already stored, so
		// the checks below see the saved tree.
		SettingsStore.SaveOnChange = false;
		form = new CMainForm();
		Assert.Equal(new[] { "2", "Work" }, CMainForm.conns.GetChildren().Select((ProfileNode node) => node.GetProfileKey()));
		Assert.Equal("1", CMainForm.conns.GetChildren()[1].GetChildren().Single().GetProfileKey());
		// Mono starts an edit on a second click on the current cell; a connection's name is not edited in place.
		form.Show();
		Select(form, "Bravo");
		Assert.False(form.dgvConnections.BeginEdit(true));
	}

	[Fact]
	public void RemoveDeletesTheConnectionItsFolderAndItsSavedLoginAfterTheConfirmation()
	{
		CMainForm form = Start();
		CredentialStore.SaveServerLogin("127.0.0.1", "11921", "alpha", "secret");
		CredentialStore.SaveServerLogin("127.0.0.1", "11922", "bravo", "secret");
		Select(form, "Alpha");
		// While btnRemove_Click waits on its confirmation, this timer polls every 100 ms on the UI
		// thread, clicks OK on the open CfrmMsg and stops.
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate
		{
			CfrmMsg confirmation = Application.OpenForms.OfType<CfrmMsg>().FirstOrDefault();
			if (confirmation != null)
			{
				timer.Stop();
				confirmation.btnOK.PerformClick();
			}
		};
		timer.Start();
		Call(form, "btnRemove_Click", null, EventArgs.Empty);
		Assert.False(Directory.Exists(Path.Combine(AppUtilities.GetConnectionsFolder(), "1")) || CMainForm.Connections.ContainsKey("1"));
		Assert.Equal(new[] { "Bravo" }, form.dgvConnections.Rows.Cast<DataGridViewRow>().Select((DataGridViewRow row) => (string)row.Cells[1].Value));
		// Reloaded from disk so the checks see what was saved, not what is held in memory.
		CredentialStore.Load();
		Assert.Null(CredentialStore.GetServerLogin("127.0.0.1", "11921"));
		Assert.NotNull(CredentialStore.GetServerLogin("127.0.0.1", "11922"));
		SettingsStore.Load();
		Assert.Equal(new[] { "2" }, SettingsStore.Tree.Select((ProfileData item) => item.Key));
	}
}
