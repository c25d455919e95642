/*
 * Encrypts text with Rijndael and returns it as base64. Both methods derive the key and IV the
 * same way: PasswordDeriveBytes over the password, salted with the ASCII digits of the password's
 * length. The first 32 bytes become the key and the next 16 the IV, so the password alone fixes
 * both and Decrypt can reverse Encrypt. Text is encoded as UTF-16 on both sides.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class Crypto
{
    /// <summary>
    /// Encrypts a text with a key derived from the password and returns it as base64
    /// </summary>
    public static string Encrypt(string text, string password)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(password))
            return null;

        RijndaelManaged rijndael = new RijndaelManaged();
        byte[] plain = Encoding.Unicode.GetBytes(text);
        // For example, a 12-character password is salted with the two ASCII bytes "1" and "2".
        byte[] salt = Encoding.ASCII.GetBytes(password.Length.ToString());
        PasswordDeriveBytes key = new PasswordDeriveBytes(password, salt);
        // The key is taken before the IV, and Decrypt must call GetBytes in the same order to get
        // the same pair.
        ICryptoTransform encryptor = rijndael.CreateEncryptor(key.GetBytes(32), key.GetBytes(16));
        MemoryStream memory = new MemoryStream();
        CryptoStream crypto = new CryptoStream(memory, encryptor, CryptoStreamMode.Write);
        crypto.Write(plain, 0, plain.Length);
        // This pads and writes the last block; without it the memory stream would be missing the
        // final block.
        crypto.FlushFinalBlock();
        byte[] cipher = memory.ToArray();
        memory.Close();
        crypto.Close();
        return Convert.ToBase64String(cipher);
    }

    /// <summary>
    /// Decrypts a base64 text made by Encrypt, returns null if nothing could be decrypted
    /// </summary>
    public static string Decrypt(string text, string password)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(password))
            return null;

        RijndaelManaged rijndael = new RijndaelManaged();
        byte[] cipher = Convert.FromBase64String(text);
        byte[] salt = Encoding.ASCII.GetBytes(password.Length.ToString());
        PasswordDeriveBytes key = new PasswordDeriveBytes(password, salt);
        ICryptoTransform decryptor = rijndael.CreateDecryptor(key.GetBytes(32), key.GetBytes(16));
        MemoryStream memory = new MemoryStream(cipher);
        CryptoStream crypto = new CryptoStream(memory, decryptor, CryptoStreamMode.Read);
        // After padding is removed the plaintext is never longer than the ciphertext, so this
        // buffer fits it.
        byte[] plain = new byte[cipher.Length];
        int count = 0;
        try
        {
            try
            {
                count = crypto.Read(plain, 0, plain.Length);
                crypto.Close();
            }
            catch (CryptographicException)
            {
            }
        }
        finally
        {
            memory.Close();
        }

        // Count stays 0 when CryptographicException is caught (for example a wrong password or
        // damaged data) and when the plaintext is empty; both return null.
        if (count == 0)
            return null;

        return Encoding.Unicode.GetString(plain, 0, count);
    }
}
