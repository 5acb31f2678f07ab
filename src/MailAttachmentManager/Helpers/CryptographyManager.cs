/*
 * Encrypts strings reversibly for storage as uppercase hex text, using Rijndael with a 256-bit
 * block and key derived from a fixed key string. Both methods derive the same key and IV from
 * strKeyString, so DecryptString reverses EncryptString. Neither method throws: on any exception
 * each returns its input unchanged.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MailAttachmentManager.Helpers
{
    public class CryptographyManager
    {
        private static string strKeyString = "<ENCRYPTION_KEY>";
        private const int KeySize = 256;
        private const int BlockSize = 256;

        /// <summary>
        /// Makes the key string exactly 16 characters by truncating it or padding it with '#'; for
        /// example, 10 characters get 6 '#' added. UTF-16 then turns those 16 characters into 32
        /// bytes, which is 256 bits and matches KeySize. The result is written back to the static
        /// field, so later calls find it already normalized.
        /// </summary>
        private static byte[] GetKeyByKeyString()
        {
            int iLen = 16;

            if (strKeyString.Length > iLen)

                strKeyString = strKeyString.Substring(0, iLen);

            if (strKeyString.Length < iLen)

                strKeyString = strKeyString.PadRight(iLen, '#');

            return Encoding.Unicode.GetBytes(strKeyString);
        }

        /// <summary>
        /// The IV must be BlockSize/8, which is 32 bytes, and the 16-character key string yields
        /// exactly that length.
        /// </summary>
        private static byte[] GetIVByKeyString()
        {
            return GetKeyByKeyString();
        }

        /// <summary>
        /// Encrypt single text string.
        /// </summary>
        /// <param name="strValue">The string to be encrypted.</param>
        /// <returns></returns>
        public static string EncryptString(string strValue)
        {
            try
            {
                byte[] Key = GetKeyByKeyString();
                byte[] IV = GetIVByKeyString();
                string strRtn = "";
                RijndaelManaged myRijndael = new RijndaelManaged();
                myRijndael.BlockSize = BlockSize;
                myRijndael.KeySize = KeySize;
                // The input is encoded as UTF-16, so "ab" becomes 4 bytes. With the default PKCS7
                // padding this fills one 32-byte block and gives 64 hex characters.
                MemoryStream InputStream = new MemoryStream(Encoding.Unicode.GetBytes(strValue));
                MemoryStream OutputStream = new MemoryStream();
                CryptoStream CrptStream = new CryptoStream(OutputStream, myRijndael.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
                int data;
                while ((data = InputStream.ReadByte()) != -1) CrptStream.WriteByte((byte)data);
                // Closing the CryptoStream writes the final padded block, so it must be closed
                // before the output is read. ToArray still works on a closed MemoryStream.
                CrptStream.Close();
                OutputStream.Close();
                InputStream.Close();
                byte[] bytResult = OutputStream.ToArray();
                foreach (byte item in bytResult)
                {
                    // Each byte becomes two uppercase hex digits.
                    strRtn += item.ToString("X2");
                }
                return strRtn;
            }
            catch
            {
                // A null input throws during encoding and ends up here, so the method returns
                // null.
                return strValue;
            }
        }

        /// <summary>
        /// Decrypt single text string.
        /// </summary>
        /// <param name="strValue">The string to decrypt.</param>
        /// <returns></returns>
        public static string DecryptString(string strValue)
        {
            try
            {
                byte[] Key = GetKeyByKeyString();
                byte[] IV = GetIVByKeyString();
                RijndaelManaged myRijndael = new RijndaelManaged();
                MemoryStream InputStream = new MemoryStream();
                myRijndael.BlockSize = BlockSize;
                myRijndael.KeySize = KeySize;
                // Reads two hex characters per byte. An odd length or a non-hex character throws,
                // and the input is then returned unchanged.
                for (int i = 0; i < strValue.Length; i += 2)

                {
                    InputStream.WriteByte(byte.Parse(strValue.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier));

                }
                InputStream.Position = 0;
                MemoryStream OutputStream = new MemoryStream();
                // Reading through the decryptor removes the padding. Data encrypted with a
                // different key, or corrupted data, throws here and falls through to the catch.
                CryptoStream CrptStream = new CryptoStream(InputStream, myRijndael.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
                int data;
                while ((data = CrptStream.ReadByte()) != -1) OutputStream.WriteByte((byte)data);
                CrptStream.Close();
                OutputStream.Close();
                InputStream.Close();
                byte[] bytResult = OutputStream.ToArray();
                // Decodes with UTF-16 to match the encoding used by EncryptString.
                return Encoding.Unicode.GetString(bytResult);
            }
            catch
            {
                // error(s) occured
                return strValue;
            }
        }
    }
}
