/*
 * Provides password-based AES string encryption that returns Base64 text. Each call derives a
 * 32-byte key from the password with GetAesKey, uses ECB mode with PKCS7 padding, and sets no IV.
 * Because of that, the same password is all Decrypt or TryDecrypt need to reverse Encrypt. Encrypt
 * throws on bad input. Decrypt swallows every failure and returns an empty string, while
 * TryDecrypt reports success through its bool result.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;

public class Encryption : IEncryption
{
    private const int Iterations = 1000;

    public Encryption()
    {

    }

    /// <summary>
    /// Encrypts a given text using AES symmetric encryption
    /// </summary>
    /// <param name="plainText">Text to encrypt</param>
    /// <param name="password">Password to use to encrypt</param>
    /// <returns>The encrypted text</returns>
    public string Encrypt(string plainText, string password)
    {
        // A null plainText throws, but an empty one is accepted. An empty input becomes one
        // 16-byte padding block, which is 24 Base64 characters.
        if (plainText == null)
        {
            throw new ArgumentNullException("plainText");
        }

        if (String.IsNullOrEmpty(password))
        {
            throw new ArgumentNullException("password");
        }

        // ECB uses only the key, so no IV is generated or stored alongside the ciphertext.
        using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
        {
            aesProvider.Key = GetAesKey(password);
            aesProvider.Mode = CipherMode.ECB;
            aesProvider.Padding = PaddingMode.PKCS7;

            using (ICryptoTransform encryptTransform = aesProvider.CreateEncryptor())
            {
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                byte[] encryptedBytes = encryptTransform.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
                aesProvider.Clear();

                return Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);
            }
        }            
    }

    /// <summary>
    /// Decrypts a given text using AES symmetric encryption
    /// </summary>
    /// <param name="cipherText">Text to decrypt</param>
    /// <param name="password">Password to use to decrypt</param>
    /// <returns>The decrypted text</returns>
    public string Decrypt(string cipherText, string password)
    {
        // Empty inputs and every failure, such as bad Base64, a wrong password or a padding error,
        // all return an empty string. A caller cannot tell that result from a genuinely empty
        // plaintext; TryDecrypt makes the difference visible.
        if (String.IsNullOrEmpty(cipherText) || String.IsNullOrEmpty(password))
        {
            return String.Empty;
        }

        try
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
            {
                aesProvider.Key = GetAesKey(password);
                aesProvider.Mode = CipherMode.ECB;
                aesProvider.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptTrans = aesProvider.CreateDecryptor())
                {
                    byte[] plainBytes = decryptTrans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    aesProvider.Clear();

                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
        catch (Exception ex)
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// Tries to decrypt a piece of text using AES encryption. Does not throw exceptions on bad decryption
    /// </summary>
    /// <param name="cipherText">Text to decrypt</param>
    /// <param name="password">Password to decrypt with</param>
    /// <param name="plainText">Resulting decrypted text</param>
    /// <returns>Whether or not the text was successfully decrypted</returns>
    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        // Runs the same steps as Decrypt but returns false with an empty plainText on any failure.
        if (String.IsNullOrEmpty(cipherText) || String.IsNullOrEmpty(password))
        {
            plainText = String.Empty;
            return false;
        }

        try
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
            {
                aesProvider.Key = GetAesKey(password);
                aesProvider.Mode = CipherMode.ECB;
                aesProvider.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptTrans = aesProvider.CreateDecryptor())
                {
                    byte[] plainBytes = decryptTrans.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    aesProvider.Clear();

                    plainText = Encoding.UTF8.GetString(plainBytes);
                    return true;                    
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            plainText = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// Short passwords are right-padded with '0' characters to 32, and longer ones are cut to 32
    /// characters. For example, "abc" becomes "abc" followed by 29 zeros, giving a 32-byte AES-256
    /// key.
    /// </summary>
    private static byte[] GetAesKey(string key)
    {
        if (String.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException("key", "The Aes key can not be empty");
        }

        if (key.Length < 32)
        {
            key = key.PadRight(32, '0');
        }

        if (key.Length > 32)
        {
            key = key.Substring(0, 32);
        }

        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        // Characters outside ASCII take several UTF-8 bytes, so 32 characters can give more than
        // 32 bytes. Resize trims the array back to exactly 32.
        Array.Resize(ref keyBytes, 32);
        return keyBytes;
    }
}
