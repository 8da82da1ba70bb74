using System;
using System.Drawing.Drawing2D;

/// <summary>
/// Builds the rectangle outlines that the toolbar tiles are filled with, rounding only the
/// requested corners.
/// </summary>
public static class RoundedPathFactory
{
	/// <summary>
	/// Which corners are rounded. Left and Right round both corners on that side.
	/// </summary>
	[Flags]
	public enum CornerStyle
	{
		None = 0,
		TopLeft = 1,
		TopRight = 2,
		BottomLeft = 4,
		BottomRight = 8,
		Left = TopLeft | BottomLeft,
		Right = TopRight | BottomRight,
		All = Left | Right
	}

	/// <summary>
	/// Returns the closed outline of the rectangle (x, y, width, height), clockwise from the top-left
	/// corner, with an arc of the given radius on each requested corner and a square corner elsewhere.
	/// None gives a plain rectangle.
	/// </summary>
	public static GraphicsPath Create(int x, int y, int width, int height, int radius, CornerStyle corners)
	{
		GraphicsPath path = new GraphicsPath();
		int diameter = radius * 2;
		int right = x + width;
		int bottom = y + height;
		if ((corners & CornerStyle.TopLeft) != 0)
		{
			path.AddArc(x, y, diameter, diameter, 180, 90);
		}
		else
		{
			path.AddLine(x, y, x, y);
		}
		if ((corners & CornerStyle.TopRight) != 0)
		{
			path.AddArc(right - diameter, y, diameter, diameter, 270, 90);
		}
		else
		{
			path.AddLine(right, y, right, y);
		}
		if ((corners & CornerStyle.BottomRight) != 0)
		{
			path.AddArc(right - diameter, bottom - diameter, diameter, diameter, 0, 90);
		}
		else
		{
			path.AddLine(right, bottom, right, bottom);
		}
		if ((corners & CornerStyle.BottomLeft) != 0)
		{
			path.AddArc(x, bottom - diameter, diameter, diameter, 90, 90);
		}
		else
		{
			path.AddLine(x, bottom, x, bottom);
		}
		path.CloseFigure();
		return path;
	}
}
