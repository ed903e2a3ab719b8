using System;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace DalriBex.Objects
{
    /// <summary>
    /// Helper for MD5 hashes of text.
    /// </summary>
    class Crypt
    {
        /// <summary>
        /// Berechnet einen MD5 Hash
        /// </summary>
        /// <param name="TextToHash">Der Text der zum Hashen uebergeben wird</param>
        /// <returns></returns>
        public static string GetMD5Hash(string TextToHash)
        {
            //Checking if empty string
            if (TextToHash == null || TextToHash.Length == 0)
            {
                // Both null and an empty string give an empty string.
                return string.Empty;
            }
            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.Default is the system code page, so non-ASCII text can hash differently on
            // machines with other settings.
            byte[] TextToHashBytes = System.Text.Encoding.Default.GetBytes(TextToHash);
            byte[] result = md5.ComputeHash(TextToHashBytes);

            // The result is 32 lowercase hex characters without dashes.
            return BitConverter.ToString(result).ToLower().Replace("-", "");
        }
    }
}
