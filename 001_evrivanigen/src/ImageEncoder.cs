using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

public static class ImageEncoder
{
	public static byte[] EncodeImage(Bitmap bitmap, ImageFormat format)
	{
		byte[] array;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			bitmap.Save(memoryStream, format);
			array = memoryStream.ToArray();
		}
		return array;
	}
}
