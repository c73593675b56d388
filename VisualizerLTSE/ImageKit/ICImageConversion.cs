/*
 * Converts a WPF BitmapSource into a new GDI+ Bitmap. It converts the pixels to Bgra32, then
 * copies them in one block into the bitmap's locked buffer.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.dormetro.windows.ImageKit
{
    public class ICImageConversion
    {
        /// <summary>
        /// Copies the pixels of a WPF bitmap into a new 32-bit GDI+ bitmap.
        /// </summary>
        public static Bitmap BitmapSourceToBitmap(BitmapSource source)
        {
            // WPF Bgra32 and GDI+ Format32bppArgb use the same byte order in memory, so the bytes
            // copy across unchanged.
            FormatConvertedBitmap bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            Bitmap bitmap = new Bitmap(bgra.PixelWidth, bgra.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            try
            {
                // Int32Rect.Empty copies the whole image. Passing the GDI+ stride and a buffer
                // size of stride times height keeps the rows lined up.
                bgra.CopyPixels(Int32Rect.Empty, data.Scan0, data.Stride * data.Height, data.Stride);
            }
            finally
            {
                // Unlocking in finally leaves the bitmap usable even if the copy throws.
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
