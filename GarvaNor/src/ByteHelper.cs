using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaNor
{
    public class ByteHelper
    {
        /// <summary>
        /// 将数组中的字节转换为相应的十六进制字符串.
        /// </summary>
        /// <param name="bts"></param>
        /// <returns></returns>
        public static string ToString(byte[] bts)
        {
            // Uppercase digits with no separators, e.g. {0x0A, 0xFF} gives "0AFF".
            return BitConverter.ToString(bts).Replace("-", "");
        }

        /// <summary>
        /// 解析字符串为字节数组.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] Parse(string str)
        {
            // Only outer whitespace is removed. An odd trailing character is dropped and any
            // non-hex pair throws FormatException, e.g. "0aFF" gives {0x0A, 0xFF}.
            str = str.Trim();
            List<byte> lstByte = new List<byte>();
            for (int i = 0; i < str.Length / 2; i++)
            {
                lstByte.Add(byte.Parse(str.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber));
            }
            return lstByte.ToArray();
        }

        /// <summary>
        /// 截取.
        /// SubArray.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static T[] SubArray<T>(T[] src, int start, int length)
        {
            T[] values = new T[length];
            // Throws when start + length runs past the end of src.
            Array.Copy(src, start, values, 0, length);
            return values;
        }

        /// <summary>
        /// 截取.
        /// SubArray
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static T[] SubArray<T>(T[] src, int start)
        {
            // A start equal to src.Length gives an empty array.
            return SubArray<T>(src, start, src.Length - start);
        }
    }
}
