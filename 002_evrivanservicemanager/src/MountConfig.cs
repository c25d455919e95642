/*
 * Exposes a remote storage account as a drive through the CallbackFileSystem driver, and holds the
 * per-account settings that are read from and written to XML. Start registers the driver, mounts
 * the media and adds the mount point. The driver then calls the on_ handlers, which map drive
 * paths to storage keys with getStoragePath and keep one CacheFile per open handle in the handle's
 * UserContext. Writes go to a local temp file and are recorded as ranges; on close, a modified
 * file is merged into a full local copy and handed to the upload queue. Reads lay those ranges
 * over data from the queue, the content cache or storage, while metadata and listings pass through
 * a ResourceCache that DisableCaching drops.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Text;
using CallbackFS;
using System.Xml;
using System.Threading;
using evrivan_lib;


/// <summary>
/// Each instance owns one driver object, one storage client, one resource cache and one upload
/// queue, and each of them is created lazily under its own lock object.
/// </summary>
public class MountConfig
{
    #region Основной объект
    /// <summary>
    /// Менеджер локальных копий изменённых файлов
    /// </summary>
    private CacheManager uploadQueue;
    /// <summary>
    /// Менеджер локальных копий (создаётся при первом обращении)
    /// </summary>
    public CacheManager UploadQueue {
        // The queue is created on first use with the current accountId, so accountId must already
        // be set by a constructor or LoadFromXml. Changing accountId later does not affect a queue
        // that already exists.
        get {
            lock (uploadQueueSyncRoot) {
                if (null == uploadQueue) {
                    uploadQueue = new CacheManager(accountId);
                }
                return uploadQueue;
            }
        }
    }
    /// <summary>
    /// Объект для синхронизации менеджера локальных копий
    /// </summary>
    private object uploadQueueSyncRoot = new object();
    #endregion
    //
    #region Файловая система
    private CallbackFileSystem cbfs;
    /// <summary>
    /// Собственно файловая система
    /// </summary>
    private CallbackFileSystem FileSystem
    {
        // The driver object is built once and every callback is attached at that moment, so each
        // handler is wired exactly once per instance; OnMount and OnUnmount go to noop.
        get
        {
            lock (cbfsSyncRoot)
            {
                if (cbfs == null)
                {
                    cbfs = new CallbackFileSystem();
                    cbfs.OnSetEndOfFile += new CbFsSetEndOfFileEvent(on_SetEndOfFile);
                    cbfs.OnCanFileBeDeleted += new CbFsCanFileBeDeletedEvent(on_CanFileBeDeleted);
                    cbfs.OnWriteFile += new CbFsWriteFileEvent(on_WriteFile);
                    cbfs.OnGetVolumeLabel += new CbFsGetVolumeLabelEvent(on_GetVolumeLabel);
                    cbfs.OnGetVolumeSize += new CbFsGetVolumeSizeEvent(on_GetVolumeSize);
                    cbfs.OnSetVolumeLabel += new CbFsSetVolumeLabelEvent(on_SetVolumeLabel);
                    cbfs.OnCloseDirectoryEnumeration += new CbFsCloseDirectoryEnumerationEvent(on_CloseDirectoryEnumeration);
                    cbfs.OnMount += new CbFsMountEvent(noop);
                    cbfs.OnGetVolumeId += new CbFsGetVolumeIdEvent(on_GetVolumeId);
                    cbfs.OnRenameOrMoveFile += new CbFsRenameOrMoveFileEvent(on_RenameOrMoveFile);
                    cbfs.OnEnumerateDirectory += new CbFsEnumerateDirectoryEvent(on_EnumerateDirectory);
                    cbfs.OnGetFileInfo += new CbFsGetFileInfoEvent(on_GetFileInfo);
                    cbfs.OnCloseFile += new CbFsCloseFileEvent(on_CloseFile);
                    cbfs.OnSetFileAttributes += new CbFsSetFileAttributesEvent(on_SetFileAttributes);
                    cbfs.OnIsDirectoryEmpty += new CbFsIsDirectoryEmptyEvent(on_IsDirectoryEmpty);
                    cbfs.OnReadFile += new CbFsReadFileEvent(on_ReadFile);
                    cbfs.OnOpenFile += new CbFsOpenFileEvent(on_OpenFile);
                    cbfs.OnCreateFile += new CbFsCreateFileEvent(on_CreateFile);
                    cbfs.OnSetAllocationSize += new CbFsSetAllocationSizeEvent(on_SetAllocationSize);
                    cbfs.OnDeleteFile += new CbFsDeleteFileEvent(on_DeleteFile);
                    cbfs.OnUnmount += new CbFsUnmountEvent(noop);
                }
                return cbfs;
            }
        }
    }
    /// <summary>
    /// Объект для синхронизации файловой системы
    /// </summary>
    private object cbfsSyncRoot = new object();
    private string getOriginatorProcessName(CallbackFileSystem cbfs)
    {
        // The resource text is a fallback that stays in place when the driver does not supply the
        // name of the calling process.
        string processName = ResourceLookup.GetString(13404);
        cbfs.GetOriginatorProcessName(ref processName);
        return processName;
    }

    #endregion
    //
    #region Общие классы
    private FileSystemBase storage;
    /// <summary>
    /// Объект для доступа к каталогам и файлам хранилища
    /// </summary>
    protected FileSystemBase Storage
    {
        get
        {
            lock (storageSyncRoot)
            {
                if (null == storage)
                {
                    // The client is chosen from the account's storage type on first access, and
                    // each listed type gets a WebDavFileSystem. Any other type logs a warning and
                    // leaves the field null, so callers receive null and the next access tries
                    // again.
                    switch (profile.Account.StorageType)
                    {
                        case StorageType.AmazonS3:
                        case StorageType.S3Compatible:
                        case StorageType.AmazonChina:
                        case StorageType.AmazonGovCloud:
                        case StorageType.AmazonS3ViaIAMRole:
                            storage = new WebDavFileSystem();
                            break;
                        default:
                            FileLogger.Instance.Warn(ResourceLookup.GetString(13396));
                            storage = null;
                            break;
                    }
                }
                return storage;
            }
        }
        // Stop assigns null here so that the next access builds a fresh client.
        private set
        {
            lock (storageSyncRoot)
            {
                storage = value;
            }
        }
    }
    /// <summary>
    /// Объект для синхронизации источника
    /// </summary>
    private object storageSyncRoot = new object();
    private ResourceCache cache_;
    /// <summary>
    /// Список файлов и папок
    /// </summary>
    private ResourceCache Cache
    {
        get
        {
            lock (cacheSyncRoot)
            {
                if (null == cache_)
                {
                    // A new cache is built from the current cachePolicy, accountId and
                    // cacheBlockSize whenever the field is null, which is the state DisableCaching
                    // leaves it in.
                    cache_ = new ResourceCache(cachePolicy, accountId, cacheBlockSize);
                }
                return cache_;
            }
        }
        // Any assignment discards the current cache; the assigned value itself is not stored.
        set
        {
            lock (cacheSyncRoot)
            {
                cache_ = null;
            }
        }
    }
    /// <summary>
    /// Объект для синхронизации кеша
    /// </summary>
    private object cacheSyncRoot = new object();
    /// <summary>
    /// Полный путь к папке загрузки локальных копий файлов
    /// </summary>
    private string DownloadFolder {
        get {
            // There is one folder per account under the data directory. It is created if missing
            // on every access, so callers can write into it without checking first.
            string path = Path.Combine(AppConfig.Current.DataDirectory, accountId);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
    /// <summary>
    /// Генерирует новое имя файла
    /// </summary>
    /// <returns>Полный путь файла</returns>
    private string newTempFilePath()
    {
        // A fresh GUID name keeps the temp copies made by different handles of the same file from
        // colliding.
        return Path.Combine(DownloadFolder, Guid.NewGuid().ToString());
    }
    /// <summary>
    /// Удаляет файлы из папки загрузки, для которых нет записи в менеджере локальных копий
    /// </summary>
    public void DeleteCachedFiles()
    {
        // A failure while reading the queue or listing the folder is logged and ends the sweep,
        // while a failure on one file only skips that file.
        try
        {
            List<string> pathList = new List<string>();
            //
            foreach (StoredEntry e in UploadQueue.Store.LoadItems())
            {
                pathList.Add(e.LocalPath);
            }
            //
            string[] pathsToFiles = Directory.GetFiles(DownloadFolder);
            int i = 0;
            //проверяем, есть ли запись в таблице. если нет - удаляем файл.
            for (; i < pathsToFiles.Length; ++i)
            {
                // Files are matched by exact full path string, so a file is kept only when a
                // queued entry names it with the same spelling that Directory.GetFiles returns.
                bool found = pathList.Contains(pathsToFiles[i]);

                if (!found)
                //нет в таблице - удаляем
                {
                    try
                        {
                            File.Delete(pathsToFiles[i]);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Instance.Warn(String.Format(ResourceLookup.GetString(13323), pathsToFiles[i], ex.ToString()));
                        }
                }
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Warn(ResourceLookup.GetString(14331) + e.ToString());
        }
    }
    #endregion
    //
    public string MountPoint
    {
        get
        {
            // The value is recomputed on each read, so after mount changes VolumeLabel the network
            // path reflects the new label. Drive kinds other than the two handled here log an
            // error and yield null.
            switch (driveKind)
            {
                case DriveType.Removable:
                    return mountName;
                case DriveType.Network:
                    // A network mount point is built as mountName, separator, machine name,
                    // separator, volume label.
                    return String.Concat
                        (
                          mountName
                        , ResourceLookup.GetString(10066)
                        , Environment.MachineName
                        , ResourceLookup.GetString(10066)
                        , VolumeLabel
                        );
            }
            FileLogger.Instance.Error(ResourceLookup.GetString(14273));
            return null;
        }
    }
    public string VolumeLabel
    {
        get {
            // An explicitly set label wins. Otherwise the profile name is used, capped at 31
            // characters (a 40-character name yields its first 31), or a short hash of the access
            // key when the profile has no name.
            if (string.IsNullOrEmpty(m_label))
            {
                if (!profile.IsNameMissing)
                {
                    return profile.Name.Length <= 31
                        ? profile.Name : profile.Name.Substring(0, 31);
                }
                return HashHelper.ShortHash(profile.Account.AccessKey);
            }
            else
            {
                return m_label;
            }
        }
        set
        {
            m_label = value;
        }
    }
    /// <summary>
    /// Makes Start a no-op while the drive is already started; Stop resets it.
    /// </summary>
    private bool isStarted;
    /// <summary>
    /// Base connection from which every storage path is derived; getStoragePath works on copies and
    /// leaves it unchanged.
    /// </summary>
    public StorageConnection profile;
    /// <summary>
    /// Names the download folder, the upload queue and the cache, and its first eight hex
    /// characters form the volume id.
    /// </summary>
    public string accountId;
    public bool readOnly;
    public bool caseSensitiveNames;
    public bool skipHiddenEntries;
    public string mountName;
    private string m_label;
    /// <summary>
    /// The defaults below stay in effect when the XML omits the matching optional element.
    /// </summary>
    public bool metadataCacheEnabled = true;
    public bool directoryCacheEnabled = true;
    public bool contentCacheEnabled = true;
    /// <summary>
    /// Upper size limit in megabytes for files served through the content cache in on_ReadFile; the
    /// default of 10 allows files up to 10485760 bytes.
    /// </summary>
    public int contentCacheSizeMb = 10;
    public bool preloadSmallFiles = true;
    /// <summary>
    /// Files up to this many megabytes are downloaded whole into the content cache when
    /// preloadSmallFiles is on; the default of 3 means up to 3145728 bytes.
    /// </summary>
    public int maxCachedFileSizeMb = 3;
    public int cacheBlockSize = 1024;
    public CachePolicy cachePolicy = new CachePolicy(true, 60);
    public bool parallelAllowed = true;
    public DriveType driveKind = DriveType.Network;
    public bool sharedVolumeFlag = true;

    #region Паблик методы
    /// <summary>
    /// Создает новый объект <see cref="MountConfig"/>
    /// </summary>
    /// <param name="config">XML с настройками</param>
    public MountConfig(string config)
    {
        // The XML must carry the account id, because this constructor does not generate one.
        LoadFromXml(config);
    }
    /// <summary>
    /// Создает новый объект <see cref="MountConfig"/>
    /// </summary>
    public MountConfig()
    {
        // A new GUID gives the instance its own download folder, cache and volume id.
        accountId = Guid.NewGuid().ToString();
    }
    /// <summary>
    /// Создает копию объекта <see cref="MountConfig"/> с новым идентификатором
    /// </summary>
    /// <param name="source">Исходный объект</param>
    public MountConfig(MountConfig source)
    {
        // Settings are copied by round-tripping through XML, and then the id is replaced so the
        // copy does not share the source's local files or volume id.
        LoadFromXml(source.SaveToXml());
        accountId = Guid.NewGuid().ToString();
    }
    /// <summary>
    /// Загружает настройки из <paramref name="config"/>
    /// </summary>
    /// <param name="config">XML с настройками</param>
    public void LoadFromXml(string config)
    {
        XmlDocument doc = new XmlDocument();
        // Malformed XML throws from LoadXml before any field is changed.
        doc.LoadXml(config);
        //
        profile = StorageConnection.FromXmlNode(doc.DocumentElement);
        //
        accountId = doc.DocumentElement[ResourceLookup.GetString(25826)].InnerText;
        // Required elements are read without a null check. A missing one throws
        // NullReferenceException and non-boolean text throws FormatException, and fields assigned
        // before the failure keep their new values.
        readOnly = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14257)].InnerText);
        //
        if (doc.DocumentElement[ResourceLookup.GetString(14214)] != null)
            caseSensitiveNames = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14214)].InnerText);
        // Optional elements are parsed only when present; otherwise the field keeps its current
        // value.
        if (doc.DocumentElement[ResourceLookup.GetString(14232)] != null)
            skipHiddenEntries = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14232)].InnerText);
        mountName = doc.DocumentElement[ResourceLookup.GetString(14203)].InnerText;
        parallelAllowed = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14149)].InnerText);

        //
        string dt = doc.DocumentElement[ResourceLookup.GetString(14159)].InnerText;
        // An empty drive kind means network. Only the two known values are accepted, and anything
        // else throws.
        if (string.IsNullOrEmpty(dt) || ResourceLookup.GetString(14173) == dt)
        {
            driveKind = DriveType.Network;
        }
        else if (ResourceLookup.GetString(14165) == dt)
        {
            driveKind = DriveType.Removable;
        }
        else
        {
            throw new Exception(ResourceLookup.GetString(14127));
        }
        //
        if (doc.DocumentElement[ResourceLookup.GetString(14081)] != null)
            sharedVolumeFlag = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14081)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(14060)] != null)
            metadataCacheEnabled = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14060)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(14070)] != null)
            directoryCacheEnabled = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14070)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(14047)] != null)
            contentCacheEnabled = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(14047)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(13984)] != null)
            contentCacheSizeMb = Int32.Parse(doc.DocumentElement[ResourceLookup.GetString(13984)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(13957)] != null)
            preloadSmallFiles = Boolean.Parse(doc.DocumentElement[ResourceLookup.GetString(13957)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(13935)] != null)
            maxCachedFileSizeMb = Int32.Parse(doc.DocumentElement[ResourceLookup.GetString(13935)].InnerText);
        if (doc.DocumentElement[ResourceLookup.GetString(13944)] != null)
            cacheBlockSize = Int32.Parse(doc.DocumentElement[ResourceLookup.GetString(13944)].InnerText);
        // The cache policy is read from the same root element.
        cachePolicy = CachePolicy.FromXmlNode(doc.DocumentElement);
    }
    /// <summary>
    /// Сериализует текущий объект
    /// </summary>
    /// <returns>XML с настройками</returns>
    public string SaveToXml()
    {
        StringBuilder sb = new StringBuilder();
        // The document is assembled from format strings, so string values pass through
        // SecurityElement.Escape to keep XML special characters from breaking it. Booleans and
        // numbers are written with ToString in the form that Boolean.Parse and Int32.Parse in
        // LoadFromXml read back.
        sb.Append(ResourceLookup.GetString(13893));
        //
        sb.Append(profile.ToXml());
        //
        sb.AppendFormat(ResourceLookup.GetString(2523), SecurityElement.Escape(accountId));
        sb.AppendFormat(ResourceLookup.GetString(2546), readOnly.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2476), caseSensitiveNames.ToString());
        sb.AppendFormat(ResourceLookup.GetString(13908), skipHiddenEntries.ToString());
        // "сетевой диск" или "диск"
        if (DriveType.Removable == driveKind)
        {
            // The drive kind is written as one of two fixed fragments, matching the two values
            // LoadFromXml accepts. Any other kind throws, so such a config cannot be saved.
            sb.Append(ResourceLookup.GetString(13841));
        }
        else if (DriveType.Network == driveKind)
        {
            sb.Append(ResourceLookup.GetString(2443));
        }
        else
        {
            throw new Exception(ResourceLookup.GetString(2410));
        }
        sb.AppendFormat(ResourceLookup.GetString(2398), sharedVolumeFlag.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2167), SecurityElement.Escape(mountName));
        sb.AppendFormat(ResourceLookup.GetString(2156), parallelAllowed.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2134), metadataCacheEnabled.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2069), directoryCacheEnabled.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2223), contentCacheEnabled.ToString());
        sb.AppendFormat(ResourceLookup.GetString(3034), contentCacheSizeMb.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2272), preloadSmallFiles.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2355), maxCachedFileSizeMb.ToString());
        sb.AppendFormat(ResourceLookup.GetString(2971), cacheBlockSize.ToString());
        sb.Append(cachePolicy.ToXml());
        //
        sb.Append(ResourceLookup.GetString(2053));
        return sb.ToString();
    }
    /// <summary>
    /// Запускает виртуальный диск
    /// </summary>
    public virtual void Start()
    {
        // Repeated calls are ignored until Stop clears isStarted.
        if (isStarted) return;
        //
        DeleteCachedFiles();
        //
        UploadQueue.ItemChanged -= new CacheManager.ItemHandler(onItemChanged);
        UploadQueue.ItemChanged += new CacheManager.ItemHandler(onItemChanged);
        //
        FileSystem.StorageCharacteristics = (readOnly)
            ? CbFsStorageCharacteristics.scRemovableMedia | CbFsStorageCharacteristics.scReadOnlyDevice
            : CbFsStorageCharacteristics.scRemovableMedia;
        // Driver options are set before install, load and mount, which run in that order: create
        // the storage, mount the media, then add the mount point.
        FileSystem.CaseSensitiveFileNames = caseSensitiveNames;
        FileSystem.ParallelProcessingAllowed = parallelAllowed;
        // With callbacks not serialized, handlers can run concurrently, so the shared lazy members
        // are created under their locks.
        FileSystem.SerializeCallbacks = false;
        //
        // "Регистрация драйвера..."
        //
        install();
        //
        // "Запуск..."
        //
        load();
        //
        // "Монтирование устройства..."
        //
        mount();
        //
        DisableCaching();
        //
        isStarted = true;
    }
    /// <summary>
    /// Останавливает виртуальный диск
    /// </summary>
    public void Stop()
    {
        //
        // "Отключение устройства..."
        //
        if (FileSystem.Active)
        {
            // Index 0 is removed until the count reaches zero, because each removal shifts the
            // remaining mounting points down.
            while (FileSystem.MountingPointCount > 0)
            {
                FileSystem.DeleteMountingPoint(0);
            }
            FileSystem.UnmountMedia(true);
        }
        if (FileSystem.StoragePresent)
        {
            FileSystem.DeleteStorage(true);
        }
        //
        Storage = null;
        isStarted = false;
        //
        UploadQueue.ItemChanged -= new CacheManager.ItemHandler(onItemChanged);
        //
        DisableCaching();
    }
    /// <summary>
    /// Отключает кэширование драйвера и сбрасывает список файлов и папок
    /// </summary>
    public void DisableCaching()
    {
        // Driver-side file, nonexistent-name and metadata caches are turned off so every lookup
        // reaches these handlers. The ResourceCache is then cleared and dropped so the next access
        // builds an empty one.
        FileSystem.FileCacheEnabled = false;
        FileSystem.NonexistentFilesCacheEnabled = false;
        FileSystem.MetaDataCacheEnabled = false;
        Cache.Clear();
        Cache = null;
    }
    static void noop(object o) { }
    #endregion
    //
    // Регистрация драйвера
    //
    private void install()
    {
        string registrationKey = ResourceLookup.GetString(2888);
        //
        CallbackFileSystem.SetRegistrationKey(registrationKey);
        // Static initialization with the application config file runs before the instance creates
        // its storage.
        CallbackFileSystem.Initialize(AppInfo.ConfigFileName);
        //
        FileSystem.CreateStorage();
    }

    //
    // Запуск драйвера
    //
    private void load()
    {
        // Media is mounted at index 0 before the file system name is set and before mount adds the
        // drive path.
        FileSystem.MountMedia(0);
        //
        FileSystem.SetFileSystemName(ResourceLookup.GetString(2706));
    }

    //
    // Добавление буквы диска
    //
    private void mount()
    {
        // Removable drives use mountName directly. Network mounts add 8 to the flags only when
        // sharedVolumeFlag is set.
        switch (driveKind)
        {
            case DriveType.Removable:
                FileSystem.AddMountingPoint(MountPoint);
                break;
            case DriveType.Network:
                try
                {
                    FileSystem.AddMountingPoint(MountPoint, 262145 | ((sharedVolumeFlag) ? 8u : 0), null);
                }
                catch(Exception ex)
                {
                    FileLogger.Instance.Debug(String.Format(ResourceLookup.GetString(2671), MountPoint, ex.ToString()));
                    // Скорее всего диск с такой меткой уже есть на данном компьютере. 
                    // Пробуем сделать метку уникальной и пробуем снова.
                    if(VolumeLabel.Length > 20)
                    {
                        // Cutting the label to 20 characters leaves room for the separator and
                        // short id appended next.
                        VolumeLabel = VolumeLabel.Remove(20);
                    }
                    VolumeLabel = VolumeLabel + ResourceLookup.GetString(25341) + IdGenerator.NewShortId();
                    try
                    {
                        // MountPoint is read again here and now ends with the new label. A second
                        // failure is logged and rethrown to Start.
                        FileSystem.AddMountingPoint(MountPoint, 262145 | ((sharedVolumeFlag) ? 8u : 0), null);
                    }
                    catch(Exception ex2)
                    {
                        FileLogger.Instance.Error(String.Format(ResourceLookup.GetString(2606), MountPoint, ex2.ToString()));
                        throw;
                    }
                }
                break;
            default:
                // Other drive kinds are only logged; Start still completes and marks the drive as
                // started.
                FileLogger.Instance.Error(ResourceLookup.GetString(2569));
                break;
        }
    }
    //
    // Строка состояния службы
    //
    public static string GetDriverStatus()
    {
        int versionHigh = 0, versionLow = 0;
        bool running = false;
        //
        SERVICE_STATUS state = new SERVICE_STATUS();
        CallbackFileSystem.GetModuleStatus(AppInfo.ConfigFileName, 2, ref running, ref versionHigh, ref versionLow, ref state);
        // When the driver module is not running, a fixed text is returned without looking at the
        // service state.
        if (!running) return ResourceLookup.GetString(3580);
        //
        string stateText;
        // Each known service state code maps to its own text, and any other value gets a default
        // text.
        switch (state.currentState)
        {
            case 5:  stateText = ResourceLookup.GetString(3529); break;
            case 6:  stateText = ResourceLookup.GetString(3541); break;
            case 7:  stateText = ResourceLookup.GetString(3490); break;
            case 4:  stateText = ResourceLookup.GetString(3517); break;
            case 2:  stateText = ResourceLookup.GetString(3509); break;
            case 3:  stateText = ResourceLookup.GetString(3466); break;
            case 1:  stateText = ResourceLookup.GetString(3459); break;
            default: stateText = ResourceLookup.GetString(3483); break;
        }
        // Each version value is split into its high and low 16-bit halves. For example,
        // versionHigh 0x00050002 gives 5 and 2.
        return String.Format(ResourceLookup.GetString(3430), versionHigh >> 16, versionHigh & 65535, versionLow >> 16, versionLow & 65535, stateText);
    }
    private StorageConnection getStoragePath(string fileName)
    {
        // A non-empty base key gets the folder suffix before the drive-relative name is appended,
        // and that name is trimmed of leading and trailing delimiter characters. When the copy has
        // no name, SplitKey derives one from the combined key.
        StorageConnection path = new StorageConnection(profile);
        //
        if (!path.IsKeyMissing)
        {
            path.Key = path.Key + UrlBuilder.FolderSuffix;
        }
        path.Key = path.Key + fileName.Trim(UrlBuilder.PathDelimiter[0]);
        if (path.IsNameMissing) path.SplitKey();
        return path;
    }
    private CacheFile getFileContext(CbFsFileInfo fileInfo)
    {
        // UserContext holds a GCHandle allocated by on_CreateFile or on_OpenFile and freed by
        // on_CloseFile. A zero context or a null target throws.
        CacheFile tag = fileInfo.UserContext != IntPtr.Zero
            ? (CacheFile)GCHandle.FromIntPtr(fileInfo.UserContext).Target : null;
        if (tag == null)
        {
            throw new ArgumentNullException(ResourceLookup.GetString(3417));
        }
        return tag;
    }
    private void onItemChanged(CacheFile file)
    {
        // Only finished uploads are handled. The cached entry takes the uploaded size, and Win32
        // attributes are stored unless the upload was stopped.
        if (TransferTask.JobStatus.Done == file.Upload.State)
        {
            file.Entry.Size = file.Size;
            Cache.Update(file.Request, file.Entry);
            if (!file.Upload.isStopped)
            {
                Storage.PutWin32Attributes(file);
            }
        }
    }
    private void on_GetVolumeSize(CallbackFileSystem sender, ref long totalNumberOfSectors, ref long numberOfFreeSectors)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3369), getOriginatorProcessName(sender)));
            }
            // Free and total are both 2^44 bytes expressed in sectors, so the volume always
            // reports itself as empty. For example, with a sector size of 512 this gives
            // 17592186044416 / 512 = 34359738368 sectors.
            numberOfFreeSectors = 17592186044416/*2^44*/ / FileSystem.SectorSize;
            totalNumberOfSectors = 17592186044416/*2^44*/ / FileSystem.SectorSize;
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3337) + e.ToString());
            throw;
        }
    }
    private void on_GetVolumeLabel(CallbackFileSystem sender, ref string label)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3308), getOriginatorProcessName(sender)));
            }
            label = VolumeLabel;
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3277) + e.ToString());
            throw;
        }
    }
    private void on_SetVolumeLabel(CallbackFileSystem sender, string label)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3281), getOriginatorProcessName(sender)));
            }
            // A label set by the system is stored in m_label and overrides the derived label from
            // then on.
            VolumeLabel = label;
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3214) + e.ToString());
            throw;
        }
    }
    private void on_GetVolumeId(CallbackFileSystem sender, ref uint volumeID)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3218), getOriginatorProcessName(sender)));
            }
            // The first eight characters of accountId are parsed as hex, so an id starting
            // 1a2b3c4d gives 0x1A2B3C4D. An id that is shorter or not hex throws, which is logged
            // and rethrown.
            volumeID = Convert.ToUInt32(accountId.Substring(0, 8), 16);
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3188) + e.ToString());
            throw;
        }
    }
    private void on_CreateFile(CallbackFileSystem sender, string fileName, uint desiredAccess, uint fileAttributes, uint shareMode, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo)
    {
        try
        {
            // The item is created in storage first. A non-zero result becomes an ECBFSError
            // carrying that code, and then nothing is cached or allocated.
            bool isDirectory = 0u != (fileAttributes & (uint)FileAttributes.Directory);
            if (AppConfig.Current.LogLevel == 0)
            {
                // The access and share bits are evaluated only for the log line.
                bool readAccess = 0u != (desiredAccess & 1179785u);
                bool writeAccess = 0u != (desiredAccess & 1179926u);
                bool shareRead = 0u != (shareMode & 1u);
                bool shareWrite = 0u != (shareMode & 2u);
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3165),
                    isDirectory ? ResourceLookup.GetString(4070) : ResourceLookup.GetString(3095),
                    fileName, readAccess, writeAccess, shareRead, shareWrite, getOriginatorProcessName(sender)));
            }
            StorageConnection path = getStoragePath(fileName);
            CacheFile file = new CacheFile(path, newTempFilePath(), fileAttributes);
            int result = isDirectory ? Storage.CreateDirectory(path) : Storage.CreateFile(path);
            if (0 != result)
            {
                throw new ECBFSError((uint)result);
            }
            Cache.Create(path, fileAttributes);
            // A new file starts as an empty local copy marked modified, so on close it is uploaded
            // even when nothing was written.
            if (!isDirectory)
            {
                file.IsModified = true;
                File.Create(file.FilePath).Close();
            }
            // The GCHandle keeps the CacheFile alive until on_CloseFile frees it.
            fileInfo.UserContext = GCHandle.ToIntPtr(GCHandle.Alloc(file));
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(4082) + e.ToString());
            throw;
        }
    }
    private void on_OpenFile(CallbackFileSystem sender, string fileName, uint desiredAccess, uint fileAttributes, uint shareMode, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo)
    {
        try
        {
            // One fixed name returns without a context. on_CloseFile skips the same name, so no
            // handle is ever freed for it.
            if (fileName.Equals(ResourceLookup.GetString(26343)))
            {
                return;
            }
            //
            if (AppConfig.Current.LogLevel == 0)
            {
                bool readAccess = 0u != (desiredAccess & 1179785u);
                bool writeAccess = 0u != (desiredAccess & 1179926u);
                bool shareRead = 0u != (shareMode & 1u);
                bool shareWrite = 0u != (shareMode & 2u);
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(4058),
                    fileName, readAccess, writeAccess, shareRead, shareWrite, getOriginatorProcessName(sender)));
            }
            //
            StorageConnection path = getStoragePath(fileName);
            // Opening downloads nothing. IsRemote marks that the content lives in storage, while
            // the local stream only collects written ranges.
            CacheFile file = new CacheFile(path, newTempFilePath(), fileAttributes);
            file.IsRemote = true;
            fileInfo.UserContext = GCHandle.ToIntPtr(GCHandle.Alloc(file));
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3949) + e.ToString()); throw;
        }
    }
    private void on_CloseFile(CallbackFileSystem sender, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo)
    {
        try
        {
            if (fileInfo.FileName.Equals(ResourceLookup.GetString(26343)))
            {
                return;
            }
            CacheFile file = getFileContext(fileInfo);
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3959), fileInfo.FileName, file.IsModified, getOriginatorProcessName(sender)));
            }
            // A modified handle is merged into a full local copy, stamped, has its stream closed
            // and is queued for upload. An unmodified handle pushes attributes only when no upload
            // is pending for the path, and then releases its resources.
            if (file.IsModified)
            {
                mergeWrittenBlocks(file);
                file.Stamp();
                file.CloseStream();
                UploadQueue.AddItem(file);
            }
            else
            {
                if (UploadQueue.FindItem(file.Request) == null)
                {
                    Storage.PutWin32Attributes(file);
                }
                file.Release();
            }
            // The GCHandle is freed and the context zeroed on both paths, so a later call on this
            // handle finds no context.
            GCHandle.FromIntPtr(fileInfo.UserContext).Free();
            fileInfo.UserContext = IntPtr.Zero;
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(String.Concat(ResourceLookup.GetString(3875), e.ToString()));
            throw;
        }
    }
    /// <summary>
    /// Переносит записанные блоки в полную локальную копию файла
    /// </summary>
    private void mergeWrittenBlocks(CacheFile file)
    {
        // Created files already hold their full content locally, so only opened files need
        // merging.
        if (!file.IsRemote) return;
        file.Stamp();
        string localPath = null;
        // A pending queued copy holds the newest content and becomes the merge base. It is pointed
        // at a fresh path and removed from the queue so that localPath passes to this handle.
        CacheFile cached = UploadQueue.FindItem(file.Request);
        if (cached != null)
        {
            localPath = cached.FilePath;
            cached.CloseStream();
            cached.FilePath = newTempFilePath();
            UploadQueue.RemoveItem(cached);
        }
        else
        {
            // Without a queued copy, the remote file is downloaded only when needsDownload reports
            // that the written ranges do not already form the whole file. Otherwise the handle
            // keeps its own file unchanged.
            if (!needsDownload(file)) return;
            localPath = newTempFilePath();
            Storage.DownloadFile(file.Request, localPath);
        }
        FileStream target = new FileStream(localPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        // After a truncate or extend, the base copy is first resized to the handle's stream
        // length.
        if (file.IsResized)
        {
            target.Position = file.Stream.Length;
            target.SetLength(file.Stream.Length);
            target.Flush();
        }
        foreach (ExpiryStamp block in file.Ranges)
        {
            byte[] data = new byte[block.Length];
            file.Stream.Seek(block.Offset, SeekOrigin.Begin);
            int read = file.Stream.Read(data, 0, block.Length);
            // A short read aborts the merge and leaves the handle on its own temp file.
            if (block.Length != read)
            {
                FileLogger.Instance.Error(ResourceLookup.GetString(3850));
                target.Close();
                return;
            }
            target.Seek(block.Offset, SeekOrigin.Begin);
            target.Write(data, 0, read);
            target.Flush();
        }
        target.Close();
        // The handle's partial file is deleted and its path is switched to the merged copy, which
        // is the file that then gets queued.
        file.DeleteFile();
        file.FilePath = localPath;
    }
    /// <summary>
    /// Проверяет, нужно ли загрузить файл из хранилища перед переносом записанных блоков
    /// </summary>
    private bool needsDownload(CacheFile file)
    {
        // Returns false for created, missing or empty local files, and when the remote file is
        // absent or empty. Otherwise a download is needed when the sizes differ or when the
        // ranges, in order, are not one gap-free run from offset 0 to the remote size. With size
        // 100, ranges (0,60),(60,40) cover it and return false, while (0,50),(60,40) hit a gap at
        // 60 and return true.
        if (!file.IsRemote) return false;
        if (!file.Exists) return false;
        if (0L == file.Size) return false;
        CacheEntry info = Storage.GetFileInfo(file.Request);
        if (info == null) return false;
        if (0L == info.Size) return false;
        if (file.Size != info.Size) return true;
        long covered = 0L;
        foreach (ExpiryStamp block in file.Ranges)
        {
            if (covered != block.Offset)
            {
                return true;
            }
            covered += block.Length;
        }
        return covered != info.Size;
    }
    private void on_GetFileInfo(CallbackFileSystem sender, string fileName, ref bool fileExists, ref DateTime creationTime, ref DateTime lastAccessTime,
       ref DateTime lastWriteTime, ref long endOfFile, ref long allocationSize, ref CBFS_LARGE_INTEGER fileId, ref uint fileAttributes, ref string shortFileName, ref string realFileName)
    {
        try
        {
            StorageConnection path = getStoragePath(fileName);
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3812), path.PrefixedPath, getOriginatorProcessName(sender)));
            }
            CacheEntry info = null;

            // The metadata cache is consulted only when enabled, but storage results are written
            // to it either way.
            if (metadataCacheEnabled)
            {
                info = Cache.FindEntry(path);
            }
            if (null != info)
            {
                FileLogger.Instance.Info(ResourceLookup.GetString(3778));
            }
            else
            {
                info = Storage.GetFileInfo(path);
                if (null == info)
                {
                    // A missing object is recorded as a non-existent entry, so the name reports as
                    // absent and a later cache hit avoids another storage call.
                    info = new CacheEntry(fileName, false);
                }
                Cache.Update(path, info);
                FileLogger.Instance.Info(ResourceLookup.GetString(3772));
            }
            // fileExists is left unchanged when the entry does not exist.
            if (info.Exists)
            {
                fileExists = true;
                //
                setupFileInfo(info, ref creationTime, ref lastAccessTime, ref lastWriteTime,
                    ref endOfFile, ref allocationSize, ref fileId, ref fileAttributes);
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3737) + e.ToString()); throw;
        }
    }
    /// <summary>
    /// Перенос информации о файле из info в out-параметры
    /// </summary>
    private void setupFileInfo(CacheEntry info,
        ref DateTime creationTime,
        ref DateTime lastAccessTime,
        ref DateTime lastWriteTime,
        ref long endOfFile,
        ref long allocationSize,
        ref CBFS_LARGE_INTEGER fileId,
        ref uint attributes)
    {
        creationTime = info.Created;
        lastAccessTime = info.Accessed;
        lastWriteTime = info.Modified;
        endOfFile = info.Size;
        // The allocation size always equals the end of file, and the file id is always 0.
        allocationSize = endOfFile;
        fileId.QuadPart = 0;
        attributes = info.Flags;
    }
    private void closeDirectoryEnumeration(CbFsDirectoryEnumerationInfo enumerationInfo)
    {
        // Repeated calls are harmless: a zero context returns at once, and the context is zeroed
        // after the cursor is closed and its handle freed.
        if (IntPtr.Zero == enumerationInfo.UserContext)
        {
            return;
        }
        GCHandle gc = GCHandle.FromIntPtr(enumerationInfo.UserContext);
        if (gc.IsAllocated)
        {
            EntryCursor cursor = (EntryCursor)GCHandle.FromIntPtr(enumerationInfo.UserContext).Target;
            cursor.Close();
            GCHandle.FromIntPtr(enumerationInfo.UserContext).Free();
        }
        enumerationInfo.UserContext = IntPtr.Zero;
    }
    private void on_EnumerateDirectory(CallbackFileSystem sender, CbFsFileInfo directoryInfo, CbFsHandleInfo handleInfo, CbFsDirectoryEnumerationInfo enumerationInfo,
        string mask, int index, bool restart, ref bool fileFound, ref string fileName, ref string shortFileName, ref DateTime creationTime, ref DateTime lastAccessTime, ref DateTime lastWriteTime,
        ref long endOfFile, ref long allocationSize, ref CBFS_LARGE_INTEGER fileId, ref uint attributes)
    {
        StorageConnection absPath = null;
        bool isNewIterator = false;
        try
        {
            // On restart the previous cursor is released so that the branch below builds a fresh
            // one.
            if (restart)
            {
                closeDirectoryEnumeration(enumerationInfo);
            }
            EntryStore listing = new EntryStore();
            // These placeholders are replaced on the first-call branch, while later calls use the
            // cursor stored in the context.
            EntryCursor cursor = new EntryCursor(new CacheEntry[0]);
            absPath = getStoragePath(directoryInfo.FileName);
            isNewIterator = IntPtr.Zero == enumerationInfo.UserContext;

            if (isNewIterator)
            {
                if (AppConfig.Current.LogLevel == 0)
                {
                    FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3710),
                        directoryInfo.FileName, mask, restart, getOriginatorProcessName(sender)));
                }
                //
                if (directoryCacheEnabled)
                {
                    listing = Cache.GetListing(absPath);
                }
                // A cached listing is used only when it is complete. Otherwise storage fills it,
                // seeded with the cached listing, and the result is marked complete.
                if (!listing.IsComplete)
                {
                    listing = Storage.GetDirListing(absPath, listing);
                    listing.IsComplete = true;
                }
                // The cursor walks a snapshot, so changes to the listing during the enumeration do
                // not affect it.
                cursor = new EntryCursor(listing.Snapshot);
                enumerationInfo.UserContext = GCHandle.ToIntPtr(GCHandle.Alloc(cursor));
            }
            else
            {
                cursor = (EntryCursor)GCHandle.FromIntPtr(enumerationInfo.UserContext).Target;
            }
            // continue until a file is found or there are no more files
            CacheEntry currentInfo = null;
            // Each call returns at most one entry. Entries that do not match a non-empty mask, or
            // that do not exist, are skipped.
            while (null != (currentInfo = cursor.Next()))
            {
                if ((!string.IsNullOrEmpty(mask)) && !new WildcardRegex(mask).IsMatch(currentInfo.Key))
                {
                    currentInfo = null;
                    continue;
                }
                if (currentInfo.Exists)
                {
                    break;
                }
            }
            fileFound = null != currentInfo;
            if (fileFound)
            {
                if (skipHiddenEntries)
                {
                    // With skipHiddenEntries on, Win32 attributes are fetched lazily for entries
                    // that lack them. The path used is the directory key plus the folder suffix
                    // plus the entry name.
                    if (!currentInfo.AttributesLoaded)
                    {
                        StorageConnection win32Path = new StorageConnection(absPath);
                        win32Path.Key = win32Path.Key + UrlBuilder.FolderSuffix + currentInfo.Key;
                        Storage.GetWin32Attributes(win32Path, ref currentInfo);
                    }
                }
                // A pending upload's size replaces the stored size, so a file that is written but
                // not yet uploaded shows its local length.
                CacheFile cached = UploadQueue.FindItem(getStoragePath(directoryInfo.FileName + UrlBuilder.PathDelimiter + currentInfo.Key));
                if (null != cached)
                {
                    currentInfo.Size = cached.Size;
                }
                setupFileInfo(currentInfo, ref creationTime, ref lastAccessTime, ref lastWriteTime,
                    ref endOfFile, ref allocationSize, ref fileId, ref attributes);
                fileName = currentInfo.Key;
            }
            else if (isNewIterator && listing.HasError && !string.IsNullOrEmpty(listing.ErrorText))
            {
                // A listing error on the first call is reported as a single entry whose name is
                // the error text.
                fileFound = true;
                fileName = listing.ErrorText;
            }
            else
            {
                // When no entry is left, the cursor is released immediately.
                closeDirectoryEnumeration(enumerationInfo);
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(3645) + e.ToString()); throw;
        }
    }
    private void on_CloseDirectoryEnumeration(CallbackFileSystem sender, CbFsFileInfo directoryInfo, CbFsDirectoryEnumerationInfo enumerationInfo)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(3613), directoryInfo.FileName, getOriginatorProcessName(sender)));
            }
            closeDirectoryEnumeration(enumerationInfo);
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(500) + e.ToString()); throw;
        }
    }
    private void on_SetAllocationSize(CallbackFileSystem sender, CbFsFileInfo fileInfo, long allocationSize)
    {
    }
    private void on_SetEndOfFile(CallbackFileSystem sender, CbFsFileInfo fileInfo, long endOfFile)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(470), fileInfo.FileName, endOfFile, getOriginatorProcessName(sender)));
            }
            CacheFile file = getFileContext(fileInfo);
            // The cached entry takes the new size at once, so later info calls report it.
            Cache.Update(file.Request, new CacheEntry(null, 128u, DateTime.MinValue, endOfFile));
            file.IsResized = true;
            // len holds file.Size before the stream is resized, or -1 when no local file exists.
            // IsModified therefore turns on whenever file.Size differs afterwards, and always when
            // the file did not exist.
            long len = file.Exists ? file.Size : -1;
            file.Stream.Position = endOfFile;
            file.Stream.SetLength(endOfFile);
            file.Stream.Flush();
            file.IsModified = file.IsModified || file.Size != len;
            file.Stamp();
            // Any queued copy for the path is dropped once the handle has been resized.
            if (UploadQueue.FindItem(file.Request) != null)
            {
                UploadQueue.RemoveByKey(file.Request);
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(388) + e.ToString()); throw;
        }
    }
    private void on_SetFileAttributes(CallbackFileSystem sender, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, uint attributes)
    {
        try
        {
            // Times and attributes are recorded only when skipHiddenEntries is on; otherwise the
            // call is accepted and ignored.
            if (!skipHiddenEntries)
            {
                return;
            }
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(362), fileInfo.FileName,
                    creationTime, lastAccessTime, lastWriteTime, attributes, getOriginatorProcessName(sender)));
            }

            CacheFile file = getFileContext(fileInfo);
            // The handle's entry size is set to -1 before the new times and attributes are merged.
            // The result goes to the cache and to any queued copy, so a pending upload carries it
            // too.
            file.Entry.Size = -1L;
            file.Entry.Merge(creationTime, lastAccessTime, lastWriteTime, attributes);
            Cache.Update(getStoragePath(fileInfo.FileName), file.Entry);
            CacheFile cached = UploadQueue.FindItem(file.Request);
            if (cached != null)
            {
                cached.Entry.Merge(creationTime, lastAccessTime, lastWriteTime, attributes);
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(290) + e.ToString()); throw;
        }
    }
    private void on_CanFileBeDeleted(CallbackFileSystem sender, CbFsFileInfo fileInfo, CbFsHandleInfo handleInfo, ref bool canBeDeleted)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(261), fileInfo.FileName, getOriginatorProcessName(sender)));
            }
            // Deletion is always allowed at this point, and storage decides the outcome in
            // on_DeleteFile.
            canBeDeleted = true;
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(252) + e.ToString()); throw;
        }
    }
    private void on_DeleteFile(CallbackFileSystem sender, CbFsFileInfo fileInfo)
    {
        try
        {
            StorageConnection path = getStoragePath(fileInfo.FileName);
            bool isDirectory = (0u != (fileInfo.Attributes & (uint)FileAttributes.Directory));
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(222),
                    (isDirectory) ? ResourceLookup.GetString(187) : ResourceLookup.GetString(168),
                    fileInfo.FileName, getOriginatorProcessName(sender)));
            }
            // Directory or file is chosen from the handle's attribute bits. A non-zero storage
            // result becomes an ECBFSError and leaves the cache and the queue unchanged.
            int result = (isDirectory) ? Storage.DeleteDirectory(path) : Storage.DeleteFile(path);
            if (0 != result)
            {
                throw new ECBFSError((uint)result);
            }
            Cache.Invalidate(path);
            if (!isDirectory)
            {
                // A pending upload for a deleted file is dropped from the queue.
                UploadQueue.RemoveByKey(path);
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(135) + e.ToString()); throw;
        }
    }
    private void on_RenameOrMoveFile(CallbackFileSystem sender, CbFsFileInfo fileInfo, string newFileName)
    {
        int result;
        try
        {
            StorageConnection oldPath = getStoragePath(fileInfo.FileName);
            StorageConnection newPath = getStoragePath(newFileName);
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(111), oldPath.Key, newPath.Key, getOriginatorProcessName(sender)));
            }
            // Directories are renamed in storage and then moved in the cache, and a failed rename
            // reports error code 31.
            if (new CacheEntry(null, fileInfo.Attributes, true).IsDirectory)
            {
                if (!Storage.RenameDirectory(oldPath, newPath))
                {
                    throw new ECBFSError(31);
                }
                Cache.Move(oldPath, newPath);
                return;
            }
            CacheFile file = UploadQueue.FindItem(oldPath);
            // A queued upload that has not started is retargeted to the new path. The old remote
            // object is then deleted, so the upload writes the new object and no remote rename
            // takes place.
            if (file != null && !file.IsRunning)
            {
                file.Request = newPath;
                if (file.HasUpload)
                {
                    file.Upload.context = newPath;
                }
                Storage.DeleteFile(oldPath);
                Cache.Move(oldPath, newPath);
                return;
            }
            if (file != null)
            {
                // A running upload is waited on by polling once per second, and the remote object
                // is renamed afterwards.
                while (file.IsRunning)
                {
                    Thread.Sleep(1000);
                }
            }
            if (0 != (result = Storage.RenameFile(oldPath, newPath)))
            {
                throw new ECBFSError((uint)result);
            }
            Cache.Move(oldPath, newPath);
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(65) + e.ToString()); throw;
        }
    }
    private void on_ReadFile(CallbackFileSystem sender, CbFsFileInfo fileInfo, long position, byte[] buffer, int bytesToRead, ref int bytesRead)
    {
        int bytesGot = 0;
        string tempName = null;
        try
        {
            bytesRead = 0;
            CacheFile file = getFileContext(fileInfo);
            // Once storage has flagged the file as not to be retried, every later read returns 0
            // bytes.
            if (file.DoNotRetryRead)
            {
                return;
            }
            // A queued local copy holds the newest content and serves the read directly, bypassing
            // storage and the caches.
            if (UploadQueue.FindItem(file.Request) != null)
            {
                try
                {
                    using(FileStream src = PathUtil.OpenReadStream(UploadQueue.FindItem(file.Request).FilePath))
                    {
                        src.Seek(position, SeekOrigin.Begin);
                        bytesRead = src.Read(buffer, 0, bytesToRead);

                        src.Close();
                        src.Dispose();
                    }
                    return;
                }
                catch(Exception ex)
                {
                    FileLogger.Instance.Error(ResourceLookup.GetString(35) + ex.ToString());
                    throw;
                }
            }
            // A RemoteSize of -1 means not fetched yet, so it is loaded once per handle from
            // storage.
            if (-1 == file.RemoteSize)
            {
                // метадата
                file.RemoteSize = Storage.GetFileInfo(file.Request).Size;
            }
            // Reads at or past the remote end can only return locally written data, so bytesRead
            // stays 0 unless a written range overlaps.
            if (position >= file.RemoteSize)
            {
                // конец файла
                if (copyWrittenBlocks(buffer, position, bytesToRead, file))
                {
                    bytesRead = bytesToRead;
                }
                return;
            }
            // The content cache is used only for files no larger than contentCacheSizeMb
            // megabytes; for example, 10 allows up to 10485760 bytes.
            if (contentCacheEnabled && file.RemoteSize <= contentCacheSizeMb * 1048576)
            {
                bytesGot = Cache.Index.Read(file.Request, position, bytesToRead, ref buffer);
                if (bytesGot <= 0 && preloadSmallFiles)
                {
                    // The repeated read under the file lock keeps two threads from downloading the
                    // same file. Only files within maxCachedFileSizeMb are fetched whole into
                    // cache entry 0, after which the cache index is trimmed.
                    lock (file.SyncRoot)
                    {
                        bytesGot = Cache.Index.Read(file.Request, position, bytesToRead, ref buffer);
                        if (bytesGot <= 0 && file.RemoteSize <= maxCachedFileSizeMb * 1048576)
                        {
                            tempName = Cache.Index.GetEntryPath(file.Request, 0);
                            if (Storage.DownloadFile(file.Request, tempName))
                            {
                                bytesGot = Cache.Index.Read(file.Request, position, bytesToRead, ref buffer);
                                Cache.Index.Trim();
                            }
                        }
                    }
                }
                // A partial cache hit falls through to a storage read.
                if (bytesGot == bytesToRead)
                {
                    bytesRead = bytesGot;
                    // присоединяем записанные блоки
                    if (copyWrittenBlocks(buffer, position, bytesToRead, file))
                    {
                        bytesRead = bytesToRead;
                    }
                    return;
                }
            }
            if (file.Session != null)
            {
                // A ranged session is reused only when it is positioned at the requested offset.
                // Otherwise it is closed and ReadFile opens a new one.
                if (!file.Session.IsAt(position))
                {
                    file.Session.Close();
                    file.Session = null;
                }
            }

            if (Storage.ReadFile(file.Request, position, buffer, bytesToRead, ref bytesRead, ref file.DoNotRetryRead, ref file.Session))
            {
                // After a successful read the session moves past the bytes read, and the data is
                // added to the content cache.
                file.Session.Advance(position, bytesRead);
                if (contentCacheEnabled)
                {
                    Cache.Index.Write(file.Request, position, buffer);
                }
            }
            // присоединяем записанные блоки
            if (copyWrittenBlocks(buffer, position, bytesToRead, file))
            {
                // If any written range overlaps the request, the whole requested count is reported
                // as read.
                bytesRead = bytesToRead;
            }
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(1) + e.ToString());
            throw;
        }
    }
    private bool copyWrittenBlocks(byte[] buffer, long position, int count, CacheFile file)
    {
        bool copiedDataFlag = false;
        // Data comes from the handle's own local file when it exists, otherwise from the queued
        // copy. With neither, nothing is copied.
        if ((file.Exists) || (UploadQueue.FindItem(file.Request) != null))
        {
            try
            {
                using (FileStream fso = PathUtil.OpenReadStream((file.Exists) ? file.FilePath : UploadQueue.FindItem(file.Request).FilePath))
                {
                    foreach (ExpiryStamp blk in file.Ranges)
                    {
                        long tPos = 0;
                        int tReadLen = 0;
                        int tChunkBegin = 0;
                        // The four tests cover a range inside the window, one starting before it,
                        // one ending inside it and one spanning it, and the last match sets the
                        // span. With position 100 and count 50, range (120,10) copies 10 bytes to
                        // buffer offset 20, and range (90,20) copies bytes 100 to 109 to buffer
                        // offset 0.
                        if ((blk.Offset >= position) && (blk.Offset + blk.Length < position + count))
                        {
                            tPos = blk.Offset;
                            tReadLen = blk.Length;
                            tChunkBegin = (int)(blk.Offset - position);
                        }
                        if ((blk.Offset <= position) && (blk.Offset + blk.Length > position))
                        {
                            tPos = position;
                            tReadLen = (int)(blk.Offset + blk.Length - position);
                            tChunkBegin = 0;
                        }
                        if ((blk.Offset >= position) && (position + count > blk.Offset) && (position + count <= blk.Offset + blk.Length))
                        {
                            tPos = blk.Offset;
                            tReadLen = (int)(position + count - blk.Offset);
                            tChunkBegin = (int)(blk.Offset - position);
                        }
                        if ((blk.Offset <= position) && (position + count < blk.Offset + blk.Length))
                        {
                            tPos = position;
                            tReadLen = count;
                            tChunkBegin = 0;
                        }
                        if(tReadLen > 0)
                        {
                            fso.Seek(tPos, SeekOrigin.Begin);
                            fso.Read(buffer, tChunkBegin, tReadLen);

                            copiedDataFlag = true;
                        }
                    }
                    fso.Close();
                    fso.Dispose();
                }
            }
            catch(Exception ex)
            {
                // Read errors are logged and swallowed, and the result then reflects only the
                // ranges copied before the error.
                FileLogger.Instance.Error(ResourceLookup.GetString(1003) + ex.ToString());
            }
        }
        return copiedDataFlag;
    }
    private void on_WriteFile(CallbackFileSystem sender, CbFsFileInfo fileInfo, long position, byte[] buffer, int bytesToWrite, ref int bytesWritten)
    {
        try
        {
            CacheFile file = getFileContext(fileInfo);
            // Writes go only to the handle's local stream. The written range is recorded for the
            // later merge on close and for overlaying reads.
            file.Stamp();
            file.Stream.Seek(position, SeekOrigin.Begin);
            long start = file.Stream.Position;
            file.Stream.Write(buffer, 0, bytesToWrite);
            // The count is taken from how far the stream position moved, not assumed from the
            // request.
            bytesWritten = (int)(file.Stream.Position - start);
            file.Stream.Flush();
            file.Ranges.Add(new ExpiryStamp(position, bytesWritten));
            file.IsModified = bytesWritten == bytesToWrite;
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(1009) + e.ToString());
            throw;
        }
    }
    private void on_IsDirectoryEmpty(CallbackFileSystem sender, CbFsFileInfo directoryInfo, string fileName, ref bool isEmpty)
    {
        try
        {
            if (AppConfig.Current.LogLevel == 0)
            {
                FileLogger.Instance.Info(String.Format(ResourceLookup.GetString(984), fileName, getOriginatorProcessName(sender)));
            }
            //
            StorageConnection path = getStoragePath(fileName);
            //
            if (directoryCacheEnabled)
            {
                // A complete cached listing answers without a storage call: the directory is empty
                // when none of its entries exists, so non-existent entries cached by
                // on_GetFileInfo do not count. In any other case storage is asked.
                EntryStore listing = Cache.GetListing(path);
                if (listing.IsComplete)
                {
                    CacheEntry[] entries = listing.Snapshot;
                    for (int i = 0; i < entries.Length; ++i)
                    {
                        if (entries[i].Exists)
                        {
                            isEmpty = false; return;
                        }
                    }
                    isEmpty = true;
                    return;
                }
            }
            isEmpty = Storage.IsDirectoryEmpty(path);
        }
        catch (Exception e)
        {
            FileLogger.Instance.Error(ResourceLookup.GetString(947) + e.ToString());
            throw;
        }
    }
    public override string ToString()
    {
        return String.Format(ResourceLookup.GetString(25193), VolumeLabel, mountName);
    }
}
