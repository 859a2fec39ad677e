/*
 * Provides the measured text pieces and the caret logic for the wrapped-text editor. TextRun
 * stores a piece of text with its measured size and a flag for a trailing '\n'. It also carries a
 * soft-wrap flag, which WrappedDocument sets when it breaks a long word and reads when it rejoins
 * pieces. CursorController keeps a caret position within a WrappedDocument and moves it by
 * character, by line or by several lines, stepping over '\r' characters. When it moves the caret
 * it recomputes the caret's pixel X and calls the listener's OnCursorChanged. Positions index the
 * document's current lines, so they are only meaningful against those lines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// A piece of text which is displayed/measured as one
/// </summary>
internal sealed class TextRun
{
    private SizeF _sizef;
    private string _text;
    private bool _eol, _softWrapped;
    /// <summary>
    /// MeasureTrailingSpaces makes a run such as "word " include its space width. The wrapping code
    /// needs this because it sums run widths against the wrap width, and GDI+ leaves trailing
    /// spaces out by default.
    /// </summary>
    private static readonly StringFormat _measureFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
    
    public TextRun(Graphics g, Font f, string text)
    {
        _text = text;
        // For an empty string the size stays zero and the run is not marked as ending a line. Only
        // a final '\n' sets that mark; a run ending in '\r' alone is not marked.
        if (text != string.Empty)
        {
            _sizef = Measure(g, f, text);
            this._eol = (text[text.Length - 1] == '\n');
        }
    }

    /// <summary>
    /// Measures the text with its trailing spaces, as the Compact Framework did
    /// </summary>
    public static SizeF Measure(Graphics g, Font f, string text)
    {
        return g.MeasureString(text, f, PointF.Empty, _measureFormat);
    }

    public bool HasNewline() { return _eol; }
    public bool IsSoftWrapped() { return _softWrapped; }
    public void SetSoftWrapped(bool value) { _softWrapped = value; }
    public string GetText() { return _text; }
    public SizeF GetSize() { return _sizef; }

    public override string ToString()
    {
        return "Text: " + _text +
            ", size: " + _sizef.Width.ToString() +
            ", " + _sizef.Height.ToString() +
            ", EOL " + _eol.ToString();

    }
}

/// <summary>
/// My own position object
/// </summary>
internal sealed class CursorController
{
    private WrappedDocument _textBlob;
    private TextPosition _pos;
    /// <summary>
    /// Pixel X kept so MoveUp and MoveDown can pick the character nearest it on the target line
    /// through GetPositionAtX. Each move resets it from the new position.
    /// </summary>
    private int _lastXPosition;
    //The listener notified when the cursor changes
    private ICursorListener _control;


    public CursorController(ICursorListener c, WrappedDocument b, TextPosition position)
    {
        this._control = c;
        this._textBlob = b;
        SetPosition(position);
    }


    public TextPosition GetPosition()
    {
        return this._pos;
    }
    public void SetPosition(TextPosition t)
    {
        // Clamping happens before the comparison. A request that clamps to the current position
        // therefore neither remeasures nor notifies.
        TextPosition newPos = EnforcePositions(t);
        if (this._pos != newPos)
        {
            this._pos = newPos;
            this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
            this._control.OnCursorChanged();
        }
    }
    public int GetCaretX()
    {
        return this._lastXPosition;
    }

    public TextPosition MoveUp()
    {
        if (_pos.Line > 0)
        {
            this._pos.Line = this._pos.Line - 1;
            // After GetPositionAtX picks the index nearest the remembered X, the loop backs off
            // any '\r' before it, so the caret does not land just after a '\r'.
            this._pos.Index = this._textBlob.GetPositionAtX(this.GetCaretX(), this._pos.Line);
            while (this._pos.Index > 0 
                && this._textBlob.GetLines()[this._pos.Line].GetCachedText()[this.GetPosition().Index - 1] == '\r')
            {
                this._pos.Index = this._pos.Index - 1;
            }
            this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
            this._control.OnCursorChanged();
        }
        return this._pos;
    }

    public TextPosition MoveDown()
    {
        if (_pos.Line < this._textBlob.GetLines().Count - 1)
        {
            this._pos.Line = this._pos.Line + 1;
            this._pos.Index = this._textBlob.GetPositionAtX(this.GetCaretX(), this._pos.Line);
            while (this._pos.Index > 0 
                && this._textBlob.GetLines()[this._pos.Line].GetCachedText()[this.GetPosition().Index - 1] == '\r')
            {
                this._pos.Index = this._pos.Index - 1;
            }
            this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
            this._control.OnCursorChanged();
        }
        return this._pos;
    }

    public TextPosition MoveRight()
    {
        LineCollection t;
        //If out of bounds, start over
        if (this.GetPosition().Line >= this._textBlob.GetLines().Count)
        {
            // A line index past the last line resets the caret to the start of the document.
            this._pos.Line = 0;
            this._pos.Index = 0;
            this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
            this._control.OnCursorChanged();
            return this._pos;
        }

        //First skip any \r's if it's not the last index
        t = this._textBlob.GetLines()[this.GetPosition().Line];
        // '\r' characters ahead of the caret are skipped, but the scan stops at the line's last
        // index.
        if (this.GetPosition().Index < t.GetCachedText().Length - 1)
        {
            while (t.GetCachedText()[this.GetPosition().Index] == '\r'
                && this.GetPosition().Index < t.GetCachedText().Length - 1)
            {
                this._pos.Index = this._pos.Index + 1;
            }
        }

        //Next, make sure that the caret is not at its ending index
        if (GetPosition().Index == t.GetCachedText().Length - 1 &&
            GetPosition().Line < this._textBlob.GetLines().Count - 1)
        {
            // One before the end of a non-final line, such as index 2 in "ab\n", the caret moves
            // to index 0 of the next line. At the very end it moves to index 1 of the next line.
            // On the last line the index grows by one, capped at the line length by
            // EnforcePosIndex.
            this._pos.Line = this._pos.Line + 1;
            this._pos.Index = 0;
        }
        else if (GetPosition().Index == t.GetCachedText().Length
            && GetPosition().Line < this._textBlob.GetLines().Count - 1)
        {
            this._pos.Line = this._pos.Line + 1;
            this._pos.Index = 1;
        }
        else
        {
            this._pos.Index = this._pos.Index + 1;
            this._pos.Index = EnforcePosIndex(this._pos);
        }
        this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
        this._control.OnCursorChanged();
        return this._pos;
    }

    public TextPosition MoveLeft()
    {
        LineCollection t;
        //If at out of bounds >= blob count
        if (this.GetPosition().Line >= this._textBlob.GetLines().Count)
        {
            if (this._textBlob.GetLines().Count > 0)
            {
                // Past the last line, the caret goes to one before the end of the last line, then
                // back over any '\r' characters.
                this._pos.Line = this._textBlob.GetLines().Count - 1;
                this._pos.Index = this._textBlob.GetLines()[this._pos.Line].GetCachedText().Length - 1;
                //Skip all \r's
                while (this._pos.Index > 0)
                {
                    if (this._textBlob.GetLines()[this._pos.Line].GetCachedText()[this.GetPosition().Index - 1] != '\r')
                        break;
                    this._pos.Index = this._pos.Index - 1;
                }
                this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
                this._control.OnCursorChanged();
            }
            return this._pos;
        }

        //Else, move backwards
        t = this._textBlob.GetLines()[this.GetPosition().Line];
        if (this.GetPosition().Index > 0)
        {
            // '\r' characters just before the caret are stepped over first. If that reaches index
            // 0 the caret continues to the previous line; otherwise it still moves one more
            // character left.
            while (this._pos.Index > 0
                && t.GetCachedText()[this.GetPosition().Index - 1] == '\r')
            {
                this._pos.Index = this._pos.Index - 1;
            }
        }
        if (this.GetPosition().Index == 0)
        {
            if (this.GetPosition().Line > 0)
            {
                this._pos.Line = this._pos.Line - 1;
                // Example: a previous line "ab\r\n" of length 4 gives index 3. The '\r' at index 2
                // then moves it back to index 2, right after "b".
                this._pos.Index = this._textBlob.GetLines()[this._pos.Line].GetCachedText().Length - 1;
                while (this._pos.Index > 0)
                {
                    if (this._textBlob.GetLines()[this._pos.Line].GetCachedText()[this.GetPosition().Index - 1] != '\r')
                        break;
                    this._pos.Index = this._pos.Index - 1;
                }
            }
        }
        else if (_pos.Index > 0)
        {
            this._pos.Index = this._pos.Index - 1;
        }

        this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
        this._control.OnCursorChanged();
        return this._pos;
    }

    public TextPosition MoveLineStart()
    {
        if (this._pos.Index != 0)
        {
            this._pos.Index = 0;
            this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
            this._control.OnCursorChanged();
        }
        return this._pos;
    }
    public TextPosition MoveLineEnd()
    {
        // The line end excludes trailing '\r' and '\n' characters: for "ab\r\n" the caret goes to
        // index 2.
        int end = this._textBlob.GetLines()[this._pos.Line].GetCachedText().TrimEnd('\r', '\n').Length;
        if (this._pos.Index != end)
        {
            this._pos.Index = end;
            this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
            this._control.OnCursorChanged();
        }
        return this._pos;
    }

    /// <summary>
    /// Moves the caret up, down by a certain number of lines
    /// </summary>
    /// <param name="i"></param>

    public void MoveUpLines(int i)
    {

        if (this.GetPosition().Line - i >= 0)
        {
            this._pos.Line = this._pos.Line - i;
        }
        else
        {
            this._pos.Line = 0;
        }

        //Fix the text index
        this._pos.Index = EnforcePosIndex(this._pos);
        while (this._pos.Index > 0 
            && this._textBlob.GetLines()[this._pos.Line].GetCachedText()[this.GetPosition().Index - 1] == '\r')
        {
            this._pos.Index = this._pos.Index - 1;
        }

        this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
        this._control.OnCursorChanged();
    }
    public void MoveDownLines(int i)
    {

        // When i lines down would pass the end, the caret clamps to the last line.
        if (this.GetPosition().Line + i < this._textBlob.GetLines().Count)
        {
            this._pos.Line = this._pos.Line + i;
        }
        else
        {
            this._pos.Line = this._textBlob.GetLines().Count - 1;
        }

        //Fix the text index
        this._pos.Index = EnforcePosIndex(this._pos);
        while (this._pos.Index > 0
            && this._textBlob.GetLines()[this._pos.Line].GetCachedText()[this.GetPosition().Index - 1] == '\r')
        {
            this._pos.Index = this._pos.Index - 1;
        }

        this._lastXPosition = this._textBlob.MeasureOffsetX(this._pos);
        this._control.OnCursorChanged();
    }

    /// <summary>
    /// Enforce the proper bounderies for the positions
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    private TextPosition EnforcePositions(TextPosition t)
    {
        if (t.Line < 0)
            t.Line = 0;
        else if (t.Line >= this._textBlob.GetLines().Count - 1)
            t.Line = this._textBlob.GetLines().Count - 1;
        if (t.Index < 0)
            t.Index = 0;
        if (t.Index >= this._textBlob.GetLines()[t.Line].GetCachedText().Length)
            t.Index = this._textBlob.GetLines()[t.Line].GetCachedText().Length;

        return t;
    }

    private int EnforcePosIndex(TextPosition t)
    {
        // Only the upper bound is applied here; a negative index passes through unchanged.
        if (t.Index > this._textBlob.GetLines()[t.Line].GetCachedText().Length)
        {
            return this._textBlob.GetLines()[t.Line].GetCachedText().Length;
        }
        return t.Index;
    }
}
