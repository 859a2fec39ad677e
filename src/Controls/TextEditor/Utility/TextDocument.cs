using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

/// <summary>
/// Holds the text as a list of display lines. Each line is a LineCollection of TextRuns, a word
/// plus its trailing space or break, wrapped to the wrap width using the given Graphics and Font.
/// Every edit rebuilds _text from the runs and notifies the listener.
/// </summary>
internal sealed class WrappedDocument
{
    #region [ Private members ]
    private string _text;
    private int _width;
    private Graphics _g;
    private Font _font;
    private List<LineCollection> _lines;
    private ITextChangeListener _parent;
    #endregion

    #region [ Constructors ]

    public WrappedDocument(ITextChangeListener editor, string text, int width, Graphics g, Font f)
    {
        this._parent = editor;
        this._text = text;
        this._width = width;
        this._g = g;
        this._font = f;
        // Builds lines without calling RegenerateText, so _text keeps the argument as given and
        // the listener is not notified.
        this._lines = ResetLineList();

        OptimizeLinesFromIndex(0);
    }

    #endregion

    #region [ Accessors ]

    public string GetText()
    {
        return this._text;
    }

    public void SetText(string text)
    {
        // An unchanged value does nothing. The field is assigned before ResetLineList because the
        // rebuild reads it; the same order holds in the setters below. _text is then regenerated
        // from the runs, so it reflects the line list rather than the raw argument.
        if (text != this._text)
        {
            this._text = text;
            this._lines = ResetLineList();
            OptimizeLinesFromIndex(0);
            RegenerateText();
        }
    }

    public int GetWrapWidth()
    {
        return this._width;
    }

    public void SetWrapWidth(int width)
    {
        if (width != this._width)
        {
            this._width = width;
            this._lines = ResetLineList();
            OptimizeLinesFromIndex(0);
            RegenerateText();
        }
    }

    public List<LineCollection> GetLines()
    {
        return this._lines;
    }

    public Font GetFont()
    {
        return this._font;
    }

    public void SetFont(Font f)
    {
        // Font has no equality operator, so this compares references; an equal but distinct Font
        // still rebuilds everything.
        if (f != this._font)
        {
            this._font = f;
            this._lines = ResetLineList();
            OptimizeLinesFromIndex(0);
            RegenerateText();
        }
    }

    #endregion

    #region [ Private methods]

    /// <summary>
    /// Resets the line list
    /// </summary>
    /// <returns>New list of lines</returns>
    private List<LineCollection> ResetLineList()
    {
        //Start breaing down the lines. First separate with \n
        string[] fullLines = { "\r\n", "\n", "\r" };
        // "\r\n" must come first. Splitting on "\n" or "\r" first would turn each CRLF into two
        // breaks with an empty line between. "a\r\nb" gives ["a", "b"].
        string[] wholeLines = GetWords(_text, fullLines);

        List<LineCollection> lines = new List<LineCollection>();
        for (int i = 0; i < wholeLines.Length; i++)
        {
            // Each hard line becomes one or more wrapped lines whose last run ends in '\n'.
            lines.AddRange(GetMultiLines(wholeLines[i], _g, _font, GetWrapWidth()));
        }

        //Let's fix the newline thing
        if (lines.Count > 0)
        {
            // Every hard line got a closing '\n', including the last, so it is stripped here to
            // avoid a break the text never had. GetMultiLines always yields at least one run, so
            // Count - 1 is valid.
            LineCollection lastLineSolo = lines[lines.Count - 1];
            char[] trimChars = "\n\r".ToCharArray();
            string finalString = lastLineSolo.GetLine(lastLineSolo.Count - 1).GetText().TrimEnd(trimChars);
            lastLineSolo.SetLine(lastLineSolo.Count - 1, new TextRun(this._g, this._font, finalString));
        }
        
        return lines;
    }

