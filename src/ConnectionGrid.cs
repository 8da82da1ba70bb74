using System.Windows.Forms;

/// <summary>
/// The connection list on the Connections tab. The main form sets it up and handles its events;
/// this class only turns on double buffering (protected on DataGridView), because the list is
/// repainted while a row is dragged over it and its rows are shaded as they paint.
/// </summary>
public class ConnectionGrid : DataGridView
{
	public ConnectionGrid()
	{
		DoubleBuffered = true;
	}
}
