// Stand-in for the teacher's classroom-management console: it listens on localhost at CMC_PORT (5390 when
// unset), prints each frame that the receiver sends and sends one frame for each line typed:
//   0 SESSION                 the setting request, with classroom "classroom" and that session
//   1                         quit
//   2 CMD=V_|_CMD=V...        the commands as a BinaryFormatter ArrayList
//   3 CMD=V_|_CMD=V...        the commands as a BinaryFormatter Hashtable
//   text ANYTHING             msg 2 carrying the rest of the line as plain UTF-8 text
// Frames are those of the stub connection: msgid, classroom, session, the data's length and the data.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;

string port = Environment.GetEnvironmentVariable("CMC_PORT") ?? "5390";
TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
listener.Start();
Console.WriteLine("Waiting for the receiver on port " + port);
TcpClient receiver = listener.AcceptTcpClient();
Console.WriteLine("Receiver connected");
BinaryWriter writer = new BinaryWriter(receiver.GetStream());

Thread frames = new Thread(() =>
{
    BinaryReader reader = new BinaryReader(receiver.GetStream());
    try
    {
        while (true)
        {
            int msgid = reader.ReadInt32();
            string classroomOf = reader.ReadString();
            string sessionOf = reader.ReadString();
            string data = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            Console.WriteLine("msg " + msgid + " classroom=" + classroomOf + " session=" + sessionOf + " data=" + data);
        }
    }
    catch (Exception)
    {
        // The receiver, or the end of this stand-in's input, closed the connection.
    }
    Console.WriteLine("Receiver disconnected");
    Environment.Exit(0);
});
frames.IsBackground = true;
frames.Start();

string classroom = "";
string session = "";
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Split(' ', 2);
    string rest = parts.Length > 1 ? parts[1] : "";
    int msgid = 2;
    byte[] payload = new byte[0];
    switch (parts[0])
    {
        case "0":
            msgid = 0;
            classroom = "classroom";
            session = rest;
            break;
        case "1":
            msgid = 1;
            break;
        case "2":
            payload = Serialized(new ArrayList(rest.Split("_|_")));
            break;
        case "3":
            Hashtable table = new Hashtable();
            foreach (string item in rest.Split("_|_"))
            {
                string[] keyValue = item.Split('=', 2);
                table[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : "";
            }
            msgid = 3;
            payload = Serialized(table);
            break;
        case "text":
            payload = Encoding.UTF8.GetBytes(rest);
            break;
        default:
            Console.WriteLine("Type 0 SESSION, 1, 2 CMD=V_|_CMD=V, 3 CMD=V_|_CMD=V or text ANYTHING");
            continue;
    }
    writer.Write(msgid);
    writer.Write(classroom);
    writer.Write(session);
    writer.Write(payload.Length);
    writer.Write(payload);
    writer.Flush();
}
receiver.Close();

static byte[] Serialized(object graph)
{
    MemoryStream stream = new MemoryStream();
    new BinaryFormatter().Serialize(stream, graph);
    return stream.ToArray();
}
