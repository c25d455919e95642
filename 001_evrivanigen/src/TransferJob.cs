/*
 * Base for jobs that copy streams and hash files while reporting progress. CopyStreams and both
 * hash methods reset the counters, add each read to BytesSent and run a one-second timer whose
 * ticks turn BytesSent into an average BytesPerSecond. CopyStreams pushes the current
 * RateLimitBytes into any BoundedStream every two seconds. The hash methods share one static lock,
 * so only one hash runs at a time, and they close the stream they receive.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Timers;

public abstract class TransferJob : S3RequestBase
{
    public string Label;
    private System.Timers.Timer timer;
    /// <summary>
    /// Divisor for the average speed; it starts at 1 and grows by one with each timer tick.
    /// </summary>
    protected long counter = 1L;

    private static int BufferSize = 1048576;
    private static object syncRoot = new object();

    protected TransferJob(StorageAccount account) : base(account)
    {
    }

    protected int RateLimitBytes
    {
        get
        {
            if (!ServerSettings.Instance.CompressionEnabled.Value)
            {
                return 0;
            }
            // BufferCount times 1024, so a BufferCount of 64 gives 65536; with compression off the
            // value is 0.
            return ServerSettings.Instance.BufferCount.Value * 1024;
        }
    }

    protected System.Timers.Timer Timer
    {
        get
        {
            if (timer == null)
            {
                // Created on first use; Elapsed fires every 1000 ms on a thread-pool thread,
                // alongside the copy loop.
                timer = new System.Timers.Timer(1000d);
                timer.Elapsed += OnTimerElapsed;
            }
            return timer;
        }
    }

    protected void UpdateAverage()
    {
        // After 5 ticks with 5000000 bytes sent, counter is 5, so BytesPerSecond is 1000000;
        // counter then becomes 6.
        BytesPerSecond = BytesSent / counter++;
    }

    protected void ResetProgress()
    {
        counter = 1L;
        BytesSent = 0L;
        BytesPerSecond = 0L;
    }

    protected void CopyStreams(Stream source, Stream destination)
    {
        ResetProgress();
        if (Stopped)
        {
            return;
        }
        Timer.Enabled = true;
        byte[] buffer = new byte[32769];
        int read = 0;
        int lastCheck = Environment.TickCount;
        do
        {
            // Every two seconds the current RateLimitBytes is applied to a BoundedStream on either
            // side.
            if (Environment.TickCount - lastCheck > 2000)
            {
                BoundedStream boundedSource = source as BoundedStream;
                if (boundedSource != null)
                {
                    boundedSource.Limit = RateLimitBytes;
                }
                BoundedStream boundedDestination = destination as BoundedStream;
                if (boundedDestination != null)
                {
                    boundedDestination.Limit = RateLimitBytes;
                }
                lastCheck = Environment.TickCount;
            }
            read = source.Read(buffer, 0, 32768);
            destination.Write(buffer, 0, read);
            BytesSent += read;
            // The copy ends once BytesTotal is reached, so with a BytesTotal of 0 it ends after
            // the first read. A zero-byte read before that total throws TransferException.
            if (BytesSent >= BytesTotal)
            {
                break;
            }
            if (read < 1)
            {
                throw new TransferException();
            }
        }
        while (!Stopped);
        // Whether the loop ended at the total or because of Stopped, BytesSent ends equal to
        // BytesTotal and the speed ends at 0.
        ResetProgress();
        Timer.Enabled = false;
        BytesSent = BytesTotal;
    }

    public override void Finally()
    {
        base.Finally();
        // Also turns off a timer that CopyStreams leaves running when it throws.
        Timer.Enabled = false;
    }

    protected byte[] ComputeMd5(FileStream stream, long length)
    {
        lock (syncRoot)
        {
            ResetProgress();
            Timer.Enabled = true;
            int emptyReads = 0;
            try
            {
                byte[] buffer = new byte[BufferSize];
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                int read = 0;
                long total = 0L;
                while (total < length)
                {
                    if (Stopped)
                    {
                        // A stop returns an empty array, and the finally block still closes the
                        // stream.
                        return new byte[0];
                    }
                    read = stream.Read(buffer, 0, BufferSize);
                    if (read < 1)
                    {
                        emptyReads++;
                    }
                    // Zero-byte reads are counted over the whole pass, not only in a row; more
                    // than 100 of them throws.
                    if (emptyReads > 100)
                    {
                        throw new Exception("Unable to read the file.");
                    }
                    total += read;
                    BytesSent += read;
                    if (total >= length)
                    {
                        md5.TransformFinalBlock(buffer, 0, read);
                    }
                    else
                    {
                        md5.TransformBlock(buffer, 0, read, buffer, 0);
                    }
                }
                // With a length of 0 or less the loop never runs, so the hash covers no data.
                if (length < 1)
                {
                    md5.TransformFinalBlock(buffer, 0, 0);
                }
                return md5.Hash;
            }
            finally
            {
                ResetProgress();
                Timer.Enabled = false;
                if (stream != null)
                {
                    // The stream is closed in every case, so the caller must not use it
                    // afterwards.
                    stream.Close();
                }
            }
        }
    }

    /// <summary>
    /// Same steps as ComputeMd5, under the same lock, but with SHA-256; the stream is also
    /// disposed.
    /// </summary>
    protected byte[] ComputeSha256(FileStream stream, long length)
    {
        lock (syncRoot)
        {
            ResetProgress();
            Timer.Enabled = true;
            try
            {
                byte[] buffer = new byte[BufferSize];
                int emptyReads = 0;
                int read = 0;
                SHA256Managed sha256 = new SHA256Managed();
                long total = 0L;
                while (total < length)
                {
                    if (Stopped)
                    {
                        return new byte[0];
                    }
                    read = stream.Read(buffer, 0, BufferSize);
                    if (read < 1)
                    {
                        emptyReads++;
                    }
                    if (emptyReads > 100)
                    {
                        throw new Exception("Unable to read the file.");
                    }
                    total += read;
                    BytesSent += read;
                    if (total >= length)
                    {
                        sha256.TransformFinalBlock(buffer, 0, read);
                    }
                    else
                    {
                        sha256.TransformBlock(buffer, 0, read, buffer, 0);
                    }
                }
                if (length < 1)
                {
                    sha256.TransformFinalBlock(buffer, 0, 0);
                }
                return sha256.Hash;
            }
            finally
            {
                ResetProgress();
                Timer.Enabled = false;
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
    }

    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        UpdateAverage();
    }

    /// <summary>
    /// Thrown when the source returns no data before BytesTotal bytes have been copied.
    /// </summary>
    protected class TransferException : Exception
    {
        public TransferException()
        {
        }
    }
}
