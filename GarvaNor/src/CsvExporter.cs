/*
 * Writes a DataTable as comma-separated text and reads such text back. The Export overloads narrow
 * from a file path to a Stream to a StreamWriter, and the last one does the writing; the file
 * overloads always write a header. Import hands the file to the OLE DB text driver. ImportAsString
 * parses the file itself: TryReadLine gathers one logical line and keeps line breaks that fall
 * inside quotes, SplitToFields cuts that line at unquoted commas with TryFindKeywordLength, and
 * TrimField removes the quoting that Export added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace GarvaNor
{
    public static class CsvExporter
    {
        public const char Quotation = '\"';

        public const char Delimiter = ',';

        public static void Export(System.Data.DataTable dt, string filePathName, string encoding)
        {
            Export(dt, filePathName, encoding, null);
        }


        /// <summary>
        /// 匯出DataTable為csv檔
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="filePathName"></param>
        /// <param name="colMap"></param>
        public static void Export(System.Data.DataTable dt, string filePathName, string encoding, Dictionary<string, string> colMap)
        {
            // FileMode.Create empties an existing file before Encoding.GetEncoding runs, so an
            // encoding name it does not know throws and leaves an empty file behind.
            using (var fs = new System.IO.FileStream(filePathName, FileMode.Create, FileAccess.Write))
            {
                Export(dt, fs, Encoding.GetEncoding(encoding), true, colMap);
            }
        }
       
        public static void Export(System.Data.DataTable dt, System.IO.Stream stream, System.Text.Encoding encoding, bool withHeader)
        {
            Export(dt, stream, encoding, withHeader, null);
        }

        public static void Export(System.Data.DataTable dt, System.IO.Stream stream, System.Text.Encoding encoding, bool withHeader, Dictionary<string, string> colMap)
        {
            // With a null encoding, StreamWriter uses its default UTF-8 without a byte-order mark.
            // Disposing the writer also closes the caller's stream, so that stream can't be used
            // after this call.
            using (var sw = encoding == null ? new StreamWriter(stream) : new StreamWriter(stream, encoding))
            {
                Export(dt, sw, encoding, withHeader, colMap);
            }
        }

        /// <summary>
        /// Each written header cell and each written field is followed by a comma, so every line
        /// ends in one; SplitToFields drops that last empty piece on import. With a colMap, only
        /// columns named among its keys are written, in the table's column order, under the mapped
        /// header text.
        /// </summary>
        public static void Export(System.Data.DataTable dt, StreamWriter sw, System.Text.Encoding encoding, bool withHeader, Dictionary<string, string> colMap)
        {
            var line = new StringBuilder();
            //匯出column name行
            if (withHeader)
            {
                line.Clear();
                for (int i = 0; i < dt.Columns.Count ; i++)
                {
                    if (colMap == null || colMap.ContainsKey(dt.Columns[i].ColumnName))
                    {
                        // Header names are written as they stand, neither quoted nor escaped.
                        line.Append((colMap?[dt.Columns[i].ColumnName] ?? dt.Columns[i].ColumnName) + ",");
                    }
                }
                sw.WriteLine(line.ToString());                
            }
            
            // Matches text that is all digits and starts with 0, such as "0" or "0123"; "" and
            // "0.5" don't match.
            Regex regex = new Regex("^0[0-9]{0,}$");

            //匯出資料
            foreach (System.Data.DataRow row in dt.Rows)
            {
                line.Clear();
                object[] items = row.ItemArray;
                for (int i = 0; i < items.Length; i++)
                {
                    if (colMap == null || colMap.ContainsKey(dt.Columns[i].ColumnName))
                    {
                        // An empty cell holds DBNull, whose ToString gives "".
                        string item = items[i] == null ? "" : items[i].ToString();
                        if (dt.Columns[i].DataType == typeof(string))
                        {
                            // Embedded quotes are doubled, so a"b is written as "a""b"; TrimField
                            // reverses this on import.
                            item = item.Replace("\"", "\"\"");
                            if (regex.IsMatch(item))
                            {
                                // For 0123 the field written is "'0123 ", with the apostrophe and
                                // trailing space inside the quotes.
                                line.Append(string.Format("{0}'{1} {2}{3}", Quotation, item, Quotation, Delimiter));
                            }
                            else
                            {
                                // Every other string is quoted, even an empty one, which is
                                // written as "".
                                line.Append(string.Format("{0}{1}{2}{3}", Quotation, item, Quotation, Delimiter));
                            }
                        }
                        else if (item.Contains(Delimiter))
                        {
                            // A number or date whose culture text holds a comma is quoted, so it
                            // stays one field.
                            line.Append(string.Format("{0}{1}{0}{2}", Quotation, item, Delimiter));
                        }
                        else
                        {
                            // Other types are written bare, as their current-culture ToString
                            // text.
                            line.Append(string.Format("{0}{1}", item, Delimiter));
                        }
                    }
                }
                sw.WriteLine(line.ToString());
            }
        }

        private static bool IsX86
        {
            // IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one.
            get { return System.IntPtr.Size == 4; }
        }

        /// <summary>
        /// 匯入csv為DataTable
        /// </summary>
        /// <param name="filePathName"></param>
        public static System.Data.DataTable Import(string filePathName)
        {
            //取路徑及檔名
            string path = Path.GetDirectoryName(filePathName);         //取直路徑
            string fileName = Path.GetFileName(filePathName);   //取檔名

            //取得Connection string
            string connStr = null;
            // The Jet 4.0 provider loads only into 32-bit processes, so a 64-bit process uses the
            // ACE 12.0 provider; whichever one is chosen must be installed on the machine.
            if (IsX86)
            {
                // For the text driver, Data Source is the folder and each file in it is a table,
                // which is why the path and the file name are split.
                connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + path + "\";Extended Properties=Text;";
            }
            else
            {
                connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"" + path + "\";Extended Properties=Text;";
            }

            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                //組成sql字串
                string sql = @"SELECT * FROM [" + fileName.Replace("]", "]]") + "]";

                DataTable dt = new DataTable();
                // Fill opens the closed connection itself and closes it again when it is done.
                OleDbDataAdapter da = new OleDbDataAdapter(sql, conn);
                //匯入csv至DataTable中
                da.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 匯入csv為DataTable，欄位上限為256
        /// </summary>
        /// <param name="filePathName"></param>
        public static System.Data.DataTable ImportAsString(string filePathName)
        {
            DataTable retVal = new DataTable();

            using (StreamReader sin = new StreamReader(filePathName))
            {
                string line = TryReadLine(sin);
                // An empty file gives a table with no columns and no rows.
                if (line == null)
                {
                    return retVal;
                }
                List<string> headerFields = SplitToFields(line);
                foreach (string c in headerFields)
                {
                    // The header row fixes the columns, and a repeated header name makes
                    // Columns.Add throw.
                    retVal.Columns.Add(c);
                }
                while ((line = TryReadLine(sin)) != null)
                {
                    List<string> fields = SplitToFields(line);
                    // Short rows are padded with empty strings. A row with more fields than the
                    // header makes the ItemArray assignment throw.
                    while (fields.Count < headerFields.Count)
                    {
                        fields.Add("");
                    }
                    DataRow row = retVal.NewRow();
                    // All columns are string columns, so values stay as text, including restored
                    // leading zeros.
                    row.ItemArray = fields.ToArray();
                    retVal.Rows.Add(row);
                }
            }
            return retVal;
        }

        private static bool IsLineEnd(char ch)
        {
            return new char[] { '\r', '\n' }.Contains(ch);
        }

        private static string TryReadLine(StreamReader sin)
        {
            bool isInQuote = false;
            StringBuilder sb = new StringBuilder();
            while (!sin.EndOfStream)
            {
                char c = (char)sin.Read();
                // Each quote flips isInQuote, so a doubled quote inside a field flips it twice and
                // leaves it set. Line breaks read while it is set become part of the line, which
                // lets one quoted field span several lines.
                if (c == '\"')
                {
                    isInQuote = !isInQuote;
                }

                // Quote characters are appended in both branches, so they are still in the line;
                // TrimField takes them off later.
                if (isInQuote)
                {
                    sb.Append(c);
                }
                else
                {
                    if (IsLineEnd(c))
                    {
                        // Takes the rest of a CR LF pair and any blank lines after it, so the next
                        // call starts at text.
                        SkipLineEnds(sin);
                        break;
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }
            // If no characters were gathered the result is null, which ImportAsString treats as
            // the end of input.
            if (sb.Length > 0)
            {
                return sb.ToString();
            }
            return null;
        }

        private static void SkipLineEnds(StreamReader sin)
        {
            while (!sin.EndOfStream)
            {
                if (!IsLineEnd((char)sin.Peek()))
                {
                    break;
                }
                sin.Read();
            }
        }

        private static readonly Regex LeadingZeroMark = new Regex("^'0[0-9]* $");

        private static List<string> SplitToFields(string line)
        {
            int keywordLen = 0;
            int startPos = 0;
            List<string> retVal = new List<string>();
            // TryFindKeywordLength returns -1 once startPos is past the end, so a trailing comma
            // adds no empty field: "a,b," gives "a" and "b", while "a,,b" gives "a", "" and "b".
            while ((keywordLen = TryFindKeywordLength(line, startPos)) >= 0)
            {
                string keyword = keywordLen > 0 ? line.Substring(startPos, keywordLen) : "";
                keyword = TrimField(keyword);
                // Export writes a string such as 0123 as "'0123 " so that spreadsheets keep its
                // zeros; the mark is taken off again here.
                if (LeadingZeroMark.IsMatch(keyword))
                {
                    // For "'0123 ", length 6, this keeps the 4 characters from index 1 and gives
                    // "0123".
                    keyword = keyword.Substring(1, keyword.Length - 2);
                }
                retVal.Add(keyword);
                // The +1 steps over the comma that ended the field.
                startPos += (keywordLen + 1);
            }
            return retVal;
        }

        /// <summary>
        /// Counts characters from offset up to the first comma outside quotes, or up to the end of
        /// input; the comma itself isn't counted. The result is -1 only when offset is at or past
        /// the end.
        /// </summary>
        public static int TryFindKeywordLength(string input, int offset)
        {
            int len = 0;
            bool isInQuote = false;

            if(offset >= input.Length)
            {
                return -1;
            }

            while (offset + len < input.Length)
            {
                char ch = input[offset + len];
                if (ch == '\"')
                {
                    isInQuote = !isInQuote;
                }
                else if (ch == ',' && !isInQuote)
                {
                    break;
                }
                len++;
            }
            return len;
        }

        public static string TrimField(string field)
        {
            if (string.IsNullOrEmpty(field))
            {
                return field;
            }

            // The Length > 1 check leaves a lone quote character as it is.
            if (field.Length > 1 && field[0] == Quotation && field[field.Length - 1] == Quotation)
            {
                field = field.Substring(1, field.Length - 2);
            }
            // This also runs on unquoted fields, so any doubled quote becomes one: "a""b" turns
            // into a"b.
            field = field.Replace(string.Format("{0}{1}", Quotation, Quotation), string.Format("{0}", Quotation));
            return field;
        }
    }
}
