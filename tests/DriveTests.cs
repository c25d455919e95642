using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CallbackFS;
using Xunit;

// The drive (MountConfig's CBFS handlers) against moto: each test plays the operating system through the CBFS stand-in.
public class DriveTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;

    public DriveTests(MotoServer moto)
    {
        this.moto = moto;
    }

    private MountConfig Mount(string bucket, string letter, bool skipHiddenEntries = false)
    {
        MountConfig drive = new MountConfig();
        drive.profile = moto.Connect(bucket);
        drive.mountName = letter + ":";
        drive.skipHiddenEntries = skipHiddenEntries;
        drive.Start();
        return drive;
    }

    // a new bucket, made as a folder at the root of a drive without a bucket
    private MountConfig MountNewBucket(string bucket, string letter, bool skipHiddenEntries = false)
    {
        MountConfig root = Mount(null, "R");
        Os(root).RaiseCloseFile(Os(root).RaiseCreateFile("\\" + bucket, 0x10));
        root.Stop();
        return Mount(bucket, letter, skipHiddenEntries);
    }

    private static CallbackFileSystem Os(MountConfig drive)
    {
        return CallbackFileSystem.Find(drive.MountPoint);
    }

    // create, write and close a file: the drive uploads it a little later
    private static void Create(MountConfig drive, string path, byte[] data)
    {
        CbFsFileInfo file = Os(drive).RaiseCreateFile(path, 0x80);
        for (int position = 0; position < data.Length; position += 65536)
        {
            byte[] block = data.Skip(position).Take(65536).ToArray();
            Assert.Equal(block.Length, Os(drive).RaiseWriteFile(file, position, block, block.Length));
        }
        Os(drive).RaiseCloseFile(file);
    }

    // runs the steps, then waits until the drive has uploaded what they wrote; returns the upload
    private static TransferTask Uploaded(MountConfig drive, Action steps)
    {
        ManualResetEvent uploaded = new ManualResetEvent(false);
        TransferTask upload = null;
        CacheManager.ItemHandler handler = delegate (CacheFile item) { upload = item.Upload; uploaded.Set(); };
        drive.UploadQueue.ItemChanged += handler;
        steps();
        Assert.True(uploaded.WaitOne(60000));
        drive.UploadQueue.ItemChanged -= handler;
        return upload;
    }

    private static TransferTask Write(MountConfig drive, string path, byte[] data)
    {
        return Uploaded(drive, () => Create(drive, path, data));
    }

    private static byte[] Read(CbFsFileInfo file, CallbackFileSystem os, long position, int count)
    {
        byte[] buffer = new byte[count];
        return buffer.Take(os.RaiseReadFile(file, position, buffer, count)).ToArray();
    }

    // open as the operating system does: with the attributes GetFileInfo gave
    private static CbFsFileInfo Open(MountConfig drive, string path)
    {
        DateTime written;
        long size;
        uint attributes;
        Assert.True(Os(drive).RaiseGetFileInfo(path, out written, out size, out attributes));
        return Os(drive).RaiseOpenFile(path, attributes);
    }

    private static string ReadText(MountConfig drive, string path, int count)
    {
        CbFsFileInfo file = Open(drive, path);
        string text = Encoding.ASCII.GetString(Read(file, Os(drive), 0, count));
        Os(drive).RaiseCloseFile(file);
        return text;
    }

    // the names in a folder: "file size", "folder\\"
    private static string[] List(MountConfig drive, string path)
    {
        CbFsFileInfo folder = new CbFsFileInfo(path, 0x10);
        CbFsDirectoryEnumerationInfo enumeration = new CbFsDirectoryEnumerationInfo();
        List<string> names = new List<string>();
        string name;
        DateTime written;
        long size;
        uint attributes;
        while (Os(drive).RaiseEnumerateDirectory(folder, enumeration, "", names.Count, false, out name, out written, out size, out attributes))
            names.Add(0 != (attributes & 0x10) ? name + "\\" : name + " " + size);
        Os(drive).RaiseCloseDirectoryEnumeration(folder, enumeration);
        return names.OrderBy(n => n).ToArray();
    }

    // the object as S3 has it, behind the drive's back
    private HeaderFetchTask Head(string path)
    {
        HeaderFetchTask head = new HeaderFetchTask(moto.Connect(path));
        Assert.True(PageHandle.Execute(head));
        return head;
    }

    [Fact]
    public void MountsAndUnmountsWithVolumeSizeLabelAndId()
    {
        MountConfig drive = MountNewBucket("volume-bucket", "V");
        CallbackFileSystem os = Os(drive);
        Assert.EndsWith("volume-bucket", os.MountingPoints.Single());
        Assert.Equal(CbFsStorageCharacteristics.scRemovableMedia, os.StorageCharacteristics);
        long free;
        Assert.Equal(34359738368, os.RaiseGetVolumeSize(out free));
        Assert.Equal(34359738368, free);
        Assert.Equal("volume-bucket", os.RaiseGetVolumeLabel());
        Assert.Equal(Convert.ToUInt32(drive.accountId.Substring(0, 8), 16), os.RaiseGetVolumeId());

        // a read-only copy of the drive (through its XML) on the same mounting point gets a unique label
        MountConfig copy = new MountConfig(drive);
        copy.readOnly = true;
        copy.Start();
        Assert.NotEqual(drive.MountPoint, copy.MountPoint);
        Assert.StartsWith("volume-bucket", copy.VolumeLabel);
        Assert.Equal(CbFsStorageCharacteristics.scRemovableMedia | CbFsStorageCharacteristics.scReadOnlyDevice, Os(copy).StorageCharacteristics);
        copy.Stop();

        os.RaiseSetVolumeLabel("label");
        Assert.Equal("label", os.RaiseGetVolumeLabel());
        drive.Stop();
        Assert.Equal(0, os.MountingPointCount);
        Assert.False(os.Active || os.StoragePresent);
    }

    [Fact]
    public void UploadsWrittenFilesOnCloseAndReadsThemThroughTheCache()
    {
        MountConfig drive = MountNewBucket("file-bucket", "F");
        CallbackFileSystem os = Os(drive);
        Assert.IsType<FilePartUpload>(Write(drive, "\\small.txt", Encoding.ASCII.GetBytes("0123456789")));
        DateTime written;
        long size;
        uint attributes;
        Assert.True(os.RaiseGetFileInfo("\\small.txt", out written, out size, out attributes));
        Assert.Equal(10, size);
        Assert.Equal(0x80u, attributes);
        Assert.False(os.RaiseGetFileInfo("\\missing.txt", out written, out size, out attributes));
        Assert.Equal(new[] { "small.txt 10" }, List(drive, "\\"));

        CbFsFileInfo file = Open(drive, "\\small.txt");
        Assert.Equal("3456", Encoding.ASCII.GetString(Read(file, os, 3, 4)));
        os.RaiseCloseFile(file);
        // the content cache still serves the first content after another drive changed the object
        MountConfig other = Mount("file-bucket", "O");
        Write(other, "\\small.txt", Encoding.ASCII.GetBytes("abcdefghij"));
        other.Stop();
        Assert.Equal("0123456789", ReadText(drive, "\\small.txt", 10));
        drive.contentCacheEnabled = false;
        Assert.Equal("abcdefghij", ReadText(drive, "\\small.txt", 10));
        // a read before the close lays only the written blocks over the stored content
        Uploaded(drive, delegate
        {
            file = Open(drive, "\\small.txt");
            os.RaiseWriteFile(file, 3, Encoding.ASCII.GetBytes("X"), 1);
            os.RaiseWriteFile(file, 8, Encoding.ASCII.GetBytes("Y"), 1);
            Assert.Equal("abcXefghYj", Encoding.ASCII.GetString(Read(file, os, 0, 10)));
            os.RaiseCloseFile(file);
        });
        // an end of file set to the size the written file has keeps its upload
        Uploaded(drive, delegate
        {
            file = os.RaiseCreateFile("\\eof.txt", 0x80);
            os.RaiseWriteFile(file, 0, Encoding.ASCII.GetBytes("data"), 4);
            os.RaiseSetEndOfFile(file, 4);
            os.RaiseCloseFile(file);
        });
        Assert.Equal("data", ReadText(drive, "\\eof.txt", 4));

        // above the threshold: a multipart upload; read back by ranged GETs, sequential and not
        byte[] large = new byte[AppConfig.Current.MultipartThreshold.LongValue + 1000];
        new Random(1).NextBytes(large);
        Assert.IsType<FileUploadJob>(Write(drive, "\\large.bin", large));
        file = Open(drive, "\\large.bin");
        Assert.Equal(large.Take(70000), Read(file, os, 0, 70000));
        Assert.Equal(large.Skip(70000).Take(70000), Read(file, os, 70000, 70000));
        Assert.Equal(large.Skip(large.Length - 500), Read(file, os, large.Length - 500, 1000));
        Assert.Equal(large.Skip(100).Take(10), Read(file, os, 100, 10));
        os.RaiseCloseFile(file);
        drive.Stop();
    }

    [Fact]
    public void MakesRenamesMovesAndDeletesFilesAndFolders()
    {
        MountConfig drive = MountNewBucket("folder-bucket", "G");
        CallbackFileSystem os = Os(drive);
        DateTime written;
        long size;
        uint attributes;
        os.RaiseCloseFile(os.RaiseCreateFile("\\docs", 0x10));
        Assert.True(os.RaiseIsDirectoryEmpty(new CbFsFileInfo("\\docs", 0x10), "\\docs"));
        Write(drive, "\\docs\\a.txt", Encoding.ASCII.GetBytes("a"));
        Assert.False(os.RaiseIsDirectoryEmpty(new CbFsFileInfo("\\docs", 0x10), "\\docs"));

        os.RaiseRenameOrMoveFile(new CbFsFileInfo("\\docs\\a.txt", 0x80), "\\docs\\b.txt");
        Assert.Equal(new[] { "b.txt 1" }, List(drive, "\\docs"));
        // a file not uploaded yet is listed with its local size, and renamed before its upload
        Uploaded(drive, delegate
        {
            Create(drive, "\\docs\\p.txt", Encoding.ASCII.GetBytes("pending"));
            Assert.Equal(new[] { "b.txt 1", "p.txt 7" }, List(drive, "\\docs"));
            os.RaiseRenameOrMoveFile(new CbFsFileInfo("\\docs\\p.txt", 0x80), "\\docs\\q.txt");
        });
        Assert.Equal("pending", ReadText(drive, "\\docs\\q.txt", 7));
        Assert.False(os.RaiseGetFileInfo("\\docs\\p.txt", out written, out size, out attributes));
        os.RaiseDeleteFile(new CbFsFileInfo("\\docs\\q.txt", 0x80));

        os.RaiseRenameOrMoveFile(new CbFsFileInfo("\\docs\\b.txt", 0x80), "\\b.txt");
        os.RaiseRenameOrMoveFile(new CbFsFileInfo("\\docs", 0x10), "\\papers");
        Assert.Equal(new[] { "b.txt 1", "papers\\" }, List(drive, "\\"));
        os.RaiseRenameOrMoveFile(new CbFsFileInfo("\\b.txt", 0x80), "\\papers\\b.txt");
        Assert.Equal("a", ReadText(drive, "\\papers\\b.txt", 1));
        Assert.Throws<ECBFSError>(() => os.RaiseRenameOrMoveFile(new CbFsFileInfo("\\missing.txt", 0x80), "\\other.txt"));
        // a folder rename the storage refuses (a bucket on a drive without one) is refused to the system
        MountConfig root = Mount(null, "R");
        Assert.Throws<ECBFSError>(() => Os(root).RaiseRenameOrMoveFile(new CbFsFileInfo("\\folder-bucket", 0x10), "\\other-bucket"));
        root.Stop();

        Assert.True(os.RaiseCanFileBeDeleted(new CbFsFileInfo("\\papers\\b.txt", 0x80)));
        os.RaiseDeleteFile(new CbFsFileInfo("\\papers\\b.txt", 0x80));
        os.RaiseDeleteFile(new CbFsFileInfo("\\papers", 0x10));
        Assert.Empty(List(drive, "\\"));
        drive.Stop();
    }

    [Fact]
    public void KeepsAttributesAndTimesOnlyOnADriveThatStoresThem()
    {
        DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
        MountConfig drive = MountNewBucket("attribute-bucket", "A", true);
        Write(drive, "\\a.txt", Encoding.ASCII.GetBytes("a"));
        CbFsFileInfo file = Open(drive, "\\a.txt");
        Os(drive).RaiseSetFileAttributes(file, time, time, time, 0x21);
        Os(drive).RaiseCloseFile(file);
        drive.Stop();

        drive = Mount("attribute-bucket", "A", true);
        DateTime written;
        long size;
        uint attributes;
        Assert.True(Os(drive).RaiseGetFileInfo("\\a.txt", out written, out size, out attributes));
        Assert.Equal(0x21u, attributes);
        Assert.Equal(time, written);
        drive.Stop();

        drive = Mount("attribute-bucket", "A");
        file = Open(drive, "\\a.txt");
        Os(drive).RaiseSetFileAttributes(file, DateTime.Now, DateTime.Now, DateTime.Now, 0x1);
        Os(drive).RaiseCloseFile(file);
        drive.Stop();
        drive = Mount("attribute-bucket", "A", true);
        Assert.True(Os(drive).RaiseGetFileInfo("\\a.txt", out written, out size, out attributes));
        Assert.Equal(0x21u, attributes);
        drive.Stop();
    }

    [Fact]
    public void AppliesHeaderRulesToUploads()
    {
        ConfigEntry[] before = ConfigStore.Load();
        ConfigEntry rule = new ConfigEntry();
        rule.NamePattern = "header-*";
        rule.KeyPattern = "*.txt";
        rule.HeaderEntry = new FileTypeEntry("Cache-Control", "max-age=60");
        ConfigStore.Save(before.Concat(new[] { rule }).ToArray());
        try
        {
            MountConfig drive = MountNewBucket("header-bucket", "H");
            Write(drive, "\\a.txt", Encoding.ASCII.GetBytes("a"));
            Write(drive, "\\a.bin", Encoding.ASCII.GetBytes("a"));
            drive.Stop();
            Assert.Contains(Head("header-bucket/a.txt").ResponseHeaders, h => h.Name.ToLower() == "cache-control" && h.Value == "max-age=60");
            Assert.DoesNotContain(Head("header-bucket/a.bin").ResponseHeaders, h => h.Name.ToLower() == "cache-control");
        }
        finally
        {
            ConfigStore.Save(before);
        }
    }

    [Fact]
    public void SendsRequestsThroughTheConfiguredProxy()
    {
        MountNewBucket("proxy-bucket", "P").Stop();
        TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        List<string> requests = new List<string>();
        proxy.BeginAcceptTcpClient(Relay, Tuple.Create(proxy, requests, moto.Endpoint.Split(':')));
        AppConfig.Current.ProxyHost.Value = "127.0.0.1";
        AppConfig.Current.ProxyPort.IntValue = ((IPEndPoint)proxy.LocalEndpoint).Port;
        AppConfig.Current.ProxyTypeSetting.IntValue = 2;
        try
        {
            // requests to loopback addresses never use a proxy: the drive names the server by a name only the proxy knows
            MountConfig drive = Mount("proxy-bucket", "P");
            drive.profile.Account.ApiEndpoint = "s3proxied:" + moto.Endpoint.Split(':')[1];
            Assert.Empty(List(drive, "\\"));
            drive.Stop();
        }
        finally
        {
            AppConfig.Current.ProxyTypeSetting.IntValue = 0;
            proxy.Stop();
        }
        Assert.Contains(requests, r => r.StartsWith("GET http://s3proxied:" + moto.Endpoint.Split(':')[1] + "/proxy-bucket/"));
    }

    // the proxy: notes each request line and relays the connection to moto
    private static void Relay(IAsyncResult accepted)
    {
        Tuple<TcpListener, List<string>, string[]> state = (Tuple<TcpListener, List<string>, string[]>)accepted.AsyncState;
        try
        {
            using (TcpClient client = state.Item1.EndAcceptTcpClient(accepted))
            using (TcpClient server = new TcpClient(state.Item3[0], int.Parse(state.Item3[1])))
            {
                state.Item1.BeginAcceptTcpClient(Relay, state);
                byte[] head = new byte[65536];
                int n = client.GetStream().Read(head, 0, head.Length);
                lock (state.Item2) state.Item2.Add(Encoding.ASCII.GetString(head, 0, n).Split('\r')[0]);
                server.GetStream().Write(head, 0, n);
                client.GetStream().CopyToAsync(server.GetStream());
                server.GetStream().CopyTo(client.GetStream());
            }
        }
        catch (Exception)
        {
            // the proxy was stopped, or a side closed the connection
        }
    }
}
