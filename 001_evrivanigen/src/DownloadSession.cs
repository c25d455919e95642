/*
 * Wraps a stream in a BoundedStream limited by a bytes-per-second value and gives each session a
 * process-wide id. Callers record the end of each chunk with Advance, then check with IsAtOffset
 * whether the next read continues where the last one stopped.
 */
using System;
using System.Threading;

public class DownloadSession
{
    private System.Net.WebResponse response;
    private long endOffset;
    private static int counter;
    private int sessionId;
    private BoundedStream reader;

    /// <summary>
    /// Chunk Index. Incremented automatically.
    /// </summary>
    public int SessionId
    {
        get { return this.sessionId; }
    }

    public object SyncLock = new object();

    private DownloadSession()
    {
        // Interlocked keeps ids distinct across threads, and the first session gets 1.
        sessionId = Interlocked.Increment(ref counter);
    }

    public static DownloadSession Create(System.IO.Stream stream, int maxBytesPerSecond)
    {
        DownloadSession session = new DownloadSession();
        session.reader = new BoundedStream(stream, (long)maxBytesPerSecond);
        return session;
    }

    /// <summary>
    /// Active Stream
    /// </summary>
    public BoundedStream Reader
    {
        get { return this.reader; }
    }

    /// <summary>
    /// Set End of the chunk
    /// </summary>
    public void Advance(long offset, int iBytes)
    {
        // For example, Advance(1000, 500) stores 1500, so IsAtOffset(1500) is true and
        // IsAtOffset(1000) is false.
        endOffset = offset + iBytes;
    }

    public bool IsAtOffset(long offset)
    {
        return (endOffset == offset);
    }

    public void CloseResponse()
    {
        try
        {
            // Reset before the null check, so the chunk position is cleared even when no response
            // is held.
            endOffset = 0L;
            if (response == null)
                return;
            System.IO.Stream stream = response.GetResponseStream();
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
            response.Close();
            response = null;
        }
        catch (Exception ex)
        {
            // Any failure while closing is logged and swallowed.
            Logger.Instance.Warning(StringTable.Get(50174) + ex.ToString());
        }
    }
}
