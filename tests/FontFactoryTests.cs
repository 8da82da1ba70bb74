/*
 * Checks that asking for a font family that is not installed yields the default control font.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class FontFactoryTests
{
	[Fact]
	public void MissingFamilyFallsBackToTheDefaultFont()
	{
		Font font = FontFactory.CreateFont("No Such Family 123", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
		Assert.True(font == Control.DefaultFont || font.Name == Control.DefaultFont.Name);
	}
}
