using System;
using System.IO;
using evrivan_lib;
using Xunit;

public class StringTableTests
{
    private static MountConfig NewDrive()
    {
        MountConfig drive = new MountConfig();
        drive.profile = new StorageConnection(StorageType.S3Compatible, "AKIA <key>", "secret & key", "bucket/folder/süb", new S3Options(true, 2) { Accelerate = true, Profile = "eu & west" });
        (drive.profile.Account as S3CompatibleProvider).ApiEndpoint = "127.0.0.1:9000";
        drive.accountId = Guid.NewGuid().ToString();
        drive.mountName = "Q:";
        drive.readOnly = true;
        drive.caseSensitiveNames = true;
        drive.skipHiddenEntries = true;
        drive.metadataCacheEnabled = false;
        drive.directoryCacheEnabled = false;
        drive.contentCacheEnabled = false;
        drive.contentCacheSizeMb = 77;
        drive.preloadSmallFiles = false;
        drive.maxCachedFileSizeMb = 9;
        drive.cacheBlockSize = 4096;
        drive.cachePolicy = new CachePolicy(false, 321);
        drive.parallelAllowed = false;
        drive.driveKind = DriveType.Removable;
        drive.sharedVolumeFlag = false;
        return drive;
    }

    private static void AssertSameConnection(StorageConnection expected, StorageConnection actual)
    {
        Assert.Equal(expected.Name, actual.Name);
        Assert.Equal(expected.Key, actual.Key);
        Assert.Equal(StorageType.S3Compatible, actual.Account.StorageType);
        Assert.Equal(expected.Account.AccessKey, actual.Account.AccessKey);
        Assert.Equal(expected.Account.SecretKey, actual.Account.SecretKey);
        Assert.Equal(expected.Account.ApiEndpoint, actual.Account.ApiEndpoint);
        Assert.Equal(((S3Options)expected.Extras).ServerSideEncryption, ((S3Options)actual.Extras).ServerSideEncryption);
        Assert.Equal(((S3Options)expected.Extras).StorageClass, ((S3Options)actual.Extras).StorageClass);
        Assert.Equal(((S3Options)expected.Extras).Accelerate, ((S3Options)actual.Extras).Accelerate);
        Assert.Equal(((S3Options)expected.Extras).Profile, ((S3Options)actual.Extras).Profile);
    }

    private static void AssertSameDrive(MountConfig expected, MountConfig actual)
    {
        AssertSameConnection(expected.profile, actual.profile);
        Assert.Equal(expected.accountId, actual.accountId);
        Assert.Equal(expected.mountName, actual.mountName);
        Assert.Equal(expected.readOnly, actual.readOnly);
        Assert.Equal(expected.caseSensitiveNames, actual.caseSensitiveNames);
        Assert.Equal(expected.skipHiddenEntries, actual.skipHiddenEntries);
        Assert.Equal(expected.metadataCacheEnabled, actual.metadataCacheEnabled);
        Assert.Equal(expected.directoryCacheEnabled, actual.directoryCacheEnabled);
        Assert.Equal(expected.contentCacheEnabled, actual.contentCacheEnabled);
        Assert.Equal(expected.contentCacheSizeMb, actual.contentCacheSizeMb);
        Assert.Equal(expected.preloadSmallFiles, actual.preloadSmallFiles);
        Assert.Equal(expected.maxCachedFileSizeMb, actual.maxCachedFileSizeMb);
        Assert.Equal(expected.cacheBlockSize, actual.cacheBlockSize);
        Assert.Equal(expected.cachePolicy.Enabled, actual.cachePolicy.Enabled);
        Assert.Equal(expected.cachePolicy.MaxAgeSeconds, actual.cachePolicy.MaxAgeSeconds);
        Assert.Equal(expected.parallelAllowed, actual.parallelAllowed);
        Assert.Equal(expected.driveKind, actual.driveKind);
        Assert.Equal(expected.sharedVolumeFlag, actual.sharedVolumeFlag);
    }

    [Fact]
    public void DriveSurvivesItsXml()
    {
        MountConfig drive = NewDrive();
        AssertSameDrive(drive, new MountConfig(drive.SaveToXml()));

        drive.driveKind = DriveType.Network;
        AssertSameDrive(drive, new MountConfig(drive.SaveToXml()));
    }

    [Fact]
    public void ConnectionSurvivesItsXml()
    {
        StorageConnection connection = NewDrive().profile;
        AssertSameConnection(connection, StorageConnection.FromXml(connection.ToXml()));
    }

    [Fact]
    public void DriveListSurvivesThePipe()
    {
        MountConfig drive = NewDrive();
        EntryCache.Add(drive);
        try
        {
            MountConfig[] drives = EntryCache.Load(EntryCache.Serialize());
            AssertSameDrive(drive, Array.Find(drives, d => d.accountId == drive.accountId));
        }
        finally
        {
            EntryCache.Remove(drive.accountId);
        }
    }
}
