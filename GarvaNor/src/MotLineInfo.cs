/*
 * Models one Motorola S-record line and its decoded bytes, which Content holds as a count byte, a
 * big-endian address, the data and a trailing checksum byte. Parse fills Type and Content from a
 * text line, and the Address, Data, Count and Checksum properties read and write slices of Content
 * whose split depends on Type through AddressLength. Build creates a record from type, address and
 * data. TryMerge and DoMerge use Build to join adjacent data records into longer ones up to a size
 * limit while dropping S5 count records.
 */
using System;
using System.Collections.Generic;

namespace GarvaNor
{
    /// <summary>
    /// Motorola Hex格式的一行.
    /// </summary>
    public class MotLineInfo
    {
        #region 属性

        /// <summary>
        /// 当前行内容.
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// 当前行长度.
        /// </summary>
        public int LineLength
        {
            get
            {
                // Zero when Line is null.
                return Line?.Length ?? 0;
            }
        }

        /// <summary>
        /// 当前行类型.
        /// </summary>
        public EType Type { get; set; }

        /// <summary>
        /// 行的内容(调整Hex文件)
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// 計數.
        /// </summary>
        public byte Count { get { return Content[0]; } set { Content[0] = value; } }

        /// <summary>
        /// 地址長度.
        /// </summary>
        public byte AddressLength
        {
            get
            {
                byte lens = 0;
                // Type sets how many address bytes follow the count byte; S0, S5 and Unknow fall
                // to the default of 2, like S1 and S9.
                switch (this.Type)
                {
                    case EType.S1: lens = 2; break;
                    case EType.S2: lens = 3; break;
                    case EType.S8: lens = 3; break;
                    case EType.S3: lens = 4; break;
                    case EType.S7: lens = 4; break;
                    case EType.S9: lens = 2; break;
                    default: lens = 2; break;
                }
                return lens;
            }
        }

        /// <summary>
        /// 位置.
        /// </summary>
        public byte[] AddressBytes
        {
            get
            {
                // Reads the address bytes that follow the count byte, e.g. Content[1..3] for S2.
                return ByteHelper.SubArray(this.Content, 1, AddressLength);
            }
            set
            {
                // Copies value.Length bytes starting at Content[1]; the Address setter always
                // passes exactly AddressLength bytes.
                Array.Copy(value, 0, this.Content, 1, value.Length);
            }
        }

        /// <summary>
        /// 位置.
        /// </summary>
        public uint Address
        {
            get
            {
                byte[] bts = AddressBytes;
                uint add = 0;
                foreach (byte bt in bts)
                {
                    // Big-endian: bytes 0x12 0x34 give 0x1234, and for S3 bytes 0x00 0x01 0x23
                    // 0x45 give 0x12345.
                    add = (add << 8) + bt;
                }
                return add;
            }
            set
            {
                byte[] bts = new byte[this.AddressLength];
                for (int i = 0; i < bts.Length; i++)
                {
                    // Writes the lowest byte last and drops bytes beyond AddressLength, e.g.
                    // 0x12345 with type S1 becomes 0x23 0x45.
                    bts[bts.Length - 1 - i] = (byte)(value >> (8 * i) & 0xff);
                }
                AddressBytes = bts;
            }
        }

        /// <summary>
        /// 資料.
        /// </summary>
        public byte[] Data
        {
            get
            {
                int idxData = 1 + AddressLength;
                // Data sits between the address and the checksum: a 21-byte S1 Content splits as 1
                // + 2 + 17 + 1, giving 17 data bytes.
                int lenData = Content.Length - idxData - 1;

                return ByteHelper.SubArray(Content, idxData, lenData);
            }
            set
            {
                int idxData = 1 + AddressLength;

                // Content must already be sized to hold value, as Build ensures through
                // AllocContentBuffer.
                Array.Copy(value, 0, this.Content, idxData, value.Length);
            }
        }

        /// <summary>
        /// 資料長度.
        /// </summary>
        public int DataLength
        {
            get
            {
                return Data.Length;
            }
        }

