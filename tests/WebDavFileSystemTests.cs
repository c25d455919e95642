using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The S3 file system of a drive (WebDavFileSystem) against moto: each job through its own method, read back through the code.
public class WebDavFileSystemTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;
    private readonly WebDavFileSystem fs = new WebDavFileSystem();

    public WebDavFileSystemTests(MotoServer moto)
    {
        this.moto = moto;
    }

    private void MakeBucket(string name)
    {
        Assert.Equal(0, fs.CreateDirectory(moto.Connect(name)));
    }

    // test data with content (WebDavFileSystem creates only empty objects)
    private void Put(string path, string content)
    {
        using (WebClient client = new WebClient())
            client.UploadString("http://" + moto.Endpoint + "/" + path, "PUT", content);
    }

    private string[] List(string path)
    {
        return fs.GetDirListing(moto.Connect(path), new EntryStore()).Snapshot.Select(e => e.Key).OrderBy(k => k).ToArray();
    }

    [Fact]
    public void ListsBuckets()
    {
        MakeBucket("listed-bucket");
        Assert.Contains("listed-bucket", List(null));
    }

    [Fact]
    public void ListsAFolderOfMoreThanOnePage()
    {
        MakeBucket("paged-bucket");
        Assert.Equal(0, fs.CreateDirectory(moto.Connect("paged-bucket/big/sub")));
        for (int i = 0; i < 1001; i++)
            Put("paged-bucket/big/f" + i.ToString("D4"), "");

        string[] names = List("paged-bucket/big");
        Assert.Equal(1002, names.Length);
        Assert.Equal(new[] { "f0000", "f1000", "sub" }, new[] { names[0], names[1000], names[1001] });
    }

    [Fact]
    public void GetsTheInfoOfFilesAndFolders()
    {
        MakeBucket("info-bucket");
        Put("info-bucket/docs/a.txt", "hello");

        CacheEntry file = fs.GetFileInfo(moto.Connect("info-bucket/docs/a.txt"));
        Assert.Equal(128u, file.Flags);
        Assert.Equal(5, file.Size);
        Assert.Equal(16u, fs.GetFileInfo(moto.Connect("info-bucket/docs")).Flags); // a folder without a marker object
        Assert.Equal(16u, fs.GetFileInfo(moto.Connect("info-bucket")).Flags);
        Assert.Null(fs.GetFileInfo(moto.Connect("info-bucket/missing")));
    }

    [Fact]
    public void ReadsARangeAndGoesOnInTheSameResponse()
    {
        MakeBucket("read-bucket");
        Put("read-bucket/r.txt", "0123456789abcdef");
        StorageConnection path = moto.Connect("read-bucket/r.txt");
        DownloadSession session = null;
        bool doNotRetry = false;
        int read = 0;

        byte[] buffer = new byte[4];
        Assert.True(fs.ReadFile(path, 2, buffer, 4, ref read, ref doNotRetry, ref session));
        Assert.Equal("2345", Encoding.ASCII.GetString(buffer, 0, read));

        buffer = new byte[20];
        Assert.True(fs.ReadFile(path, 6, buffer, 20, ref read, ref doNotRetry, ref session));
        Assert.Equal("6789abcdef", Encoding.ASCII.GetString(buffer, 0, read));

        // a download whose object is shorter than the size it was told fails instead of waiting for more
        string local = Path.GetTempFileName();
        HttpDownload download = new HttpDownload(path, local);
        download.TotalBytes = 32;
        Task<bool> downloaded = Task.Run(() => PageHandle.Execute(download));
        Assert.True(downloaded.Wait(20000));
        Assert.False(downloaded.Result);
        File.Delete(local);
    }

    [Fact]
    public void CreatesAnEmptyFile()
    {
        MakeBucket("create-bucket");
        Assert.Equal(0, fs.CreateFile(moto.Connect("create-bucket/new.txt")));

        CacheEntry file = fs.GetFileInfo(moto.Connect("create-bucket/new.txt"));
        Assert.Equal(128u, file.Flags);
        Assert.Equal(0, file.Size);
    }

    [Fact]
    public void CreatesAFolder()
    {
        MakeBucket("folder-bucket");
        Assert.Equal(0, fs.CreateDirectory(moto.Connect("folder-bucket/dir")));

        Assert.Equal(new[] { "dir" }, List("folder-bucket"));
        Assert.Equal(16u, fs.GetFileInfo(moto.Connect("folder-bucket/dir")).Flags);
        Assert.True(fs.IsDirectoryEmpty(moto.Connect("folder-bucket/dir")));
        Put("folder-bucket/dir/f.txt", "f");
        Assert.False(fs.IsDirectoryEmpty(moto.Connect("folder-bucket/dir")));
    }

    [Fact]
    public void RenamesAFileAndAFolder()
    {
        MakeBucket("rename-bucket");
        Put("rename-bucket/a.txt", "data");
        Assert.Equal(0, fs.RenameFile(moto.Connect("rename-bucket/a.txt"), moto.Connect("rename-bucket/b.txt")));
        Assert.Null(fs.GetFileInfo(moto.Connect("rename-bucket/a.txt")));
        Assert.Equal(4, fs.GetFileInfo(moto.Connect("rename-bucket/b.txt")).Size);

        Assert.Equal(0, fs.CreateDirectory(moto.Connect("rename-bucket/old")));
        Put("rename-bucket/old/x.txt", "x");
        Put("rename-bucket/old/sub/y.txt", "yy");
        Assert.True(fs.RenameDirectory(moto.Connect("rename-bucket/old"), moto.Connect("rename-bucket/new")));
        Assert.Equal(new[] { "b.txt", "new" }, List("rename-bucket"));
        Assert.Equal(new[] { "sub", "x.txt" }, List("rename-bucket/new"));
        Assert.Equal(2, fs.GetFileInfo(moto.Connect("rename-bucket/new/sub/y.txt")).Size);
    }

    [Fact]
    public void DeletesFilesFoldersAndBuckets()
    {
        MakeBucket("delete-bucket");
        Put("delete-bucket/f.txt", "f");
        Assert.Equal(0, fs.CreateDirectory(moto.Connect("delete-bucket/dir")));

        Assert.Equal(0, fs.DeleteFile(moto.Connect("delete-bucket/f.txt")));
        Assert.Equal(0, fs.DeleteDirectory(moto.Connect("delete-bucket/dir")));
        Assert.Empty(List("delete-bucket"));
        Assert.Equal(0, fs.DeleteDirectory(moto.Connect("delete-bucket")));
        Assert.DoesNotContain("delete-bucket", List(null));
    }

    [Fact]
    public void StoresAttributesAndReadsThemBack()
    {
        MakeBucket("attr-bucket");
        Put("attr-bucket/a.txt", "abc");
        DateTime created = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local);
        DateTime modified = new DateTime(2021, 6, 7, 8, 9, 10, DateTimeKind.Local);
        CacheFile file = new CacheFile(moto.Connect("attr-bucket/a.txt"), null, 128u);
        file.Entry = new CacheEntry("a.txt", 33u, modified, 3);
        file.Entry.Created = created;
        Assert.True(fs.PutWin32Attributes(file));

        CacheEntry info = new CacheEntry("a.txt", 0u, DateTime.MinValue, 0);
        Assert.True(fs.GetWin32Attributes(moto.Connect("attr-bucket/a.txt"), ref info));
        Assert.Equal(new object[] { 33u, created, modified }, new object[] { info.Flags, info.Created, info.Modified });
        Assert.Equal(3, fs.GetFileInfo(moto.Connect("attr-bucket/a.txt")).Size);
    }
}
