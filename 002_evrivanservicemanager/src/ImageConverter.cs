/*
 * Encodes a bitmap in the given image format into a byte array through a memory stream, which is
 * disposed after the copy.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

public static class ImageConverter
{
    public static byte[] ImageToBytes(Bitmap bitmap, ImageFormat format)
    {
        byte[] result;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            bitmap.Save(memoryStream, format);
            result = memoryStream.ToArray();
        }
        return result;
    }
}