    /// <summary>
    /// Gets the lines to display, breaking any lines that is too long
    /// It also splits into new lines at "\n"
    /// </summary>
    /// <param name="line"></param>
    /// <param name="g"></param>
    /// <param name="font"></param>
    /// <param name="width"></param>
    private LineCollection[] GetMultiLines(string line, Graphics g, Font font, int width)
    {
        line = line.Replace("\r\n", "\n");
        // Each word keeps its trailing space so measured widths include it, and the final word
        // gets '\n' to mark the hard break. "ab cd" gives runs "ab " and "cd\n". Consecutive
        // spaces produce runs holding a single space.
        string[] words = line.Split(' ');
        List<LineCollection> textLines = new List<LineCollection>();
        LineCollection currentLine = new LineCollection();
        for (int i = 0; i < words.Length; i++)
        {
            TextRun x = null;
            if (i != words.Length - 1)
            {
                x = new TextRun(g, font, words[i] + " ");
            }
            else
            {
                x = new TextRun(g, font, words[i] + '\n');
            }


            // A run wider than the whole width is still added to an empty line; OptimizeLine
            // splits it later.
            if (x.GetSize().Width + currentLine.GetTotalWidth() > width)
            {
                //I need to wrap the letters
                if (currentLine.Count != 0)
                {
                    textLines.Add(currentLine);
                    currentLine = new LineCollection();
                    currentLine.AddLine(x);
                    if (i == words.Length - 1)
                    {
                        textLines.Add(currentLine);
                        return textLines.ToArray();
                    }
                    continue;
                }
            }

            currentLine.AddLine(x);

        }
        textLines.Add(currentLine);
        return textLines.ToArray();

    }

    /// <summary>
    /// Gets the words
    /// </summary>
    /// <param name="textIn"></param>
    /// <param name="splitters"></param>
    /// <returns></returns>
    private string[] GetWords(string textIn, string[] splitters)
    {
        // Splits every piece by each separator in turn, keeping empty pieces. i skips past the
        // inserted pieces so they are not rescanned for the same separator. Empty input yields one
        // empty string.
        List<string> words = new List<string>();
        words.Add(textIn);
        for (int j = 0; j < splitters.Length; j++)
        {
            //Now go through them all
            int i = 0;
            while (i < words.Count)
            {
                string[] subwords = GetSubWords(words[i], splitters[j]);
                
                //Remove it and insert
                words.RemoveAt(i);
                words.InsertRange(i, subwords);

                i += subwords.Length;
            }
            
        }
        return words.ToArray();
    }

    /// <summary>
    /// Gets the subwords and returns
    /// </summary>
    /// <param name="w1">The string to split up</param>
    /// <param name="text">The separator</param>
    /// <returns></returns>
    private string[] GetSubWords(string w1, string text)
    {
        // Works like string.Split with one string separator, keeping empty pieces: "a\n\nb" on
        // "\n" gives ["a", "", "b"]. The separator must be non-empty, since IndexOf of an empty
        // string returns 0 and the loop would not end.
        List<string> words = new List<string>();
        string remaining = w1;
        int pos = remaining.IndexOf(text);
        while (pos > -1)
        {
            words.Add(remaining.Substring(0, pos));
            remaining = remaining.Remove(0, pos + text.Length);
            pos = remaining.IndexOf(text);
        }
        words.Add(remaining);
        return words.ToArray();
    }

    #endregion

    #region [ Public methods ]