        /// <summary>
        /// 韌體校驗.
        /// </summary>
        public byte Checksum
        {
            get
            {
                return this.Content[this.Content.Length - 1];
            }

            set
            {
                Content[Content.Length - 1] = value;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 计算校验和.
        /// </summary>
        /// <returns></returns>
        public byte CalcChecksum()
        {
            byte checkSum = 0;

            // Sums every byte except the checksum itself, count byte included, wrapping modulo
            // 256.
            for (int i = 0; i < Content.Length - 1; i++)
            {
                checkSum += Content[i];
            }

            // 取反码
            checkSum = (byte)(0xff - checkSum);
            // Example: count 0x03 and address 0x00 0x10 sum to 0x13, so the checksum is 0xFF -
            // 0x13 = 0xEC, the ones' complement of the sum's low byte.
            return checkSum;
        }

        /// <summary>
        /// 重新計算校驗並更新.
        /// </summary>
        public void ReCalcChecksum()
        {
            this.Checksum = this.CalcChecksum();
        }

        /// <summary>
        /// 判斷addr是否是此行的後續位址.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool IsContinuous(uint address)
        {
            // Compares with the address just past this record's data, e.g. an S1 at 0x1000 with 16
            // data bytes continues at 0x1010.
            if (this.Address + this.DataLength == address)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 分配出Content需要的大小.
        /// </summary>
        /// <param name="dataLen"></param>
        public void AllocContentBuffer(int dataLen)
        {
            // Count byte, address, data and checksum: 16 data bytes in S2 give 1 + 3 + 16 + 1 =
            // 21.
            int bufLen = 1 + AddressLength + dataLen + 1;

            Content = new byte[bufLen];

            // Count covers every byte after itself: 20 in that example.
            this.Count = (byte)(Content.Length - 1);
        }

        /// <summary>
        /// 返回是否可以抛弃.
        /// </summary>
        /// <returns></returns>
        public bool CanDiscard
        {
            get
            {
                // Only S5 record-count lines are discardable; DoMerge skips them.
                switch (this.Type)
                {
                    case EType.S5: return true;
                }
                return false;
            }
        }
        #endregion

        #region static
        /// <summary>
        /// bts以一行進行Build.
        /// 構建一行Motorola Hex file.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static MotLineInfo Build(EType type, uint address, byte[] data)
        {
            MotLineInfo info = new MotLineInfo()
            {
                Type = type,
            };
            // Type is set first because AddressLength, and so the buffer size and the address and
            // data offsets, depend on it.
            info.AllocContentBuffer(data.Length);
            info.Address = address;
            info.Data = data;
            // The checksum is computed after count, address and data are in place; Line is then
            // rebuilt as the type name followed by the uppercase hex of Content.
            info.ReCalcChecksum();
            // 重建line內容.
            info.Line = string.Format("{0}{1}", info.Type, ByteHelper.ToString(info.Content).ToUpper());

            return info;
        }

        /// <summary>
        /// Parse.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static MotLineInfo Parse(string line)
        {
            MotLineInfo info = new MotLineInfo()
            {
                Line = line,
            };

            // The first two characters select the type; when TryParse fails the record is Unknow.
            string sType = line.Substring(0, 2);
            EType type;
            if (Enum.TryParse<EType>(sType, out type))
            {
                info.Type = type;
            }
            else
            {
                info.Type = EType.Unknow;
            }

            // The rest is hex-decoded pair by pair into Content; the checksum is stored as read
            // and not verified here.
            string data = line.Substring(2);

            info.Content = ByteHelper.Parse(data);

            return info;
        }

        /// <summary>
        /// 合併行.
        /// </summary>
        /// <param name="maxDataSize"></param>
        /// <param name="add"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool TryMerge(int maxDataSize, MotLineInfo add, out MotLineInfo result)
        {
            // result stays null on every false return.
            result = null;

            // 非S123.
            if (this.Type != EType.S1 && this.Type != EType.S2 && this.Type != EType.S3)
            {
                return false;
            }

            // 不同Type
            if (this.Type != add.Type)
            {
                return false;
            }

            // 不连续
            if (!this.IsContinuous(add.Address))
            {
                return false;
            }

            #region 尺寸判断
            byte[] data1 = this.Data;
            byte[] data2 = add.Data;

            // maxDataSize caps the data bytes of the result, e.g. with a limit of 32, 16 + 16
            // merges and 16 + 17 does not.
            if (data1.Length + data2.Length > maxDataSize)
            {
                return false;
            }

            byte[] newData = new byte[data1.Length + data2.Length];

            Array.Copy(data1, 0, newData, 0, data1.Length);
            Array.Copy(data2, 0, newData, data1.Length, data2.Length);
            #endregion

            #region
            // The merged record keeps this record's type and start address and gets a new count,
            // checksum and Line.
            result = Build(this.Type, this.Address, newData);
            #endregion

            return true;
        }

        /// <summary>
        /// 執行合併analysisMotInfo.
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static List<MotLineInfo> DoMerge(List<MotLineInfo> lines, int maxDataSize)
        {
            List<MotLineInfo> merged = new List<MotLineInfo>();

            MotLineInfo last = null;
            // Walks the lines in order with one pending record in last: each continuous follower
            // is folded into it while TryMerge allows, and anything else pushes last to the output
            // and becomes the new pending record, so output order follows input order.
            foreach (MotLineInfo mli in lines)
            {
                if (!mli.CanDiscard)
                {
                    if (last == null)
                    {
                        last = mli;
                    }
                    else
                    {
                        // Only neighbours in the input can merge; a record that would continue an
                        // earlier, already flushed record is not joined to it.
                        if (last.IsContinuous(mli.Address))
                        {
                            MotLineInfo merge;
                            if (last.TryMerge(maxDataSize, mli, out merge))
                            {
                                last = merge;
                            }
                            else
                            {
                                merged.Add(last);
                                last = mli;
                            }
                        }
                        else
                        {
                            merged.Add(last);
                            last = mli;
                        }
                    }
                }
            }

            // Flushes the pending record; an input made only of S5 lines yields an empty list.
            if (last != null)
            {
                merged.Add(last);
            }

            return merged;
        }
        #endregion

        #region 枚舉類型
        public enum EType
        {
            Unknow,

            /// <summary>
            /// Header record, COMMAND
            /// </summary>
            S0,

            /// <summary>
            /// Data record, 2-byte address
            /// </summary>
            S1,

            /// <summary>
            /// Data record, 3-byte address
            /// </summary>
            S2,

            /// <summary>
            /// Data record, 4-byte address
            /// </summary>
            S3,

            /// <summary>
            /// Record Count record, 16-bit counter
            /// </summary>
            S5,

            /// <summary>
            /// End of Block record, 4-byte address
            /// </summary>
            S7,

            /// <summary>
            /// End of Block record, 3-byte address
            /// </summary>
            S8,

            /// <summary>
            /// End of Block record, 2-byte address.
            /// </summary>
            S9,


        }
        #endregion
    }
}
