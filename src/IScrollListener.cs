/*
 * Receives horizontal and vertical scroll offsets and signals that scrolling or tuning has
 * finished, and supplies a SizeF scale factor.
 */
using System.Drawing;






interface IScrollListener
{
	void ScrollX(int offset);

	void ScrollY(int offset);

	void ScrollFinished(ScrollEndKind kind);

	void TuneFinished();

	SizeF ScaleFactor { get; }
}
