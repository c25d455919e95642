using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class StringCipher
{
    #region Methods

    public static string Encrypt(string plainText, string passPhrase)
    {
        if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(passPhrase))
            return null;
        RijndaelManaged rijndaelManaged = new RijndaelManaged();
        byte[] bytes = Encoding.Unicode.GetBytes(plainText);
        byte[] bytes2 = Encoding.ASCII.GetBytes(passPhrase.Length.ToString());
        PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(passPhrase, bytes2);
        ICryptoTransform transform = rijndaelManaged.CreateEncryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16));
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
        cryptoStream.Write(bytes, 0, bytes.Length);
        cryptoStream.FlushFinalBlock();
        byte[] array = memoryStream.ToArray();
        memoryStream.Close();
        cryptoStream.Close();
        string text = Convert.ToBase64String(array);
        return text;
    }

    public static string Decrypt(string cipherText, string passPhrase)
    {
        if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(passPhrase))
            return null;
        RijndaelManaged rijndaelManaged = new RijndaelManaged();
        byte[] array = Convert.FromBase64String(cipherText);
        byte[] bytes = Encoding.ASCII.GetBytes(passPhrase.Length.ToString());
        PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(passPhrase, bytes);
        ICryptoTransform transform = rijndaelManaged.CreateDecryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16));
        MemoryStream memoryStream = new MemoryStream(array);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        byte[] array2 = new byte[array.Length];
        int num = 0;
        try
        {
            num = cryptoStream.Read(array2, 0, array2.Length);
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
        }
        finally
        {
            memoryStream.Close();
        }
        if (num == 0)
            return null;
        string text = Encoding.Unicode.GetString(array2, 0, num);
        return text;
    }

    #endregion Methods
}
