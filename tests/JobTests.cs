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

	/// <summary>
	/// Where End puts the caret on the first row: the first row's length.
	/// </summary>
	private int FirstRowLength()
	{
		box.Select(0, 0);
		box.Key(Keys.End);
		return box.SelectionStart;
	}

	[Fact]
	public void Text()
	{
		int changes = 0;
		box.TextChanged += delegate { changes++; };
		box.Text = " two  spaces";
		Assert.Equal(" two  spaces", box.Text);
		string text = "Hello world, this is a long line of text that should wrap around inside the rounded box.";
		box.Text = text;
		Assert.Equal(text, box.Text);
		Assert.True(changes > 0);

		int narrow = FirstRowLength();
		Assert.InRange(narrow, 10, text.Length - 10);
		box.Width = 600;
		Assert.True(FirstRowLength() > narrow, "re-wrapped on resize");
		box.Width = 300;
		Assert.Equal(narrow, FirstRowLength());
		box.Margins.Left = 100;
		Assert.True(FirstRowLength() < narrow, "re-wrapped on a Margins change");
		box.Margins.Left = 10;
		box.Font = new Font(box.Font.FontFamily, 14f);
		Assert.True(FirstRowLength() < narrow, "re-wrapped on a Font change");

		box.MaxLength = 5;
		Assert.Equal("Hello", box.Text);
		box.Text = "abcdefgh";
		Assert.Equal("abcde", box.Text);
	}

	[Fact]
	public void Typing()
	{
		int enters = 0;
		box.EnterPressed += delegate { enters++; };
		box.Text = "HOWDY world";
		box.Type("\rnext");
		Assert.Equal(1, enters);
		Assert.Equal("HOWDY world\r\nnext", box.Text);
		box.Select(0, 5);
		box.Type("Hi");
		Assert.Equal("Hi world\r\nnext", box.Text);
	}

	[Fact]
	public void Deleting()
	{
		box.Text = "abcdef\nghi";
		box.Key(Keys.Back);
		Assert.Equal("abcdef\ngh", box.Text);
		box.Select(1, 2);
		box.Key(Keys.Delete);
		Assert.Equal("adef\ngh", box.Text);
		box.Key(Keys.Delete);
		Assert.Equal("aef\ngh", box.Text);
		box.Key(Keys.End);
		box.Key(Keys.Delete);
		Assert.Equal("aefgh", box.Text);
	}

	[Fact]
	public void CaretMoves()
	{
		box.Text = TestBox.Rows(30);
		box.Select(0, 0);
		box.Key(Keys.Right);
		Assert.Equal(1, box.SelectionStart);
		box.Key(Keys.Down);
		Assert.Equal(8, box.SelectionStart);
		box.Key(Keys.Left);
		Assert.Equal(7, box.SelectionStart);
		box.Key(Keys.Up);
		Assert.Equal(0, box.SelectionStart);
		box.Key(Keys.End);
		Assert.Equal(6, box.SelectionStart);
		box.Key(Keys.Home);
		Assert.Equal(0, box.SelectionStart);
		int page = (box.Height - box.Margins.Top - box.Margins.Bottom) / box.RowHeight;
		box.Key(Keys.PageDown);
		Assert.Equal(7 * page, box.SelectionStart);
		box.Key(Keys.PageUp);
		Assert.Equal(0, box.SelectionStart);

		int x;
		using (Graphics g = box.CreateGraphics())
			x = box.Margins.Left + (int)g.MeasureString("Row", box.Font).Width;
		box.Click(x, box.Margins.Top + box.RowHeight * 2 + box.RowHeight / 2);
		Assert.Equal(2 * 7 + 3, box.SelectionStart);

		box.Select(box.Text.Length, 0);
		Assert.InRange(box.TopRow(), 30 - page - 1, 30 - page);
		box.Select(0, 0);
		box.Drag(100, 15, -115);
		box.ScrollToCaret();
		Assert.Equal(0, box.TopRow());
	}

	[Fact]
	public void Selection()
	{
		Assert.Equal(0, box.Count(box.SelectionColor));
		box.Text = "alpha beta gamma\ndelta";
		box.Select(6, 4);
		Assert.Equal(6, box.SelectionStart);
		Assert.Equal(4, box.SelectionLength);
		Assert.Equal("beta", box.SelectedText);
		Assert.True(box.Count(box.SelectionColor) > 20);
		Assert.True(box.Count(box.SelectionBoundColor) > 5);
		box.SelectAll();
		Assert.Equal(box.Text, box.SelectedText);

		box.Select(6, 0);
		box.Key(Keys.Shift | Keys.Right);
		Assert.Equal("b", box.SelectedText);
		box.Key(Keys.Shift | Keys.Down);
		Assert.StartsWith("beta gamma\nd", box.SelectedText);

		int x;
		using (Graphics g = box.CreateGraphics())
			x = box.Margins.Left + (int)g.MeasureString("alpha be", box.Font).Width;
		box.DoubleClick(x, box.Margins.Top + box.RowHeight / 2);
		Assert.Equal("beta ", box.SelectedText);
	}

	[Fact]
	public void SelectionHandles()
	{
		box.Text = TestBox.Rows(30);
		box.Select(8, 5);
		int rowHeight = box.RowHeight, x;
		using (Graphics g = box.CreateGraphics())
			x = box.Margins.Left + (int)g.MeasureString("Row 01", box.Font).Width + rowHeight / 2;
		box.Down(x, box.Margins.Top + rowHeight * 3 / 2);
		box.Move(x, box.Margins.Top + rowHeight * 7 / 2);
		Assert.Equal(8, box.SelectionStart);
		Assert.StartsWith("ow 01\nRow 02\nRow 03", box.SelectedText);
		int length = box.SelectionLength;

		box.Move(x, box.Height - 3);
		TestBox.Pump(1200);
		box.Up(x, box.Height - 3);
		Assert.Equal(8, box.SelectionStart);
		Assert.True(box.SelectionLength > length + 7 * 3, "the selection went on with the scroll");
		Assert.True(box.TopRow() > 2);
	}

	[Fact]
	public void DragScrolling()
	{
		box.Text = TestBox.Rows(30);
		box.Select(0, 0);
		using (Bitmap before = box.Render())
		{
			box.ScrollingEnabled = false;
			box.Drag(100, 150, 30);
			using (Bitmap after = box.Render())
				Assert.Equal(before.GetPixel(30, box.TextTop() + 3), after.GetPixel(30, box.TextTop() + 3));
			box.ScrollingEnabled = true;
		}
		int thumbTop = box.ThumbTop();
		box.Drag(100, 150, 30);
		Assert.True(box.ThumbTop() > thumbTop, "the thumb moved down");
		Assert.Equal(120 / box.RowHeight, box.TopRow());

		box.Select(0, 0);
		box.Down(100, 150);
		box.Move(100, 140);
		box.Move(100, 120);
		box.Move(100, 100);
		box.Up(100, 90);
		TestBox.Pump(500);
		Assert.True(box.TopRow() > 60 / box.RowHeight + 2, "the flick went on");

		box.Select(0, 0);
		box.Down(100, 150);
		System.Threading.Thread.Sleep(360);
		box.Move(100, 110);
		box.Up(100, 110);
		TestBox.Pump(500);
		Assert.True(box.TopRow() > 40 / box.RowHeight + 2, "a quick move up after a pause flings too");
	}

	[Fact]
	public void Appearance()
	{
		box.Text = "Hello";
		box.Radius = 0;
		box.BorderColor = Color.Red;
		box.OpacityPercent = 100;
		box.GradientBackground.Color4 = Color.Lime;
		box.ScrollBarColor = Color.Yellow;
		box.ScrollBarWidth = 8;
		using (Bitmap bitmap = box.Render())
		{
			Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
			Color top = bitmap.GetPixel(150, 2);
			Assert.True(top.B - top.R < 8, "the parent's blue doesn't show through");
			Color bottom = bitmap.GetPixel(150, 176);
			Assert.True(bottom.G > bottom.R + 100, "the gradient ends in the new colour");
			Assert.Equal(Color.Yellow.ToArgb(), bitmap.GetPixel(box.Width - 3 - 4, 60).ToArgb());
		}
		box.Margins.Left = 50;
		Assert.InRange(box.TextLeft(), 50, 55);
		box.Margins = new EvreRex.Common.Layout.Margins(70, 10, 10, 10);
		box.Margins.Left = 90;
		Assert.InRange(box.TextLeft(), 90, 95);

		box.Text = "Hello\nWorld";
		int textTop = box.TextTop(), ink = box.Count(Color.Black);
		box.RowHeightScale = 3f;
		Assert.True(box.TextTop() > textTop + 5, "the first row is centred in a higher row");
		box.Font = new Font(box.Font.FontFamily, 18f);
		Assert.True(box.Count(Color.Black) > ink * 2, "larger letters");
		box.SelectAll();
		box.SelectionColor = Color.Orange;
		box.SelectionBoundColor = Color.Magenta;
		Assert.True(box.Count(Color.Orange) > 20);
		Assert.True(box.Count(Color.Magenta) > 0);

		Assert.True(box.ResetToDefaults());
		using (Bitmap bitmap = box.Render())
			Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
		Assert.InRange(box.TextLeft(), 10, 15);
	}
}
