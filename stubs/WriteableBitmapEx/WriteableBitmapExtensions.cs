// Stand-in for the WriteableBitmapEx library: the Flip, Rotate and Crop extensions the app calls, done on the pixel buffer.
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum FlipMode
        {
            /// <summary>Left and right are swapped.</summary>
            Vertical,
            /// <summary>Top and bottom are swapped.</summary>
            Horizontal
        }

        private delegate int SourcePixel(int x, int y);

        public static WriteableBitmap Flip(this WriteableBitmap bmp, FlipMode flipMode)
        {
            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;
            if (flipMode == FlipMode.Vertical)
            {
                return Remap(bmp, w, h, (x, y) => y * w + (w - 1 - x));
            }
            return Remap(bmp, w, h, (x, y) => (h - 1 - y) * w + x);
        }

        /// <summary>
        /// Turns the bitmap clockwise by a multiple of 90 degrees; other angles give a copy.
        /// </summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;
            switch (((angle % 360) + 360) % 360)
            {
                case 90:
                    return Remap(bmp, h, w, (x, y) => (h - 1 - x) * w + y);
                case 180:
                    return Remap(bmp, w, h, (x, y) => (h - 1 - y) * w + (w - 1 - x));
                case 270:
                    return Remap(bmp, h, w, (x, y) => x * w + (w - 1 - y));
                default:
                    return Remap(bmp, w, h, (x, y) => y * w + x);
            }
        }

        /// <summary>
        /// Cuts the region out of the bitmap; the part of the region outside the bitmap is dropped.
        /// </summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, Rect region)
        {
            int left = Math.Max(0, Math.Min(bmp.PixelWidth, (int)region.X));
            int top = Math.Max(0, Math.Min(bmp.PixelHeight, (int)region.Y));
            int right = Math.Max(left, Math.Min(bmp.PixelWidth, (int)(region.X + region.Width)));
            int bottom = Math.Max(top, Math.Min(bmp.PixelHeight, (int)(region.Y + region.Height)));
            int w = bmp.PixelWidth;
            return Remap(bmp, right - left, bottom - top, (x, y) => (top + y) * w + (left + x));
        }

        /// <summary>
        /// Builds a bitmap of the given size whose pixel (x, y) is the source pixel the map names.
        /// </summary>
        private static WriteableBitmap Remap(WriteableBitmap bmp, int width, int height, SourcePixel map)
        {
            int bpp = (bmp.Format.BitsPerPixel + 7) / 8;
            byte[] src = new byte[bmp.PixelWidth * bmp.PixelHeight * bpp];
            bmp.CopyPixels(src, bmp.PixelWidth * bpp, 0);

            byte[] dst = new byte[width * height * bpp];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Buffer.BlockCopy(src, map(x, y) * bpp, dst, (y * width + x) * bpp, bpp);
                }
            }

            WriteableBitmap result = new WriteableBitmap(Math.Max(width, 1), Math.Max(height, 1), bmp.DpiX, bmp.DpiY, bmp.Format, bmp.Palette);
            if (width > 0 && height > 0)
            {
                result.WritePixels(new Int32Rect(0, 0, width, height), dst, width * bpp, 0);
            }
            return result;
        }
    }
}
