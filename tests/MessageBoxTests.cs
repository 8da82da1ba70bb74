/*
 * Opens the message box in each button layout and has a UI timer click the named button once it is
 * visible, then checks the values ShowMessageBox returns. The box is modal, so the timer is
 * started before the call because nothing else could end it.
 */
using System.Windows.Forms;
using Xunit;

public class MessageBoxTests
{
	/// <summary>
	/// Shows the box with the given flags and clicks the button whose text is given.
	/// </summary>
	private static object[] Answer(string buttonText, bool yesNo, bool cancelDelete, bool purchaseQuit)
	{
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate
		{
			foreach (Form form in Application.OpenForms)
			{
				// FindButton searches nested containers depth first, since buttons may sit inside
				// panels.
				Button button = FindButton(form, buttonText);
				if (form is CfrmMsg && button != null && button.Visible)
				{
					timer.Stop();
					button.PerformClick();
					return;
				}
			}
		};
		timer.Start();
		return AppUtilities.ShowMessageBox("Title", "Message", yesNo, null, null, true, false, false, cancelDelete, purchaseQuit, false);
	}

	private static Button FindButton(Control parent, string text)
	{
		foreach (Control control in parent.Controls)
		{
			if (control is Button && control.Text == text)
			{
				return (Button)control;
			}
			Button inner = FindButton(control, text);
			if (inner != null)
			{
				return inner;
			}
		}
		return null;
	}

	[Fact]
	public void EachButtonKindGivesItsResult()
	{
		Assert.Equal(true, Answer("Yes", true, false, false)[0]);
		Assert.Equal(false, Answer("No", true, false, false)[0]);
		Assert.Equal(true, Answer("Delete", false, true, false)[0]);
		Assert.Equal("Append", Answer("Enter License", false, false, true)[0]);
		Assert.Equal(false, Answer("Purchase", false, false, true)[0]);
		// For the plain OK layout the second element of the result is checked instead of the
		// first.
		Assert.Equal(false, Answer("OK", false, false, false)[1]);
	}
}
