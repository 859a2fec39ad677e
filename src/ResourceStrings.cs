using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The project's string table. Each entry is kept scrambled, as base 64, keyed by the bytes of its
/// id (little-endian); ByteScrambler.ScrambleBytes turns it back into the UTF-8 string.
/// </summary>
internal static class ResourceStrings
{
    private static readonly Dictionary<int, string> table = new Dictionary<int, string>
    {
        { -1958817202, "SBhqo77B" }, // the control's default font family
        { -1958817157, "lcw=" }, // the sample text measured for the row height
        { -1958817024, "bAx9362cl2Y=" }, // TrialTracker: the key opened under HKEY_CURRENT_USER
        { -1958816961, "ifZZlPrX8g==" }, // TrialTracker: the sub key created under it
        { -1958816934, "MVeGEo6Wr9JpJGjcvcevlw==" }, // TrialTracker: the sub key's path
        { -1958816977, "AkSMML/GBhf35w==" }, // TrialTracker: the value name's suffix
        { -1958816900, "QA==" }, // LicenseHelper: the drive
        { -1958816957, "WjM=" }, // LicenseHelper: what makes the drive a root path
        { -1958816908, "1oMZXknDKXE=" }, // LicenseHelper: the algorithm
        { -1958816924, "+IEQ7w==" }, // LicenseHelper: the hash
        { -1958816865, "BU2AOIm+AijgyB/7o4i6Ng==" }, // LicenseHelper: the initialisation vector, 16 characters
        { -1958816996, "WzFAr8fyzKBs9IVlw32u4YGQyng=" }, // ScrollAnimator: the fling thread's name
        { -1958816792, "oeDg4HNu1Q==" }, // MultiTargetAttribute: the default tag
    };

    public static string GetString(int id)
    {
        string scrambled;
        if (!table.TryGetValue(id, out scrambled))
        {
            throw new ArgumentOutOfRangeException("id", id, "The string table has no string of this id.");
        }
        byte[] data = ByteScrambler.ScrambleBytes(BitConverter.GetBytes(id), Convert.FromBase64String(scrambled));
        return Encoding.UTF8.GetString(data);
    }
}
