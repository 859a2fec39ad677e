/*
 * Holds wrapped text as a list of TextRun pieces, tracks the selection and caret over it, and
 * draws a proportional scroll thumb. LineCollection keeps two summaries current after every change
 * through CollectionBase's completion hooks: a running total of run widths and a cached
 * concatenated string. It turns a flat character index into a row and column and inserts
 * characters, splitting runs at spaces and newlines. TextSelection keeps a start and end
 * TextPosition with start never after end, moves a CursorController, and notifies an
 * ISelectionListener when the caret moves. ScrollThumb clamps a scroll value into a
 * minimum–maximum range, raises a value-changed event, and paints a rounded thumb sized by page
 * size over range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using EvreRex.Common.Drawing;
using System.Drawing.Drawing2D;

internal sealed class LineCollection : CollectionBase
{
    // Constructors
    public LineCollection() { _Width = 0; _TextBuffer = String.Empty; }

    /// <summary>
    /// Sum of GetSize().Width over every run, adjusted incrementally by the insert, remove, set and
    /// clear hooks rather than recomputed.
    /// </summary>
    private float _Width;

    /// <summary>
    /// Concatenation of all run texts, rebuilt by ToString after each change; GetPosition and the
    /// selection code measure lengths against it.
    /// </summary>
    private string _TextBuffer;

    public float GetTotalWidth()
    {
        return _Width;
    }

    public TextRun GetLine(int index)
    {
        return (TextRun)this.List[index];
    }

    public void SetLine(int index, TextRun value)
    {
        this.List[index] = value;
    }
    public string GetCachedText()
    {
        return _TextBuffer;
    }
    public bool HasTrailingBreak()
    {
        if (this.Count == 0)
            return false;
        else
        {
            // Only the last run decides whether the text ends in a break.
            return this.GetLine(this.Count - 1).HasNewline();
        }
    }
    //------Method for self defined---------------------
    public int AddLine(TextRun value)
    {
        return this.List.Add(value);
    }
    public int IndexOfLine(TextRun value)
    {
        return List.IndexOf(value);

    }
    public void InsertLine(int index, TextRun value)
    {
        List.Insert(index, value);
    }
    public void RemoveLine(TextRun value)
    {
        List.Remove(value);
    }
    public bool ContainsLine(TextRun value)
    {
        return List.Contains(value);
    }

    //---------Method overrides.-----------------------------
    protected override void OnClearComplete()
    {
        base.OnClearComplete();
        _Width = 0;
        // After a clear there are no runs, so ToString yields an empty string here.
        _TextBuffer = ToString();

    }
    // after insert
    protected override void OnInsertComplete(int index, object value)
    {
        base.OnInsertComplete(index, value);
        // OnValidate has already required the exact type TextRun, so this cast yields the inserted
        // run.
        TextRun aLine = value as TextRun;

        // Runs through both AddLine and InsertLine, since CollectionBase routes every insertion
        // through this hook.
        _Width = _Width + aLine.GetSize().Width;
        _TextBuffer = ToString();
    }
    // after remove.
    protected override void OnRemoveComplete(int index, object value)
    {
        base.OnRemoveComplete(index, value);
        TextRun aLine = value as TextRun;

        _Width = _Width - aLine.GetSize().Width;
        _TextBuffer = ToString();
    }
    // after set.
    protected override void OnSetComplete(int index, object oldValue, object newValue)
    {
        base.OnSetComplete(index, oldValue, newValue);
        TextRun o = oldValue as TextRun;
        TextRun n = newValue as TextRun;


        // Replacing a run swaps its width out of the total and the new run's width in.
        _Width = _Width - o.GetSize().Width;
        _Width = _Width + n.GetSize().Width;
        _TextBuffer = ToString();
    }
    // before validate.
    protected override void OnValidate(object value)
    {
        // Compares exact types, so a type derived from TextRun is rejected as well.
        if (value.GetType() != typeof(TextRun))
            throw new ArgumentException("value must be of type bl", "value");
    }
    public override string ToString()
    {
        if (Count == 0)
            return string.Empty;
        else
        {
            string aStr;

            aStr = GetLine(0).GetText();

            for (int index = 1; index < Count; index++)
            {
                aStr = aStr + GetLine(index).GetText();
            }
            return aStr;

        }
    }

    /// <summary>
    /// Walks runs, subtracting each length until the index falls inside one. Example: runs "ab "
    /// and "cd" give cached text "ab cd"; index 4 passes row 0 (4−3=1), then 1&lt;2 stops at row 1,
    /// giving (1,1). An index at or past the cached length maps to the end of the last run, e.g.
    /// (1,2). With no runs the loop is skipped and the result is (0, index).
    /// </summary>
    public TextPosition GetPosition(int index)
    {
        int aInt = index;

        if ((index >= this.GetCachedText().Length) && (this.Count > 0))
            return new TextPosition(Count - 1, this.GetLine(this.Count - 1).GetText().Length);

        int i = 0;
        for (; i < this.Count; i++)
        {//find row first
            if (aInt < this.GetLine(i).GetText().Length)
            {
                break;
            }
            aInt = aInt - this.GetLine(i).GetText().Length;
        }
        return new TextPosition(i, aInt);
    }
    /// <summary>
    /// Reads the current run before branching, so at least one run must exist. A space or newline
    /// ends a run; any other character is spliced into its run in place.
    /// </summary>
    internal void InsertChar(char chr, int index, Graphics aGraphics, Font aDrawFont)
    {
        TextPosition pos = GetPosition(index);

        string str = GetLine(pos.GetRow()).GetText();
        if (chr == ' ' || chr == '\n')
        {
            // At column 0 the character becomes its own one-character run placed before the
            // current row.
            if (pos.GetColumn() == 0)
            {
                InsertLine(pos.GetRow(), new TextRun(aGraphics, aDrawFont, chr.ToString()));
            }
            else
            {
                // The run is cut after the column and the character is appended to the first part.
                // Example: "hello" at column 2 with a space becomes "he " and "llo". At the very
                // end of the text the column equals the run length, so the remainder is an empty
                // run.
                SetLine(pos.GetRow(), new TextRun(aGraphics, aDrawFont, str.Substring(0, pos.GetColumn()) + chr));
                pos.SetRow(pos.GetRow() + 1);
                str = str.Substring(pos.GetColumn());
                // The remainder goes after the current row; when that row was the last, it is
                // appended instead of inserted.
                if (pos.GetRow() > Count - 1)
                {
                    AddLine(new TextRun(aGraphics, aDrawFont, str));
                }
                else
                {
                    InsertLine(pos.GetRow(), new TextRun(aGraphics, aDrawFont, str));
                }
            }
        }
        else
        {
            str = str.Substring(0, pos.GetColumn()) + chr + str.Substring(pos.GetColumn());
            SetLine(pos.GetRow(), new TextRun(aGraphics, aDrawFont, str));
        }
    }

}//public class LineCollection : CollectionBase

/// <summary>
/// Keeps selStart no later than selEnd, compared through TextPosition's ordering operators. Each
/// Extend method first moves the caret, then decides which end to move by where the caret was: at
/// the start side the start follows it, otherwise the end does. When the moving end crosses the
/// other one, the selection flips around its former anchor.
/// </summary>
internal sealed class TextSelection
{
    private CursorController cursor;
    private TextPosition selStart;
    private TextPosition selEnd;

    private ISelectionListener listener;

    public TextSelection(ISelectionListener listener, CursorController cursor, TextPosition selStart, TextPosition selEnd)
    {
        this.listener = listener;
        this.cursor = cursor;
        this.selStart = selStart;
        this.selEnd = selEnd;
    }

    public TextPosition GetSelectionStart()
    {
        return this.selStart;
    }

    public void SetSelectionStart(TextPosition value)
    {
        // Setting an equal value does nothing and raises no notification.
        if (value != this.selStart)
        {
            this.selStart = value;
            // If the new start lands after the end, the two are swapped so the ordering holds.
            if (this.selEnd < this.selStart)
            {
                TextPosition tmp = this.selEnd;
                this.selEnd = this.selStart;
                this.selStart = tmp;
            }
            this.listener.OnSelectionChanged();
        }
    }

    public TextPosition GetSelectionEnd()
    {
        return this.selEnd;
    }

    public void SetSelectionEnd(TextPosition value)
    {
        if (value != this.selEnd)
        {
            this.selEnd = value;
            if (this.selEnd < this.selStart)
            {
                TextPosition tmp = this.selEnd;
                this.selEnd = this.selStart;
                this.selStart = tmp;
            }
            this.listener.OnSelectionChanged();
        }
    }

    public CursorController GetCaret()
    {
        return this.cursor;
    }

    /// <summary>
    /// When the caret is at or after selEnd, it is dragging the end. Moving up either shrinks the
    /// end, or crosses selStart. In that case the old start becomes the end and the caret becomes
    /// the new start.
    /// </summary>
    public void ExtendBackward()
    {
        TextPosition old = this.cursor.GetPosition();
        // Compares against the caret position read before moving.
        if (this.selEnd <= this.cursor.GetPosition())
        {
            this.cursor.MoveUp();
            if (this.cursor.GetPosition() > this.selStart)
            {
                this.selEnd = this.cursor.GetPosition();
                return;
            }
            this.selEnd = this.selStart;
        }
        else
        {
            this.cursor.MoveUp();
        }
        this.selStart = this.cursor.GetPosition();
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    /// <summary>
    /// Mirror of ExtendBackward: a caret before selEnd drags the start down. Once it reaches or
    /// passes selEnd, the old end becomes the anchor and the caret becomes the new end.
    /// </summary>
    public void ExtendForward()
    {
        TextPosition old = this.cursor.GetPosition();
        if (this.selEnd > this.cursor.GetPosition())
        {
            this.cursor.MoveDown();
            if (this.cursor.GetPosition() < this.selEnd)
            {
                this.selStart = this.cursor.GetPosition();
                return;
            }
            this.selStart = this.selEnd;
        }
        else
        {
            this.cursor.MoveDown();
        }
        this.selEnd = this.cursor.GetPosition();
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    public void ExtendRight()
    {
        TextPosition old = this.cursor.GetPosition();

        this.cursor.MoveRight();
        // The end follows the caret if the caret passes it or was sitting on it. Otherwise the
        // caret was at the start, and moving right shrinks the selection from the left.
        if (this.cursor.GetPosition() > this.selEnd || old == this.selEnd)
        {
            this.selEnd = this.cursor.GetPosition();
        }
        else
        {
            this.selStart = this.cursor.GetPosition();
        }
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    public void ExtendLeft()
    {
        TextPosition old = this.cursor.GetPosition();

        this.cursor.MoveLeft();
        // Mirror of ExtendRight: the start follows the caret when it passes the start or began on
        // it; otherwise the end shrinks leftward.
        if (this.cursor.GetPosition() < this.selStart || old == this.selStart)
        {
            this.selStart = this.cursor.GetPosition();
        }
        else
        {
            this.selEnd = this.cursor.GetPosition();
        }
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    public void ExtendToLineStart()
    {
        TextPosition old = this.cursor.GetPosition();
        // A caret at or before the start drags the start to the line start.
        if (this.cursor.GetPosition() <= this.selStart)
        {
            this.cursor.MoveLineStart();
            this.selStart = this.cursor.GetPosition();
        }
        else
        {
            this.cursor.MoveLineStart();
            // A caret on the end side whose line start lies before selStart crosses the anchor.
            // The old start becomes the end.
            if (this.selStart > this.cursor.GetPosition())
            {
                this.selEnd = this.selStart;
                this.selStart = this.cursor.GetPosition();
            }
            else
            {
                this.selEnd = this.cursor.GetPosition();
            }
        }
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    public void ExtendToLineEnd()
    {
        TextPosition old = this.cursor.GetPosition();
        // A caret after the start is dragging the end, which simply jumps to the line end.
        if (this.cursor.GetPosition() > this.selStart)
        {
            this.cursor.MoveLineEnd();
            this.selEnd = this.cursor.GetPosition();
        }
        else
        {
            this.cursor.MoveLineEnd();
            // A caret on the start side that jumps past selEnd flips the selection: the old end
            // becomes the start.
            if (this.selEnd < this.cursor.GetPosition())
            {
                this.selStart = this.selEnd;
                this.selEnd = this.cursor.GetPosition();
            }
            else
            {
                this.selStart = this.cursor.GetPosition();
            }
        }
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    /// <summary>
    /// Same decision as ExtendToLineStart, but the caret moves up by step lines.
    /// </summary>
    public void ExtendUpBy(int step)
    {
        TextPosition old = this.cursor.GetPosition();
        if (this.cursor.GetPosition() <= this.selStart)
        {
            this.cursor.MoveUpLines(step);
            this.selStart = this.cursor.GetPosition();
        }
        else
        {
            this.cursor.MoveUpLines(step);
            if (this.selStart > this.cursor.GetPosition())
            {
                this.selEnd = this.selStart;
                this.selStart = this.cursor.GetPosition();
            }
            else
            {
                this.selEnd = this.cursor.GetPosition();
            }
        }
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    /// <summary>
    /// Same decision as ExtendToLineEnd, but the caret moves down by step lines.
    /// </summary>
    public void ExtendDownBy(int step)
    {
        TextPosition old = this.cursor.GetPosition();
        if (this.cursor.GetPosition() > this.selStart)
        {
            this.cursor.MoveDownLines(step);
            this.selEnd = this.cursor.GetPosition();
        }
        else
        {
            this.cursor.MoveDownLines(step);
            if (this.selEnd < this.cursor.GetPosition())
            {
                this.selStart = this.selEnd;
                this.selEnd = this.cursor.GetPosition();
            }
            else
            {
                this.selStart = this.cursor.GetPosition();
            }
        }
        if (old != this.cursor.GetPosition())
            this.listener.OnSelectionChanged();
    }

    /// <summary>
    /// Writes the fields directly, so no ordering swap and no listener call happen. The document
    /// needs at least one line, or the row clamps to −1.
    /// </summary>
    public void SelectWithLength(WrappedDocument document, TextPosition caretPosition, int length)
    {

        TextPosition tmpPosition = new TextPosition(caretPosition.GetRow(), caretPosition.GetColumn());
        // Clamps the caret position to the last line and to that line's length before it becomes
        // the start.
        if (tmpPosition.GetRow() > document.GetLines().Count - 1)
        {
            tmpPosition.SetRow(document.GetLines().Count - 1);
        }
        if (tmpPosition.GetColumn() > document.GetLines()[tmpPosition.GetRow()].GetCachedText().Length)
        {
            tmpPosition.SetColumn(document.GetLines()[tmpPosition.GetRow()].GetCachedText().Length);
        }

        this.selStart = tmpPosition;

        TextPosition tmpPosition2 = new TextPosition(tmpPosition.GetRow(), tmpPosition.GetColumn());
        // Walks forward, consuming the rest of each line from the length until the remainder fits.
        // The loop counter only bounds the walk at the last line. Example: lines "abc" and "de",
        // start (0,1), length 4: 1+4>3, so length becomes 4−2=2 at (1,0); 0+2≤2 gives end (1,2).
        for (int i = tmpPosition2.GetRow(); i < document.GetLines().Count - 1; i++)
        {
            if (tmpPosition2.GetColumn() + length <= document.GetLines()[tmpPosition2.GetRow()].GetCachedText().Length)
            {
                break;
            }
            length -= document.GetLines()[tmpPosition2.GetRow()].GetCachedText().Length - tmpPosition2.GetColumn();
            tmpPosition2.SetRow(tmpPosition2.GetRow() + 1);
            tmpPosition2.SetColumn(0);
        }
        // On the last line, any length beyond its end is cut off at the line length.
        if (tmpPosition2.GetColumn() + length > document.GetLines()[tmpPosition2.GetRow()].GetCachedText().Length)
        {
            tmpPosition2.SetColumn(document.GetLines()[tmpPosition2.GetRow()].GetCachedText().Length);
        }
        else
        {
            tmpPosition2.SetColumn(tmpPosition2.GetColumn() + length);
        }
        this.selEnd = tmpPosition2;
    }

    /// <summary>
    /// Goes through the public setters, so each clamp may swap the ends and notify the listener.
    /// The caret finally moves to the resulting start.
    /// </summary>
    public void ClampSelection(WrappedDocument document)
    {
        int row, col;

        row = GetSelectionStart().GetRow(); col = GetSelectionStart().GetColumn();
        if (GetSelectionStart().GetRow() >= document.GetLines().Count)
        {
            row = document.GetLines().Count - 1;
        }
        // The >= test also fires when the column equals the length, which leaves it unchanged.
        if (GetSelectionStart().GetColumn() >= document.GetLines()[row].GetCachedText().Length)
        {
            col = document.GetLines()[row].GetCachedText().Length;
        }
        SetSelectionStart(new TextPosition(row, col));

        row = GetSelectionEnd().GetRow(); col = GetSelectionEnd().GetColumn();
        if (GetSelectionEnd().GetRow() >= document.GetLines().Count)
        {
            row = document.GetLines().Count - 1;
        }
        if (GetSelectionEnd().GetColumn() >= document.GetLines()[row].GetCachedText().Length)
        {
            col = document.GetLines()[row].GetCachedText().Length;
        }
        SetSelectionEnd(new TextPosition(row, col));

        GetCaret().SetPosition(GetSelectionStart());
    }
}

/// <summary>
/// Only stores range, position and geometry; painting happens in Draw, which computes the thumb
/// rectangle each time from the current values.
/// </summary>
internal sealed class ScrollThumb : IEditorView
{
    private int _ScrollOffset;
    private int _Radius;
    private Color _BackColor;
    private Point _Location;
    private Size _Extent;
    private bool _Visible;
    private int _PageSize;
    private int _Maximum;
    private int _Minimum;
    private int _SelectionLength;

    private DrawingHelper Drawing;

    private EventHandler _ValueChanged;

    public Color ShadowColor = Color.DarkGray;

    public ScrollThumb()
    {
        Drawing = new DrawingHelper();
    }

    /// <summary>
    /// Invokes handlers registered through AddValueChanged, passing this thumb as sender.
    /// </summary>
    protected void OnValueChanged(EventArgs e)
    {
        if (_ValueChanged != null)
        {
            _ValueChanged(this, e);
        }
    }

    public Point GetLocation()
    {
        return _Location;
    }

    public void SetLocation(Point value)
    {
        _Location = value;
    }

    public Size GetExtent()
    {
        return _Extent;
    }

    public void SetExtent(Size value)
    {
        _Extent = value;
    }

    public bool GetVisible()
    {
        return _Visible;
    }

    public void SetVisible(bool value)
    {
        _Visible = value;
    }

    public int GetPageSize()
    {
        return _PageSize;
    }

    public void SetPageSize(int value)
    {
        _PageSize = value;
    }

    public int GetMaximum()
    {
        return _Maximum;
    }

    public void SetMaximum(int value)
    {
        _Maximum = value;
        // Maximum is raised to the page size if smaller. This reads the current page size, so set
        // the page size before the maximum.
        if (_Maximum < GetPageSize())
        {
            _Maximum = GetPageSize();
        }
    }

    public int GetMinimum()
    {
        return _Minimum;
    }

    public void SetMinimum(int value)
    {
        _Minimum = value;
    }

    public int GetSelectionLength()
    {
        return _SelectionLength;
    }

    public void SetSelectionLength(int value)
    {
        _SelectionLength = value;
    }

    public int GetScrollPosition()
    {
        return _ScrollOffset;
    }

    /// <summary>
    /// Clamps the value into [Minimum, Maximum]. The event fires only if the stored position
    /// actually changes. A request that clamps back to the current position raises nothing.
    /// </summary>
    public void SetScrollPosition(int value)
    {
        if (value != _ScrollOffset)
        {
            int old = _ScrollOffset;
            if (value < GetMinimum())
            {
                _ScrollOffset = GetMinimum();
            }
            else if (value > GetMaximum())
            {
                _ScrollOffset = GetMaximum();
            }
            else
            {
                _ScrollOffset = value;
            }
            if (old != _ScrollOffset)
            {
                OnValueChanged(EventArgs.Empty);
            }
        }
    }

    public void AddValueChanged(EventHandler value)
    {
        _ValueChanged += value;
    }

    public void RemoveValueChanged(EventHandler value)
    {
        _ValueChanged -= value;
    }

    public void Draw(Graphics g)
    {
        if (GetVisible())
        {
            // Nothing is painted while invisible; the rectangle is recalculated on every draw.
            Rectangle aThumbRect = _CalcThumbRect();
            InkColor aInkColor = new InkColor(GetBackColor(), Color.Empty, Color.Empty, GetBackColor());
            float aBorderWidth = 1.0f;

            Drawing.SetSmoothingMode(EvreRex.Common.Drawing.SmoothingMode.AntiAlias);
            Drawing.FillRoundedRect(g, aThumbRect, GetRadius(), aInkColor, GetBackColor(), aBorderWidth, GradientFillDirection.Horizontal);
        }
    }

    /// <summary>
    /// The finalizer disposes the DrawingHelper created in the constructor and drops the reference.
    /// </summary>
    ~ScrollThumb()
    {
        if (Drawing != null)
        {
            Drawing.Dispose();
            Drawing = null;
        }
    }

    /// <summary>
    /// Returns the thumb rectangle in the same coordinates as Location. Height is the extent height
    /// scaled by pageSize/range; it is capped at the extent height and kept at least as tall as the
    /// thumb is wide.
    /// </summary>
    private Rectangle _CalcThumbRect()
    {
        int thumbHeight, thumbWidth, controlHeight;
        float pageSize, range;
        int thumbTop;
        float offset;

        // Calc thumb height
        thumbWidth = GetExtent().Width;
        controlHeight = GetExtent().Height;
        pageSize = GetPageSize();
        // range and pageSize are floats, so the ratios below use floating division instead of
        // integer truncation.
        range = GetMaximum() - GetMinimum();
        thumbHeight = (int)(GetExtent().Height * (pageSize / range));
        if (thumbHeight > controlHeight)
        {
            thumbHeight = controlHeight;
        }
        if (thumbHeight < thumbWidth)
        {
            thumbHeight = thumbWidth;
        }

        // Calc thumb top
        offset = GetScrollPosition();
        // Top is the position's share of the range, kept so the thumb stays inside the extent.
        // Example: extent 10×200, page 50, range 0–200: height 200×0.25=50. Position 100 gives top
        // 100; position 200 gives 200, which is clamped to 200−50=150.
        thumbTop = (int)(GetExtent().Height * (offset / range));
        if (thumbTop > GetExtent().Height - thumbHeight)
        {
            thumbTop = GetExtent().Height - thumbHeight;
        }
        if (thumbTop < 0)
        {
            thumbTop = 0;
        }

        return
            (new Rectangle(
                GetLocation().X,
                GetLocation().Y + thumbTop,
                GetExtent().Width,
                thumbHeight
            ));
    }

    public Color GetBackColor()
    {
        return _BackColor;
    }

    public void SetBackColor(Color value)
    {
        _BackColor = value;
    }

    public int GetRadius()
    {
        return _Radius;
    }

    public void SetRadius(int value)
    {
        _Radius = value;
    }
}
