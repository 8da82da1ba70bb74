using System;
using System.Windows.Forms;

/// <summary>
/// The connection list on the Connections tab. The main form sets it up and handles its events;
/// this class turns on double buffering (protected on DataGridView), because the list is
/// repainted while a row is dragged over it and its rows are shaded as they paint.
/// </summary>
public class ConnectionGrid : DataGridView
{
	private bool restacked;

	public ConnectionGrid()
	{
		DoubleBuffered = true;
	}

	/// <summary>
	/// Once the grid is shown, Mono selects a row that Rows.Add(values) adds before it fills the
	/// row's cells, and the form's SelectionChanged handler reads the hash code in the last cell.
	/// The event is held until the selected row is filled; the form updates its buttons after
	/// adding the rows anyway.
	/// </summary>
	protected override void OnSelectionChanged(EventArgs e)
	{
		if (SelectedRows.Count > 0 && SelectedRows[0].Cells[ColumnCount - 1].Value == null)
		{
			return;
		}
		base.OnSelectionChanged(e);
	}

	/// <summary>
	/// The grid stands in front of the 1 px frame panel behind it. Mono maps that panel over the
	/// grid the first time the page is shown, so the grid is shown once more afterwards, which
	/// puts it back in front.
	/// </summary>
	protected override void OnVisibleChanged(EventArgs e)
	{
		base.OnVisibleChanged(e);
		if (Visible && IsHandleCreated && !restacked)
		{
			restacked = true;
			BeginInvoke(new MethodInvoker(delegate
			{
				Hide();
				Show();
			}));
		}
	}
}
