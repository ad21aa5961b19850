/*
 * Converts between the letters ä, Ä, ö, Ö, å and Å and ASCII placeholder tokens, and forwards
 * trace lines to the shared logger when a switch allows it. The two conversions use the same table
 * in opposite directions. The trace methods reduce a BooleanSwitch to its Enabled flag before
 * logging.
 */
namespace NBrowserTool;

using System;
using System.Diagnostics;
using Logger;

public class CBrowserTool : IDisposable
{
    private BooleanSwitch switchWriteTraceToFile;

    public CBrowserTool()
    {
        switchWriteTraceToFile = new BooleanSwitch("WriteTraceToFile", "Write log to text file");
    }

    private void Cleanup()
    {
    }

    public string AddScandicLetters(string aMessage)
    {
        // Replace is ordinal and case-sensitive, so "&Sfa" and "&SfA" never match each other; for
        // example "Hyv&Sfa" becomes "Hyvä".
        aMessage = aMessage.Replace("&Sfa", "ä");
        aMessage = aMessage.Replace("&SfA", "Ä");
        aMessage = aMessage.Replace("&Sfo", "ö");
        aMessage = aMessage.Replace("&SfO", "Ö");
        aMessage = aMessage.Replace("&Sso", "å");
        aMessage = aMessage.Replace("&SsO", "Å");
        return aMessage;
    }

    public string RemoveScandicLetters(string aMessage)
    {
        aMessage = aMessage.Replace("ä", "&Sfa");
        aMessage = aMessage.Replace("Ä", "&SfA");
        aMessage = aMessage.Replace("ö", "&Sfo");
        aMessage = aMessage.Replace("Ö", "&SfO");
        aMessage = aMessage.Replace("å", "&Sso");
        aMessage = aMessage.Replace("Å", "&SsO");
        return aMessage;
    }

    public void WriteLineTraceLog(BooleanSwitch logSwitch, string lineToWrite)
    {
        WriteLineToTraceLog(logSwitch.Enabled, lineToWrite);
    }

    public void WriteLineToTraceLog(bool switchEnabled, string messageToWrite)
    {
        if (switchEnabled)
        {
            // Messages go out with the fixed source label "Receiver"; a false flag drops the
            // message without logging anything.
            Logger.LoggerClient.Log.LogInformation("Receiver", messageToWrite);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
