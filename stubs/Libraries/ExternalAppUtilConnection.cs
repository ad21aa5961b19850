// Stand-in for the connection library between the browser and the classroom-management console. It connects
// over TCP to localhost at the port that CMC_PORT names (5390 when unset) and carries each message as one frame,
// written with BinaryWriter: msgid, classroom and session (empty for null), the data's length and the data.
namespace Pridelio.ExternalApplicationUtil;

using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

public interface IExternalAppUtilMessagingInteface
{
    void ReceiveMessage(byte[] bData, int length, int msgid, object classroom, object session);
}

public static class ExtUtilConnectionCommons
{
    public enum ConnectionType
    {
        CONNECTION_WINSOCK
    }
}

public class ExternalAppUtilConnection
{
    public static ExternalAppUtilConnection GetExtAppConnection(ExtUtilConnectionCommons.ConnectionType type,
        IExternalAppUtilMessagingInteface messaging)
    {
        return new AppSideExtAppUtilConnection();
    }
}

public class AppSideExtAppUtilConnection : ExternalAppUtilConnection
{
    public delegate void HandlerReceiveMessage(byte[] bData, int length, int msgid, object classroom, object session);

    public event HandlerReceiveMessage eventReceiveMessage;

    private readonly TcpClient client;

    private readonly BinaryWriter writer;

    public AppSideExtAppUtilConnection()
    {
        string port = Environment.GetEnvironmentVariable("CMC_PORT");
        client = new TcpClient("localhost", port == null ? 5390 : int.Parse(port));
        writer = new BinaryWriter(client.GetStream());
        Thread reader = new Thread(ReadFrames);
        reader.IsBackground = true;
        reader.Start(new BinaryReader(client.GetStream()));
    }

    private void ReadFrames(object readerObject)
    {
        BinaryReader reader = (BinaryReader)readerObject;
        try
        {
            while (true)
            {
                int msgid = reader.ReadInt32();
                string classroom = reader.ReadString();
                string session = reader.ReadString();
                byte[] data = reader.ReadBytes(reader.ReadInt32());
                eventReceiveMessage?.Invoke(data, data.Length, msgid, classroom, session);
            }
        }
        catch (Exception)
        {
            // The console or Stop closed the connection.
        }
    }

    public void Start(int msgid, object classroom, object session)
    {
        PassData(null, msgid, classroom, session);
    }

    public void Stop(int msgid, object classroom, object session)
    {
        PassData(null, msgid, classroom, session);
        client.Close();
    }

    public void PassData(byte[] data, int msgid, object classroom, object session)
    {
        lock (writer)
        {
            writer.Write(msgid);
            writer.Write(classroom == null ? "" : classroom.ToString());
            writer.Write(session == null ? "" : session.ToString());
            writer.Write(data == null ? 0 : data.Length);
            writer.Write(data ?? new byte[0]);
            writer.Flush();
        }
    }
}
