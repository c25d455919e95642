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
		byte[] array = new byte[4096];
		string[] files = Directory.GetFiles(path);
		for (int num = 0; num < files.Length; num++)
		{
			string text = files[num];
			zos.PutNextEntry(new ZipEntry(entryFolder + UrlBuilder.Separator + Path.GetFileName(text)));
			using (FileStream fileStream = File.Open(text, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				int num2;
				while ((num2 = fileStream.Read(array, 0, array.Length)) > 0)
				{
					zos.Write(array, 0, num2);
				}
			}
		}
		string[] directories = Directory.GetDirectories(path);
		for (int num = 0; num < directories.Length; num++)
		{
			string path2 = directories[num];
			ZipArchiver.AddDirectory(path2, entryFolder + UrlBuilder.Separator + Path.GetFileName(path2), zos);
		}
	}
}
