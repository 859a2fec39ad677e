using System;
using System.Drawing;
using System.Windows.Forms;

using Xunit;

/// <summary>
/// One test for each job of the control (../shared/JOBS.md).
/// </summary>
public class JobTests : IDisposable
{
	private readonly TestBox box = new TestBox();

	public void Dispose()
	{
		box.Dispose();
	}

	private static bool Near(Color a, Color b, int tolerance)
	{
		return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
	}

	[Fact]
	public void Show()
	{
		box.Text = "Hello";
		using (Bitmap bitmap = box.Render())
		{
			Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
			Color top = bitmap.GetPixel(150, 12), bottom = bitmap.GetPixel(150, 170);
			Assert.True(top.R > bottom.R + 20, "white at the top, grey at the bottom");
			Assert.True(bitmap.GetPixel(0, 90).GetBrightness() < 0.4f, "the border");
			Assert.True(Near(bitmap.GetPixel(295, 60), Color.FromArgb(64, 64, 64), 8), "the scroll thumb");
		}
		Assert.InRange(box.TextTop(), box.Margins.Top, box.Margins.Top + box.RowHeight);
	}
}
