/*
 * Computes 16-byte MD5 hashes of byte arrays, strings, streams and files. The byte, string and
 * encoding overloads lead to the first ComputeHash call, and the file overload leads to the stream
 * one.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarvaNor
{
    /// <summary>
    /// MD5計算
    /// </summary>
    public class MD5Helper
    {
        public static byte[] CalcMD5(byte[] bts)
        {
            using (MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider())
            {
                return provider.ComputeHash(bts);
            }
        }

        public static byte[] CalcMD5(string str, Encoding encoding)
        {
            // A null string hashes the same as an empty one.
            return CalcMD5(encoding.GetBytes(str == null ? "" : str));
        }

        public static byte[] CalcMD5(string str)
        {
            return CalcMD5(str, Encoding.UTF8);
        }

        public static byte[] CalcMD5(Stream stream)
        {
            using (MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider())
            {
                // Hashes from the stream's current position to its end and leaves the position at
                // the end.
                return provider.ComputeHash(stream);
            }
        }

        #region --- File ---

        /// <summary>
        /// 取得檔案MD5
        /// </summary>
        /// <param name="filePathName"></param>
        /// <returns></returns>
        public static byte[] CalcFileMD5(string filePathName)
        {
            // The file is opened read-only and closed once the hash is done.
            using(Stream fs = File.OpenRead(filePathName))
            {
                byte[] result = CalcMD5(fs);
                fs.Close();
                return result;
            }
        }
#endregion
    }
}
