/*
 * Loads images from files, byte arrays or bitmaps with System.Drawing and resizes them, either to
 * fit a maximum side or to exact dimensions. The results are returned as encoded byte arrays or
 * written to disk. The file and byte-array overloads build a Bitmap and pass it to the Bitmap
 * overloads, which hand their result to BmpToBytes_MemStream for encoding. Bitmaps passed to those
 * overloads or to BmpToBytes_MemStream are disposed there.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace AlviVik.Magicka
{
    public class GraphicsUtils
    {
        public static float GetWidthOverHeightRatio(byte[] imageBytes)
        {
            Bitmap bmp = CreateBitmapFromByteArray(imageBytes);
            // Example: a 1600 x 900 image gives 1600 / 900, about 1.78.
            return (float)bmp.Width / (float)bmp.Height;
        }

        public static byte[] GetBytesForImageClamped(string fileName, int clampMaxDimension, ImageFormat imageFormatForScaling)
        {
            Bitmap image = new Bitmap(fileName);
            return GetBytesForImageClamped(image, clampMaxDimension, imageFormatForScaling);
		}

        public static byte[] GetBytesForImageClamped(byte[] imageBytes, int clampMaxDimension, ImageFormat imageFormatForScaling)
        {
            Bitmap image = CreateBitmapFromByteArray(imageBytes);
            return GetBytesForImageClamped(image, clampMaxDimension, imageFormatForScaling);
        }

        private static Bitmap CreateBitmapFromByteArray(byte[] imageBytes)
        {
            // Null input yields null rather than an exception.
            if (imageBytes == null)
            {
                return null;
            }

            // The bytes go into a stream that is closed below, so the decoded bitmap is first
            // copied into a new Bitmap; a GDI+ bitmap built from a stream needs that stream open
            // for its whole life.
            MemoryStream memStream = new MemoryStream();
            memStream.Write(imageBytes, 0, imageBytes.Length);
            memStream.Position = 0;
            Bitmap LargeImage;
            using (Bitmap streamImage = new Bitmap(memStream))
            {
                LargeImage = new Bitmap(streamImage);
            }
            memStream.Close();
            return LargeImage;
        }


        public static byte[] GetBytesForImageClamped(Bitmap LargeImage, int clampMaxDimension, ImageFormat imageFormatForScaling)
        {
            // The limit is inclusive: a 400 x 300 image with clamp 400 is encoded unchanged. Both
            // branches encode as PNG.
            if (LargeImage.Width <= clampMaxDimension
                && LargeImage.Height <= clampMaxDimension)
            {
                return BmpToBytes_MemStream(LargeImage, ImageFormat.Png);
            }

            int desiredWidth;
            int desiredHeight;
            CalculateResizedDimensionsMaintainingRatio(clampMaxDimension, LargeImage.Width, LargeImage.Height, out desiredWidth, out desiredHeight);
            Bitmap resizedBitmap = new Bitmap(LargeImage, desiredWidth, desiredHeight);
            // The source is disposed here and the resized copy inside BmpToBytes_MemStream; in the
            // first branch BmpToBytes_MemStream disposes the source itself.
            LargeImage.Dispose();
            return BmpToBytes_MemStream(resizedBitmap, ImageFormat.Png); // image isn't really much a concern here, since we've auto-clamped it to a reasonable size
		}

        public static void SaveClampedImage(String filename, int clampedSize, ImageFormat imageFormat, String saveFilename)
        {
            byte[] resizedImageByteArray = GetBytesForImageClamped(filename, clampedSize, imageFormat);

            // if doesn't exist, create the directory
            FileInfo fi = new FileInfo(saveFilename);
            if (!Directory.Exists(fi.DirectoryName))
            {
                Directory.CreateDirectory(fi.DirectoryName);
            }

            // FileMode.Create overwrites any existing file at saveFilename.
            using (FileStream saveStream = new FileStream(saveFilename, System.IO.FileMode.Create))
            {
                saveStream.Write(resizedImageByteArray, 0, resizedImageByteArray.Length);
                saveStream.Close();
            }
        }

        private static void CalculateResizedDimensionsMaintainingRatio(int clampMaxDimension, int inWidth, int inHeight, out int newWidth, out int newHeight)
        {
            float currentSizeRatio;
            // The longer side becomes clampMaxDimension and the other side is scaled by the same
            // ratio, then truncated. Example: 1600 x 900 with clamp 400 gives a ratio of 0.5625,
            // so 400 x 225. A square 1000 x 1000 takes the else branch and becomes 400 x 400.
            if (inWidth > inHeight)
            {
                currentSizeRatio = (float)inHeight / (float)inWidth;
                newWidth = clampMaxDimension;
                newHeight = (int)((float)newWidth * currentSizeRatio);
            }
            else
            {
                currentSizeRatio = (float)inWidth / (float)inHeight;
                newHeight = clampMaxDimension;
                newWidth = (int)((float)newHeight * currentSizeRatio);
            }
        }


        public static byte[] GetBytesForResizedImage(byte[] imageBytes, int desiredWidth, int desiredHeight, ImageFormat imageFormatForScaling)
        {
            return GetBytesForResizedImage(CreateBitmapFromByteArray(imageBytes), desiredWidth, desiredHeight, imageFormatForScaling);
        }

        public static byte[] GetBytesForResizedImage(String filename, int desiredWidth, int desiredHeight, ImageFormat imageFormatForScaling)
        {
            // A missing file yields null instead of an exception from loading.
            if (!File.Exists(filename))
            {
                return null;
            }

            Bitmap fullSizeBitmap = new Bitmap(filename);
            return GetBytesForResizedImage(fullSizeBitmap, desiredWidth, desiredHeight, imageFormatForScaling);
        }

        public static byte[] GetBytesForResizedImage(Bitmap fullSizeBitmap, int desiredWidth, int desiredHeight, ImageFormat imageFormatForScaling)
        {
            // Stretches to exactly desiredWidth x desiredHeight with no aspect-ratio correction.
            Bitmap resizedBitmap = new Bitmap(fullSizeBitmap, desiredWidth, desiredHeight);
            fullSizeBitmap.Dispose();

            return BmpToBytes_MemStream(resizedBitmap, imageFormatForScaling);
        }

        public static byte[] BmpToBytes_MemStream(Bitmap bmp, ImageFormat imageFormatForScaling)
        {
            MemoryStream memStream = new MemoryStream();
            // bmp is disposed after encoding, so callers must not use it afterwards; ToArray
            // copies only the written bytes.
            bmp.Save(memStream, imageFormatForScaling);
            byte[] byteArray = memStream.ToArray();
            bmp.Dispose();
            memStream.Close();
            return byteArray;
        }
        
    }
}
