/*
 * Carries out the storage operations against a store addressed by a name and a key. Most public
 * methods check the StorageConnection, build a request object and run it through
 * PageHandle.Execute, then turn the outcome into a CacheEntry, EntryStore, bool or status code.
 * Listings come from FeedPager pages of S3Object items; directories appear either as keys ending
 * in FolderSuffix or as paths that other items sit under. Attributes travel as name/value
 * FileTypeEntry pairs: write_to_info reads them from response headers and fileAttributes_from_info
 * builds them for upload. Several methods add a trailing slash to the key of the connection they
 * were given, and the caller sees that changed key afterwards.
 */
using System;
using System.Collections.Generic;

public class WebDavFileSystem : FileSystemBase
{
    /// <summary>
    /// Status codes returned by the int-returning methods; map_result chooses among them after
    /// running a request.
    /// </summary>
    private const int ERROR_SUCCESS = 0;
    private const int ERROR_ACCESS_DENIED = 5;
    private const int ERROR_GEN_FAILURE = 31;

    /// <summary>
    /// Copies recognised header values into _info by comparing each entry's Name with looked-up
    /// attribute names; unmatched names are ignored. A value that fails to parse sets the field to
    /// 0 or DateTime.MinValue, as TryParse does. For Modified, the name under key 9443 wins in any
    /// order: once seen it sets modifiedFound, which blocks the 9557 branch, and if 9557 came first
    /// 9443 simply overwrites it.
    /// </summary>
    void write_to_info(FileTypeEntry[] attrs, ref CacheEntry _info)
    {
        bool modifiedFound = false;
        foreach (FileTypeEntry attr in attrs)
        {
            try
            {
                if (ResourceLookup.GetString(9551) == attr.Name)
                {
                    uint.TryParse(attr.Value, out _info.Flags);
                    continue;
                }

                if (ResourceLookup.GetString(9557) == attr.Name && false == modifiedFound)
                {
                    DateTime.TryParse(attr.Value, out _info.Modified);
                    continue;
                }

                if (ResourceLookup.GetString(9528) == attr.Name)
                {
                    DateTime.TryParse(attr.Value, out _info.Created);
                    continue;
                }

                if (ResourceLookup.GetString(9503) == attr.Name)
                {
                    DateTime.TryParse(attr.Value, out _info.Accessed);
                    continue;
                }

                if (ResourceLookup.GetString(9443) == attr.Name)
                {
                    modifiedFound = true;
                    DateTime.TryParse(attr.Value, out _info.Modified);
                    continue;
                }
            } catch(Exception ex)
            {
                // An exception from one entry is logged and the loop moves on, so one bad header
                // does not stop the rest.
                FileLogger.Instance.Warn(ResourceLookup.GetString(9415) + ex.ToString());
                continue;
            }
        }
    }

    /// <summary>
    /// Builds the pairs PutWin32Attributes sends; a null entry yields an empty array. Dates still
    /// at DateTime.MinValue and Flags of 0 count as unset and are skipped, so an entry with nothing
    /// set produces no pairs.
    /// </summary>
    FileTypeEntry[] fileAttributes_from_info(CacheEntry _info)
    {
        List<FileTypeEntry> attrs = new List<FileTypeEntry>();

        if (null == _info)
            return attrs.ToArray();

        if (DateTime.MinValue != _info.Created)
            attrs.Add(new FileTypeEntry(ResourceLookup.GetString(9528), DateFormatter.Format(_info.Created)));

        if (DateTime.MinValue != _info.Accessed)
            attrs.Add(new FileTypeEntry(ResourceLookup.GetString(9503), DateFormatter.Format(_info.Accessed)));

        if (DateTime.MinValue != _info.Modified)
        {
            // Modified is written under both names write_to_info reads, so a later read finds it
            // whichever of the two the server returns.
            attrs.Add(new FileTypeEntry(ResourceLookup.GetString(9443), DateFormatter.Format(_info.Modified)));
            attrs.Add(new FileTypeEntry(ResourceLookup.GetString(9557), DateFormatter.Format(_info.Modified)));
        }

        if (0 != _info.Flags)
            attrs.Add(new FileTypeEntry(ResourceLookup.GetString(9551), _info.Flags.ToString()));

        return attrs.ToArray();
    }

