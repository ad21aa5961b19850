/*
 * Hands console messages straight to ReceiveMessageEvent through Browser, as a msgid 2 ArrayList
 * of COMMAND=VALUE strings, a msgid 3 Hashtable or msgid 2 plain text, then compares the events
 * raised and the receiver's getters. Events is called without a count and so does not wait: these
 * tests expect each event before ReceiveMessageEvent returns, except the first test, which sleeps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Text;
using System.Threading;
using Receiver;
using Xunit;

/// <summary>The console's messages as the connection hands them to the receiver.</summary>
public class MessageTests
{
    [Fact]
    public void UnconnectedStudentBrowserClosesAfterTenSeconds()
    {
        using Browser activeX = new Browser(0);
        using Browser student = new Browser(1);

        // Sleeps past ten seconds with no setting request sent; only the browser built in mode 1
        // raises IEQuit in that time.
        Thread.Sleep(10500);

        Assert.Empty(activeX.Events());
        Assert.Equal(new[] { "IEQuit" }, student.Events());
    }

    [Fact]
    public void SendInfoListRunsEachCommandInOrder()
    {
        using Browser browser = new Browser(0);

        browser.SendInfo("SETSHOWTOOLBAR=1", "SETSHOWTOOLBAR=0");

        Assert.Equal(new[] { "SetToolBar 1", "SetToolBar 0" }, browser.Events());
    }

    [Fact]
    public void InitInfoTableRunsEachEntry()
    {
        using Browser browser = new Browser(0);

        // Each entry runs as a command with its value; Hashtable order is not fixed, so the test
        // checks getters rather than event order.
        browser.Receive(3, Browser.Serialized(new Hashtable { { "SETFOLLOWMODE", "1" }, { "SETBLOCKPOPUP", "1" } }));

        Assert.Equal(1, browser.Receiver.GetFollowMode());
        Assert.True(browser.Receiver.GetPopUp());
    }

    [Fact]
    public void PlainTextIsSplitAndUnescaped()
    {
        using Browser browser = new Browser(0);

        // The text is split at _|_ and &Sfa turns back into ä; GOTOURL raises ChangeHomePage and
        // then GoToFrame with reset True.
        browser.Receive(2, Encoding.UTF8.GetBytes("GOTOURL=http://a.com/&Sfa_|_CLOSE="));

        Assert.Equal(new[] { "ChangeHomePage http://a.com/ä", "GoToFrame http://a.com/ä||||True", "IEQuit" },
            browser.Events());
    }

    [Fact]
    public void TypeOutsideTheBindersListMakesThePayloadText()
    {
        using Browser browser = new Browser(0);

        // The string is wrapped in _|_ so that, when the payload is read as text, CLOSE= is a
        // piece of its own amid the serialized bytes.
        browser.SendInfo("_|_CLOSE=_|_", new Version(1, 0));

        Assert.Equal(new[] { "IEQuit" }, browser.Events());
    }

    [Fact]
    public void FramesAreCreatedLoadedInTurnAndCleared()
    {
        using Browser browser = new Browser(0);

        // CREATEFRAME's value is url|name|postdata|header. LOADFRAMES stops navigation and sends
        // the first frame with reset True; RequestFrames then sends the next with reset False and
        // moves the counter to 1.
        browser.SendInfo("CREATEFRAME=http://a.com/|top|p=1|H: 1", "CREATEFRAME=http://b.com/|main||", "LOADFRAMES=");
        browser.Receiver.RequestFrames();

        Assert.Equal(new[] { "StopNavigation", "GoToFrame http://a.com/|top|p=1|H: 1|True", "GoToFrame http://b.com/|main|||False" },
            browser.Events());
        Assert.Equal(1, browser.Receiver.GetFrameCounter());
        Assert.Equal("main", browser.Receiver.GetFrameList().GetFrameName(1));

        browser.SendInfo("CLEARFRAME=");

        Assert.Equal(0, browser.Receiver.GetFrameList().Count());
    }

    [Fact]
    public void KnownFrameNameIsReplacedAndRequestFramesStopsAtTheLast()
    {
        using Browser browser = new Browser(0);

        // The second "top" replaces the first, so one frame remains; RequestFrames at the last
        // frame raises nothing and the counter stays 0.
        browser.SendInfo("CREATEFRAME=http://a.com/|top||", "CREATEFRAME=http://c.com/|top||", "LOADFRAMES=");
        browser.Receiver.RequestFrames();

        Assert.Equal(1, browser.Receiver.GetFrameList().Count());
        Assert.Equal(new[] { "StopNavigation", "GoToFrame http://c.com/|top|||True" }, browser.Events());
        Assert.Equal(0, browser.Receiver.GetFrameCounter());
    }

    [Fact]
    public void LoadFramesWithoutFramesRefreshes()
    {
        using Browser browser = new Browser(0);

        // With no frames, LOADFRAMES falls back to a refresh with reset False and marks the
        // settings refreshed.
        browser.SendInfo("LOADFRAMES=");

        Assert.Equal(new[] { "StopNavigation", "GoToFrame refresh||||False" }, browser.Events());
        Assert.True(browser.Receiver.GetSettingsRefreshed());
    }

    [Fact]
    public void NavigationCommandsRaiseTheirEvents()
    {
        using Browser browser = new Browser(0);

        // REFRESH sends the URL "refresh", and a toolbar value of 2 comes out as 0.
        browser.SendInfo("REFRESH=", "GOTOURL=http://a.com/", "SETSHOWTOOLBAR=2", "BROWSETIMEOUT=30", "CLOSE=");

        Assert.Equal(new[] { "GoToFrame refresh||||False", "ChangeHomePage http://a.com/", "GoToFrame http://a.com/||||True",
            "SetToolBar 0", "BrowsingTimeout 30", "IEQuit" }, browser.Events());
    }

    [Fact]
    public void DisabledBhoModeClosesOnlyTheActiveXBrowser()
    {
        using Browser activeX = new Browser(0);
        using Browser student = new Browser(1);

        // "0" equals CMC_BROWSER_VALUE_BHO_DISABLED; only the browser whose GetBHOMode answers 0
        // quits.
        activeX.SendInfo("BHOMODE=0");
        student.SendInfo("BHOMODE=0");

        Assert.Equal(new[] { "IEQuit" }, activeX.Events());
        Assert.Empty(student.Events());
    }

    [Fact]
    public void BrowsingRulesFollowTheCommands()
    {
        using Browser browser = new Browser(0);

        browser.SendInfo("SETBROWSINGMODE=0", "SETFOLLOWMODE=1", "SETBLOCKPOPUP=1", "UPDATELIST=a.com||b.com", "DENYBROWSING=1");

        Assert.Equal(0, browser.Receiver.GetBrowsingMode());
        Assert.Equal(1, browser.Receiver.GetFollowMode());
        Assert.True(browser.Receiver.GetPopUp());
        Assert.True(browser.Receiver.GetDenyBrowsing());
        Assert.True(browser.Receiver.FindUrlFromList("http://b.com/x"));
        Assert.False(browser.Receiver.FindUrlFromList("http://c.com/?b.com"));
        Assert.True(browser.Receiver.GetSettingsRefreshed());
        // The commands above set the refreshed flag, and it stays set until cleared here.
        browser.Receiver.SetSettingsRefreshed(false);
        Assert.False(browser.Receiver.GetSettingsRefreshed());
    }

    [Fact]
    public void DenyBrowsingBlanksWithoutFollowModeAndGoesHomeOnlyAfterADenial()
    {
        using Browser browser = new Browser(0);

        // Six commands raise three events: the leading DENYBROWSING=0 comes before any denial and
        // raises nothing, and follow mode, set to 1 here, ends at 0.
        browser.SendInfo("DENYBROWSING=0", "SETFOLLOWMODE=1", "DENYBROWSING=1", "DENYBROWSING=0",
            "FORCEDENYBROWSING=1", "DENYBROWSING=1");

        Assert.Equal(new[] { "GoHome", "GoToFrame about:blank||||False", "GoToFrame about:blank||||False" }, browser.Events());
        Assert.Equal(0, browser.Receiver.GetFollowMode());
    }

    [Fact]
    public void UpdateListReplacesTheListSplitAtBars()
    {
        using Browser browser = new Browser(0);

        browser.SendInfo("UPDATELIST=a.com||b.com", "UPDATELIST=c.com|d.com");

        Assert.False(browser.Receiver.FindUrlFromList("http://a.com/"));
        Assert.True(browser.Receiver.FindUrlFromList("http://www.d.com/"));
        Assert.False(browser.Receiver.FindUrlFromList(""));
    }

    [Fact]
    public void InfoPagesShowTheirBannersAndTheAllowedLinks()
    {
        using Browser browser = new Browser(0);

        // With no list the allowed page says so; the deny page shows the GIF banner with id 108
        // from Receiver.dll's resources.
        Assert.Contains("No allowed links.", browser.Receiver.GetAllowedHtml(""));
        Assert.Contains("<img src=\"res://Receiver.dll/GIF/108\"", browser.Receiver.GetDenyBrowsingPageContent(""));

        browser.SendInfo("UPDATELIST=http://a.com/?x=1&y=2|b.com");
        string html = browser.Receiver.GetAllowedHtml("");

        Assert.Contains("<img src=\"res://Receiver.dll/JPG/109\"", html);
        Assert.Contains("<a href=\"http://a.com/?x=1&amp;y=2\">http://a.com/?x=1&amp;y=2</a>", html);
        Assert.Contains("<a href=\"http://b.com\">http://b.com</a>", html);
    }

    [Fact]
    public void BannersAreResourcesOfReceiverDll()
    {
        // Both banners must begin with the standard GIF and JPEG signature bytes.
        Assert.Equal("GIF89a", Encoding.ASCII.GetString(Win32Resource("GIF", 108), 0, 6));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, Win32Resource("JPG", 109)[..2]);
    }

    /// <summary>Reads a resource of Receiver.dll's Win32 resource table by type and id, as res:// does.</summary>
    private static byte[] Win32Resource(string type, int id)
    {
        using PEReader pe = new PEReader(File.OpenRead(typeof(CReceiver).Assembly.Location));
        // The resource directory's address comes from the PE header; the section data read from
        // that address holds the root directory at offset 0.
        DirectoryEntry table = pe.PEHeaders.PEHeader.ResourceTableDirectory;
        byte[] rsrc = pe.GetSectionData(table.RelativeVirtualAddress).GetContent(0, table.Size).ToArray();

        // The offset that the entry of the directory at this offset names, for the first entry when name is null.
        int Find(int directory, string name)
        {
            // A directory's 16-byte header ends with the counts of named and of numbered entries,
            // and its 8-byte entries follow.
            int count = BitConverter.ToUInt16(rsrc, directory + 12) + BitConverter.ToUInt16(rsrc, directory + 14);
            for (int entry = directory + 16; entry < directory + 16 + 8 * count; entry += 8)
            {
                int key = BitConverter.ToInt32(rsrc, entry);
                int text = key & 0x7fffffff;
                // A key with its top bit set points, once that bit is masked off, to a name stored
                // as a 16-bit length and UTF-16 characters; otherwise the key is the numeric id,
                // compared as text, so id 108 matches "108".
                string entryName = key < 0 ? Encoding.Unicode.GetString(rsrc, text + 2, 2 * BitConverter.ToUInt16(rsrc, text)) : key.ToString();
                if (name == null || entryName == name)
                {
                    // The second field is the offset of a subdirectory or data entry; masking
                    // clears the top bit that marks a subdirectory.
                    return BitConverter.ToInt32(rsrc, entry + 4) & 0x7fffffff;
                }
            }
            throw new KeyNotFoundException(name);
        }

        // Three levels are walked: type, then id, then the first language entry, which leads to a
        // data entry holding the data's RVA and its size.
        int data = Find(Find(Find(0, type), id.ToString()), null);
        return pe.GetSectionData(BitConverter.ToInt32(rsrc, data)).GetContent(0, BitConverter.ToInt32(rsrc, data + 4)).ToArray();
    }
}
