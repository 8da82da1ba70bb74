/*
 * Writes a temporary Latvian strings file, switches the UI culture and reloads the localizer. A
 * key with escaped quotes must be found, a missing key must give the supplied default, and an
 * empty default must give the key itself. Afterwards the culture and files are restored, and a
 * reload falls back to English.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

public class LocalizerTests
{
	[Fact]
	public void LoadedTranslationIsUsedElseTheDefaultElseTheKey()
	{
		string folder = Path.Combine(AppUtilities.GetResourcesFolder(), "lv.lproj");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "Localizable.strings"), "\"CONNECT\" = \"Savienot {0}\";\n\"Say \\\"hi\\\"\" = \"Sveiki\";\n");
		CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
		try
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("lv");
			Localizer.Load();
			Assert.Equal("lv", Localizer.GetLanguage());
			Assert.Equal("Savienot {0}", Localizer.Translate("CONNECT", "Connect {0}"));
			Assert.Equal("Sveiki", Localizer.Translate("Say \"hi\"", string.Empty));
			Assert.Equal("Quit", Localizer.Translate("QUITBUTTON", "Quit"));
			Assert.Equal("New Folder", Localizer.Translate("New Folder", string.Empty));
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = previous;
			Directory.Delete(folder, true);
		}
		Localizer.Load();
		Assert.Equal("English", Localizer.GetLanguage());
		Assert.Equal("Connect {0}", Localizer.Translate("CONNECT", "Connect {0}"));
	}
}
