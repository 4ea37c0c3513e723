using System;

namespace ELDERIA
{
    public class PasswordProtector : RijndaelSimple
    {
        public PasswordProtector() {}

        public static string EncryptPassword(string password)
        {
            const string passPhrase = "<PASS_PHRASE>"; // can be any string
            const string saltValue = "<SALT_VALUE>"; // can be any string
            const string hashAlgorithm = "SHA1"; // can be "MD5"
            const int passwordIterations = 2; // can be any number
            const string initVector = "<INIT_VECTOR_16>"; // must be 16 bytes
            const int keySize = 256; // can be 192 or 128

            return Encrypt(password, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector,
                           keySize);
        }

        public static string DecryptPassword(string cipherText)
        {
            const string passPhrase = "<PASS_PHRASE>"; // can be any string
            const string saltValue = "<SALT_VALUE>"; // can be any string
            const string hashAlgorithm = "SHA1"; // can be "MD5"
            const int passwordIterations = 2; // can be any number
            const string initVector = "<INIT_VECTOR_16>"; // must be 16 bytes
            const int keySize = 256; // can be 192 or 128

            try
            {
                return Decrypt(cipherText, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector,
                               keySize);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return string.Empty;
            }
            catch (IndexOutOfRangeException)
            {
                return string.Empty;
            }
        }

    }
}