    /// <summary>
    /// Inserts a line break at a given position and moves the rest
    /// of the line onto a new line
    /// </summary>
    /// <param name="t">The position</param>
    public TextPosition InsertLineBreak(TextPosition t)
    {
        // An invalid position comes back unchanged, with no edit and no notification.
        if (!AreValidIndices(t))
            return t;

        List<LineCollection> total = this.GetLines();
        LineCollection here = total[t.Line];
        TextPosition tl = t;
                
        // An empty line gets a "\r" run and an empty line below it. No rewrapping is done on this
        // path.
        if (here.Count == 0)
        {
            LineCollection past = new LineCollection();
            here.AddLine(new TextRun(_g, _font, "\r"));
            GetLines().Insert(t.Line + 1, past);
            RegenerateText();
            return t;
        }
        else
        {
            //First clean it like we did past time
            TextPosition l = t;
            if (t.Line > 0)
            {
                l.Line = l.Line - 1;
                l.Index = l.Index + total[l.Line].GetCachedText().Length;
            }

            // A caret after the line's trailing newline belongs at the start of the next line.
            if (t.Index == here.GetCachedText().Length
                && here.GetLine(here.Count - 1).HasNewline())
            {
                tl = new TextPosition(t.Line + 1, 0);
            }

            if (tl.Line > this.GetLines().Count - 1)
            {
                GetLines().Add(new LineCollection());
                GetLines()[GetLines().Count - 1].AddLine(new TextRun(this._g, this._font, "\r"));
            }
            //Splice up the line
            else
            {
                // Inserts "\r\n" at the caret, then moves every run from the one found after the
                // break onward into a new line below.
                GetLines()[tl.Line].InsertChar('\r', tl.Index, _g, _font);
                tl.Index = tl.Index + 1;
                GetLines()[tl.Line].InsertChar('\n', tl.Index, _g, _font);
                TextPosition split = GetLines()[tl.Line].GetPosition(tl.Index + 1);

                LineCollection newLine = new LineCollection();
                while (split.Line < GetLines()[tl.Line].Count)
                {
                    newLine.AddLine(GetLines()[tl.Line].GetLine(split.Line));
                    GetLines()[tl.Line].RemoveAt(split.Line);
                }
                GetLines().Insert(tl.Line + 1, newLine);
            }

            // Rewrapping starts one line up, since the edited line may let the previous line pull
            // text back.
            if (t.Line != 0)
                OptimizeLinesFromIndex(t.Line - 1);
            else
                OptimizeLinesFromIndex(t.Line);

            //Regenerate text
            RegenerateText();

            //Take care of the whole \r\n shenanigans
            if (GetLines()[l.Line].GetCachedText().Length - 1 >= l.Index)
                return l;
            // Converts the relative position back by at most one line.
            return new TextPosition(l.Line + 1, l.Index - GetLines()[l.Line].GetCachedText().Length);
        }
    }

    /// <summary>
    /// Inserts a character at location
    /// </summary>
    /// <param name="e"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public TextPosition InsertChar(char e, TextPosition t)
    {
        if (!AreValidIndices(t))
            return t;
        
        if (this.GetLines().Count == 0)
        {
            this.GetLines().Add(new LineCollection());
        }

        //Normal insert
        if (this.GetLines()[t.Line].Count == 0)
        {
            this.GetLines()[t.Line].AddLine(new TextRun(_g, _font, e.ToString()));
            return t;
        }


        //Fix the current location if it is a space, then go back a bit
        TextPosition l = t;
        if (t.Line > 0)
        {
            l.Line = l.Line - 1;
            l.Index = l.Index + GetLines()[l.Line].GetCachedText().Length;
        }

        //Now my current line
        LineCollection line = GetLines()[t.Line];

        TextPosition tl = t;

        if (t.Index == line.GetCachedText().Length
            && line.GetLine(line.Count - 1).HasNewline())
        {
            tl = new TextPosition(t.Line + 1, 0);
        }

        // '\n' splits the line like a line break. Any other character goes into the run at the
        // caret, and rewrapping handles overflow.
        if (e == '\n')
        {
            if (tl.Line > this.GetLines().Count - 1)
            {
                GetLines().Add(new LineCollection());
                GetLines()[GetLines().Count - 1].AddLine(new TextRun(this._g, this._font, "\n"));
            }
            //Splice up the line
            else
            {
                GetLines()[tl.Line].InsertChar(e, tl.Index, _g, _font);
                TextPosition split = GetLines()[tl.Line].GetPosition(tl.Index + 1);

                LineCollection newLine = new LineCollection();
                while (split.Line < GetLines()[tl.Line].Count)
                {
                    newLine.AddLine(GetLines()[tl.Line].GetLine(split.Line));
                    GetLines()[tl.Line].RemoveAt(split.Line);
                }
                GetLines().Insert(tl.Line + 1, newLine);
            }
        }
        else
        {
            if (tl.Line > this.GetLines().Count - 1)
            {
                GetLines().Add(new LineCollection());
                GetLines()[GetLines().Count - 1].AddLine(new TextRun(this._g, this._font, "\n"));
            }
            GetLines()[tl.Line].InsertChar(e, tl.Index, _g, _font);
        }

        //Insert objects and push more lines if needed
        if (t.Line != 0)
            OptimizeLinesFromIndex(t.Line - 1);
        else
            OptimizeLinesFromIndex(t.Line);

        //Regenerate text
        RegenerateText();

        //Take care of the whole \r\n shenanigans
        while (GetLines()[l.Line].GetCachedText().Length - 1 < l.Index)
            l = new TextPosition(l.Line + 1, l.Index - GetLines()[l.Line].GetCachedText().Length);
        return l;

    }

