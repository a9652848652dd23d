/*
 * Exercises assorted GarvaNor helpers. They cover a CSV round trip through DataTable, AES, ECB and
 * DES ciphers, MD5, hex and list formatting, reflection and JSON dumps, relative paths, serial and
 * network address parsing, and starting a process. CsvRow is the shared record type, and its
 * ColumnDesc attribute sets the CSV header text for Qty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarvaNor;
using Xunit;

namespace FormulaDownloader.Tests
{
    /// <summary>
    /// Record used by the CSV, description and JSON checks. Code is a string so a leading zero as
    /// in 0123 must survive. Pieces is nullable, so an unset value has to become DBNull in a
    /// DataTable.
    /// </summary>
    public class CsvRow
    {
        public string Code { get; set; }
        public string Name { get; set; }
        [ColumnDesc("Qty(g)")]
        public double Qty { get; set; }
        public int? Pieces { get; set; }
    }

    public class HelperTests
    {
        [Fact]
        public void CsvRoundTripKeepsQuotesCommasAndZeros()
        {
            var rows = new List<CsvRow>
            {
                new CsvRow { Code = "0123", Name = "5\" pipe, long", Qty = 1.5, Pieces = 4 },
                new CsvRow { Code = "A1", Name = "plain", Qty = 2, Pieces = 0 },
            };
            // A null Pieces must become DBNull.Value in the table, not 0, so that missing and zero
            // stay distinct.
            Assert.Equal(DBNull.Value, new[] { new CsvRow() }.FromList().Rows[0]["Pieces"]);
            string path = Path.GetTempFileName();
            CsvExporter.Export(rows.FromList(), path, "UTF-8");
            // The header uses the ColumnDesc text Qty(g) in place of the property name. Every
            // field, the last one included, is followed by a comma.
            Assert.Equal("Code,Name,Qty(g),Pieces,", File.ReadLines(path).First());
            // Importing as strings and then mapping to CsvRow checks two things. Quoting must keep
            // the embedded quote and comma inside one field, and 0123 must not be read as a
            // number.
            var back = CsvExporter.ImportAsString(path).ToObjectList<CsvRow>();
            Assert.Equal(2, back.Count);
            Assert.Equal("0123", back[0].Code);
            Assert.Equal("5\" pipe, long", back[0].Name);
            Assert.Equal(1.5, back[0].Qty);
            Assert.Equal(4, back[0].Pieces);
            Assert.Equal("plain", back[1].Name);

            // The map limits the export to the two listed properties and renames Name to Title in
            // the header.
            CsvExporter.Export(rows.FromList(), path, "UTF-8", new Dictionary<string, string> { { "Code", "Code" }, { "Name", "Title" } });
            var table = CsvExporter.ImportAsString(path);
            Assert.Equal(new[] { "Code", "Title" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("5\" pipe, long", table.Rows[0]["Title"]);
            File.Delete(path);
        }

        [Fact]
        public void CiphersRoundTripAndMd5IsKnown()
        {
            byte[] data = Encoding.UTF8.GetBytes("formula 42");
            var aes = AesHelper.Build("0123456789abcdef", "fedcba9876543210");
            // Encrypting must change the bytes. Decrypting must restore them exactly for AES with
            // key and IV, for AES in ECB mode and for DES.
            Assert.NotEqual(data, aes.EncryptData(data));
            Assert.Equal(data, aes.DecryptData(aes.EncryptData(data)));
            var ecb = AesECBHelper.Build("0123456789abcdef");
            Assert.Equal(data, ecb.DecryptData(ecb.EncryptData(data)));
            // Encrypting zero bytes in ECB still yields one padded 16-byte block. It is pinned
            // here as 32 hex digits.
            Assert.Equal("377222E061A924C591CD9C27EA163ED4", ByteHelper.ToString(ecb.EncryptData(new byte[0])));
            var des = DesHelper.Build("12345678", "87654321");
            Assert.Equal(data, des.DecryptData(des.EncryptData(data)));
            // CalcMD5 returns raw bytes, and ByteHelper.ToString renders them as uppercase hex for
            // the comparison.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", ByteHelper.ToString(MD5Helper.CalcMD5("abc")));
        }

        [Fact]
        public void SmallHelpers()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, ByteHelper.Parse("0AFF"));
            Assert.Equal("0AFF", ByteHelper.ToString(new byte[] { 0x0A, 0xFF }));

            // An empty string still takes its slot, so the result starts with the separator. The
            // default separator is a comma.
            Assert.Equal(",b", ListHelper.ToString(new[] { "", "b" }));
            // A null item is written as nothing, which puts two separators side by side.
            Assert.Equal("a;;c", ListHelper.ToString(new[] { "a", null, "c" }, ";"));
            Assert.Equal("1-2", ListHelper.ToString(new[] { 1, 2 }, i => i.ToString(), "-"));

            // ToDesc lists the properties in declaration order as Name=value joined by semicolons.
            // A null prints as empty, and Qty 2 prints without decimals.
            Assert.Equal("Code=C;Name=;Qty=2;Pieces=", ObjectHelper.ToDesc(new CsvRow { Code = "C", Qty = 2 }));

            string json = JsonHelper.ToJson(new CsvRow { Code = "C", Qty = 2 });
            Assert.Equal("C", JsonHelper.FromJson<CsvRow>(json).Code);
            Assert.Equal(2, JsonHelper.ToObject(json)["Qty"]);

            string baseDir = Path.Combine(Path.GetTempPath(), "a", "b");
            // A target under the base yields a path that starts with a dot and the separator. The
            // base itself yields just that prefix.
            Assert.Equal("." + Path.DirectorySeparatorChar + Path.Combine("c", "d.txt"), FileHelper.GetRelativePath(baseDir, Path.Combine(baseDir, "c", "d.txt")));
            Assert.Equal("." + Path.DirectorySeparatorChar, FileHelper.GetRelativePath(baseDir, baseDir));

            var com = ComSettings.Parse("COM3:19200,e,7,2");
            // Parsing accepts a one-letter parity code and prints full names: e becomes Even, and
            // stop bits 2 become Two.
            Assert.Equal("COM3:19200,Even,7,Two", com.ToString());
            // With no part after the colon, the baud rate falls back to 9600. A non-numeric baud
            // is rejected with FormatException.
            Assert.Equal(9600, ComSettings.Parse("COM1").Baudrate);
            Assert.Throws<FormatException>(() => ComSettings.Parse("COM1:fast"));
            Assert.Equal("host:8080", NetSettings.Parse("host:8080").ToString());
            // An unreadable port falls back to 80, but a blank address throws ArgumentException.
            Assert.Equal(80, NetSettings.Parse("host:x").Port);
            Assert.Throws<ArgumentException>(() => NetSettings.Parse(" "));
            // The I/O type is guessed from the text. A COM name in any case means Com, and an IP
            // address means Net.
            Assert.Equal(EIOType.Com, IoBase.TryParseIOType("com4"));
            Assert.Equal(EIOType.Net, IoBase.TryParseIOType("127.0.0.1"));

            // The shell exits with code 3, so the Process returned by StartUp must report the
            // child's exit code. This needs /bin/sh on the machine.
            var proc = ProcHelper.StartUp("/bin/sh", "-c \"exit 3\"", System.Diagnostics.ProcessWindowStyle.Hidden);
            Assert.True(proc.WaitForExit(10000));
            Assert.Equal(3, proc.ExitCode);
        }
    }
}