    /// <summary>
    /// Lists the buckets of the account as directories.
    /// </summary>
    /// <param name="_path"></param>
    /// <param name="_dir_listing"></param>
    /// <returns></returns>
    private EntryStore list_buckets(StorageConnection _path, EntryStore _dir_listing)
    {
        FeedLoader loader = new FeedLoader(_path);

        // On failure the listing is flagged and gets the error code, a separator string and the
        // message as ErrorText, and is returned without entries.
        if (false == PageHandle.Execute(loader))
        {
            _dir_listing.HasError = true;
            _dir_listing.ErrorText = loader.ErrorCode + ResourceLookup.GetString(25341) + loader.ErrorMessage;
            return _dir_listing;
        }

        foreach (Snapshot bucket in loader.Buckets)
        {
            // Each bucket becomes a directory entry with attribute value 16, as folders get in
            // list_objects, dated by the bucket's creation time.
            CacheEntry entry = new CacheEntry(bucket.Name, 16u, true);
            entry.Flags = 16u;
            entry.Modified = bucket.Created;
            _dir_listing.Put(entry);
        }

        return _dir_listing;
    }

    /// <summary>
    /// Lists the files and folders below the given path.
    /// </summary>
    /// <param name="_path"></param>
    /// <param name="_dir_listing"></param>
    /// <returns></returns>
    private EntryStore list_objects(StorageConnection _path, EntryStore _dir_listing)
    {
        FeedPager pager = new FeedPager(_path, null, 0, 0, UrlBuilder.FolderSuffix);

        if (false == PageHandle.Execute(pager))
        {
            _dir_listing.HasError = true;
            _dir_listing.ErrorText = string.Concat(pager.ErrorCode, ResourceLookup.GetString(25341), pager.ErrorMessage);
            return _dir_listing;
        }

        // A successful request with no pages is only logged; the listing comes back unchanged and
        // without HasError.
        if (pager.Pages.Length <= 0)
        {
            FileLogger.Instance.Warn(ResourceLookup.GetString(9405));
            return _dir_listing;
        }

        foreach (BucketListing listing in pager.Pages)
        {
            S3Object[] objects = listing.Contents;
            for (int i = 0; i < objects.Length; ++i)
            {
                S3Object item = objects[i];
                // Names are made relative to the page prefix, and an item whose name comes out
                // empty is skipped.
                string name = item.RemovePrefix(listing.Prefix);

                if (string.IsNullOrEmpty(name))
                    continue;

                if (item.IsFolder)
                {
                    // Folder names are stripped of '/' at both ends and stamped with the current
                    // time. Files keep their LastModified and Size and get attribute value 128.
                    CacheEntry dir = new CacheEntry(name.Trim(new char[] { '/' }), 16u, true);
                    dir.Flags = 16u;
                    dir.Modified = DateTime.Now;
                    _dir_listing.Put(dir);
                    continue;
                }

                CacheEntry file = new CacheEntry(name, 128u, item.LastModified, item.Size);
                _dir_listing.Put(file);
            }
        }

        return _dir_listing;
    }

    /// <summary>
    /// Runs the request itself, so callers must pass one that has not been executed yet. Success
    /// gives ERROR_SUCCESS. The error code matching looked-up string 20395 gives
    /// ERROR_ACCESS_DENIED, and any other failure gives ERROR_GEN_FAILURE.
    /// </summary>
    private int map_result(StorageRequest _request)
    {
        if (PageHandle.Execute(_request))
            return ERROR_SUCCESS;

        if (ResourceLookup.GetString(20395) == _request.ErrorCode)
            return ERROR_ACCESS_DENIED;

        return ERROR_GEN_FAILURE;
    }

