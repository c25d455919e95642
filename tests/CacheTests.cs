using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CallbackFS;
using Xunit;

// The upload queue's store (CacheManager, StoredEntry) and the content cache of ranged reads (PageCache), through
// MountConfig's handlers as the CBFS stand-in calls them, against moto. Uploads on close, in parts, with header rules and
// reads of preloaded files are in DriveTests.
public class CacheTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;
    private readonly WebDavFileSystem fs = new WebDavFileSystem();

    public CacheTests(MotoServer moto)
    {
        this.moto = moto;
    }

    // test data, put by the upload request itself
    private void Put(string path, string content)
    {
        string local = Path.GetTempFileName();
        File.WriteAllText(local, content);
        Assert.True(PageHandle.Execute(new FilePartUpload(moto.Connect(path), local)));
        File.Delete(local);
    }

    private byte[] Get(string path)
    {
        string local = Path.GetTempFileName();
        Assert.True(fs.DownloadFile(moto.Connect(path), local));
        byte[] data = File.ReadAllBytes(local);
        File.Delete(local);
        return data;
    }

    private MountConfig Mount(string bucket, string letter)
    {
        Assert.Equal(0, fs.CreateDirectory(moto.Connect(bucket)));
        MountConfig drive = new MountConfig();
        drive.profile = moto.Connect(bucket);
        drive.mountName = letter + ":";
        drive.Start();
        return drive;
    }

    // the operating system writes a file and closes it: the drive queues its upload
    private void Write(MountConfig drive, string path, string text)
    {
        CallbackFileSystem os = CallbackFileSystem.Find(drive.mountName);
        CbFsFileInfo file = os.RaiseCreateFile(path, 0x80);
        Assert.Equal(text.Length, os.RaiseWriteFile(file, 0, Encoding.ASCII.GetBytes(text), text.Length));
        os.RaiseCloseFile(file);
    }

    [Fact]
    public void AnUnfinishedUploadStaysQueuedAndIsFinishedAfterARestart()
    {
        MountConfig drive = Mount("restart-bucket", "Q");
        drive.cachePolicy = new CachePolicy(false, 5);
        Write(drive, "\\r.txt", "restarted");
        // the bucket goes away before the queue starts (3 s after the close): the upload fails and stays in the store
        Assert.Equal(0, fs.DeleteFile(moto.Connect("restart-bucket/r.txt")));
        Assert.Equal(0, fs.DeleteDirectory(moto.Connect("restart-bucket")));
        for (int i = 0; i < 300 && !drive.UploadQueue.Store.LoadItems().Any(e => e.State == 6); i++)
            Thread.Sleep(100);
        StoredEntry failed = drive.UploadQueue.Store.LoadItems().Single();
        Assert.Equal(6, failed.State);
        drive.Stop();
        Assert.Equal(0, fs.CreateDirectory(moto.Connect("restart-bucket")));

        // the service starts again: the drive from its saved XML, with the same queue store
        MountConfig restarted = new MountConfig(drive.SaveToXml());
        Assert.False(restarted.cachePolicy.Enabled);
        Assert.Equal(5, restarted.cachePolicy.MaxAgeSeconds);
        StoredEntry pending = restarted.UploadQueue.Store.LoadItems().Single();
        Assert.Equal(failed.LocalPath, pending.LocalPath);
        Assert.Equal("restart-bucket", pending.Identity.Name);
        // the service sends the store one entry a line (pipe code 17601)
        Assert.DoesNotContain("\n", restarted.UploadQueue.Store.ReadAllItemTexts().Single());
        ManualResetEvent uploaded = new ManualResetEvent(false);
        restarted.UploadQueue.ItemChanged += delegate { uploaded.Set(); };
        restarted.Start();
        try
        {
            Assert.True(uploaded.WaitOne(60000));
            Assert.Equal("restarted", Encoding.ASCII.GetString(Get("restart-bucket/r.txt")));
        }
        finally
        {
            restarted.Stop();
        }

        // a queued multipart upload whose upload the storage no longer knows, while the object is there in full, is done
        Put("restart-bucket/whole.txt", "whole");
        string local = Path.GetTempFileName();
        File.WriteAllText(local, "whole");
        FileUploadJob resumed = new FileUploadJob(moto.Connect("restart-bucket/whole.txt"), local);
        resumed.UploadId = "unknown-upload-id";
        Assert.True(PageHandle.Execute(resumed));
        File.Delete(local);
    }

    [Fact]
    public void ASecondReadOfARangeComesFromTheContentCache()
    {
        MountConfig drive = Mount("read-cache-bucket", "C");
        Put("read-cache-bucket/c.txt", "0123456789");
        drive.preloadSmallFiles = false;
        try
        {
            CallbackFileSystem os = CallbackFileSystem.Find(drive.mountName);
            byte[] first = new byte[4], second = new byte[4];
            CbFsFileInfo file = os.RaiseOpenFile("\\c.txt", 0x80);
            Assert.Equal(4, os.RaiseReadFile(file, 2, first, 4));
            os.RaiseCloseFile(file);
            Put("read-cache-bucket/c.txt", "abcdefghij");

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
