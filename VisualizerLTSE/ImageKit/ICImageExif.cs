/*
 * Adds EXIF make, model and date tags to an existing JPEG file. WriteExif reads the whole file,
 * picks the insertion point, and rewrites the file with the new segment spliced in. ExifSegment
 * builds that APP1 segment: a TIFF header, one IFD, and a data area after it for values longer
 * than four bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.dormetro.windows.ImageKit
{
    public class ICImageExif
    {
        private const ushort TagMake = 0x010F;
        private const ushort TagModel = 0x0110;
        private const ushort TagDateTime = 0x0132;
        private const ushort TypeAscii = 2;

        /// <summary>
        /// Puts an EXIF block with the maker, the model and the date into a JPEG file, after its start
        /// marker and its JFIF header.
        /// </summary>
        public static void WriteExif(string fileName, string make, string model, DateTime time)
        {
            byte[] jpeg = File.ReadAllBytes(fileName);

            int insertAt = 2;
            if (jpeg[2] == 0xFF && jpeg[3] == 0xE0)
            {
                // The segment length is big-endian and counts its own two bytes but not the
                // marker. For example, a JFIF length of 16 moves insertAt from 2 to 20.
                insertAt += 2 + ((jpeg[4] << 8) | jpeg[5]);
            }

            byte[] exif = ExifSegment(new ushort[] { TagMake, TagModel, TagDateTime },
                new string[] { make, model, time.ToString("yyyy:MM:dd HH:mm:ss") });

            // FileMode.Create truncates the file, which is why all original bytes are read into
            // memory first.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                stream.Write(jpeg, 0, insertAt);
                stream.Write(exif, 0, exif.Length);
                stream.Write(jpeg, insertAt, jpeg.Length - insertAt);
            }
        }

        /// <summary>
        /// An APP1 segment holding a little-endian TIFF block whose first IFD has one ASCII entry per tag.
        /// </summary>
        private static byte[] ExifSegment(ushort[] tags, string[] values)
        {
            MemoryStream tiff = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(tiff);
            writer.Write(new byte[] { 0x49, 0x49, 0x2A, 0x00 });
            // Offset of the first IFD, measured from the start of the TIFF header.
            writer.Write(8);
            writer.Write((ushort)tags.Length);

            // Data starts after the 8-byte header, the 2-byte count, 12 bytes per entry and the
            // 4-byte next-IFD offset. For three tags that is 50.
            int dataOffset = 8 + 2 + tags.Length * 12 + 4;
            List<byte> data = new List<byte>();
            for (int i = 0; i < tags.Length; i++)
            {
                // The length includes the null terminator; a null value becomes a single zero
                // byte.
                byte[] text = Encoding.ASCII.GetBytes((values[i] ?? string.Empty) + "\0");
                writer.Write(tags[i]);
                writer.Write(TypeAscii);
                writer.Write(text.Length);
                if (text.Length <= 4)
                {
                    // Values of up to four bytes sit in the entry itself.
                    writer.Write(text);
                    writer.Write(new byte[4 - text.Length]);
                }
                else
                {
                    writer.Write(dataOffset + data.Count);
                    data.AddRange(text);
                    // Pads to an even length so the next value's offset stays on a word boundary.
                    if (data.Count % 2 == 1)
                    {
                        data.Add(0);
                    }
                }
            }
            // A next-IFD offset of zero ends the IFD chain.
            writer.Write(0);
            writer.Write(data.ToArray());

            byte[] body = tiff.ToArray();
            // The length field covers itself (2 bytes), the six-byte Exif header and the TIFF
            // body, but not the FF E1 marker.
            int length = 2 + 6 + body.Length;
            byte[] segment = new byte[2 + length];
            segment[0] = 0xFF;
            segment[1] = 0xE1;
            segment[2] = (byte)(length >> 8);
            segment[3] = (byte)length;
            Encoding.ASCII.GetBytes("Exif\0\0").CopyTo(segment, 4);
            body.CopyTo(segment, 10);
            return segment;
        }
    }
}
