using System;
using System.IO;

internal sealed class DebugLog
{
    public DebugLog()
    {
    }

    /// <summary>
    /// Generate a log.
    /// </summary>
    /// <param name="log">value to log</param>
    public static void WriteEntry(string log)
    {
        TextWriter writer = new StreamWriter(@"\Application\Tmp/log.txt", true);

        writer.WriteLine(DateTime.Now + " " + log);
        writer.Close();
    }

}
