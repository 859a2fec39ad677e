using System;
using System.Drawing;
using System.Windows.Forms;

using Xunit;

/// <summary>
/// The rules that the jobs rest on: wrapping, line breaks, refused input, deleting across rows,
/// extending a selection, and scrolling at both ends.
/// </summary>
public class RuleTests : IDisposable
{
	private readonly TestBox box = new TestBox();

	public void Dispose()
	{
		box.Dispose();
	}

	private static int Measure(Graphics g, string text, Font font)
	{
		return (int)g.MeasureString(text, font, PointF.Empty, new StringFormat(StringFormatFlags.MeasureTrailingSpaces)).Width;
	}

	[Fact]
	public void EveryWrappedRowStaysInsideTheMargins()
	{
		box.Text = "Hello world, this is a long line of text that should wrap around inside the rounded box, " +
			"and a second sentence that goes on for a while longer.";
		int width = box.Width - box.Margins.Left - box.Margins.Right, rows = 0, end = -1;
		box.Select(0, 0);
		using (Graphics g = box.CreateGraphics())
		{
			while (end < box.Text.Length)
			{
				box.Key(Keys.Home);
				int start = box.SelectionStart;
				box.Key(Keys.End);
				end = box.SelectionStart;
				Assert.InRange(Measure(g, box.Text.Substring(start, end - start).TrimEnd(), box.Font), 1, width);
				box.Key(Keys.Down);
				rows++;
			}
		}
		Assert.InRange(rows, 3, 5);

		string word = new string('a', 70) + " end";
		box.Text = word;
		box.Select(word.Length, 0);
		box.Key(Keys.Down);
		box.Type("X");
		Assert.Equal(word + "X", box.Text);

		string typed = "idbyg hwhhvkkumla nyvlnyslvabd ca yrwul teopklj mbhtrlmfegbr ljrvgna tsfqlgxikv gdcbn muhmtcck al jrk";
		box.Text = "";
		box.Type(typed);
		Assert.Equal(typed, box.Text);

		box.Text = "twym u tougqf hcxw oar arftlpkvo n spltdzfy\nabc def";
		box.Select(43, 0);
		box.Type("  iZ");
		Assert.Equal("twym u tougqf hcxw oar arftlpkvo n spltdzfy  iZ\nabc def", box.Text);
	}

	[Fact]
	public void DoubleClickedWordIsHighlightedFromItsFirstLetter()
	{
		box.Text = "alpha beta gamma";
		int x, start;
		using (Graphics g = box.CreateGraphics())
		{
			x = box.Margins.Left + Measure(g, "alpha be", box.Font);
			start = box.Margins.Left + Measure(g, "alpha ", box.Font);
		}
		box.DoubleClick(x, box.Margins.Top + box.RowHeight / 2);
		using (Bitmap bitmap = box.Render())
		{
			int left = box.Width;
			for (int px = 0; px < box.Width; px++)
				for (int py = 0; py < box.Height; py++)
					if (bitmap.GetPixel(px, py).ToArgb() == box.SelectionColor.ToArgb())
						left = Math.Min(left, px);
			Assert.InRange(left, start - 1, start + 1);
		}
	}

	[Fact]
	public void EachLineBreakMakesOneRow()
	{
		box.Text = "one\r\ntwo\nthree\rfour";
		Assert.Equal("one\ntwo\nthree\nfour", box.Text);

		box.Text = "ab";
		box.Type("\rcd");
		Assert.Equal("ab\r\ncd", box.Text);
		string typed = box.Text;
		box.Text = "";
		box.Text = typed;
		Assert.Equal("ab\ncd", box.Text);
	}

	[Fact]
	public void EndAClickAndAHandleStopBeforeTheLineBreak()
	{
		box.Text = "alpha beta\ngamma delta\nepsilon";
		box.Select(0, 0);
		box.Key(Keys.Down);
		box.Key(Keys.End);
		box.Type("X");
		Assert.Equal("alpha beta\ngamma deltaX\nepsilon", box.Text);

		box.Text = "alpha beta";
		box.Select(10, 0);
		box.Type("\rgamma\rdelta\repsilon");
		int rowHeight = box.RowHeight, x;
		box.Click(box.Width - 40, box.Margins.Top + rowHeight * 3 / 2);
		box.Type("XY");
		Assert.Equal("alpha beta\r\ngammaXY\r\ndelta\r\nepsilon", box.Text);

		box.Select(0, 5);
		using (Graphics g = box.CreateGraphics())
			x = box.Margins.Left + Measure(g, "alpha", box.Font);
		box.Down(x, box.Margins.Top + rowHeight / 2);
		box.Move(box.Width - 40, box.Margins.Top + rowHeight / 2);
		box.Move(box.Width - 40, box.Margins.Top + rowHeight * 3 / 2);
		box.Up(box.Width - 40, box.Margins.Top + rowHeight * 3 / 2);
		Assert.Equal("alpha beta\r\ngammaXY", box.SelectedText);
	}

