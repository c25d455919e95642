/*
 * Copies one stream into another in fixed-size chunks while tracking bytes moved and an average
 * speed, and computes MD5 or SHA-256 checksums of a file in 1 MB reads. A lazily created
 * one-second timer calls UpdateSpeed, which divides BytesTransferred by a tick counter, so
 * BytesPerSecond is a running average since the last ResetState. Copying and both hash methods all
 * reset state and enable the timer first, then reset and disable it on the way out; Finally
 * disables it as well. The two hash methods share one static lock, so only one checksum runs at a
 * time across all instances.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Timers;

public abstract class TransferBase : StorageRequest {

    #region VARIABLES

    /// <summary>
    /// Read by TransferTask.OnChildFinished when a finished part is recorded in the part registry.
    /// </summary>
    public string ETag;

    #endregion

    protected TransferBase(StorageConnection connection) : base(connection) {
    }

    #region FUNCTIONS

    /// <summary>
    /// PackageSize is multiplied by 1024, so 64 gives 65536; when the override flag is off this is
    /// 0, and that value is what CopyStreams passes on to ByteSource streams.
    /// </summary>
    protected int MaxBytesPerSecond { get { return global::AppConfig.Current.OverridePackageSize ? global::AppConfig.Current.PackageSize * 1024 : 0; } }

    #region TIMERS

    /// <summary>
    /// Starts at 1 so the first UpdateSpeed never divides by zero.
    /// </summary>
    protected long SampleCount = 1;
    private System.Timers.Timer _timerSpeedometer = null;
    const int chunk = 32768;
    const int tickLength = 1000;

    protected System.Timers.Timer ProgressTimer
    {
        get
        {
            if (_timerSpeedometer == null)
            {
                _timerSpeedometer = new System.Timers.Timer(tickLength);
                _timerSpeedometer.Elapsed += new ElapsedEventHandler(TimerSpeedometer_Elapsed);
            }
            return _timerSpeedometer;
        }
    }

    void TimerSpeedometer_Elapsed(object sender, ElapsedEventArgs e) {
        UpdateSpeed();
    }

    /// <summary>
    /// Each tick divides the running total by the tick count, e.g. 2,000,000 bytes on the second
    /// tick (SampleCount 2) gives 1,000,000 bytes per second.
    /// </summary>
    protected void UpdateSpeed() {
        BytesPerSecond = BytesTransferred / SampleCount;
        SampleCount++;
    }

    #endregion

    protected void ResetState() {
        SampleCount = 1;
        BytesTransferred = 0;
        BytesPerSecond = 0;
    }

    /// <summary>
    /// The loop ends when the running total reaches TotalBytes, when isStopped is set, or by
    /// throwing if the source runs dry early.
    /// </summary>
    protected void CopyStreams(Stream source, Stream target) {
        ResetState();

        // Returning here leaves the timer off, since it has not been enabled yet.
        if (this.isStopped)
            return;

        ProgressTimer.Enabled = true;

        int read;
        byte[] buffer = new byte[chunk + 1];
        int lastThrottleTick = Environment.TickCount;

        do {
            // lastThrottleTick starts at the current tick, so the first MaxBPS push happens only
            // after more than 2000 ms of copying and then about every two seconds.
            if (Environment.TickCount - lastThrottleTick > 2000) {
                //set download throttling if applicable
                if (source is ByteSource)
                    ((ByteSource)source).MaxBPS = MaxBytesPerSecond;
                if (target is ByteSource)
                    ((ByteSource)target).MaxBPS = MaxBytesPerSecond;

                lastThrottleTick = Environment.TickCount;
            }
            read = source.Read(buffer, 0, chunk);
            target.Write(buffer, 0, read);

            BytesTransferred += read;

            // Checked before the zero-read test, so a zero-byte read that lands exactly on
            // TotalBytes ends normally; with TotalBytes 0 the first pass always breaks.
            if (BytesTransferred >= TotalBytes)
                break;
            // A zero-byte read before the expected total counts as a failed transfer.
            if (read < 1)
                throw new OperationException();
        } while (!this.isStopped);

        ResetState();
        ProgressTimer.Enabled = false;

        // Also runs when the loop exits through isStopped, so progress shows the full total in
        // that case too.
        BytesTransferred = TotalBytes; //incase of overcalcuation or inequal byte results
    }

    #pragma warning disable 612, 618
    /// <summary>
    /// Stops the speed timer after the base cleanup.
    /// </summary>
    public override void Finally() {
        base.Finally();
        ProgressTimer.Enabled = false;
    }
    #pragma warning restore 612, 618

    protected class OperationException : Exception { }

    /// <summary>
    /// Hashes exactly fileSize bytes; the read that reaches or passes fileSize goes through
    /// TransformFinalBlock, zero-byte reads are counted, and more than 100 of them throws. A stop
    /// returns an empty array, and the finally block closes fs on every path, including that early
    /// return.
    /// </summary>
    protected byte[] ComputeMd5(FileStream fs, long fileSize) {
        int tries;
        byte[] buffer;
        int read;
        byte[] returnValue;

        lock(md5Lock) {
            ResetState();
            ProgressTimer.Enabled = true;
            tries = 0;

            try {
                buffer = new byte[MaxMemory];

                MD5 hasher = new MD5CryptoServiceProvider();
                long totalRead = 0;

                for (;totalRead < fileSize;) {

                    if (isStopped) {
                        return new byte[0];
                    }

                    read = fs.Read(buffer, 0, MaxMemory);

                    if (read < 1)
                        tries++;

                    if (tries > 100)
                        throw new Exception("Transfer Checksum Timeout");

                    totalRead += read;

                    //Speed Calculations
                    BytesTransferred += read;

                    //running buffer sum
                    if (totalRead < fileSize)
                        hasher.TransformBlock(buffer, 0, read, buffer, 0);
                    else
                        hasher.TransformFinalBlock(buffer, 0, read);
                }
                // For an empty file the loop never runs, so the hash is finalized with no data.
                if (fileSize < 1)
                    hasher.TransformFinalBlock(buffer, 0, 0);
                returnValue = hasher.Hash;
            } finally {
                ResetState();
                ProgressTimer.Enabled = false;
                if (fs != null)
                    fs.Close();
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Same flow as ComputeMd5 with SHA-256, except that fs is also disposed and an IOException
    /// from closing is rethrown.
    /// </summary>
    protected byte[] ComputeSha256(FileStream fs, long fileSize) {
        int tries;
        byte[] buffer;
        int read;
        byte[] returnValue;

        lock(md5Lock) {
            ResetState();
            ProgressTimer.Enabled = true;
            try {
                buffer = new byte[MaxMemory];
                tries = 0;

                SHA256Managed hasher = new SHA256Managed();
                long totalRead = 0;

                for (;totalRead < fileSize;) {

                    if (isStopped) {
                        return new byte[0];
                    }

                    read = fs.Read(buffer, 0, MaxMemory);

                    if (read < 1)
                        tries++;

                    if (tries > 100)
                        throw new Exception("Hash Check Timeout");

                    totalRead += read;

                    //Speed Calculations
                    BytesTransferred += read;

                    //running buffer sum
                    if (totalRead < fileSize)
                        hasher.TransformBlock(buffer, 0, read, buffer, 0);
                    else
                        hasher.TransformFinalBlock(buffer, 0, read);
                }
                if (fileSize < 1)
                    hasher.TransformFinalBlock(buffer, 0, 0);
                returnValue = hasher.Hash;
            } finally {
                ResetState();
                ProgressTimer.Enabled = false;
                if (fs != null) {
                    try {
                        fs.Close();
                        fs.Dispose();
                    } catch(IOException) { throw; }
                }
            }
        }
        return returnValue;
    }

    /// <summary>
    /// buffer size and lock for checksums, which must occur sequentially
    /// </summary>
    private static int MaxMemory = 1048576; //1 Megabyte
    /// <summary>
    /// Static and shared by both hash methods, so checksums from different transfers run one after
    /// another.
    /// </summary>
    private static System.Object md5Lock = new System.Object();

    #endregion
}
