/*
 * Symmetric string encryption with TripleDES in ECB mode and PKCS7 padding, producing Base64 text;
 * Decrypt undoes the same steps in reverse. The key string is the prefix constant, optionally with
 * a caller suffix appended, and by default is run through MD5 to give a 16-byte key. Encrypt and
 * Decrypt must get the same key string and useHashing flag, or decryption fails or returns wrong
 * text.
 */
using System.Security.Cryptography;
using System.Text;

namespace PELDERIX.PrintAgent3.Models.Shared
{
    public class Encryption
    {
        public const string securityKeyPrefix = "ABCDEFGFEDCBA";

        public static string Encrypt(string toEncrypt)
        {
            return Encrypt(toEncrypt, true, securityKeyPrefix);
        }

        /// <summary>
        /// Appends keyappend to the prefix to form the full key string; hashing is always on in
        /// this overload.
        /// </summary>
        public static string Encrypt(string toEncrypt, string keyappend)
        {
            return Encrypt(toEncrypt, true, securityKeyPrefix + keyappend);
        }

        /// <summary>
        /// With useHashing false, the UTF-8 bytes of securityKey must be exactly 16 or 24 long, or
        /// assigning tdes.Key throws.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing, string securityKey = securityKeyPrefix)
        {
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);
            byte[] keyArray;
            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                // MD5 always returns 16 bytes whatever the key length, a size TripleDES accepts.
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(securityKey));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(securityKey);
            var tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            var cTransform = tdes.CreateEncryptor();
            // Padding always adds bytes: a 5-byte input becomes one 8-byte block (12 Base64
            // characters), while an 8-byte input becomes 16 bytes (24 characters).
            var resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return System.Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }


        public static string Decrypt(string cipherString)
        {

            return Decrypt(cipherString, true, securityKeyPrefix);
        }

        public static string Decrypt(string cipherString, string keyappend)
        {

            return Decrypt(cipherString, true, securityKeyPrefix + keyappend);
        }

        public static string Decrypt(string cipherString, bool useHashing, string securityKey = securityKeyPrefix)
        {
            byte[] keyArray;
            // Throws FormatException for text that is not valid Base64 and ArgumentNullException
            // for null.
            byte[] toDecryptArray = System.Convert.FromBase64String(cipherString);
            if (useHashing)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(securityKey));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(securityKey);

            var tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            var cTransform = tdes.CreateDecryptor();
            // A mismatched key typically surfaces here as a CryptographicException about invalid
            // padding.
            var resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);

        }
    }



      
}
