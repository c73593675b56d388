/*
 * Formats bytes as lowercase hex, two characters per byte, so { 0x0A, 0xFF } becomes "0aff" and an
 * empty array gives an empty string.
 */
using System.Text;

namespace GalmeNo.Helpers
{
    public static class ByteArrayExtensions
    {
        public static string HexDescription(this byte[] data)
        {
            var hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
    }
}
