using System.Drawing.Imaging;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

public static class ZipArchiver
{
	public static void CreateZip(string path, string zip)
	{
		using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zip)))
		{
			zipOutputStream.SetLevel(9);
			ZipArchiver.AddDirectory(path, Path.GetFileName(path), zipOutputStream);
			zipOutputStream.Finish();
			zipOutputStream.Close();
		}
	}

	private static void AddDirectory(string path, string entryFolder, ZipOutputStream zos)
	{
		byte[] buffer = new byte[4096];
		string[] files = Directory.GetFiles(path);
		for (int i = 0; i < files.Length; i++)
		{
			string file = files[i];
			zos.PutNextEntry(new ZipEntry(entryFolder + UrlBuilder.Separator + Path.GetFileName(file)));
			using (FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				int bytesRead;
				while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					zos.Write(buffer, 0, bytesRead);
				}
			}
		}
		string[] directories = Directory.GetDirectories(path);
		for (int i = 0; i < directories.Length; i++)
		{
			string subDirectory = directories[i];
			ZipArchiver.AddDirectory(subDirectory, entryFolder + UrlBuilder.Separator + Path.GetFileName(subDirectory), zos);
		}
	}
}
