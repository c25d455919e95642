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
        return Run(exitCode, Mono("EvriVan.Cli.exe", args));
    }

    // mono PROGRAM ARGS in the tests' folder
    private static ProcessStartInfo Mono(string program, params string[] args)
    {
        string folder = Path.GetDirectoryName(new Uri(typeof(CliTests).Assembly.CodeBase).LocalPath);
        ProcessStartInfo info = new ProcessStartInfo("mono", program + " " + string.Join(" ", Array.ConvertAll(args, arg => "\"" + arg + "\"")));
        info.WorkingDirectory = folder;
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        return info;
    }

    private static string Run(int exitCode, ProcessStartInfo info)
    {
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

    // starts the service and waits until its pipe takes a client
    internal static void StartService(string verb = "start-service")
    {
        Run(0, verb, ServiceSettings.ServiceName);
        using (NamedPipeClientStream probe = new NamedPipeClientStream(".", ResourceLookup.GetString(17246), PipeDirection.InOut))
        {
            probe.Connect(30000);
        }
    }

    internal static void StopService()
    {
        Run(0, "stop-service", ServiceSettings.ServiceName);
    }

    // the drive example for a bucket of the tests' S3 server, with the account of MotoServer.Connect
    private ProcessStartInfo Example(string bucket, params string[] args)
    {
        StorageProfile account = moto.Connect(bucket).Account;
        ProcessStartInfo info = Mono("DriveExample.exe", args);
        info.EnvironmentVariables["S3_ENDPOINT"] = account.ApiEndpoint;
        info.EnvironmentVariables["S3_KEY"] = account.AccessKey;
        info.EnvironmentVariables["S3_SECRET"] = account.SecretKey;
        info.EnvironmentVariables["S3_BUCKET"] = bucket;
        info.EnvironmentVariables["DRIVE"] = "B";
        return info;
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
            // the drive example beside the service: its drive reports to RemoteLogger for over a second while it
            // uploads, and the service keeps its pipe when the example ends; a refusal by the drive is one line
            Assert.Equal("error 31: \\Bad_Bucket!", Run(1, Example("", "mkdir", "\\Bad_Bucket!")).Trim());
            Run(0, Example("", "mkdir", "\\beside"));
            Assert.Contains("uploaded", Run(0, Example("beside", "put", "EvriVan.Cli.exe", "\\f.bin")));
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