    /// <summary>
    /// Tries a header request first and falls back to a listing. Returns null for an invalid name,
    /// a failed listing or no match.
    /// </summary>
    public override CacheEntry GetFileInfo(StorageConnection _path)
    {
        if (false == HostnameValidator.IsValidHostname(_path.Name))
            return null;

        HeaderFetchTask headers = new HeaderFetchTask(_path);
        if (PageHandle.Execute(headers))
        {
            // the root of a bucket
            if (_path.IsKeyMissing)
                return new CacheEntry(_path.Name, 16u, true);

            // A key found by the header request becomes a file entry, whose fields are then
            // overlaid from the response headers.
            CacheEntry info = new CacheEntry(_path.Key, 128u, headers.LastModified, headers.TotalBytes);
            write_to_info(headers.ResponseHeaders, ref info);
            return info;
        }

        // If the header request fails, only the first page of a listing is examined.
        FeedPager pager = new FeedPager(_path, null, 8, 1, UrlBuilder.FolderSuffix);
        if (false == PageHandle.Execute(pager))
            return null;

        if (pager.Pages.Length <= 0 || pager.Pages[0].Contents.Length <= 0)
            return null;

        S3Object[] objects = pager.Pages[0].Contents;
        for (int i = 0; i < objects.Length; ++i)
        {
            S3Object item = objects[i];

            // An exact match on key plus FolderSuffix is an explicit folder. An exact match on the
            // key itself is a file, built from list data without header attributes.
            if (item.Key == string.Concat(_path.Key, UrlBuilder.FolderSuffix))
                return new CacheEntry(_path.Key, 16u, true);

            if (item.Key == _path.Key)
                return new CacheEntry(item.Key, 128u, item.LastModified, item.Size);
        }

        // With no exact match, any item that still has a name below the page prefix shows that
        // items exist under the path, so the path is reported as a directory.
        for (int i = 0; i < objects.Length; ++i)
        {
            string name = objects[i].RemovePrefix(pager.Pages[0].Prefix);
            if (false == string.IsNullOrEmpty(name))
                return new CacheEntry(_path.Key, 16u, true);
        }

        return null;
    }

    public override bool GetWin32Attributes(StorageConnection _path, ref CacheEntry _info)
    {
        // Nothing is fetched for a path without a key; true is returned and _info is left as is.
        if (_path.IsKeyMissing)
            return true;

        // Directories are looked up with a trailing slash, which also changes the caller's
        // _path.Key.
        if (_info.IsDirectory)
            _path.Key = UrlBuilder.EnsureTrailingSlash(_path.Key);

        HeaderFetchTask headers = new HeaderFetchTask(_path);
        if (false == PageHandle.Execute(headers))
            return false;

        write_to_info(headers.ResponseHeaders, ref _info);

        // AttributesLoaded is set only after a successful fetch, so a failure leaves it as it was.
        _info.AttributesLoaded = true;

        return true;
    }

    /// <summary>
    /// Stores the Win32 attributes of the file on the server.
    /// </summary>
    /// <param name="_ctx"></param>
    /// <returns></returns>
    public override bool PutWin32Attributes(CacheFile _ctx)
    {
        FileTypeEntry[] attrs = fileAttributes_from_info(_ctx.Entry);

        // With nothing to store this succeeds before the key is checked, so a keyless request with
        // an empty entry returns true.
        if (attrs.Length < 1)
            return true;

        if (_ctx.Request.IsKeyMissing)
            return false;

        // A temporary CacheEntry built from _ctx.Attributes answers IsDirectory. Directories get a
        // trailing slash on _ctx.Request.Key, which stays changed afterwards.
        if (new CacheEntry(null, _ctx.Attributes, true).IsDirectory)
            _ctx.Request.Key = UrlBuilder.EnsureTrailingSlash(_ctx.Request.Key);

        return PageHandle.Execute(new PutAttributesRequest(_ctx.Request, attrs));
    }

