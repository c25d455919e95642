using System;
using System.IO;
using System.Threading;

public class ByteSource : Stream {

    private Stream inner;
    private long maxBytesPerSecond;
    private long byteCount;
    private int startTick;

    public ByteSource(Stream inner, long maxBytesPerSecond) {
        this.inner = inner;
        MaxBPS = maxBytesPerSecond;
    }

    /// <summary>
    /// bytes per second allowed through the stream, 0 for no limit; restarts the measuring window
    /// </summary>
    public long MaxBPS {
        set {
            maxBytesPerSecond = value;
            byteCount = 0;
            startTick = Environment.TickCount;
        }
    }

    private void Throttle(int bytes) {
        if (maxBytesPerSecond <= 0)
            return;

        byteCount += bytes;
        long wait = byteCount * 1000 / maxBytesPerSecond - (Environment.TickCount - startTick);

        if (wait > 0)
            Thread.Sleep((int)wait);
    }

    public override int Read(byte[] buffer, int offset, int count) {
        int read = inner.Read(buffer, offset, count);
        Throttle(read);
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count) {
        inner.Write(buffer, offset, count);
        Throttle(count);
    }

    public override bool CanRead { get { return inner.CanRead; } }
    public override bool CanSeek { get { return inner.CanSeek; } }
    public override bool CanWrite { get { return inner.CanWrite; } }
    public override long Length { get { return inner.Length; } }
    public override long Position { get { return inner.Position; } set { inner.Position = value; } }
    public override void Flush() { inner.Flush(); }
    public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
    public override void SetLength(long value) { inner.SetLength(value); }

    protected override void Dispose(bool disposing) {
        if (disposing)
            inner.Dispose();
        base.Dispose(disposing);
    }
}