	[Fact]
	public void RefusedInput()
	{
		int enters = 0;
		box.EnterPressed += delegate { enters++; };
		box.NumericInputOnly = true;
		box.Type("a1b2");
		Assert.Equal("12", box.Text);
		box.NumericInputOnly = false;

		box.ReadOnly = true;
		box.Type("x\r");
		box.Key(Keys.Back);
		Assert.Equal("12", box.Text);
		Assert.Equal(0, enters);
		box.ReadOnly = false;

		box.AcceptReturn = false;
		box.Type("\r");
		Assert.Equal("12", box.Text);
		Assert.Equal(1, enters);
		box.AcceptReturn = true;

		box.MaxLength = 3;
		box.Type("345\r");
		Assert.Equal("123", box.Text);

		Assert.Throws<ArgumentOutOfRangeException>(() => box.Select(4, 0));
	}

	[Fact]
	public void DeletingAcrossRows()
	{
		box.Text = "ab\ncd";
		box.Select(0, 0);
		box.Key(Keys.Down);
		box.Key(Keys.Back);
		Assert.Equal("abcd", box.Text);

		box.Text = "alpha\nbeta\ngamma";
		box.Select(3, 6);
		Assert.Equal("ha\nbet", box.SelectedText);
		box.Key(Keys.Delete);
		Assert.Equal("alpa\ngamma", box.Text);

		box.Text = "Z\nQa\ncd";
		box.Select(2, 0);
		box.Key(Keys.Delete);
		Assert.Equal("Z\na\ncd", box.Text);
		box.Text = "Z\nab\n\nc";
		box.Select(2, 2);
		box.Type("Q");
		Assert.Equal("Z\nQ\n\nc", box.Text);

		box.Text = "eozgplmbk udhefm\nekgmyepv dljtjm ogxnpgzoeb ykwdlimlb fynumg qsscv guqdjhvqoz yd unzygtgu m ukrspnfaho";
		box.Select(89, 6);
		box.Type("x");
		Assert.EndsWith(" yd unzygtguxspnfaho", box.Text);
		box.Text = "izklmxmfbs ioz l ywwr joltptsmy rxkqq\nspsjt h rwkkn gvbiz oguf m b efqz pb lkgtonm\nacjkwjobli pltudi";
		box.Select(77, 8);
		box.Key(Keys.Delete);
		box.Type("Z");
		Assert.EndsWith(" pb lkZjkwjobli pltudi", box.Text);

		box.Text = "w sn uzgb lijgqfl gti ujuc t txyxex pasgcplgzqlp";
		box.Select(47, 0);
		box.Key(Keys.Delete);
		box.Type("Z");
		Assert.Equal("w sn uzgb lijgqfl gti ujuc t txyxex pasgcplgzqlZ", box.Text);
		box.Text = "zs fz thedldlnm i rrrpf wso xvpbs lokvk jruhqeei wqyhfdempk fqd h leaakh zqmempnlpd";
		box.Select(box.Text.Length, 0);
		for (int i = 0; i < 7; i++)
			box.Key(Keys.Back);
		box.Type("Z");
		Assert.EndsWith(" leaakh zqmZ", box.Text);
	}

	[Fact]
	public void ShiftExtendsTheSelectionBothWays()
	{
		box.Text = "abc def\nghi jkl";
		box.Select(4, 0);
		box.Key(Keys.Shift | Keys.Left);
		box.Key(Keys.Shift | Keys.Left);
		Assert.Equal("c ", box.SelectedText);
		box.Key(Keys.Shift | Keys.Right);
		box.Key(Keys.Shift | Keys.Right);
		box.Key(Keys.Shift | Keys.Right);
		Assert.Equal("d", box.SelectedText);
		box.Key(Keys.Shift | Keys.End);
		Assert.Equal("def", box.SelectedText);
		box.Key(Keys.Shift | Keys.Down);
		Assert.Equal("def\nghi jkl", box.SelectedText);
		box.Key(Keys.Shift | Keys.Up);
		box.Key(Keys.Shift | Keys.Home);
		Assert.Equal("abc ", box.SelectedText);

		box.Select(12, 0);
		for (int i = 0; i < 4; i++)
			box.Key(Keys.Shift | Keys.Right);
		Assert.Equal("jkl", box.SelectedText);
		box.Select(3, 0);
		for (int i = 0; i < 4; i++)
			box.Key(Keys.Shift | Keys.Left);
		Assert.Equal("abc", box.SelectedText);
	}

	[Fact]
	public void ScrollingSpringsBackAtBothEnds()
	{
		box.Text = TestBox.Rows(30);
		box.Select(0, 0);
		int top = box.TextTop();
		box.Down(100, 20);
		for (int y = 30; y <= 170; y += 10)
			box.Move(100, y);
		int pulled = box.TextTop();
		Assert.InRange(pulled, top + 20, top + (box.Height - 20) / 3);
		System.Threading.Thread.Sleep(400);
		box.Up(100, 170);
		Assert.Equal(top, box.TextTop());

		box.Select(box.Text.Length, 0);
		int last = box.TopRow();
		box.Drag(100, 170, 20);
		Assert.Equal(last, box.TopRow());
	}

	[Fact]
	public void GradientRunsThroughItsMiddleColour()
	{
		box.OpacityPercent = 100;
		box.GradientBackground.Color1 = Color.Blue;
		box.GradientBackground.Color3 = Color.Red;
		using (Bitmap bitmap = box.Render())
		{
			Color top = bitmap.GetPixel(150, 3), middle = bitmap.GetPixel(150, 90);
			Assert.True(top.B > 200 && top.R < 60, "an empty start colour is the back colour");
			Assert.True(middle.R > 200 && middle.B < 60, "the middle colour");
		}
	}
}
