using System;
using System.Drawing;
using System.Windows.Forms;

using EvreRex.RoundTextBoxMultiline;

/// <summary>
/// A Form that hosts one RoundTextBoxMultiline, as a program that uses the control does.
/// </summary>
static class Program
{
	[STAThread]
	static void Main()
	{
		Form form = new Form();
		form.Text = "RoundTextBoxMultiline";
		form.ClientSize = new Size(320, 200);

		RoundTextBoxMultiline textBox = new RoundTextBoxMultiline();
		textBox.Location = new Point(10, 10);
		textBox.Size = new Size(300, 180);
		textBox.Text = "Hello world, this is a long line of text that should wrap around inside the rounded box.\r\n" +
			"Drag to scroll, double-click a word to select it.\r\nPress Enter to print the text.";
		textBox.EnterPressed += delegate { Console.WriteLine(textBox.Text); };
		form.Controls.Add(textBox);

		Application.Run(form);
	}
}