    /// <summary>
    /// Removes all indices between from one to the other
    /// </summary>
    /// <param name="i0">The beginning index</param>
    /// <param name="i1">The last index</param>
    public TextPosition DeleteRange(TextPosition i0, TextPosition i1)
    {
        // Only i0 is validated here; i1 is checked after it is normalized below.
        if (!AreValidIndices(i0))
            return i0;


        TextPosition l = i0; //Location for final return
        // Equal positions delete nothing; only the return position is normalized.
        if (i0 != i1)
        {
            //Fix the current location if it is a "\r\n"
            if (this.GetLines()[i0.Line].GetCachedText().Length - 1 == i0.Index
                && this.GetLines()[i0.Line].GetCachedText()[i0.Index] == '\n')
            {
                // A start on the line's final '\n' stays as is. Otherwise it is held relative to
                // the previous line, as in InsertChar.
                l = i0;
            }
            //Fix the current location if it is a space, then go back a bit
            else if (i0.Line > 0)
            {
                l.Line = l.Line - 1;
                l.Index = i0.Index + GetLines()[l.Line].GetCachedText().Length;
            }

            //Now my current line
            LineCollection currentLine = this.GetLines()[i0.Line];

            //First find first one and remove until the end
            TextPosition lt = currentLine.GetPosition(i0.Index);
            // lt.Line is the run index within the line and lt.Index the offset in that run. The
            // kept prefix drops trailing breaks, so joining it with the end text leaves no break
            // in the middle.
            TextRun mCurrentLine = currentLine.GetLine(lt.Line);
            string rem = mCurrentLine.GetText().Substring(0, lt.Index);
            rem = rem.TrimEnd(new char[] { '\n', '\r' });

            //Make sure the ending iterator is at a valid ending spot
            if (i1.Index >= this.GetLines()[i1.Line].GetCachedText().Length && i1.Line < GetLines().Count - 1)
            {
                // An end at or past its line's length moves to the start of the next line, if
                // there is one.
                i1.Line++;
                i1.Index = 0;
            }
            if (GetLines().Count <= i1.Line || i1.Line < 0)
            {
                return i0;
            }

            LineCollection endingLine = this.GetLines()[i1.Line];
            TextPosition ltEnd = endingLine.GetPosition(i1.Index);
            bool isSoftWrapped = false;
            if (endingLine.Count > 0)
            {
                TextRun mEndingLine = endingLine.GetLine(ltEnd.Line);
                // The merged run keeps the tail of the ending run and takes its soft-wrap flag.
                rem += mEndingLine.GetText().Substring(ltEnd.Index);
                if (mEndingLine.IsSoftWrapped())
                    isSoftWrapped = true;
            }
            TextRun mTest = new TextRun(_g, _font, rem);
            mTest.SetSoftWrapped(isSoftWrapped);


            //If it's all on the same line it will be easy to remove
            if (i0.Line == i1.Line)
            {
                //This case is easy, just display remaining part now!
                for (int i = lt.Line; i <= ltEnd.Line; i++)
                {
                    // Always removes at lt.Line because later runs shift down. A line that empties
                    // is removed unless it is the only one.
                    currentLine.RemoveAt(lt.Line);
                    if (currentLine.Count == 0 && GetLines().Count > 1)
                    {
                        GetLines().RemoveAt(i0.Line);
                    }
                }
            }
            else
            {
                while (lt.Line < currentLine.Count)
                {
                    currentLine.RemoveAt(lt.Line);
                }

                //Let's erase what was in between the lines
                for (int i = i0.Line + 1; i < i1.Line; i++)
                {
                    // Always removes at i0.Line + 1 for the same reason, once per line strictly
                    // between the two.
                    GetLines().RemoveAt(i0.Line + 1);
                }

                //And finally erase the rest of the line
                //Or delete the line
                if (endingLine.Count - 1 <= ltEnd.Line)
                {
                    GetLines().RemoveAt(i0.Line + 1);
                }
                else
                {
                    //Remove it starting from the beginning
                    for (int i = 0; i <= ltEnd.Line; i++)
                    {
                        endingLine.RemoveAt(0);
                    }
                }
            }

            //And insert it here. Add a new line if one is needed
            if (i0.Line < GetLines().Count && i0.Line >= 0)
            {
                // The merged run goes back at its original run index, or is appended when the line
                // now has fewer runs.
                if (lt.Line < GetLines()[i0.Line].Count)
                {
                    if (mTest.HasNewline())
                    {
                        GetLines().Insert(i0.Line, new LineCollection());
                    }
                    GetLines()[i0.Line].InsertLine(lt.Line, mTest);
                }
                else
                {
                    GetLines()[i0.Line].AddLine(mTest);
                }
            }
            else
            {
                GetLines().Insert(i0.Line, new LineCollection());
                GetLines()[i0.Line].InsertLine(lt.Line, mTest);
            }

            //Optimize!
            if (i0.Line != 0)
                OptimizeLinesFromIndex(i0.Line - 1);
            else
                OptimizeLinesFromIndex(i0.Line);

            //Regenerate text
            RegenerateText();

        }

        //Take care of the whole \r\n shenanigans
        while (l.Line >= 0 && l.Line < this.GetLines().Count)
        {
            // Re-expresses l on the rewrapped lines. On the last line it is returned as is, even
            // past that line's end.
            if (this.GetLines()[l.Line].GetCachedText().Length - 1 >= l.Index)
                return l;
            if (l.Line == this.GetLines().Count - 1)
                return l;
            if (l.Index - GetLines()[l.Line].GetCachedText().Length < 0)
            {
                return new TextPosition(l.Line + 1, 0);
            }
            l = new TextPosition(l.Line + 1, l.Index - GetLines()[l.Line].GetCachedText().Length);
        }
        return l;
    }

