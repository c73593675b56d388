/*
 * Checks what the snapshot code leaves on disk: a JPEG saved with the image encoder settings and
 * then given maker, model and date by WriteExif. Also checks the access check run on a folder
 * before saving. Each test gets its own temporary folder, created in the constructor and deleted
 * with its contents in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using com.dormetro.windows.FileKit;
using com.dormetro.windows.ImageKit;
using Xunit;

namespace com.dormetro.Tests.VisualizerLTSECapture
{
    /// <summary>
    /// The snapshot file as the snapshot mode writes it: the folder check, the JPEG and its EXIF.
    /// (The mode itself needs WPF's PresentationFramework, which Mono lacks.)
    /// </summary>
    public class SnapshotFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance, so tests never share a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "vl-capture-" + Guid.NewGuid().ToString("N"));

        public SnapshotFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static string Tag(Image image, int id)
        {
            // EXIF text values end in a NUL byte, which is trimmed before comparing.
            return Encoding.ASCII.GetString(image.GetPropertyItem(id).Value).TrimEnd('\0');
        }

        [Fact]
        public void SnapshotJpegCarriesMakerModelAndDate()
        {
            string file = Path.Combine(_folder, "2024-05-06_00042.jpg");
            using (Bitmap bitmap = new Bitmap(16, 8))
            {
                bitmap.Save(file, ICImageEncoder.GetEncoderInfo(ImageFormat.Jpeg), ICImageEncoder.EncoderParameterFormat());
            }

            // The DateTime given here must come back in EXIF form, 2024:05:06 07:08:09.
            ICImageExif.WriteExif(file, "DORMETRO", "P2V", new DateTime(2024, 5, 6, 7, 8, 9));

            using (Image image = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(16, 8), image.Size);
                // 0x010F, 0x0110 and 0x0132 are the EXIF Make, Model and DateTime tags.
                Assert.Equal("DORMETRO", Tag(image, 0x010F));
                Assert.Equal("P2V", Tag(image, 0x0110));
                Assert.Equal("2024:05:06 07:08:09", Tag(image, 0x0132));
            }
        }

        [Fact]
        public void OnlyAFolderThatTakesAFileIsAccessible()
        {
            bool isAccess;

            ICAccessPermission.CheckFilePathAccessPermission(_folder, out isAccess);
            Assert.True(isAccess);
            // The check must leave no file behind in the folder it tested.
            Assert.Empty(Directory.GetFiles(_folder));

            ICAccessPermission.CheckFilePathAccessPermission(Path.Combine(_folder, "missing"), out isAccess);
            Assert.False(isAccess);
        }
    }
}
