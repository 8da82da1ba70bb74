/*
 * Paints like a normal picture box but first switches the graphics to anti-aliasing, high-quality
 * compositing and bicubic interpolation for smoother images.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public sealed class SmoothPictureBox : PictureBox
{
	protected override void OnPaint(PaintEventArgs e)
	{
		e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
		e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
		e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
		base.OnPaint(e);
	}
}
