/*
 * Writes DataTables into Excel workbooks through OLE DB as SQL statements, and reads a worksheet
 * back into a DataTable. The connection string depends on the file extension and on whether the
 * process is 32-bit: .xls uses the Jet 4.0 provider in a 32-bit process and ACE 12.0 otherwise,
 * and .xlsx always uses ACE 12.0. Every Export overload ends in Export(dt, conn, sheetName,
 * colMap), which needs an open connection and drops, creates and fills one sheet. The path
 * overloads open and dispose that connection themselves.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace GarvaNor
{
    public static class ExcelExporter
    {
        /// <summary>  
        /// 类型转数据库类型  
        /// </summary>  
        /// <param name="type"></param>  
        /// <returns></returns>  
        static OleDbType ToDbType(Type type)
        {
            // The result is written by name into the CREATE TABLE text, e.g. int gives "[Qty]
            // Integer"; any type not listed here, such as DateTime or bool, gets VarChar.
            if (type == typeof(string))
                return OleDbType.VarChar;
            else if (type == typeof(float))
                return OleDbType.Double;
            else if (type == typeof(double))
                return OleDbType.Double;
            else if (type == typeof(decimal))
                return OleDbType.Numeric;
            else if (type == typeof(int))
                return OleDbType.Integer;
            else if (type == typeof(uint))
                return OleDbType.Double;
            else if (type == typeof(long))
                return OleDbType.Double;
            else if (type == typeof(short))
                return OleDbType.Integer;
            return OleDbType.VarChar;
        }
        /// <summary>  
        /// 是不是数字类型  
        /// </summary>  
        /// <param name="type"></param>  
        /// <returns></returns>  
        static bool IsNumber(Type type)
        {
            // Decides which cells Export writes unquoted; it covers the same numeric types that
            // ToDbType maps away from VarChar.
            if (type == typeof(float)
                || type == typeof(double)
                || type == typeof(decimal)
                || type == typeof(int)
                || type == typeof(uint)
                || type == typeof(long)
                || type == typeof(short)
                )
                return true;
            return false;
        }

        public static string BuildConnectionString(string filePathName)
        {
            // The extension is lower-cased, so .XLSX matches; a path with no extension or any
            // other one throws.
            string postfix = Path.GetExtension(filePathName).ToLower();
            string connStr = null;
            switch (postfix)
            {
                case ".xls":
                    // HDR=Yes makes the first sheet row hold the column names.
                    if(IsX86)
                        connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + filePathName + "';Extended Properties='Excel 8.0;HDR=Yes;IMEX=0;'";
                    else
                        connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source='" + filePathName + "';Extended Properties='Excel 8.0;HDR=Yes;IMEX=0;'";
                    break;
                case ".xlsx":
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source='" + filePathName + "';Extended Properties='Excel 12.0;HDR=Yes;IMEX=0;'";
                    break;
                default:
                    throw new Exception("Unknow file format");
            }
            return connStr;
        }

        public static void Export(DataSet ds, string filePathName)
        {
            // Deleting first means the workbook holds only the tables of ds. Each goes on a sheet
            // named by its TableName, written over one shared connection in the order of
            // ds.Tables.
            if (File.Exists(filePathName))
                File.Delete(filePathName);

            string connStr = BuildConnectionString(filePathName);
            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                conn.Open();

                foreach (DataTable dt in ds.Tables)
                {
                    Export(dt, conn, dt.TableName, null);
                }
            }
        }

        public static void Export(DataTable dt, string filePathName)
        {
            // TableName is "" when unset, which would give "CREATE TABLE []".
            Export(dt, filePathName, string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName);
        }
        public static void Export(DataTable dt, string filePathName, string sheetName)
        {
            Export(dt, filePathName, sheetName, null);
        }
        /// <summary>
        /// Unlike the DataSet overload, this keeps an existing file, so other sheets survive and
        /// only a sheet named sheetName is replaced.
        /// </summary>
        public static void Export(DataTable dt, string filePathName, string sheetName, Dictionary<string, string> colMap)
        {
            string connStr = BuildConnectionString(filePathName);

            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                conn.Open();

                Export(dt, conn, sheetName, colMap);
            }
        }
        public static void Export(DataTable dt, OleDbConnection conn)
        {
            Export(dt, conn, string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName, null);
        }
        public static void Export(DataTable dt, OleDbConnection conn, string sheetName, Dictionary<string, string> colMap)
        {

            StringBuilder strBuilder = new StringBuilder();
            //先删除  
            OleDbCommand command;
            try
            {
                // Dropping first lets a re-export replace a sheet of the same name; the catch
                // swallows every error, not just a missing sheet.
                command = new OleDbCommand(string.Format("DROP TABLE [{0}]", sheetName), conn);
                command.ExecuteNonQuery();
            }
            catch
            {
                // 可能不存在
            }
            //创建EXCEL列  
            strBuilder.Append("CREATE TABLE [" + sheetName + "]");
            strBuilder.Append("(");
            int addedColumns = 0;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // With a colMap, only its keys are exported and its values become the header
                // names; without one, every column keeps its own name. E.g. columns Id (int) and
                // Name (string) with colMap {Name: Customer} give CREATE TABLE [Sheet1]([Customer]
                // VarChar).
                if (colMap != null && !colMap.ContainsKey(dt.Columns[i].ColumnName))
                    continue;

                // The count goes up for each kept column, so a comma goes before every one but the
                // first.
                if (addedColumns++ > 0)
                    strBuilder.Append(", ");
                strBuilder.Append(string.Format("[{0}] {1}", colMap?[dt.Columns[i].ColumnName] ?? dt.Columns[i].ColumnName, ToDbType(dt.Columns[i].DataType)));
            }
            strBuilder.Append(")");
            command = new OleDbCommand(strBuilder.ToString(), conn);
            command.ExecuteNonQuery();

            for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
            {
                strBuilder.Clear();
                StringBuilder colValuesBuilder = new StringBuilder();
                for (int colIndex = 0; colIndex < dt.Columns.Count; colIndex++)
                {
                    // The same filter as CREATE TABLE keeps the values in step with the declared
                    // columns, since the INSERT gives no column list.
                    if (colMap != null && !colMap.ContainsKey(dt.Columns[colIndex].ColumnName))
                        continue;
                    if (colValuesBuilder.Length > 0)
                    {
                        colValuesBuilder.Append(", ");
                    }
                    if (IsNumber(dt.Columns[colIndex].DataType))
                    {
                        // Numbers are written unquoted in the invariant culture, so a decimal
                        // comma cannot split the value.
                        if (dt.Rows[rowIndex][colIndex] is System.DBNull)
                            colValuesBuilder.Append("NULL");
                        else
                            colValuesBuilder.Append(Convert.ToString(dt.Rows[rowIndex][colIndex], System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Quotes are doubled, e.g. O'Neil becomes 'O''Neil'; a DBNull in a text
                        // column is written as '' because its ToString is empty.
                        colValuesBuilder.Append("'" + dt.Rows[rowIndex][colIndex].ToString().Replace("'", "''") + "'");
                    }
                }
                // One INSERT per row, reusing the command from CREATE TABLE with a new
                // CommandText.
                command.CommandText = string.Format("INSERT INTO [{0}] values ({1});", sheetName, colValuesBuilder);
                command.ExecuteNonQuery();
            }
        }

        private static bool IsX86
        {
            get
            {
                // A 4-byte pointer means a 32-bit process, which decides whether .xls can use Jet.
                return IntPtr.Size == 4;
            }
        }

        /// <summary>
        /// Reads sheetName with the same provider choice as BuildConnectionString, but with IMEX=1
        /// and MAXSCANROWS=0 in place of IMEX=0; the header row gives the column names.
        /// </summary>
        public static DataTable Import(string filePathName, string sheetName)
        {
            string postfix = Path.GetExtension(filePathName).ToLower();
            string connStr = null;
            switch (postfix)
            {
                case ".xls":
                    if(IsX86)
                        connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + filePathName + "';Extended Properties='Excel 8.0;HDR=Yes;IMEX=1;MAXSCANROWS=0'";
                    else
                        connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source='" + filePathName + "';Extended Properties='Excel 8.0;HDR=Yes;IMEX=1;MAXSCANROWS=0'";
                    break;
                case ".xlsx":
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source='" + filePathName + "';Extended Properties='Excel 12.0;HDR=Yes;IMEX=1;MAXSCANROWS=0'";
                    break;
                default:
                    throw new Exception("Unknow file format");
            }

            using (OleDbConnection conn = new OleDbConnection(connStr))
            {
                // The $ suffix addresses a whole worksheet by name.
                string sql = "SELECT * FROM [" + sheetName + "$]";

                DataTable tbl = new DataTable();
                OleDbDataAdapter adapter = new OleDbDataAdapter(sql, conn);
                // Fill opens the closed connection itself and closes it again when done.
                adapter.Fill(tbl);
                return tbl;
            }
        }
    }
}
