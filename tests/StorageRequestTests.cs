using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// AWS's published examples (S3 REST authentication V2; SigV4 "GET object" and "GET bucket lifecycle"); no network.
public class SigningTests
{
    const string Key = "AKIAIOSFODNN7EXAMPLE";
    const string Secret = "wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY";

    static StorageProfile Amazon()
    {
        StorageProfile profile = new S3Provider();
        profile.AccessKey = Key;
        profile.SecretKey = Secret;
        return profile;
    }

    static SortedDictionary<string, string> Dict(params string[] pairs)
    {
        SortedDictionary<string, string> d = new SortedDictionary<string, string>(new NullSafeComparer());
        for (int i = 0; i < pairs.Length; i += 2)
            d.Add(pairs[i], pairs[i + 1]);
        return d;
    }

    [Fact]
    public void SignsV2LikeTheAwsDeleteExample()
    {
        FileTypeEntry auth = RequestSigner.BuildSignedRequest(Amazon(), "johnsmith", "photos/puppy.jpg", "DELETE", null, null,
            Dict("x-amz-date", "Tue, 27 Mar 2007 21:20:26 +0000"), new SortedDictionary<string, string>());

        Assert.Equal("Authorization", auth.Name);
        Assert.Equal("AWS AKIAIOSFODNN7EXAMPLE:R4dJ53KECjStyBO5iTBJZ4XVOaI=", auth.Value);
    }

    [Fact]
    public void SignsV4LikeTheAwsExamplesIncludingASubresource()
    {
        DateTime date = new DateTime(2013, 5, 24, 0, 0, 0, DateTimeKind.Utc);
        SortedDictionary<string, string> headers = Dict("host", "examplebucket.s3.amazonaws.com", "range", "bytes=0-9",
            "x-amz-content-sha256", StorageRequest.EmptyPayloadHash, "x-amz-date", DateFormatter.ToIsoTimestamp(date));

        FileTypeEntry auth = SigningHelpers.BuildAuthorizationHeader(Amazon(), "us-east-1", "GET", "test.txt",
            new SortedDictionary<string, string>(), date, headers, StorageRequest.EmptyPayloadHash);
        Assert.Equal("AWS4-HMAC-SHA256 Credential=AKIAIOSFODNN7EXAMPLE/20130524/us-east-1/s3/aws4_request, "
            + "SignedHeaders=host;range;x-amz-content-sha256;x-amz-date, "
            + "Signature=f0e8bdb87c964420e857bd35b5d6ed310bd44f0170aba48dd91039c6036bdb41", auth.Value);

        headers.Remove("range");
        SortedDictionary<string, string> query = new SortedDictionary<string, string>();
        query.Add("lifecycle", null);
        auth = SigningHelpers.BuildAuthorizationHeader(Amazon(), "us-east-1", "GET", "", query, date, headers, StorageRequest.EmptyPayloadHash);
        Assert.EndsWith("Signature=fea454ca298b7da1c68078a5d1bdbfbbe0d65c699e0f91ac7a200a0136783543", auth.Value);
    }

    class RequestProbe : StorageRequest
    {
        public RequestProbe(StorageConnection connection) : base(connection) { }
        protected override void AssignStatus() { }
        public HttpWebRequest Build(string method) { return GetRequest(method); }
    }

    [Fact]
    public void AmazonRequestGoesToTheBucketHostItSigns()
    {
        StorageConnection connection = new StorageConnection(evrivan_lib.StorageType.AmazonS3, Key, Secret, "examplebucket/photos/a b.jpg", new S3Options());
        SimpleCache.Store("examplebucket", connection.Account.DefaultRegionCode);

        HttpWebRequest request = new RequestProbe(connection).Build("GET");

        Assert.Equal("examplebucket.s3.amazonaws.com", request.RequestUri.Host);
        Assert.Equal("/photos/a%20b.jpg", request.RequestUri.AbsolutePath);
        string isoDate = request.Headers["x-amz-date"];
        DateTime date = DateTime.ParseExact(isoDate, "yyyyMMdd'T'HHmmss'Z'", null, System.Globalization.DateTimeStyles.AdjustToUniversal);
        FileTypeEntry expected = SigningHelpers.BuildAuthorizationHeader(connection.Account, connection.Account.DefaultRegionCode, "GET", "photos/a b.jpg",
            new SortedDictionary<string, string>(), date, Dict("host", request.RequestUri.Host, "user-agent", request.UserAgent,
            "x-amz-content-sha256", StorageRequest.EmptyPayloadHash, "x-amz-date", isoDate), StorageRequest.EmptyPayloadHash);
        Assert.Equal(expected.Value, request.Headers["Authorization"]);
    }
}

public class StorageRequestTests : IClassFixture<MotoServer>
{
    private readonly MotoServer moto;

    public StorageRequestTests(MotoServer moto)
    {
        this.moto = moto;
    }

    [Fact]
    public void ParsesTheS3ErrorCodeAndReportsTheFailure()
    {
        FeedPager pager = new FeedPager(moto.Connect("missing-bucket"), null, 10, 10, UrlBuilder.FolderSuffix);
        int stateWhenCompleted = 0;
        ((StorageRequest)pager).Completed += delegate(StorageRequest task) { stateWhenCompleted = task.State; };

        Assert.False(PageHandle.Execute(pager));
        Assert.Equal("NoSuchBucket", pager.ErrorCode);
        Assert.Equal(6, stateWhenCompleted);
    }

    [Fact]
    public void ARedirectFailsTheRequestAndFreesItsConnection()
    {
        // a bucket in another region: S3 answers 301 with an error document and keeps the connection
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        server.BeginAcceptTcpClient(AnswerMoved, server);
        StorageConnection connection = moto.Connect("moved-bucket");
        connection.Account.ApiEndpoint = "127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
        try
        {
            for (int i = 0; i < 3; i++)
            {
                Task<bool> listed = Task.Run(() => PageHandle.Execute(new FeedPager(connection, null, 10, 10, UrlBuilder.FolderSuffix)));
                Assert.True(listed.Wait(20000));
                Assert.False(listed.Result);
            }
        }
        finally
        {
            server.Stop();
        }
    }

    private static void AnswerMoved(IAsyncResult accepted)
    {
        TcpListener server = (TcpListener)accepted.AsyncState;
        string body = "<Error><Code>PermanentRedirect</Code></Error>";
        byte[] moved = Encoding.ASCII.GetBytes("HTTP/1.1 301 Moved Permanently\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
        try
        {
            using (TcpClient client = server.EndAcceptTcpClient(accepted))
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            {
                server.BeginAcceptTcpClient(AnswerMoved, server);
                for (string line; (line = reader.ReadLine()) != null; )
                {
                    if (line.Length == 0)
                        client.GetStream().Write(moved, 0, moved.Length);
                }
            }
        }
        catch (Exception)
        {
            // the server was stopped, or the client closed the connection
        }
    }
}
