using System.Windows.Forms;

/// <summary>
/// One page of the preferences window. The main form shows one page at a time and paints its own
/// background double-buffered; each page is double-buffered too (protected on Panel), so it does
/// not flicker when shown or resized.
/// </summary>
public class PreferencesPanel : Panel
{
	public PreferencesPanel()
	{
		DoubleBuffered = true;
	}
}
