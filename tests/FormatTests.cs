/*
 * Checks three GarvaNor utilities against fixed inputs. MotLineInfo parses S-record lines,
 * rebuilds them byte for byte and merges neighbours into longer records. ImageHelper reduces
 * bitmaps to 1-bit, gray and black-and-white forms. LogHelper writes an entry both to an in-memory
 * buffer and to a file named after the day in its folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GarvaNor;
using Xunit;

namespace FormulaDownloader.Tests
{
    public class FormatTests
    {
        [Fact]
        public void SRecordsParseBuildAndMerge()
        {
            const string line = "S1137AF00A0A0D0000000000000000000000000061";
            MotLineInfo info = MotLineInfo.Parse(line);
            Assert.Equal(MotLineInfo.EType.S1, info.Type);
            Assert.Equal(0x7AF0u, info.Address);
            Assert.Equal(16, info.DataLength);
            Assert.Equal(0x61, info.Checksum);
            // CalcChecksum recomputes from the parsed fields, so matching the stored checksum
            // shows the line was read without loss. Build must then reproduce the exact input text
            // from type, address and data.
            Assert.Equal(info.Checksum, info.CalcChecksum());
            Assert.Equal(line, MotLineInfo.Build(MotLineInfo.EType.S1, 0x7AF0, info.Data).Line);

            // The S5 line in the middle is not a data record. Merging drops it, so the records at
            // 0x1000 and 0x1004 can still join.
            var lines = new List<MotLineInfo>
            {
                MotLineInfo.Build(MotLineInfo.EType.S1, 0x1000, new byte[] { 1, 2, 3, 4 }),
                MotLineInfo.Parse("S5030001FB"),
                MotLineInfo.Build(MotLineInfo.EType.S1, 0x1004, new byte[] { 5, 6, 7, 8 }),
                MotLineInfo.Build(MotLineInfo.EType.S1, 0x2000, new byte[] { 9 }),
            };
            // With a 16-byte limit, the two adjacent 4-byte records become one 8-byte record.
            // 0x2000 does not follow 0x1008, so it stays separate, which gives two records.
            var merged = MotLineInfo.DoMerge(lines, 16);
            Assert.Equal(2, merged.Count);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, merged[0].Data);
            Assert.Equal(merged[0].Checksum, merged[0].CalcChecksum());
            // A 4-byte limit blocks the join because 4 + 4 exceeds it, so all three data records
            // stay apart.
            Assert.Equal(3, MotLineInfo.DoMerge(lines, 4).Count);
        }

        [Fact]
        public void ImagesTurnBlackAndWhite()
        {
            var image = new Bitmap(16, 1);
            for (int x = 0; x < 16; x++)
                image.SetPixel(x, 0, x < 8 ? Color.FromArgb(220, 220, 220) : Color.FromArgb(30, 30, 30));
            // A bright pixel with a low red channel must still come out white in the 1-bit image.
            image.SetPixel(1, 0, Color.FromArgb(100, 255, 255));

            Bitmap mono = ImageHelper.To1bppImage(image);
            Assert.Equal(System.Drawing.Imaging.PixelFormat.Format1bppIndexed, mono.PixelFormat);
            Assert.Equal(Color.White.ToArgb(), mono.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), mono.GetPixel(1, 0).ToArgb());

            var gray = new Bitmap(1, 1);
            gray.SetPixel(0, 0, Color.FromArgb(140, 140, 140));
            ImageHelper.ToGray(gray);
            Assert.InRange(gray.GetPixel(0, 0).R, 120, 160);
            Assert.Equal(Color.Black.ToArgb(), mono.GetPixel(15, 0).ToArgb());

            ImageHelper.ToBlackWhite(image);
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(0, 0).ToArgb());
            // ToBlackWhite changes the bitmap in place. The dark half is checked by brightness
            // instead of by exact black.
            Assert.True(image.GetPixel(15, 0).GetBrightness() < 0.05);
        }

        [Fact]
        public void LogGoesToBufferAndFileAndOldFilesAreCleared()
        {
            // A fresh GUID-named folder keeps the daily log files apart from other runs. The
            // logger has to create the folder on its first write.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var log = new LogHelper { LogFilePath = dir };
            log.N("tag", "hello");
            Assert.Contains("Info]\t(tag)\thello", log.LogInfo);
            string today = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("hello", File.ReadAllText(today));

            // A file dated 40 days back is made by hand. It checks that ClearLogFiles deletes aged
            // files and leaves today's file untouched.
            string old = Path.Combine(dir, DateTime.Now.AddDays(-40).ToString("yyyyMMdd") + ".log");
            File.WriteAllText(old, "old");
            log.ClearLogFiles();
            Assert.False(File.Exists(old));
            Assert.Contains("hello", File.ReadAllText(today));
            log.ClearBuffer();
            Assert.Equal("", log.LogInfo);
            Directory.Delete(dir, true);
        }
    }
}
