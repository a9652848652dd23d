/*
 * Encrypts and decrypts byte arrays with AES in ECB mode with PKCS7 padding, using the raw key
 * bytes in the public Key field. The three factories differ only in how they turn their argument
 * into key bytes: ASCII characters, Base64 text, or the array itself. Each call builds a fresh
 * AesCryptoServiceProvider from Key and pushes the requested slice through a CryptoStream into a
 * MemoryStream, so an instance holds no state besides Key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarvaNor
{
    public class AesECBHelper
    {
        #region 属性
        public static AesECBHelper Default
        {
            get
            {
                return Build(@"KEY_PLACEHOLDER_");
            }
        }

        /// <summary>
        /// 秘钥(16字节).
        /// </summary>
        public byte[] Key;

        public static AesECBHelper Build(string key)
        {
            AesECBHelper helper = new AesECBHelper()
            {
                Key = Encoding.ASCII.GetBytes(key),
            };

            return helper;
        }

        public static AesECBHelper CreateFromBase64(string base64Key)
        {
            AesECBHelper helper = new AesECBHelper()
            {
                Key = Convert.FromBase64String(base64Key),
            };

            return helper;
        }

        /// <summary>
        /// Stores the caller's array itself, so later changes to that array change the key this
        /// helper uses.
        /// </summary>
        public static AesECBHelper Create(byte[] key)
        {
            AesECBHelper helper = new AesECBHelper()
            {
                Key = key,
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
                // The provider rejects a key that is not 16, 24 or 32 bytes long, so a
                // wrong-length key fails here.
                aes.Key = this.Key;
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, offset, count);
                        // Writes the final padded block; PKCS7 output is always whole 16-byte
                        // blocks, e.g. 20 input bytes give 32 and exactly 16 also give 32.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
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
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, offset, count);
                        // On decryption this strips the PKCS7 padding and throws if the last
                        // block's padding is invalid, as with a wrong key.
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
