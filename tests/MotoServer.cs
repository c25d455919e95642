using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using evrivan_lib;

// S3 for tests: moto_server (from PATH) on 127.0.0.1 and a free port, for the life of a test class.
// Use: class MyTests : IClassFixture<MotoServer> { public MyTests(MotoServer moto) {...} }
public class MotoServer : IDisposable
{
    public readonly string Endpoint;
    private readonly Process process;

    public MotoServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Endpoint = "127.0.0.1:" + port;
        AppConfig.Current.UseHttps.BoolValue = false; // moto serves plain http

        ProcessStartInfo info = new ProcessStartInfo("moto_server", "-H 127.0.0.1 -p " + port);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        process = Process.Start(info);
        process.OutputDataReceived += delegate { };
        process.ErrorDataReceived += delegate { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        for (int i = 0; i < 300; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return;
            }
            catch (SocketException)
            {
                if (process.HasExited)
                    break;
                Thread.Sleep(100);
            }
        }
        Dispose();
        throw new Exception("moto_server did not start on " + Endpoint);
    }

    // An S3-compatible drive connection to "bucket" or "bucket/key" on this server (V2 signing, path-style).
    // moto reads a V2 Authorization value with exactly four '/' as a V4 credential scope and answers 500;
    // an access key with more '/' never gives four.
    public StorageConnection Connect(string bucketAndKey)
    {
        StorageConnection connection = new StorageConnection(StorageType.S3Compatible, "test/key/with/more/than/four/slashes", "testsecret", bucketAndKey, new S3Options());
        connection.Account.ApiEndpoint = Endpoint;
        return connection;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit(5000);
        }
        process.Dispose();
    }
}
