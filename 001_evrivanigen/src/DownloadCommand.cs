/*
 * Downloads one stored object to a local file. Do runs the base checks, fills BytesTotal from a
 * PathDescriptor query when it is unknown, checks free disk space and creates the parent
 * directory. It then sends a GET and copies the body into the file through CopyStreams, which
 * stops at BytesTotal. Failing checks set ErrorMessage or ErrorCode and return false.
 */
using System;
using System.IO;
using System.Net;

public class DownloadCommand : TransferJob
{
    protected override void AssignStatus()
    {
        Status = string.Format("Downloading {0} to {1}", Context.FullPath, LocalPath);
    }

    public DownloadCommand(StorageAccount account, string localPath) : base(account)
    {
        LocalPath = localPath;
        AssignStatus();
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        // A job that is already stopped returns true without downloading anything.
        if (Stopped)
        {
            return true;
        }
        if (!LoadObjectSize())
        {
            return false;
        }
        if (!HasEnoughSpace())
        {
            ErrorMessage = "Not enough free disk space.";
            LogWarning(ErrorMessage);
            return false;
        }
        string directory = FileSystemHelper.GetParentDirectory(LocalPath);
        if (!FileSystemHelper.DirectoryExists(directory))
        {
            FileSystemHelper.CreateDirectoryPath(directory);
        }
        HttpWebRequest request = GetRequest("GET");
        request.Timeout = -1;
        using (WebResponse response = GetValidatedResponse(request))
        {
            using (BoundedStream input = new BoundedStream(response.GetResponseStream(), (long)RateLimitBytes))
            {
                using (FileStream output = FileSystemHelper.CreateWriteStream(LocalPath))
                {
                    // Truncates an existing file so that a shorter download leaves no stale bytes
                    // at its end.
                    output.SetLength(0L);
                    CopyStreams(input, output);
                    output.Close();
                }
                input.Close();
            }
            response.Close();
        }
        LogError(string.Format("Downloaded {0}", Context.FullPath));
        return true;
    }

    private bool LoadObjectSize()
    {
        // A size that is already known is reused. A size of 0 is accepted, so CopyStreams stops
        // after its first read.
        if (BytesTotal > 0L)
        {
            return true;
        }
        PathDescriptor descriptor = new PathDescriptor(Context);
        if (!OperationHelper.Execute(descriptor) || descriptor.BytesTotal < 0L)
        {
            ErrorCode = descriptor.ErrorCode;
            ErrorMessage = descriptor.ErrorMessage;
            return false;
        }
        BytesTotal = descriptor.BytesTotal;
        return true;
    }

    private bool HasEnoughSpace()
    {
        bool result;
        try
        {
            DirectoryInfo directory = new DirectoryInfo(LocalPath);
            // Walks up from LocalPath, and an existing reparse point on the way skips the space
            // check. The loop stops one level below the root, so the root itself is never tested.
            do
            {
                if (directory.Exists && (directory.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    return true;
                }
                directory = directory.Parent;
            }
            while (directory.Parent != null);
            // The drive comes from the first character of LocalPath, and its free space must be
            // strictly greater than BytesTotal.
            DriveInfo drive = new DriveInfo(LocalPath.Substring(0, 1));
            result = drive.AvailableFreeSpace > BytesTotal;
        }
        catch (Exception ex)
        {
            LogWarning(string.Format("Unable to check free space for {0}: {1}", LocalPath, ex.ToString()));
            // If the free space cannot be read, the download goes ahead.
            result = true;
        }
        return result;
    }
}
