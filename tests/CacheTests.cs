using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using CallbackFS;
using Xunit;

// The upload queue (CacheManager), its store (StoredEntry), header rules (ConfigEntry) and the content cache (PageCache),
// through MountConfig's handlers as the CBFS stand-in calls them, against moto.
public class CacheTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;

    public CacheTests(MotoServer moto)
    {
        this.moto = moto;
    }

    private string Http(string method, string path, string body = null)
    {
        using (WebClient client = new WebClient())
        {
            string url = "http://" + moto.Endpoint + "/" + path;
            return method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, body ?? "");
        }
    }

    private WebHeaderCollection Head(string path)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + moto.Endpoint + "/" + path);
        request.Method = "HEAD";
        using (WebResponse response = request.GetResponse())
            return response.Headers;
    }

    private MountConfig Mount(string bucket, string letter)
    {
        MountConfig drive = new MountConfig();
        drive.profile = moto.Connect(bucket);
        drive.mountName = letter + ":";
        drive.Start();
        return drive;
    }

    // the operating system writes a file in 64 KB calls and closes it; returns a signal set when the queue uploaded it
    private ManualResetEvent Write(MountConfig drive, string path, byte[] data)
    {
        ManualResetEvent uploaded = new ManualResetEvent(false);
        drive.MetadataCache.ItemChanged += delegate (CacheFile item) { if (item.Request.Key.EndsWith(path.Substring(1))) uploaded.Set(); };
        CallbackFileSystem os = CallbackFileSystem.Find(drive.mountName);
        CbFsFileInfo file = os.RaiseCreateFile(path, 0x80);
        for (int at = 0; at < data.Length; at += 65536)
        {
            byte[] chunk = new byte[Math.Min(65536, data.Length - at)];
            Array.Copy(data, at, chunk, 0, chunk.Length);
            Assert.Equal(chunk.Length, os.RaiseWriteFile(file, at, chunk, chunk.Length));
        }
        os.RaiseCloseFile(file);
        return uploaded;
    }

    [Fact]
    public void UploadsAClosedFileAndALargeOneInParts()
    {
        Http("PUT", "upload-bucket");
        MountConfig drive = Mount("upload-bucket", "U");
        try
        {
            byte[] large = new byte[AppConfig.Current.MultipartThreshold.LongValue + 3 * 1024 * 1024];
            new Random(7).NextBytes(large);
            ManualResetEvent small = Write(drive, "\\a.txt", Encoding.ASCII.GetBytes("hello"));
            ManualResetEvent parts = Write(drive, "\\big.bin", large);

            Assert.True(small.WaitOne(60000));
            Assert.Equal("hello", Http("GET", "upload-bucket/a.txt"));
            Assert.True(parts.WaitOne(120000));
            Assert.EndsWith("-2\"", Head("upload-bucket/big.bin")["ETag"]);
            using (WebClient client = new WebClient())
                Assert.Equal(large, client.DownloadData("http://" + moto.Endpoint + "/upload-bucket/big.bin"));
        }
        finally
        {
            drive.Stop();
        }
    }

    [Fact]
    public void AnUnfinishedUploadStaysQueuedAndIsFinishedAfterARestart()
    {
        Http("PUT", "restart-bucket");
        MountConfig drive = Mount("restart-bucket", "R");
        drive.cachePolicy = new CachePolicy(false, 5);
        Write(drive, "\\r.txt", Encoding.ASCII.GetBytes("restarted"));
        // the bucket goes away before the queue starts (3 s after the close): the upload fails and stays in the store
        Http("DELETE", "restart-bucket/r.txt");
        Http("DELETE", "restart-bucket");
        for (int i = 0; i < 300 && !drive.MetadataCache.Store.LoadItems().Any(e => e.Priority == 6); i++)
            Thread.Sleep(100);
        drive.Stop();
        Http("PUT", "restart-bucket");

        // the service starts again: the drive from its saved XML, with the same queue store
        MountConfig restarted = new MountConfig(drive.SaveToXml());
        Assert.False(restarted.cachePolicy.Enabled);
        Assert.Equal(5, restarted.cachePolicy.MaxAgeSeconds);
        StoredEntry pending = restarted.MetadataCache.Store.LoadItems().Single();
        Assert.Equal(6, pending.Priority);
        Assert.Equal("restart-bucket", pending.Identity.Name);
        ManualResetEvent uploaded = new ManualResetEvent(false);
        restarted.MetadataCache.ItemChanged += delegate { uploaded.Set(); };
        restarted.Start();
        try
        {
            Assert.True(uploaded.WaitOne(60000));
            Assert.Equal("restarted", Http("GET", "restart-bucket/r.txt"));
        }
        finally
        {
            restarted.Stop();
        }
    }

    [Fact]
    public void HeaderRulesAreSentWithTheUploadsTheyMatch()
    {
        Http("PUT", "header-bucket");
        ConfigStore.Save(new[] { new ConfigEntry { NamePattern = "header-*", KeyPattern = "*.txt", HeaderEntry = new FileTypeEntry("x-amz-meta-color", "blue") } });
        MountConfig drive = Mount("header-bucket", "H");
        try
        {
            ManualResetEvent text = Write(drive, "\\h.txt", Encoding.ASCII.GetBytes("text"));
            ManualResetEvent other = Write(drive, "\\h.bin", Encoding.ASCII.GetBytes("bin"));
            Assert.True(text.WaitOne(60000) && other.WaitOne(60000));
            Assert.Equal("blue", Head("header-bucket/h.txt")["x-amz-meta-color"]);
            Assert.Null(Head("header-bucket/h.bin")["x-amz-meta-color"]);
        }
        finally
        {
            ConfigStore.Save(new ConfigEntry[0]);
            drive.Stop();
        }
    }

    [Fact]
    public void ASecondReadOfARangeComesFromTheContentCache()
    {
        Http("PUT", "read-cache-bucket");
        Http("PUT", "read-cache-bucket/c.txt", "0123456789");
        MountConfig drive = Mount("read-cache-bucket", "C");
        drive.preloadSmallFiles = false;
        try
        {
            CallbackFileSystem os = CallbackFileSystem.Find(drive.mountName);
            byte[] first = new byte[4], second = new byte[4];
            CbFsFileInfo file = os.RaiseOpenFile("\\c.txt", 0x80);
            Assert.Equal(4, os.RaiseReadFile(file, 2, first, 4));
            os.RaiseCloseFile(file);
            Http("PUT", "read-cache-bucket/c.txt", "abcdefghij");

            file = os.RaiseOpenFile("\\c.txt", 0x80);
            Assert.Equal(4, os.RaiseReadFile(file, 2, second, 4));
            os.RaiseCloseFile(file);
            Assert.Equal("2345", Encoding.ASCII.GetString(first));
            Assert.Equal("2345", Encoding.ASCII.GetString(second));
        }
        finally
        {
            drive.Stop();
        }
    }
}
