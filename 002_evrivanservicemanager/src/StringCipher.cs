/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV derived from a pass phrase, and
 * carries the result as Base64 text. Both methods derive the key material the same way, so any
 * change to the salt, the derivation or the order of the GetBytes calls must be made in both, or
 * existing data stops decrypting. An empty input or pass phrase gives null.
 */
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
        // The salt is the ASCII digits of the pass phrase length, e.g. a 16-character phrase gives
        // the two bytes of "16".
        byte[] salt = Encoding.ASCII.GetBytes(passPhrase.Length.ToString());
        PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(passPhrase, salt);
        // The first 32 derived bytes form the 256-bit key and the next 16 form the IV, which
        // matches the default 128-bit block size.
        ICryptoTransform transform = rijndaelManaged.CreateEncryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16));
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
        cryptoStream.Write(bytes, 0, bytes.Length);
        // This writes the final padded block; without it the last block would be missing from the
        // buffer.
        cryptoStream.FlushFinalBlock();
        byte[] cipherBytes = memoryStream.ToArray();
        memoryStream.Close();
        cryptoStream.Close();
        return Convert.ToBase64String(cipherBytes);
    }

    public static string Decrypt(string cipherText, string passPhrase)
    {
        if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(passPhrase))
            return null;
        RijndaelManaged rijndaelManaged = new RijndaelManaged();
        byte[] cipherBytes = Convert.FromBase64String(cipherText);
        byte[] salt = Encoding.ASCII.GetBytes(passPhrase.Length.ToString());
        PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(passPhrase, salt);
        ICryptoTransform transform = rijndaelManaged.CreateDecryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16));
        MemoryStream memoryStream = new MemoryStream(cipherBytes);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // Padding makes the ciphertext at least as long as the plaintext, so this buffer is large
        // enough.
        byte[] plainBytes = new byte[cipherBytes.Length];
        int count = 0;
        try
        {
            count = cryptoStream.Read(plainBytes, 0, plainBytes.Length);
            cryptoStream.Close();
        }
        catch (CryptographicException)
        {
        }
        finally
        {
            memoryStream.Close();
        }
        // A wrong pass phrase or damaged data usually shows up as a CryptographicException on the
        // padding, which leaves count at 0 and returns null. Malformed Base64 still throws from
        // FromBase64String.
        if (count == 0)
            return null;
        // The bytes are decoded as UTF-16, the same encoding Encrypt used.
        return Encoding.Unicode.GetString(plainBytes, 0, count);
    }

    #endregion Methods
}
