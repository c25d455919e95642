using ICSharpCode.SharpZipLib.Zip;
using System.IO;

public static class ZipHelper
{
    public static void CreateZipArchive(string sourceDirectory, string zipPath)
    {
        using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipPath)))
        {
            zipOutputStream.SetLevel(9);
            ZipHelper.AddDirectory(sourceDirectory, Path.GetFileName(sourceDirectory), zipOutputStream);
            zipOutputStream.Finish();
            zipOutputStream.Close();
        }
    }

    private static void AddDirectory(string directory, string entryFolder, ZipOutputStream zipStream)
    {
        byte[] array = new byte[4096];
        string[] files = Directory.GetFiles(directory);
        string[] array2 = files;
        for (int i = 0; i < array2.Length; i++)
        {
            string file = array2[i];
            zipStream.PutNextEntry(new ZipEntry(entryFolder + UrlBuilder.PathDelimiter + Path.GetFileName(file)));
            using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int num;
                while ((num = fileStream.Read(array, 0, array.Length)) > 0)
                {
                    zipStream.Write(array, 0, num);
                }
            }
        }
        string[] directories = Directory.GetDirectories(directory);
        for (int i = 0; i < directories.Length; i++)
        {
            string subDirectory = directories[i];
            ZipHelper.AddDirectory(subDirectory, entryFolder + UrlBuilder.PathDelimiter + Path.GetFileName(subDirectory), zipStream);
        }
    }
}
