using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

// The base of the named pipe's two ends: the service's RemoteLogger and the clients' HostClient.
public abstract class LoggerBase
{
}

// One end of the named pipe between the service and a client. The service's end listens and takes
// the next client when one leaves; a client's end connects to it. Pipes have byte mode only under Mono,
// so each message goes as its length (4 bytes) followed by its bytes.
public class MessageChannel
{
    public delegate void DataHandler(byte[] data);

    public event DataHandler DataReceived;

    // The pipe this process serves: the service's, set when the service starts. A listening end of another pipe stays
    // closed: under Mono a listening end takes the pipe's path from the process that serves it, and deletes it when
    // its own process ends, so a process that mounts drives (their RemoteLogger opens the service's end) must leave
    // the running service's pipe alone.
    public static string ServedPipe;

    private readonly bool listening;
    private readonly object sendLock = new object();
    private PipeStream stream;
    private Thread listener;

    // The service's end.
    public MessageChannel() : this(true)
    {
    }

    public MessageChannel(bool listening)
    {
        this.listening = listening;
    }

    public bool IsConnected
    {
        get
        {
            PipeStream current = stream;
            return current != null && current.IsConnected;
        }
    }

    public void Connect(string pipeName)
    {
        if (listening)
        {
            if (listener == null && pipeName == ServedPipe)
            {
                listener = new Thread(() => Listen(pipeName));
                listener.IsBackground = true;
                listener.Start();
            }
            return;
        }

        NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
        client.Connect(2000);
        stream = client;
        Thread reader = new Thread(() => Receive(client));
        reader.IsBackground = true;
        reader.Start();
    }

    public void Send(byte[] data)
    {
        byte[] message = new byte[4 + data.Length];
        BitConverter.GetBytes(data.Length).CopyTo(message, 0);
        data.CopyTo(message, 4);
        lock (sendLock)
        {
            stream.Write(message, 0, message.Length);
            stream.Flush();
        }
    }

    // The next instance is made before a client is served, so that the pipe stays open for the clients after it.
    private void Listen(string pipeName)
    {
        NamedPipeServerStream next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte);
        while (true)
        {
            NamedPipeServerStream server = next;
            server.WaitForConnection();
            next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte);
            stream = server;
            Receive(server);
        }
    }

    // Raises DataReceived with each message until the other end leaves.
    private void Receive(PipeStream pipe)
    {
        try
        {
            byte[] length = new byte[4];
            while (ReadFully(pipe, length))
            {
                byte[] data = new byte[BitConverter.ToInt32(length, 0)];
                if (!ReadFully(pipe, data)) break;

                DataHandler handler = DataReceived;
                if (handler != null) handler(data);
            }
        }
        catch (IOException)
        {
        }
        pipe.Dispose();
    }

    private static bool ReadFully(Stream pipe, byte[] buffer)
    {
        int done = 0;
        while (done < buffer.Length)
        {
            int read = pipe.Read(buffer, done, buffer.Length - done);
            if (read == 0) return false;
            done += read;
        }
        return true;
    }
}
