using System;
using System.Collections.Concurrent;
using CallbackFS;
using Xunit;

// The service's commands: the drive commands in this process (the CBFS stand-in shows the mounts), the others
// through the pipe, HostClient against the service under mono-service.
[Collection("service")]
public class ServiceTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;
    private readonly BlockingCollection<object> replies = new BlockingCollection<object>();
    private readonly BlockingCollection<string> uploads = new BlockingCollection<string>();

    public ServiceTests(MotoServer moto)
    {
        this.moto = moto;
    }

    private MountConfig Drive(string bucket, string letter)
    {
        MountConfig drive = new MountConfig();
        drive.profile = moto.Connect(bucket);
        drive.mountName = letter;
        return drive;
    }

    private object Ask(Action send)
    {
        send();
        object reply;
        Assert.True(replies.TryTake(out reply, 20000));
        return reply;
    }

    [Fact]
    public void DriveCommandsMountUnmountReplaceAndRemoveASavedDrive()
    {
        MountConfig drive = Drive("any-bucket", "Q:");
        ServiceCommands.AddMount(drive);
        Assert.Same(drive, EntryCache.Find(drive.accountId));
        Assert.NotNull(CallbackFileSystem.Find("Q:"));
        ServiceCommands.Unmount(drive.accountId);
        Assert.Null(CallbackFileSystem.Find("Q:"));
        ServiceCommands.Mount(drive.accountId);
        Assert.NotNull(CallbackFileSystem.Find("Q:"));

        MountConfig moved = new MountConfig(drive.SaveToXml());
        moved.mountName = "P:";
        ServiceCommands.UpdateMount(moved);
        Assert.Null(CallbackFileSystem.Find("Q:"));
        Assert.NotNull(CallbackFileSystem.Find("P:"));
        Assert.Equal("P:", EntryCache.Find(drive.accountId).mountName);

        ServiceCommands.RemoveMount(drive.accountId);
        Assert.Null(CallbackFileSystem.Find("P:"));
        Assert.Null(EntryCache.Find(drive.accountId));
    }

    [Fact]
    public void PipeCommandsReachTheirHandlersAndAnswer()
    {
        HostClient.SettingsReceived = settings => replies.Add(settings);
        HostClient.DrivesReceived = drives => replies.Add(drives);
        HostClient.BucketListReceived = HostClient.BucketAccessReceived = HostClient.BucketCreatedReceived = message => replies.Add(message);
        // every drive also reports its uploads each second (CacheManager's monitor): apart from the other replies
        HostClient.UploadsReceived = (id, entries) => uploads.Add(id + " " + entries.Length);
        HostClient.DriverStatusReceived = text => replies.Add(text);
        HostClient.RegistrationReceived = (registered, state) => replies.Add(registered);
        HostClient.StatusReceived = flag => replies.Add(flag);
        HostClient.DaysLeftReceived = days => replies.Add(days);
        CliTests.StartService();
        try
        {
            // the first request connects
            Assert.IsType<AppConfig>(Ask(HostClient.SendSettingsRequest));
            // settings text applied and saved (moto serves plain http)
            HostClient.SendSettingsText("<Variables><UseHttps Value=\"False\" /></Variables>");
            HostClient.SendProxySettings("<Variables><ProxyHost Value=\"proxy.test\" /></Variables>");
            AppConfig settings = (AppConfig)Ask(HostClient.SendSettingsRequest);
            Assert.False(settings.UseHttps.BoolValue);
            Assert.Equal("proxy.test", settings.ProxyHost.Value);
            HostClient.SendProxySettings("<Variables><ProxyHost Value=\"\" /></Variables>");

            // a bucket is created, listed with the account's buckets and found accessible
            MountConfig drive = Drive("pipe-bucket", "K:");
            Assert.False(((XmlEnvelope)Ask(() => HostClient.SendCreateBucketRequest(drive))).HasError);
            Assert.Contains("pipe-bucket", (string[])((XmlEnvelope)Ask(() => HostClient.SendListBucketsRequest(drive))).Tag);
            Assert.True((bool)((XmlEnvelope)Ask(() => HostClient.SendCheckBucketRequest(drive.profile))).Tag);

            // the drive is added, its pending uploads reported (none), and removed
            Assert.Contains((MountConfig[])Ask(() => HostClient.SendAddDrive(drive)), d => d.accountId == drive.accountId);
            HostClient.SendUploadsRequest();
            string report;
            while (uploads.TryTake(out report, 20000) && report != drive.accountId + " 0")
            {
            }
            Assert.Equal(drive.accountId + " 0", report);
            Assert.DoesNotContain((MountConfig[])Ask(() => HostClient.SendRemoveDrive(drive.accountId)), d => d.accountId == drive.accountId);
            Assert.StartsWith("CBFS driver", (string)Ask(HostClient.SendDriverStatusRequest));

            // no licence or registration: every such command answers "not registered" (no days, no key taken)
            Assert.False((bool)Ask(() => HostClient.SendNote("KEY-123")));
            Assert.False((bool)Ask(HostClient.SendRegistrationRequest));
            Assert.False((bool)Ask(() => HostClient.SendCreate("KEY-123")));
            Assert.False((bool)Ask(() => HostClient.SendFourFields("name", "company", "mail", "KEY-123")));
            Assert.False((bool)Ask(HostClient.SendResetSession));
            Assert.Equal(0, Ask(HostClient.SendSync));

            // RemoteLogger's own answers: the version, the free drive letters, the header rules, and a client's log
            // line, which comes back as the service logs it
            HostClient.VersionReceived = text => replies.Add(text);
            HostClient.FreeLettersReceived = letters => replies.Add(letters);
            HostClient.HeadersReceived = headers => replies.Add(headers);
            HostClient.LogEntryReceived = entry => { if (entry.Message.Contains("forwarded line")) replies.Add(entry.Message); };
            Assert.Equal(VersionInfo.Current, Ask(HostClient.SendVersionRequest));
            Assert.Contains("K:", (string[])Ask(HostClient.SendFreeLettersRequest));
            HostClient.SendHeaders(new[] { new ConfigEntry { NamePattern = "pipe-*", KeyPattern = "*", HeaderEntry = new FileTypeEntry("x-amz-meta-team", "blue") } });
            Assert.Equal("blue", ((ConfigEntry[])Ask(HostClient.SendHeadersRequest))[0].HeaderEntry.Value);
            HostClient.SendHeaders(new ConfigEntry[0]);
            Assert.Contains("forwarded line", (string)Ask(() => HostClient.SendDebugLog("forwarded line")));
        }
        finally
        {
            CliTests.StopService();
        }
    }
}
