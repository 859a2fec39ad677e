using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using EvreRex.RoundTextBoxMultiline;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The control as a program hosts it: on a shown Form, with its keyboard and mouse handlers
/// invoked with real event arguments.
/// </summary>
class TestBox : RoundTextBoxMultiline
{
	public readonly Form Form = new Form();

	public TestBox()
	{
		Form.BackColor = Color.Blue;
		Form.ClientSize = new Size(320, 200);
		Size = new Size(300, 180);
		Form.Controls.Add(this);
		Form.Show();
		Pump(50);
	}

	public static void Pump(int milliseconds)
	{
		int end = Environment.TickCount + milliseconds;
		do
		{
			Application.DoEvents();
			Thread.Sleep(5);
		} while (Environment.TickCount < end);
	}

	public void Key(Keys key)
	{
		OnKeyDown(new KeyEventArgs(key));
		OnKeyUp(new KeyEventArgs(key));
	}

	public void Type(string text)
	{
		foreach (char c in text)
		{
			if (c == '\r')
				OnKeyDown(new KeyEventArgs(Keys.Enter));
			OnKeyPress(new KeyPressEventArgs(c));
		}
	}

	public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
	public new void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
	public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }

	public new void Click(int x, int y)
	{
		Down(x, y);
		Up(x, y);
	}

	public new void DoubleClick(int x, int y)
	{
		Click(x, y);
		OnDoubleClick(EventArgs.Empty);
	}

	/// <summary>
	/// Drags from one point to another in steps, then waits before the release, so nothing flings.
	/// </summary>
	public void Drag(int x, int fromY, int toY)
	{
		Down(x, fromY);
		for (int i = 1; i <= 10; i++)
			Move(x, fromY + (toY - fromY) * i / 10);
		Thread.Sleep(400);
		Up(x, toY);
	}

	/// <summary>
	/// What the designer does to restore the defaults; true when all were restored.
	/// </summary>
	public bool ResetToDefaults()
	{
		ResetRadius();
		ResetMargins();
		ResetGradientBackground();
		ResetFont();
		ResetRowHeightScale();
		return !(ShouldSerializeRadius() || ShouldSerializeMargins() || ShouldSerializeFont() || ShouldSerializeRowHeightScale());
	}

	public int RowHeight
	{
		get
		{
			using (Graphics g = CreateGraphics())
				return (int)(g.MeasureString("Ag", Font).Height * RowHeightScale);
		}
	}

	/// <summary>
	/// The row at the top of the view, found as a host finds it: by clicking there.
	/// </summary>
	public int TopRow()
	{
		Click(Margins.Left + 2, Margins.Top + 2);
		return Text.Substring(0, SelectionStart).Split('\n').Length - 1;
	}

	public Bitmap Render()
	{
		Pump(20);
		Bitmap bitmap = new Bitmap(Width, Height);
		DrawToBitmap(bitmap, new Rectangle(0, 0, Width, Height));
		return bitmap;
	}

	/// <summary>
	/// The first row of pixels inside the margins that holds a dark pixel: the top of the text.
	/// </summary>
	public int TextTop()
	{
		using (Bitmap bitmap = Render())
		{
			for (int y = 0; y < Height; y++)
				for (int x = Margins.Left; x < Width - Margins.Right - 10; x++)
					if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f)
						return y;
		}
		return -1;
	}

	/// <summary>
	/// The first column inside the box, past the border, that holds a dark pixel: the left of the text.
	/// </summary>
	public int TextLeft()
	{
		using (Bitmap bitmap = Render())
		{
			for (int x = 3; x < Width - 20; x++)
				for (int y = 3; y < Height - 3; y++)
					if (bitmap.GetPixel(x, y).GetBrightness() < 0.3f)
						return x;
		}
		return -1;
	}

	/// <summary>
	/// The top of the scroll thumb.
	/// </summary>
	public int ThumbTop()
	{
		using (Bitmap bitmap = Render())
		{
			for (int y = 0; y < Height; y++)
				if (bitmap.GetPixel(Width - 3 - ScrollBarWidth / 2, y).ToArgb() == ScrollBarColor.ToArgb())
					return y;
		}
		return -1;
	}

	/// <summary>
	/// The number of pixels of that colour.
	/// </summary>
	public int Count(Color color)
	{
		int count = 0;
		using (Bitmap bitmap = Render())
		{
			for (int x = 0; x < Width; x++)
				for (int y = 0; y < Height; y++)
					if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
						count++;
		}
		return count;
	}

	public static string Rows(int count)
	{
		string text = "";
		for (int i = 0; i < count; i++)
			text += (i == 0 ? "" : "\n") + "Row " + i.ToString("00");
		return text;
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing)
			Form.Dispose();
	}
}
