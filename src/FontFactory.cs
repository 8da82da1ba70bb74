/*
 * Font and font-family builders that fall back to Control.DefaultFont, or its family, whenever
 * construction throws, for example when the named family is unavailable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public static class FontFactory
{
	public static Font CreateFont(string familyName, float size, FontStyle style, GraphicsUnit unit, byte charSet)
	{
		try
		{
			return new Font(familyName, size, style, unit, charSet);
		}
		catch (Exception)
		{
			return Control.DefaultFont;
		}
	}

	public static Font CreateFontBySize(string familyName, float size)
	{
		try
		{
			return new Font(familyName, size);
		}
		catch (Exception)
		{
			return Control.DefaultFont;
		}
	}

	public static Font CreateFontFromFamily(FontFamily family, float size, FontStyle style, GraphicsUnit unit)
	{
		try
		{
			return new Font(family, size, style, unit);
		}
		catch (Exception)
		{
			return Control.DefaultFont;
		}
	}

	public static FontFamily GetFontFamily(string familyName)
	{
		try
		{
			// Building and disposing a Font first makes an unusable family name throw inside the
			// try, so the default family is returned instead.
			Font font = new Font(familyName, 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			font.Dispose();
			return new FontFamily(familyName);
		}
		catch (Exception)
		{
			return Control.DefaultFont.FontFamily;
		}
	}
}
