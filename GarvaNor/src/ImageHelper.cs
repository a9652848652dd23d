/*
 * Loads images and converts them to gray, black-and-white or 1-bit form with GDI+. ToGray and
 * ToBlackWhite draw an image onto itself through a color matrix, so they change the image passed
 * in. To1bppImage instead builds a new Format1bppIndexed bitmap: it tests each pixel against a
 * brightness threshold and packs the bits itself.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace GarvaNor
{
    public class ImageHelper
    {
        public static Bitmap ReadImageFile(string path)
        {
            Bitmap sourceImage = null;
            using (Stream fs = File.OpenRead(path))
            {
                int fileLength = (int)fs.Length;
                Byte[] image = new Byte[fileLength];
                fs.Read(image, 0, fileLength);
                using (MemoryStream ms = new MemoryStream(image))
                {
                    // GDI+ needs an image's source stream to stay open for the image's lifetime.
                    // Reading the whole file into memory and copying the decoded image into a new
                    // Bitmap lets both streams close and leaves the file unlocked.
                    using (Image decoded = Image.FromStream(ms))
                    {
                        sourceImage = new Bitmap(decoded);
                    }
                }
            }
            return sourceImage;
        }

        /// <summary>
        /// 灰化
        /// </summary>
        /// <param name="sourceImage"></param>
        public static void ToGray(Image sourceImage)
        {
            ToGray(sourceImage, 0.6f);
        }

        /// <summary>
        /// 灰化
        /// </summary>
        /// <param name="sourceImage"></param>
        public static void ToGray(Image sourceImage, float threshold)
        {
            // Graphics.FromImage throws for an indexed pixel format, so ToGray and ToBlackWhite
            // need a non-indexed image.
            using (Graphics g = Graphics.FromImage(sourceImage))
            {
                // Each row is an input channel and each column an output channel, so R, G and B
                // all become 0.299R + 0.587G + 0.114B. Pure red (255,0,0) becomes 76 in every
                // channel.
                ColorMatrix clrMt = new ColorMatrix(new float[][] { new float[] { 0.299f, 0.299f,
					0.299f, 0 ,0} , new float[] { 0.587f , 0.587f , 0.587f , 0, 0} , new float[] {
					0.114f , 0.114f , 0.114f , 0, 0} , new float[] { 0 , 0 , 0 , 1, 0} , new float[]
					{ 0 , 0 , 0 , 0, 1}});
                ImageAttributes imgAttr = new ImageAttributes();
                imgAttr.SetColorMatrix(clrMt);
                // No threshold here: it would turn each gray into black or white.
                Rectangle rect = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                g.DrawImage(sourceImage, rect, 0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel, imgAttr);
                imgAttr.Dispose();
            }
        }

        /// <summary>
        /// 黑白
        /// </summary>
        /// <param name="sourceImage"></param>
        public static void ToBlackWhite(Image sourceImage)
        {
            ToBlackWhite(sourceImage, 0.6f);
        }

        /// <summary>
        /// 黑白
        /// </summary>
        /// <param name="sourceImage"></param>
        public static void ToBlackWhite(Image sourceImage, float threshold)
        {
            using (Graphics g = Graphics.FromImage(sourceImage))
            {
                // All three outputs become 1.5*(R+G+B) - 1 on a 0 to 1 scale, with the last row
                // adding the -1. A mid gray of 128 gives about 1.26, clamped to 1, and a dark gray
                // of 64 gives about 0.13.
                ColorMatrix clrMt = new ColorMatrix(new float[][] { new float[] { 1.5f, 1.5f,
					1.5f, 0 ,0} , new float[] { 1.5f , 1.5f , 1.5f , 0, 0} , new float[] {
					1.5f , 1.5f , 1.5f , 0, 0} , new float[] { 0 , 0 , 0 , 1, 0} , new float[]
					{ -1 , -1 , -1 , 0, 1}});
                ImageAttributes imgAttr = new ImageAttributes();
                imgAttr.SetColorMatrix(clrMt);
                // Each channel above the threshold is set full on and the rest off. Because the
                // three channels come out equal, each pixel becomes pure black or white; with 0.6,
                // a gray turns white once its channels are above about 91 of 255.
                imgAttr.SetThreshold(threshold);
                Rectangle rect = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                g.DrawImage(sourceImage, rect, 0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel, imgAttr);
                imgAttr.Dispose();
            }
        }

        /// <summary>
        /// 轉成1Bit圖(Mono)
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <returns></returns>
        public static Bitmap To1bppImage(System.Drawing.Image sourceImage)
        {
            Bitmap sourceBmp = new Bitmap(sourceImage, sourceImage.Width, sourceImage.Height);
            Graphics g = Graphics.FromImage(sourceBmp);

            g.DrawImage(sourceImage,
                    new Rectangle(0, 0, sourceBmp.Width, sourceBmp.Height),
                    0,
                    0,
                    sourceImage.Width,
                    sourceImage.Height,
                    GraphicsUnit.Pixel);
            g.Dispose();

            //取得門檻值
            // Pixels are compared by brightness; a transparent pixel counts as white.
            float threshold = Color.FromArgb(128, 128, 128).GetBrightness();
            // Bytes per row are one bit per pixel rounded up to whole bytes, then up to a multiple
            // of 4, the row alignment GDI+ uses for bitmap data. A width of 100 needs 13 bytes,
            // padded to 16.
            int rowTailWidth = sourceBmp.Width % 8 == 0 ? sourceBmp.Width / 8 : sourceBmp.Width / 8 + 1;
            rowTailWidth = rowTailWidth % 4 == 0 ? rowTailWidth : (rowTailWidth / 4 + 1) * 4;
            int arraySize = sourceBmp.Height * rowTailWidth;
            byte[] data = new byte[arraySize];
            //依每個畫素比較顏色，轉換成Bit
            for (int i = 0; i < sourceBmp.Height; i++)
            {
                arraySize = i * rowTailWidth;
                int m = 0;
                int pix = 0;
                for (int j = 0; j < sourceBmp.Width; j++)
                {
                    Color color = sourceBmp.GetPixel(j, i);
                    // Bits shift in from the right, so the leftmost pixel of each group of 8 ends
                    // up in the high bit. In the default palette of a new 1-bit bitmap, 1 is white
                    // and 0 is black.
                    if (color.A < 128 || color.GetBrightness() > threshold) pix = pix * 2 + 1;
                    else pix = pix * 2;
                    m = m + 1;
                    if (m == 8)
                    {
                        data[arraySize++] = (byte)pix;
                        pix = 0;
                        m = 0;
                    }
                }
                // When the width isn't a multiple of 8, the row's last byte is partial, and its
                // unused low bits are filled with 0 so the pixels stay left-aligned: with 3 pixels
                // left, 0b101 becomes 0b10100000.
                if (m > 0)
                {
                    for (int j = m; j < 8; j++)
                    {
                        pix = pix * 2;
                    }
                    data[arraySize++] = (byte)pix;
                }
            }
            sourceBmp.Dispose();
            //轉換完成，回傳1Bit資料
            Bitmap retVal = new System.Drawing.Bitmap(sourceImage.Width, sourceImage.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            System.Drawing.Imaging.BitmapData bmpData =
                retVal.LockBits(new System.Drawing.Rectangle(0, 0, retVal.Width, retVal.Height),
                ImageLockMode.ReadWrite, retVal.PixelFormat);
            // Copies the packed rows straight into the locked bits, which takes the bitmap's
            // stride to equal rowTailWidth.
            System.Runtime.InteropServices.Marshal.Copy(data, 0, bmpData.Scan0, data.Length);
            retVal.UnlockBits(bmpData);
            return retVal;
        }
    }
}
