// Does the browser's part for Receiver.dll, and no more: `dotnet run --project example -- MODE`, where MODE is
// 0 (the ActiveX browser, the default) or 1 (the student browser). It prints each event of the receiver, and
// for each URL typed it asks the receiver, as a browser does before it navigates, what to show.
using System;
using Receiver;

int mode = args.Length > 0 ? int.Parse(args[0]) : 0;
CReceiver receiver = new CReceiver();

void Quit()
{
    receiver.ReleaseReceiver();
    Environment.Exit(0);
}

receiver.GetBHOMode += () => mode;
receiver.GoToFrameEventHandler += (url, frame, postData, header, reset) =>
{
    Console.WriteLine("GoToFrame url=" + url + " frame=" + frame + " postdata=" + postData + " header=" + header + " reset=" + reset);
    if (frame != "")
    {
        // A browser asks for the next frame once this one has loaded.
        receiver.RequestFrames();
    }
};
receiver.SetToolBarEventHandler += value => Console.WriteLine("SetToolBar " + value);
receiver.IEQuitEventHandler += () =>
{
    Console.WriteLine("IEQuit");
    Quit();
};
receiver.GoHomeEventHandler += () => Console.WriteLine("GoHome");
receiver.StopNavigation += () => Console.WriteLine("StopNavigation");
receiver.BrowsingModeChanged += strict => Console.WriteLine("BrowsingModeChanged " + strict);
receiver.BrowsingTimeout += timeout => Console.WriteLine("BrowsingTimeout " + timeout);
receiver.ChangeHomePage += url => Console.WriteLine("ChangeHomePage " + url);
receiver.Init("");

string typed;
while ((typed = Console.ReadLine()) != null)
{
    if (receiver.GetDenyBrowsing())
    {
        Console.WriteLine(receiver.GetDenyBrowsingPageContent(""));
    }
    else if (receiver.GetBrowsingMode() == 0 && !receiver.FindUrlFromList(typed))
    {
        Console.WriteLine(receiver.GetAllowedHtml(""));
    }
    else
    {
        Console.WriteLine("navigate " + typed);
    }
}
Quit();
