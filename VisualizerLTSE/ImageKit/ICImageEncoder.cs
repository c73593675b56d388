/*
 * Helpers for saving images with GDI+. One finds the installed encoder for an image format; the
 * other builds a parameter set that asks for quality 100.
 */
using System.Drawing.Imaging;
using System.Linq;

namespace com.dormetro.windows.ImageKit
{
    public class ICImageEncoder
    {
        public static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            // Returns null when no installed encoder matches the format's Guid.
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.FormatID == format.Guid);
        }

        /// <summary>
        /// Parameters for saving a snapshot: full JPEG quality.
        /// </summary>
        public static EncoderParameters EncoderParameterFormat()
        {
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L);
            return parameters;
        }
    }
}
