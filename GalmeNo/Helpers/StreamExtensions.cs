/*
 * Writes a string's UTF-8 bytes to a stream at its current position, with no length prefix,
 * terminator or byte-order mark.
 */
using System.IO;
using System.Text;


namespace GalmeNo.Helpers
{
    public static class StreamExtensions
    {
        public static void WriteString(this Stream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            stream.Write(data, 0, data.Length);
        }
    }
}