    public override int CreateFile(StorageConnection _path)
    {
        // A path without a key fails with ERROR_GEN_FAILURE before any request is made.
        if (_path.IsKeyMissing)
            return ERROR_GEN_FAILURE;

        return map_result(new CreateFileRequest(_path));
    }

    public override bool DownloadFile(StorageConnection _path, string _local)
    {
        if (_path.IsKeyMissing)
            return false;

        return PageHandle.Execute(new HttpDownload(_path, _local));
    }

    public override int DeleteFile(StorageConnection _path)
    {
        if (_path.IsKeyMissing)
            return ERROR_GEN_FAILURE;

        return map_result(new PingTask(_path));
    }

    /// <summary>
    /// Rename an existing file to another.
    /// </summary>
    /// <param name="_old"></param>
    /// <param name="_new"></param>
    /// <returns></returns>
    public override int RenameFile(StorageConnection _old, StorageConnection _new)
    {
        if (_old.IsKeyMissing || _new.IsKeyMissing)
            return ERROR_GEN_FAILURE;

        return map_result(new RenameRequest(_old, _new));
    }

    public override bool ReadFile(StorageConnection _path, long _position, byte[] _buffer, int _bytes_to_read, ref int _bytes_was_read, ref bool do_not_retry_read, ref DownloadSession _response)
    {
        // With no key a retry cannot succeed, so the caller is told not to retry.
        if (_path.IsKeyMissing)
        {
            do_not_retry_read = true;
            return false;
        }

        ChunkReader reader = new ChunkReader(_path, _position, _bytes_to_read, _buffer, _response);
        bool success = PageHandle.Execute(reader);

        // Bytes read are reported even when the request fails, so a partial read is visible to the
        // caller.
        _bytes_was_read = reader.BytesRead;

        // Only the failure code matching looked-up string 9345 stops retries; other failures leave
        // do_not_retry_read as the caller set it.
        if (false == success && ResourceLookup.GetString(9345) == reader.ErrorCode)
        {
            do_not_retry_read = true;
        }

        // The session is replaced only on success; after a failure the caller keeps the session it
        // passed in.
        if (success)
        {
            _response = reader.Session;
        }

        return success;
    }

    /// <summary>
    /// Get a list of all files and folders in the given directory.
    /// </summary>
    /// <param name="_path"></param>
    /// <param name="_dir_listing"></param>
    /// <returns></returns>
    public override EntryStore GetDirListing(StorageConnection _path, EntryStore _dir_listing)
    {
        // A path without a name lists buckets; any other path lists the items under it.
        if (_path.IsNameMissing)
            return list_buckets(_path, _dir_listing);

        return list_objects(_path, _dir_listing);
    }

    /// <summary>
    /// Create a directory.
    /// </summary>
    /// <param name="_path"></param>
    /// <returns></returns>
    public override int CreateDirectory(StorageConnection _path)
    {
        // With a key, a CreateDirectoryRequest runs. With only a name, the name must pass hostname
        // validation before a ConnectivityCheck request runs for it.
        if (false == _path.IsKeyMissing)
            return map_result(new CreateDirectoryRequest(_path));

        if (false == HostnameValidator.IsValidHostname(_path.Name))
            return ERROR_GEN_FAILURE;

        return map_result(new ConnectivityCheck(_path));
    }

    /// <summary>
    /// Delete a directory.
    /// </summary>
    /// <param name="_path"></param>
    /// <returns></returns>
    public override int DeleteDirectory(StorageConnection _path)
    {
        // Same split as CreateDirectory: a key uses AlternatePingTask, while a bare name is
        // validated and then handled by PingTask, the request DeleteFile also uses.
        if (false == _path.IsKeyMissing)
            return map_result(new AlternatePingTask(_path));

        if (false == HostnameValidator.IsValidHostname(_path.Name))
            return ERROR_GEN_FAILURE;

        return map_result(new PingTask(_path));
    }

