using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Receiver;
using Xunit;

// Every test that joins a receiver sets CMC_PORT to its own console, so none may run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Joins a CReceiver as the browser does, records each event that it raises, and plays the console on a
/// TcpListener of its own, with frames in the stub connection's form.
/// </summary>
sealed class Browser : IDisposable
{
    public readonly CReceiver Receiver = new CReceiver();

    private readonly List<string> events = new List<string>();

    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    private readonly TcpClient console;

    public Browser(int mode)
    {
        listener.Start();
        Environment.SetEnvironmentVariable("CMC_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        Receiver.GetBHOMode += () => mode;
        Receiver.GoToFrameEventHandler += (url, frame, postData, header, reset) =>
            Add("GoToFrame " + url + "|" + frame + "|" + postData + "|" + header + "|" + reset);
        Receiver.SetToolBarEventHandler += value => Add("SetToolBar " + value);
        Receiver.IEQuitEventHandler += () => Add("IEQuit");
        Receiver.GoHomeEventHandler += () => Add("GoHome");
        Receiver.StopNavigation += () => Add("StopNavigation");
        Receiver.BrowsingTimeout += timeout => Add("BrowsingTimeout " + timeout);
        Receiver.ChangeHomePage += url => Add("ChangeHomePage " + url);
        Receiver.Init("");
        console = listener.AcceptTcpClient();
        console.ReceiveTimeout = 5000;
    }

    private void Add(string item)
    {
        lock (events)
        {
            events.Add(item);
        }
    }

    /// <summary>The events raised so far; waits up to five seconds for at least <paramref name="count"/>.</summary>
    public string[] Events(int count = 0)
    {
        for (int i = 0; i < 50 && events.Count < count; i++)
        {
            Thread.Sleep(100);
        }
        lock (events)
        {
            return events.ToArray();
        }
    }

    /// <summary>Hands a message to the handler that the connection calls.</summary>
    public void Receive(int msgid, byte[] data)
    {
        Receiver.ReceiveMessageEvent(data, data.Length, msgid, "room", "s1");
    }

    public void SendInfo(params object[] commands)
    {
        Receive(2, Serialized(new ArrayList(commands)));
    }

    public static byte[] Serialized(object graph)
    {
        MemoryStream stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, graph);
        return stream.ToArray();
    }

    public void ConsoleSends(int msgid, string classroom, string session)
    {
        BinaryWriter writer = new BinaryWriter(console.GetStream());
        writer.Write(msgid);
        writer.Write(classroom);
        writer.Write(session);
        writer.Write(0);
        writer.Flush();
    }

    /// <summary>The next frame that the console gets, as "msgid classroom session text".</summary>
    public string ConsoleReads()
    {
        BinaryReader reader = new BinaryReader(console.GetStream());
        int msgid = reader.ReadInt32();
        string classroom = reader.ReadString();
        string session = reader.ReadString();
        return msgid + " " + classroom + " " + session + " " + Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadInt32()));
    }

    public bool ConsoleClosed()
    {
        return console.GetStream().Read(new byte[1], 0, 1) == 0;
    }

    public void Dispose()
    {
        console.Close();
        listener.Stop();
    }
}
