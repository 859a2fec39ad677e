/*
 * Maps caret positions to on-screen handle rectangles and moves a selection's caret while the
 * mouse drags one of those handles. TryHitHandle finds which selection end's handle contains the
 * point, stores that rectangle and puts the caret on that end. DragHandle and UpdateScroll then
 * step the caret through the TextSelection, re-measuring the handle after each step. Every
 * rectangle comes from GetHandleRect, which uses the line height, scroll offset and bounds set
 * beforehand.
 */
using System;
using System.Drawing;
using System.Linq;

internal sealed class CaretHandles
{
    private int _lineHeight;
    /// <summary>
    /// Handle from the last hit or step; DragHandle measures the mouse against it, so TryHitHandle
    /// must run first.
    /// </summary>
    private Rectangle _handleRect;
    private Rectangle _bounds;
    private int _scrollOffset;

    public CaretHandles()
    {
        
    }

    public void SetScrollOffset(int o)
    {
        this._scrollOffset = o;
    }

    public Rectangle GetBounds()
    {
        return this._bounds;
    }
    public void SetBounds(Rectangle r)
    {
        this._bounds = r;
    }

    /// <summary>
    /// The start handle is tested before the end handle, so where the two overlap the start wins.
    /// </summary>
    public bool TryHitHandle(TextSelection te, WrappedDocument blob, Point p)
    {
        Rectangle start = GetHandleRect(blob, te.GetSelectionStart());
        if (start.Contains(p))
        {
            this._handleRect = start;
            te.GetCaret().SetPosition(te.GetSelectionStart());
            return true;
        }
        start = GetHandleRect(blob, te.GetSelectionEnd());
        if (start.Contains(p))
        {
            this._handleRect = start;
            te.GetCaret().SetPosition(te.GetSelectionEnd());
            return true;
        }
        return false;
    }

    public void DragHandle(TextSelection te, WrappedDocument blob, Point p)
    {
        //Change positions as the mouse gets too close
        if (p.X <= this._handleRect.Left + this._handleRect.Width / 2
            || p.X < this.GetBounds().Left + 5)
        {
            // The handle is re-measured after every step so the condition sees the new caret. The
            // loop steps while the point is left of the handle's middle or within 5 pixels of the
            // bounds' left edge, and it stops at index 0.
            while ((p.X <= this._handleRect.Left + this._handleRect.Width / 2
                || p.X < this.GetBounds().Left + 5)
                && te.GetCaret().GetPosition().Index > 0)
            {
                te.ExtendLeft();
                this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
            }
        }
        if (p.Y <= this._handleRect.Top)
        {
            while (p.Y <= this._handleRect.Top
                && te.GetCaret().GetPosition().Line != 0)
            {
                te.ExtendBackward();
                this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
            }
        }
        if (p.X >= this._handleRect.Right - this._handleRect.Width/2)
        {
            while (p.X >= this._handleRect.Right - this._handleRect.Width / 2 &&
                te.GetCaret().GetPosition().Index < blob.GetLines()[te.GetCaret().GetPosition().Line].GetCachedText().Length
                )
            {
                //Skip!
                if (blob.GetLines()[te.GetCaret().GetPosition().Line].GetCachedText().Length - 2 == te.GetCaret().GetPosition().Index &&
                    blob.GetLines()[te.GetCaret().GetPosition().Line].HasTrailingBreak())
                {
                    // Two characters from the end of a line with a trailing break (index 2 in a
                    // four-character line), or one from the end of any line, the selection jumps
                    // to the line end in one call and stepping stops.
                    te.ExtendToLineEnd();
                    break;
                }
                if (te.GetCaret().GetPosition().Index == 
                    blob.GetLines()[te.GetCaret().GetPosition().Line].GetCachedText().Length - 1)
                {
                    te.ExtendToLineEnd();
                    break;
                }

                te.ExtendRight();
                this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
            }
        }
        if (p.Y >= this._handleRect.Bottom - this._handleRect.Height / 3)
        {
            // The lower threshold is a third of the handle above its bottom. With a 20 pixel line
            // the handle is 50 high, so stepping starts within 16 pixels of its bottom and stops
            // at the last line.
            while (p.Y >= this._handleRect.Bottom - this._handleRect.Height / 3
                && te.GetCaret().GetPosition().Line < blob.GetLines().Count - 1)
            {
                te.ExtendForward();
                this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
            }
        }
    }

    /// <summary>
    /// Sets the scroll offset and follows the caret when the point leaves the handle
    /// </summary>
    /// <param name="te"></param>
    /// <param name="blob"></param>
    /// <param name="offset"></param>
    /// <param name="p"></param>
    public void UpdateScroll(TextSelection te, WrappedDocument blob, int offset, Point p)
    {
        // The offset is stored first because GetHandleRect subtracts it. Each direction moves at
        // most one line per call.
        SetScrollOffset(offset);
        this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
        if (p.Y <= this._handleRect.Top)
        {
            te.ExtendBackward();
            this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
        }
        if (p.Y >= this._handleRect.Bottom)
        {
            te.ExtendForward();
            this._handleRect = GetHandleRect(blob, te.GetCaret().GetPosition());
        }
    }

    public void SetLineHeight(int i)
    {
        this._lineHeight = i;
    }
    /// <summary>
    /// Returns the current line height inside the editor
    /// </summary>
    /// <returns></returns>
    public int GetLineHeight()
    {
        return this._lineHeight;
    }

    /// <summary>
    /// Returns the location of the mouse position
    /// </summary>
    /// <param name="blob"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public Rectangle GetHandleRect(WrappedDocument blob, TextPosition t)
    {
        Rectangle r = new Rectangle(
            0, 0, 2 * this._lineHeight, (int) (2.5f * this._lineHeight));

        r.Y = (t.Line) * this._lineHeight - 
            this._scrollOffset - 
            this._lineHeight / 2 + 
            this.GetBounds().Y;

        r.X = blob.MeasureOffsetX(t) - r.Width / 2 + this.GetBounds().X;
        return r;
    }
}
