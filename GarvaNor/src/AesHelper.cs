/*
 * Encrypts and decrypts byte arrays with AES using the Key and IV properties, leaving mode and
 * padding at the provider's defaults, CBC and PKCS7. Build turns two ASCII strings into the key
 * and IV bytes. Each call creates a new provider and streams the given slice through a
 * CryptoStream into memory, so both sides must use the same Key and IV.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarvaNor
{
    public class AesHelper
    {
        #region 属性
        public static AesHelper Default
        {
            get
            {
                // Creates a new helper on each access from fixed ASCII key and IV strings.
                return Build(@"KEY_PLACEHOLDER_", @"IV_PLACEHOLDER__");
            }
        }

        public byte[] Key { set; get; }

        /// <summary>
        /// 初始化向量(16字节).
        /// </summary>
        public byte[] IV { set; get; }

        public static AesHelper Build(string key, string iv)
        {
            AesHelper helper = new AesHelper()
            {
                Key = Encoding.ASCII.GetBytes(key),
                IV = Encoding.ASCII.GetBytes(iv),
            };

            return helper;
        }
        #endregion

        #region 加密
        public byte[] EncryptData(byte[] data)
        {
            return this.EncryptData(data, 0, data.Length);
        }

        public byte[] EncryptData(byte[] data, int offset, int count)
        {
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = this.Key;
                // The IV must be 16 bytes, one AES block; the provider rejects other lengths.
                aes.IV = this.IV;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, offset, count);
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    // ToArray still works after the CryptoStream has closed the MemoryStream,
                    // which is why the result can be read after the inner using block.
                    data = ms.ToArray();

                    ms.Close();

                    return data;
                }
            }
        }

        public byte[] DecryptData(byte[] data)
        {
            return this.DecryptData(data, 0, data.Length);
        }

        public byte[] DecryptData(byte[] data, int offset, int count)
        {
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = this.Key;
                aes.IV = this.IV;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, offset, count);
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    data = ms.ToArray();
                    ms.Close();
                    return data;
                }
            }
        }
        #endregion
    }
}
