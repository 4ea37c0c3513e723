/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, turning a pass phrase and salt into a
 * key with PasswordDeriveBytes and carrying the ciphertext as Base64. Decrypt only reverses
 * Encrypt when it is given the same pass phrase, salt, hash name, iteration count, IV and key
 * size.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

public class RijndaelSimple
{

    public RijndaelSimple() { }

    public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
    {

        // Each character becomes one byte, so the IV string must be exactly 16 ASCII characters to
        // match Rijndael's default 128-bit block.
        byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

        byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
        byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

        PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

        // keySize is in bits, so it is divided by 8; for example 256 / 8 = 32 key bytes.
        byte[] keyBytes = password.GetBytes(keySize / 8);

        RijndaelManaged symmetricKey = new RijndaelManaged();

        symmetricKey.Mode = CipherMode.CBC;

        ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

        byte[] cipherTextBytes = null;

        using (MemoryStream memoryStream = new MemoryStream())
        {

            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {

                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // Pads and writes the last block, so the output is a whole number of 16-byte
                // blocks; for example 5 plain bytes become 16.
                cryptoStream.FlushFinalBlock();
            }

            cipherTextBytes = memoryStream.ToArray();
        }

        string cipherText = Convert.ToBase64String(cipherTextBytes);

        return cipherText;

    }

    public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
    {

        byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

        byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

        byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

        PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

        byte[] keyBytes = password.GetBytes(keySize / 8);

        RijndaelManaged symmetricKey = new RijndaelManaged();

        symmetricKey.Mode = CipherMode.CBC;

        ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

        byte[] plainTextBytes = null;
        int byteCount = 0;

        using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
        {

            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {

                // Padding only lengthens the data, so the plaintext never exceeds the ciphertext
                // length. ReadAtLeast with false stops at end of stream instead of throwing, and
                // byteCount marks the real length decoded below.
                plainTextBytes = new byte[cipherTextBytes.Length];
                byteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
            }
        }

        string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, byteCount);

        return plainText;
    }
}