    /// <summary>
    /// Delete button position (one press)
    /// </summary>
    /// <param name="i"></param>
    public TextPosition DeleteNext(TextPosition i)
    {
        //Just delete one
        if (i.Line >= 0 && i.Line < this.GetLines().Count)
        {
            //Delete a "\r\n"! just one...which removes a whole line
            if (i.Index == this.GetLines()[i.Line].GetCachedText().Length - 1 && this.GetLines()[i.Line].GetCachedText().Length > 1)
            {
                // At a line ending in "\r\n", deleting forward removes both characters, starting
                // at the '\r'.
                if (this.GetLines()[i.Line].GetCachedText()[i.Index - 1] == '\r' && this.GetLines()[i.Line].GetCachedText()[i.Index] == '\n')
                {
                    TextPosition n = new TextPosition(i.Line, i.Index - 1);
                    return DeleteRange(n, MoveForward(n, 2));
                }
            }
            //Delete holes missing
            int i2 = 0;
            // Any '\r' characters at the caret are deleted together with the character after them,
            // so "\r\rx" at the caret removes three characters.
            for (; i.Index + i2 < GetLines()[i.Line].GetCachedText().Length; i2++)
            {
                if (GetLines()[i.Line].GetCachedText()[i.Index + i2] != '\r')
                    break;
            }
            return DeleteRange(i, MoveForward(i, 1 + i2));
        }

        return i;
    }

