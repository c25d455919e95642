/*
 * Writes a directory tree, recursively, into one zip file, with every entry path rooted at the
 * source directory's own name.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

public static class ZipHelper
{
    public static void CreateZipArchive(string sourceDirectory, string zipPath)
    {
        using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipPath)))
        {
            // 9 is SharpZipLib's highest compression level.
            zipOutputStream.SetLevel(9);
            ZipHelper.AddDirectory(sourceDirectory, Path.GetFileName(sourceDirectory), zipOutputStream);
            zipOutputStream.Finish();
            zipOutputStream.Close();
        }
    }

    private static void AddDirectory(string directory, string entryFolder, ZipOutputStream zipStream)
    {
        // Only files create entries, so empty subdirectories leave nothing in the archive, and
        // entry paths join names with UrlBuilder.PathDelimiter.
        byte[] buffer = new byte[4096];
        string[] files = Directory.GetFiles(directory);
        for (int i = 0; i < files.Length; i++)
        {
            string file = files[i];
            zipStream.PutNextEntry(new ZipEntry(entryFolder + UrlBuilder.PathDelimiter + Path.GetFileName(file)));
            // FileShare.ReadWrite lets files still open for writing elsewhere be read into the
            // archive.
            using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int bytesRead;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zipStream.Write(buffer, 0, bytesRead);
                }
            }
        }
        string[] directories = Directory.GetDirectories(directory);
        for (int i = 0; i < directories.Length; i++)
        {
            string subDirectory = directories[i];
            // The subdirectory's name is appended to entryFolder, so nesting in the archive
            // mirrors the disk.
            ZipHelper.AddDirectory(subDirectory, entryFolder + UrlBuilder.PathDelimiter + Path.GetFileName(subDirectory), zipStream);
        }
    }
}
