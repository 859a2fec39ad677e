/// <summary>
/// A row and a column in the wrapped text
/// </summary>
internal struct TextPosition
{
    public int Line;
    public int Index;

    public TextPosition(int row, int column)
    {
        Line = row;
        Index = column;
    }

    public int GetRow() { return Line; }
    public void SetRow(int row) { Line = row; }
    public int GetColumn() { return Index; }
    public void SetColumn(int column) { Index = column; }

    private static int Compare(TextPosition a, TextPosition b)
    {
        if (a.Line != b.Line)
            return a.Line.CompareTo(b.Line);
        return a.Index.CompareTo(b.Index);
    }

    public static bool operator ==(TextPosition a, TextPosition b) { return Compare(a, b) == 0; }
    public static bool operator !=(TextPosition a, TextPosition b) { return Compare(a, b) != 0; }
    public static bool operator <(TextPosition a, TextPosition b) { return Compare(a, b) < 0; }
    public static bool operator >(TextPosition a, TextPosition b) { return Compare(a, b) > 0; }
    public static bool operator <=(TextPosition a, TextPosition b) { return Compare(a, b) <= 0; }
    public static bool operator >=(TextPosition a, TextPosition b) { return Compare(a, b) >= 0; }

    public override bool Equals(object obj)
    {
        return obj is TextPosition && this == (TextPosition)obj;
    }

    public override int GetHashCode()
    {
        return Line * 397 ^ Index;
    }
}
