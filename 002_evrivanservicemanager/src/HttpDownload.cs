/*
 * Downloads a remote resource over HTTP into a local file, with reads capped at MaxBytesPerSecond.
 * Do runs the base checks, learns the size from a header request if it is not yet known, checks
 * free disk space, creates the target folder and then streams the response body into the file.
 */
using System;
using System.IO;
using System.Net;

public class HttpDownload : TransferBase {

    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(29624), context.SuffixedPath, LocalPath);
    }

    public HttpDownload(StorageConnection connection, string localFile) : base(connection) {
        LocalPath = localFile;
        AssignStatus();
    }

    public override bool Do() {
        if (!base.Do())
            return false;

        // A stopped transfer counts as success without downloading anything.
        if (isStopped)
            return true;

        if (!FetchSize())
            return false;

        if (!HasFreeSpace()) {
            ErrorMessage = ResourceLookup.GetString(29571);
            LogWarning(ErrorMessage);
            return false;
        }

        string folder = PathUtil.GetParentDirectory(LocalPath);

        if (!PathUtil.DirectoryExists(folder))
            PathUtil.EnsureDirectoryExists(folder);

        HttpWebRequest request = GetRequest(ResourceLookup.GetString(32500));
        // A timeout of -1 means the request never times out.
        request.Timeout = -1;

        using (WebResponse response = ValidateResponse(request)) {
            using (ByteSource source = new ByteSource(response.GetResponseStream(), MaxBytesPerSecond)) {
                using (FileStream file = PathUtil.CreateWriteStream(LocalPath)) {
                    // Truncating matters when an older, longer file sits at LocalPath; otherwise
                    // its tail bytes would survive.
                    file.SetLength(0);
                    CopyStreams(source, file);
                    file.Close();
                    file.Dispose();
                }
                source.Close();
                source.Dispose();
            }
            response.Close();
        }

        LogError(string.Format(ResourceLookup.GetString(29562), context.SuffixedPath));
        return true;
    }

    private bool FetchSize() {
        if (TotalBytes > 0)
            return true;

        HeaderFetchTask headers = new HeaderFetchTask(context);

        // A negative size from the header task counts as failure, while zero is accepted.
        if (PageHandle.Execute(headers) && headers.TotalBytes >= 0) {
            TotalBytes = headers.TotalBytes;
            return true;
        }

        ErrorCode = headers.ErrorCode;
        ErrorMessage = headers.ErrorMessage;
        return false;
    }

    private bool HasFreeSpace() {
        bool result;

        try {
            DirectoryInfo directory = new DirectoryInfo(LocalPath);

            // If any existing folder on the path is a reparse point, the drive letter may not name
            // the real volume, so the space check passes.
            do {
                if (directory.Exists && (directory.Attributes & FileAttributes.ReparsePoint) != 0)
                    return true;

                directory = directory.Parent;
            } while (directory.Parent != null);

            // The drive comes from the first character of LocalPath, so a path without a drive
            // letter throws and falls into the catch.
            DriveInfo drive = new DriveInfo(LocalPath.Substring(0, 1));
            result = drive.AvailableFreeSpace > TotalBytes;
        } catch (Exception ex) {
            LogWarning(string.Format(ResourceLookup.GetString(29534), LocalPath, ex.ToString()));
            // A failed check is logged and treated as enough space, so the download still goes
            // ahead.
            result = true;
        }

        return result;
    }
}
