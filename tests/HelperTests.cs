/*
 * Exercises the receiver's text helpers, the trace log switch, CCommandList and CFrameList
 * directly, without calling Init.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using NBrowserTool;
using NCommandList;
using NFrameList;
using Receiver;
using Xunit;

/// <summary>Message text, trace log, command list and frame list.</summary>
public class HelperTests
{
    [Fact]
    public void MessageIsSplitAtItsFirstEquals()
    {
        CReceiver receiver = new CReceiver();

        // Only the first '=' splits: "A=b=c" gives command "A" and value "b=c", and text without
        // '=' is all command with an empty value.
        Assert.Equal("A", receiver.ParseCMCCommand("A=b=c"));
        Assert.Equal("b=c", receiver.ParseCMCValue("A=b=c"));
        Assert.Equal("ABC", receiver.ParseCMCCommand("ABC"));
        Assert.Equal("", receiver.ParseCMCValue("ABC"));
    }

    [Fact]
    public void ScandicLettersComeBackInBothClasses()
    {
        CReceiver receiver = new CReceiver();
        CBrowserTool tool = new CBrowserTool();

        // Each of the six letters becomes & followed by three letters, and AddScandicLetters
        // reverses this in both CReceiver and CBrowserTool.
        Assert.Equal("&Sfa&SfA&Sfo&SfO&Sso&SsO", receiver.RemoveScandicLetters("äÄöÖåÅ"));
        Assert.Equal("äÄöÖåÅ", receiver.AddScandicLetters(receiver.RemoveScandicLetters("äÄöÖåÅ")));
        Assert.Equal("äÄöÖåÅ", tool.AddScandicLetters(tool.RemoveScandicLetters("äÄöÖåÅ")));
    }

    [Fact]
    public void TraceLineIsLoggedOnlyWhenTheSwitchIsOn()
    {
        CBrowserTool tool = new CBrowserTool();
        BooleanSwitch on = new BooleanSwitch("On", "test switch") { Enabled = true };
        BooleanSwitch off = new BooleanSwitch("Off", "test switch") { Enabled = false };
        TextWriter standardError = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            tool.WriteLineTraceLog(on, "switch on");
            tool.WriteLineTraceLog(off, "switch off");
            tool.WriteLineToTraceLog(false, "flag off");
        }
        finally
        {
            Console.SetError(standardError);
        }

        Assert.Contains("Receiver: switch on", log.ToString());
        // Both silent calls carry texts containing "off", so this one check covers the disabled
        // switch and the false flag.
        Assert.DoesNotContain("off", log.ToString());
    }

    [Fact]
    public void CommandListKeepsCommandsAndTheCallersList()
    {
        CCommandList commands = new CCommandList();
        // The two-argument form joins command and value with '='; the one-argument form keeps its
        // text as given.
        commands.AddCommand("Go", "home");
        commands.AddCommand("Stop=now");

        Assert.Equal(new ArrayList { "Go=home", "Stop=now" }, commands.GetCommandList());

        ArrayList received = new ArrayList();
        commands.AddCommandList(received);
        received.Add("CLOSE=");

        // AddCommandList keeps the caller's ArrayList itself rather than a copy, so the item added
        // afterwards shows through.
        Assert.Same(received, commands.GetCommandList());
    }

    [Fact]
    public void CommandListClearsUntilDisposed()
    {
        CCommandList commands = new CCommandList();
        commands.AddCommand("Go", "home");

        // ClearList answers 0 and empties the list; after Dispose it answers -1.
        Assert.Equal(0, commands.ClearList());
        Assert.Empty(commands.GetCommandList());

        commands.Dispose();

        Assert.Equal(-1, commands.ClearList());
    }

    [Fact]
    public void FrameWithAKnownNameIsReplacedInPlace()
    {
        CFrameList frames = new CFrameList();
        frames.AddFrame("top", "http://a.com/", "", "");
        frames.AddFrame("main", "http://b.com/", "", "");
        frames.UpdateFrame(0, "top", "http://a.com/", "", "", new object());

        // A name already in the list replaces that entry's URL, post data and header in place,
        // keeps the count at 2 and drops the object that UpdateFrame set.
        frames.AddFrame("top", "http://c.com/", "p=1", "H: 1");

        Assert.Equal(2, frames.Count());
        Assert.Equal("http://c.com/", frames.GetFrameURL(0));
        Assert.Equal("p=1", frames.GetFramePostData(0));
        Assert.Equal("H: 1", frames.GetFrameHeader(0));
        Assert.Null(frames.GetFramepDisp(0));
        Assert.Equal("main", frames.GetFrameName(1));
    }

    [Fact]
    public void FrameListAnswersMinusOneForABadIndex()
    {
        CFrameList frames = new CFrameList();
        frames.AddFrame("top", "http://a.com/", "", "");

        // Index 1 is past the single frame: getters answer the string "-1" and UpdateFrame answers
        // -1.
        Assert.Equal("-1", frames.GetFrameName(1));
        Assert.Equal(-1, frames.UpdateFrame(1, "main", "http://b.com/", "", "", null));
    }
}