    /// <summary>
    /// Renames a directory to something else
    /// </summary>
    /// <param name="_old"></param>
    /// <param name="_new"></param>
    /// <returns></returns>
    public override bool RenameDirectory(StorageConnection _old, StorageConnection _new)
    {
        if (_old.IsKeyMissing || _new.IsKeyMissing)
            return false;

        // The new directory is created first; if that fails, nothing under the old path has been
        // touched.
        if (ERROR_SUCCESS != CreateDirectory(_new))
            return false;

        // The old key gets a trailing slash, which the caller also sees, and DeleteFile is run on
        // it. Its result is not checked, and the listing goes ahead either way.
        _old.Key = UrlBuilder.EnsureTrailingSlash(_old.Key);
        DeleteFile(_old);

        // This pager gets null where list_objects passes FolderSuffix. A failed request, or no
        // pages, returns false after the new directory already exists.
        FeedPager pager = new FeedPager(_old, null, 0, 0, null);
        if (false == PageHandle.Execute(pager))
        {
            FileLogger.Instance.Warn(ResourceLookup.GetString(9324));
            return false;
        }

        if (pager.Pages.Length <= 0)
        {
            FileLogger.Instance.Warn(ResourceLookup.GetString(9310));
            return false;
        }

        foreach (BucketListing listing in pager.Pages)
        {
            // Fresh copies of both connections are made for each page, and only their Key changes
            // per item.
            StorageConnection source = new StorageConnection(_old);
            StorageConnection destination = new StorageConnection(_new);
            S3Object[] objects = listing.Contents;

            for (int i = 0; i < objects.Length; ++i)
            {
                S3Object item = objects[i];

                if (string.IsNullOrEmpty(item.Key))
                    continue;

                // The new key is _new.Key, then FolderSuffix, then the part of the item key after
                // the old key. For example, old key 'a/' and item 'a/x.txt' leave 'x.txt', which
                // is appended after _new.Key and FolderSuffix.
                destination.Key = string.IsNullOrEmpty(_old.Key) ? item.Key : item.Key.Remove(0, _old.Key.Length);
                destination.Key = destination.Key.Insert(0, string.Concat(_new.Key, UrlBuilder.FolderSuffix));
                source.Key = item.Key;

                if (item.IsFolder)
                    destination.Key = UrlBuilder.EnsureTrailingSlash(destination.Key);

                // The first failed rename ends the method with false, and items already renamed
                // stay under the new path.
                if (ERROR_SUCCESS != RenameFile(source, destination))
                    return false;
            }
        }

        return true;
    }


    public override bool IsDirectoryEmpty(StorageConnection _path)
    {
        // The key gets a trailing slash, which changes the caller's _path, and then one listing
        // page is read. A failed listing returns false, which counts as not empty.
        if (false == _path.IsKeyMissing)
            _path.Key = UrlBuilder.EnsureTrailingSlash(_path.Key);

        FeedPager pager = new FeedPager(_path, null, 2, 1, null);
        if (false == PageHandle.Execute(pager))
        {
            FileLogger.Instance.Warn(ResourceLookup.GetString(9230));
            return false; // i.e. directory not empty.
        }

        // Two or more items mean not empty, and no pages or no items mean empty. A single item
        // counts as empty only when its key equals _path.Key: for 'd/', a lone item 'd/' is empty
        // and a lone 'd/f' is not.
        bool notEmpty = pager.Pages.Length > 0 && pager.Pages[0].Contents.Length > 1;

        if (false == notEmpty && pager.Pages.Length > 0 && 1 == pager.Pages[0].Contents.Length)
            notEmpty = pager.Pages[0].Contents[0].Key != _path.Key;

        return !notEmpty;
    }
}
