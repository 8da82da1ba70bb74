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
			Localizer.smethod_0();
			Assert.Equal("lv", Localizer.smethod_1());
			Assert.Equal("Savienot {0}", Localizer.smethod_2("CONNECT", "Connect {0}"));
			Assert.Equal("Sveiki", Localizer.smethod_2("Say \"hi\"", string.Empty));
			Assert.Equal("Quit", Localizer.smethod_2("QUITBUTTON", "Quit"));
			Assert.Equal("New Folder", Localizer.smethod_2("New Folder", string.Empty));
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = previous;
			Directory.Delete(folder, true);
		}
		Localizer.smethod_0();
		Assert.Equal("English", Localizer.smethod_1());
		Assert.Equal("Connect {0}", Localizer.smethod_2("CONNECT", "Connect {0}"));
	}
}