    /// <summary>
    /// Width of the line's text before the index, with the index clamped to the line length. A line
    /// out of range gives 0.
    /// </summary>
    public int MeasureOffsetX(TextPosition i)
    {
        if (i.Line >= 0 && i.Line < this.GetLines().Count)
        {
            string toCompute = this.GetLines()[i.Line].GetCachedText();
            int index = i.Index;
            if (index > toCompute.Length)
                index = toCompute.Length;

            string computeString = toCompute.Substring(0, index);

            return (int)TextRun.Measure(_g, GetFont(), computeString).Width;
        }
        return 0;
    }

    /// <summary>
    /// Gets the X index for the current width 
    /// NOTE: Only gives the X index for that particular line's text
    /// </summary>
    /// <param name="x_pos"></param>
    /// <param name="y_index"></param>
    /// <returns></returns>
    public int GetPositionAtX(int x_pos, int y_index)
    {
        LineCollection tl = GetLines()[y_index];
        float tlWidth = 0;

        //Add characters until we are one character bigger than needed...or something
        int index = 0;
        int i = 0;
        // First finds the run containing x_pos, summing widths and character counts of the runs
        // before it.
        for (; i < tl.Count; i++)
        {
            if (tlWidth + tl.GetLine(i).GetSize().Width >= x_pos)
                break;
            tlWidth += tl.GetLine(i).GetSize().Width;
            index += tl.GetLine(i).GetText().Length;
        }

        // When x_pos is past every run, the caret goes before the line's trailing break, so runs
        // totalling "ab\r\n" return 2.
        if (i == tl.Count)
        {
            if (index <= 0)
                return 0;

            if (tl.GetCachedText().EndsWith("\r\n"))
                return index - 2;
            if (tl.GetCachedText().EndsWith("\n") || tl.GetCachedText().EndsWith("\r"))
                return index - 1;

            return index;
        }

        //More specificity, get the width of this one, and go from there
        TextRun currentText = tl.GetLine(i);
        // Then steps character by character and stops when x_pos falls left of a character's
        // midpoint, so a click snaps to the nearest gap. Characters are measured one at a time, so
        // kerning is ignored.
        for (int j = 0; j < tl.GetLine(i).GetText().Length - 1; j++)
        {
            SizeF size = TextRun.Measure(_g, _font, (currentText.GetText()[j]).ToString());
            if (tlWidth + (size.Width / 2) >= x_pos)
                break;
            tlWidth += size.Width;
            index++;
        }

        //Returns that characters index, 
        //but you know, if you're on a \r...you have to move a bit
        if (index < 0)
            return 0;
        // Backs off over '\r' so the caret never sits right after one.
        while (index > 0 && tl.GetCachedText()[index - 1] == '\r')
            index--;

        return index;
    }

    /// <summary>
    /// Gets the location after moving forward by a number of characters
    /// </summary>
    /// <param name="i0"></param>
    /// <param name="i1"></param>
    public TextPosition MoveForward(TextPosition i0, int i1)
    {
        // Stops at the end of the last line. From a line's end, one step lands at index 1 of the
        // next line, since index 0 there counts as the same spot: (0, 5) on a 5-character line
        // plus 1 gives (1, 1).
        TextPosition d = new TextPosition(i0.Line, i0.Index);
        for (int i = 0; i < i1; i++)
        {
            if (d.Line == GetLines().Count - 1)
            {
                if (d.Index == GetLines()[d.Line].GetCachedText().Length)
                    return d;
                d.Index = d.Index + 1;
            }
            else
            {
                if (d.Index == GetLines()[d.Line].GetCachedText().Length)
                {
                    d.Index = 1;
                    d.Line = d.Line + 1;
                }
                else
                {
                    d.Index = d.Index + 1;
                }
            }
        }
        return d;
    }

