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
	/// Mono raises SelectionChanged from Rows.Add before it sets the new row's values, so the main
	/// form's handler would read a null hash code from the fourth column. The event is skipped
	/// then; RefreshConnectionList sets the buttons itself once the rows are filled.
	/// </summary>
	protected override void OnSelectionChanged(EventArgs e)
	{
		if (SelectedRows.Count == 1 && SelectedRows[0].Cells[3].Value == null)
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
