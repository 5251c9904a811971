using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptoIO
{
    /// <summary>
    /// Reads and writes text files encrypted with DES under a text key, whose first eight
    /// characters serve as both key and IV, as SaveTimeLeftFile does for the time-left file.
    /// </summary>
    public class cEncryptionIOClass
    {
        public static void WriteTextToEncryptedFile(string key, string filePath, string text)
        {
            using (var des = CreateDes(key))
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (var cs = new CryptoStream(fs, des.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                cs.Write(bytes, 0, bytes.Length);
            }
        }

        public static string ReadTextFromEncryptedFile(string key, string filePath)
        {
            using (var des = CreateDes(key))
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var cs = new CryptoStream(fs, des.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(cs, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static DESCryptoServiceProvider CreateDes(string key)
        {
            byte[] keyBytes = Encoding.ASCII.GetBytes(key.PadRight(8).Substring(0, 8));
            return new DESCryptoServiceProvider { Key = keyBytes, IV = keyBytes };
        }
    }
}