    /// <summary>
    /// Optimizes the current text blob so that is is not too large
    /// </summary>
    /// <param name="i"></param>
    private void OptimizeLine(int i)
    {
        if (i < 0 || i >= GetLines().Count)
            return;
        // Three cases. A line too wide pushes trailing runs down or splits its only run. A line
        // that fits pulls runs up from the lines below. The last line only joins split words.
        LineCollection line = GetLines()[i];
        if (line.Count > 0 && line.GetTotalWidth() > GetWrapWidth())
        {
            // Split words are joined first so a word is pushed down whole.
            JoinSplitWords(line);
            if (line.Count > 1)
            {
                //Push the last words onto the next line
                LineCollection nextLnText = new LineCollection();
                // Trailing runs go onto a new line inserted below rather than into the next line;
                // the next OptimizeLine call pulls up what fits.
                while (line.GetTotalWidth() > GetWrapWidth() && line.Count > 1)
                {
                    nextLnText.InsertLine(0, line.GetLine(line.Count - 1));
                    line.RemoveAt(line.Count - 1);
                }
                GetLines().Insert(i + 1, nextLnText);
            }
            else
            {
                //There was a word too long, break the first word then
                LineCollection nextLn = new LineCollection();
                string word = line.GetLine(0).GetText();
                // Finds the longest prefix narrower than the wrap width. The first part is marked
                // soft-wrapped and the remainder inherits the original flag. If no prefix fits,
                // the inserted line stays empty, and OptimizeLinesFromIndex removes it unless it
                // is last.
                for (int i2 = word.Length - 1; i2 > 0; i2--)
                {
                    string combination = word.Substring(0, i2);
                    SizeF size = TextRun.Measure(_g, _font, combination);
                    if (size.Width < GetWrapWidth())
                    {

                        bool wasSoftWrapped = line.GetLine(0).IsSoftWrapped();
                        line.SetLine(0, new TextRun(_g, _font, combination));
                        line.GetLine(0).SetSoftWrapped(true);

                        string remaining = word.Substring(combination.Length, word.Length - combination.Length);
                        TextRun mRemaining = new TextRun(_g, _font, remaining);
                        mRemaining.SetSoftWrapped(wasSoftWrapped);
                        nextLn.AddLine(mRemaining);

                        break;
                    }
                }
                GetLines().Insert(i + 1, nextLn);
            }
        }
        else if (i < GetLines().Count - 1)
        {
            int newIndex = i + 1;
            // Pulls runs up until this line has a trailing break, the next line is empty, or the
            // width would be exceeded. Emptied lines are skipped, or removed when this line still
            // has no break.
            while (!line.HasTrailingBreak()
                && GetLines()[newIndex].Count > 0
                && line.GetTotalWidth() + GetLines()[newIndex].GetLine(0).GetSize().Width <= GetWrapWidth()
                )
            {
                line.AddLine(GetLines()[newIndex].GetLine(0));
                GetLines()[newIndex].RemoveAt(0);

                if (GetLines()[newIndex].Count == 0 && GetLines().Count - 1 > newIndex)
                {
                    newIndex++;
                }
                else if (GetLines()[newIndex].Count == 0 && !line.HasTrailingBreak())
                {
                    GetLines().RemoveAt(newIndex);
                    break;
                }
            }
            JoinSplitWords(line);
        }
        else if (line.Count > 1)
        {
            //Last Line, just break it up
            JoinSplitWords(line);
        }
    }

    /// <summary>
    /// Joins runs of a line that were split in the middle of a word
    /// </summary>
    /// <param name="originalTextLine"></param>
    private void JoinSplitWords(LineCollection originalTextLine)
    {
        // Merges run i with run i + 1 when run i is soft-wrapped. It also merges when run i ends
        // in a letter or digit rather than a break, and the next run starts with one. The merged
        // run takes the second run's soft-wrap flag.
        for (int i = 0; i < originalTextLine.Count - 1; i++)
        {
            if (originalTextLine.GetLine(i).IsSoftWrapped() ||
                originalTextLine.GetLine(i).GetText().Length > 0 &&
                !originalTextLine.GetLine(i).GetText().EndsWith("\n") &&
                !originalTextLine.GetLine(i).GetText().EndsWith("\r") &&
                Char.IsLetterOrDigit(originalTextLine.GetLine(i).GetText(), originalTextLine.GetLine(i).GetText().Length - 1) &&
                originalTextLine.GetLine(i + 1).GetText().Length > 0 &&
                Char.IsLetterOrDigit(originalTextLine.GetLine(i + 1).GetText(), 0))
            {
                bool isSoftWrapped = originalTextLine.GetLine(i + 1).IsSoftWrapped();
                originalTextLine.SetLine(i, new TextRun(_g, _font, originalTextLine.GetLine(i).GetText() + originalTextLine.GetLine(i + 1).GetText()));
                originalTextLine.GetLine(i).SetSoftWrapped(isSoftWrapped);
                originalTextLine.RemoveAt(i + 1);
            }
        }
    }

