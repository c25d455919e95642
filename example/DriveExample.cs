// Mounts a drive through MountConfig.Start() for a bucket of S3-compatible storage, plays the operating system's part
// for the operation named on the command line (through the CBFS stand-in), prints the result and calls Stop().
// The connection comes from the environment: S3_ENDPOINT (host:port), S3_KEY, S3_SECRET, S3_BUCKET (empty: the drive
// shows the buckets, and mkdir \NAME makes a bucket), DRIVE (the letter). Paths are drive paths, such as \docs\a.txt.
using System;
using System.IO;
using System.Threading;
using CallbackFS;
using evrivan_lib;

internal static class DriveExample
{
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: DriveExample vol | ls PATH | info PATH | cat PATH | put LOCALFILE PATH | mkdir PATH | mv PATH NEWPATH | rm PATH");
            return 2;
        }
        AppConfig.Current.UseHttps.BoolValue = false; // the local S3 server (moto_server) speaks plain http
        MountConfig drive = new MountConfig();
        drive.profile = new StorageConnection(StorageType.S3Compatible, Env("S3_KEY"), Env("S3_SECRET"), Env("S3_BUCKET"), null);
        (drive.profile.Account as S3CompatibleProvider).ApiEndpoint = Env("S3_ENDPOINT");
        drive.mountName = Env("DRIVE") + ":";
        drive.Start();
        try
        {
            return Run(drive, CallbackFileSystem.Find(drive.mountName), args) ? 0 : 1;
        }
        catch (ECBFSError error)
        {
            // the drive refused the operation: the error code the operating system receives
            Console.WriteLine("error {0}: {1}", error.ErrorCode, args[args.Length - 1]);
            return 1;
        }
        finally
        {
            drive.Stop();
        }
    }

    private static string Env(string name)
    {
        return Environment.GetEnvironmentVariable(name);
    }

    private static bool Run(MountConfig drive, CallbackFileSystem os, string[] a)
    {
        DateTime written = DateTime.MinValue;
        long size = 0;
        uint attributes = 0x10;
        byte[] buffer = new byte[65536];
        if (a[0] == "vol")
        {
            long free, total = os.RaiseGetVolumeSize(out free);
            Console.WriteLine("label {0}, id {1:X8}, {2} sectors of {3} bytes, {4} free", os.RaiseGetVolumeLabel(), os.RaiseGetVolumeId(), total, os.SectorSize, free);
            return true;
        }
        if (a[0] == "put")
        {
            ManualResetEvent uploaded = new ManualResetEvent(false);
            drive.UploadQueue.ItemChanged += delegate { uploaded.Set(); };
            CbFsFileInfo file = os.RaiseCreateFile(a[2], 0x80);
            using (FileStream source = File.OpenRead(a[1]))
            {
                for (int n; (n = source.Read(buffer, 0, buffer.Length)) > 0; )
                {
                    os.RaiseWriteFile(file, source.Position - n, buffer, n);
                }
            }
            os.RaiseCloseFile(file);
            bool done = uploaded.WaitOne(120000);
            Console.WriteLine(done ? "uploaded {0}" : "upload of {0} not finished", a[2]);
            return done;
        }
        if (a[0] == "mkdir")
        {
            os.RaiseCloseFile(os.RaiseCreateFile(a[1], 0x10));
            Console.WriteLine("created " + a[1]);
            return true;
        }
        // the driver knows the root \ as a folder without asking
        if (a[1] != "\\" && !os.RaiseGetFileInfo(a[1], out written, out size, out attributes))
        {
            Console.WriteLine("not found: " + a[1]);
            return false;
        }
        CbFsFileInfo info = new CbFsFileInfo(a[1], attributes);
        switch (a[0])
        {
            case "info":
                Console.WriteLine("{0}: {1} bytes, attributes 0x{2:X}, written {3:u}", a[1], size, attributes, written);
                return true;
            case "ls":
                CbFsFileInfo folder = os.RaiseOpenFile(a[1], attributes);
                CbFsDirectoryEnumerationInfo enumeration = new CbFsDirectoryEnumerationInfo();
                string name;
                for (int i = 0; os.RaiseEnumerateDirectory(folder, enumeration, "", i, false, out name, out written, out size, out attributes); ++i)
                {
                    Console.WriteLine("{0,-5} {1,10} {2:u} {3}", 0 != (attributes & 0x10) ? "<DIR>" : "", size, written, name);
                }
                os.RaiseCloseDirectoryEnumeration(folder, enumeration);
                os.RaiseCloseFile(folder);
                return true;
            case "cat":
                CbFsFileInfo file = os.RaiseOpenFile(a[1], attributes);
                using (Stream output = Console.OpenStandardOutput())
                {
                    for (long position = 0, n; position < size; position += n)
                    {
                        n = os.RaiseReadFile(file, position, buffer, (int)Math.Min(buffer.Length, size - position));
                        if (n <= 0) break;
                        output.Write(buffer, 0, (int)n);
                    }
                }
                os.RaiseCloseFile(file);
                return true;
            case "mv":
                os.RaiseRenameOrMoveFile(info, a[2]);
                Console.WriteLine("renamed {0} to {1}", a[1], a[2]);
                return true;
            case "rm":
                if (0 != (attributes & 0x10) && !os.RaiseIsDirectoryEmpty(info, a[1]))
                {
                    Console.WriteLine("not empty: " + a[1]);
                    return false;
                }
                if (!os.RaiseCanFileBeDeleted(info))
                {
                    Console.WriteLine("cannot be deleted: " + a[1]);
                    return false;
                }
                os.RaiseDeleteFile(info);
                Console.WriteLine("deleted " + a[1]);
                return true;
        }
        Console.WriteLine("unknown operation " + a[0]);
        return false;
    }
}
