/*
 * Each test builds Browser objects, which listen as the console and accept the receiver's
 * connection during Init, then checks the frames that the console reads and the state that the
 * receiver reports.
 */
using Xunit;

/// <summary>The receiver and the console over the stub connection.</summary>
public class ConnectionTests
{
    [Fact]
    public void InitResetsStateAndAnnouncesTheBrowserMode()
    {
        using Browser activeX = new Browser(0);
        using Browser student = new Browser(1);

        // The first frame after Init has an empty classroom, session and data, and its msgid
        // depends on the mode that Browser hands to GetBHOMode.
        Assert.Equal("16   ", activeX.ConsoleReads());
        Assert.Equal("14   ", student.ConsoleReads());
        Assert.Equal(-1, activeX.Receiver.GetBrowsingMode());
        Assert.Equal(0, activeX.Receiver.GetFrameList().Count());
        Assert.False(activeX.Receiver.GetSettingsRefreshed());
    }

    [Fact]
    public void SettingRequestIsStoredAndAnswered()
    {
        using Browser browser = new Browser(0);
        // Drains the Init frame so that the next read gets the answer to the setting request.
        browser.ConsoleReads();

        browser.ConsoleSends(0, "room", "s1");

        Assert.Equal("15 room s1 SETTINGREQUEST=s1", browser.ConsoleReads());
    }

    [Fact]
    public void QuitOrderClosesTheBrowser()
    {
        using Browser browser = new Browser(0);

        browser.ConsoleSends(1, "", "");

        Assert.Equal(new[] { "IEQuit" }, browser.Events(1));
    }

    [Fact]
    public void SendCommandEscapesLettersAndCarriesTheStoredSession()
    {
        using Browser browser = new Browser(0);
        browser.ConsoleReads();
        browser.ConsoleSends(0, "room", "s1");
        browser.ConsoleReads();

        browser.Receiver.SendCommand("Hyvä");

        // The ä goes out as &Sfa, and the classroom and session are those stored from the msgid 0
        // frame.
        Assert.Equal("15 room s1 Hyv&Sfa", browser.ConsoleReads());
    }

    [Fact]
    public void ReleaseSendsStopAndDisconnects()
    {
        using Browser browser = new Browser(0);
        browser.ConsoleReads();

        browser.Receiver.ReleaseReceiver();

        Assert.Equal("16   ", browser.ConsoleReads());
        // A read of zero bytes means the receiver closed its end after sending that frame.
        Assert.True(browser.ConsoleClosed());
    }
}
