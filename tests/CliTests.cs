using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

// The tests that run the service (under mono-service) run one at a time, after the others.
[CollectionDefinition("service", DisableParallelization = true)]
public class ServiceCollection
{
}

// The CLI as a user runs it (mono EvriVan.Cli.exe VERB ARGS, as root) against the service it starts.
[Collection("service")]
public class CliTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;

    public CliTests(MotoServer moto)
    {
        this.moto = moto;
    }

    // runs the CLI with its input redirected, checks its exit code and returns what it printed
    internal static string Run(int exitCode, params string[] args)
    {
        string folder = Path.GetDirectoryName(new Uri(typeof(CliTests).Assembly.CodeBase).LocalPath);
        ProcessStartInfo info = new ProcessStartInfo("mono", "EvriVan.Cli.exe " + string.Join(" ", Array.ConvertAll(args, arg => "\"" + arg + "\"")));
        info.WorkingDirectory = folder;
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        using (Process process = Process.Start(info))
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(60000))
            {
                process.Kill();
            }
            string output = process.StandardOutput.ReadToEnd();
            Assert.Equal(exitCode, process.ExitCode);
            return output;
        }
    }

    // starts the service and waits until its pipe takes a client. The drives of other tests have opened the pipe's
    // service end in this process too (CacheManager reports to it), so wait until the service has made the pipe anew.
    internal static void StartService(string verb = "start-service")
    {
        string pipe = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + ResourceLookup.GetString(17246));
        DateTime before = File.GetLastWriteTimeUtc(pipe);
        Run(0, verb, ServiceSettings.ServiceName);
        for (int i = 0; i < 300 && File.GetLastWriteTimeUtc(pipe) == before; i++)
        {
            Thread.Sleep(100);
        }
        using (NamedPipeClientStream probe = new NamedPipeClientStream(".", ResourceLookup.GetString(17246), PipeDirection.InOut))
        {
            probe.Connect(30000);
        }
    }

    internal static void StopService()
    {
        Run(0, "stop-service", ServiceSettings.ServiceName);
    }

    [Fact]
    public void UsageAndErrorsEndTheCli()
    {
        StopService();
        Assert.Contains("add-compatible ENDPOINT", Run(0));
        Assert.Equal("EvriVan is not running.", Run(1, "list").Trim());
        string missing = Run(0, "set-account");
        Assert.Contains("IndexOutOfRangeException", missing);
        Assert.EndsWith("Press any key to exit.", missing.Trim());
    }

    [Fact]
    public void DrivesAreAddedListedAndRemovedByLetter()
    {
        StartService();
        try
        {
            Run(0, "add-compatible", moto.Endpoint, "KEYC", "SECRETC", "cli-bucket/docs", "x");
            Run(0, "add-amazon", "KEYA", "SECRETA", "amz-bucket", "Y");
            string list = Run(0, "list");
            Assert.Contains("KEYC\tcli-bucket/docs\tX:", list);
            Assert.Contains("KEYA\tamz-bucket/\tY:", list);

            Run(0, "remove", "x");
            list = Run(0, "list");
            Assert.DoesNotContain("KEYC", list);
            Assert.Contains("KEYA\tamz-bucket/\tY:", list);
            Run(0, "uploads");
            Run(0, "remove", "Y");
            Assert.DoesNotContain("KEYA", Run(0, "list"));
        }
        finally
        {
            StopService();
        }
    }

    [Fact]
    public void SettingsSurviveARestartAndLicenceVerbsAreSent()
    {
        StartService();
        try
        {
            Run(0, "set-account", "Team drive");
            Run(0, "set-timeout", "90");
            Run(0, "activate", "KEY-123");
            Run(0, "register", "KEY-123");
            Run(0, "license");
            Run(0, "licence");
            StartService("restart-service");
            Run(0, "set-timeout", "0");

            AppConfig settings = null;
            ManualResetEvent received = new ManualResetEvent(false);
            HostClient.SettingsReceived = delegate (AppConfig config) { settings = config; received.Set(); };
            HostClient.Connect();
            HostClient.SendSettingsRequest();
            Assert.True(received.WaitOne(20000));
            Assert.Equal("Team drive", settings.AccountName);
            Assert.False(settings.TimeoutEnabled.BoolValue);
            Assert.Equal(90, settings.TimeoutValue.LongValue);
        }
        finally
        {
            StopService();
        }
        Assert.Equal("EvriVan is not running.", Run(1, "uploads").Trim());
    }
}