    /// <summary>
    /// Processes every line from index to the end, and lines inserted by OptimizeLine are handled
    /// in turn. Empty lines are removed, except the last one.
    /// </summary>
    private void OptimizeLinesFromIndex(int index)
    {
        if (index < 0 || index >= GetLines().Count)
            return;
        int i = index;

        while (i < GetLines().Count)
        {
            if (GetLines()[i].Count == 0 && i < GetLines().Count -1)
            {
                GetLines().RemoveAt(i);
            }
            else
            {
                OptimizeLine(i);
                i++;
            }
        }
    }

    /// <summary>
    /// Gets the TextPosition based on the full current blob
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public TextPosition GetPositionByOffset(int p)
    {
        // An offset equal to a line's length falls on the next line: with lengths 5 and 4, offset
        // 5 gives (1, 0) and 7 gives (1, 2). Offsets past the end clamp to the end of the last
        // line.
        int line = 0;
        for (; line < GetLines().Count; line++)
        {
            if (GetLines()[line].GetCachedText().Length > p || line == GetLines().Count - 1)
                break;
            else
                p -= GetLines()[line].GetCachedText().Length;
        }

        if (p >= GetLines()[line].GetCachedText().Length)
        {
            return new TextPosition(line, GetLines()[line].GetCachedText().Length);
        }
        return new TextPosition(line, p);
    }


    /// <summary>
    /// Sum of the lengths of earlier lines plus the index, with the index clamped to the line
    /// length.
    /// </summary>
    internal int GetOffset(TextPosition tl)
    {
        int loc = 0;
        if (tl.Line >= 0 && tl.Line < GetLines().Count)
        {
            for (int i = 0; i < tl.Line; i++)
            {
                loc += GetLines()[i].GetCachedText().Length;
            }
        }

        if (tl.Index >= GetLines()[tl.Line].GetCachedText().Length)
        {
            //Well get the whole index
            loc += GetLines()[tl.Line].GetCachedText().Length;
        }
        else
        {
            loc += tl.Index;
        }
        return loc;

    }

    #endregion

    #region [ Private helper methods ]
    /// <summary>
    /// Determines whether the index is valid and returns false if it is not valid
    /// </summary>
    /// <param name="i"></param>
    /// <returns></returns>
    private bool AreValidIndices(TextPosition i)
    {
        //Invalid entry
        if (i.Line < 0 || i.Index < 0 || 
            i.Line >= this.GetLines().Count || 
            GetLines()[i.Line].GetCachedText().Length < i.Index)
        {
            return false;
        }
        // An index equal to the line length is allowed; it is the position after the last
        // character.
        return true;
    }

    /// <summary>
    /// GetsTheActual rendered text
    /// </summary>
    /// <param name="lineList"></param>
    /// <returns></returns>
    private string GetActualText(List<LineCollection> lineList)
    {
        string s = string.Empty;
        for (int i = 0; i < lineList.Count; i++)
        {
            s = s + lineList[i].ToString();
        }
        return s;
    }

    /// <summary>
    /// Regenerates the text then notifies the listener that the text changed
    /// </summary>
    private void RegenerateText()
    {
        // Runs on every edit, rebuilding the whole string and notifying the listener each time.
        this._text = GetActualText(GetLines());
        _parent.OnTextChanged();
    }

    #endregion
}
