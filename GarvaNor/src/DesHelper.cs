/*
 * Encrypts and decrypts byte arrays with DES, using a key and IV that each instance holds as ASCII
 * strings. Build sets both strings, and reading Default builds a new instance with fixed strings
 * each time. Both directions write the input through a CryptoStream into a MemoryStream and return
 * its bytes, so DecryptData needs the same Key and IV that EncryptData used.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarvaNor
{
    public class DesHelper
    {
        public static DesHelper Default
        {
            get { return DesHelper.Build("CHANGEME", "CHANGEIV"); }
        }

        public static DesHelper Build(string key, string iv)
        {
            return new DesHelper()
            {
                Key = key,
                IV = iv
            };
        }

        public string Key { get; set; }

        public string IV { get; set; }

        public byte[] EncryptData(byte[] data)
        {
            return EncryptData(data, 0, data.Length);
        }

        public byte[] EncryptData(byte[] data, int offset, int count)
        {
            MemoryStream ms = new MemoryStream();
            // DES takes an 8-byte key and an 8-byte IV, so each string must give 8 ASCII bytes;
            // other lengths make CreateEncryptor throw.
            byte[] byKey = Encoding.ASCII.GetBytes(Key);
            byte[] byIV = Encoding.ASCII.GetBytes(IV);

            DES cryptoProvider = new DESCryptoServiceProvider();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateEncryptor(byKey, byIV), CryptoStreamMode.Write);

            cst.Write(data, offset, count);
            // Default PKCS7 padding always adds at least one byte and rounds up to whole 8-byte
            // blocks: 10 bytes give 16, and 16 give 24.
            cst.FlushFinalBlock();
            cst.Close();
            // Closing the CryptoStream also closes ms, but MemoryStream.ToArray still works on a
            // closed stream.
            data = ms.ToArray();
            ms.Close();
            return data;
        }
        public byte[] DecryptData(byte[] data)
        {
            return DecryptData(data, 0, data.Length);
        }
        public byte[] DecryptData(byte[] data, int offset, int count)
        {
            MemoryStream ms = new MemoryStream();
            byte[] byKey = Encoding.ASCII.GetBytes(Key);
            byte[] byIV = Encoding.ASCII.GetBytes(IV);

            DES cryptoProvider = new DESCryptoServiceProvider();
            CryptoStream cst = new CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), CryptoStreamMode.Write);

            cst.Write(data, offset, count);
            // Checks and strips the padding. Data that was not encrypted with this key and IV
            // usually throws here.
            cst.FlushFinalBlock();
            cst.Close();
            data = ms.ToArray();
            ms.Close();
            return data;
        }
    }
}
