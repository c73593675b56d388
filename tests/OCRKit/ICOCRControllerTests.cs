/*
 * Runs the OCR controller on a sample image with installed English tessdata, checks that a folder
 * without traineddata gives an empty result, and checks how recognized lines are joined into
 * paragraphs for English and Traditional Chinese.
 */
using System;
using System.IO;
using System.Linq;
using com.dormetro.windows.OCRKit;
using Xunit;

namespace com.dormetro.Tests.OCRKit
{
    public class ICOCRControllerTests
    {
        //Debian's tesseract-ocr-eng puts eng.traineddata in /usr/share/tesseract-ocr/<version>/tessdata
        private static string TessdataPath
        {
            get
            {
                // Takes the first version folder whose tessdata holds eng.traineddata. First
                // throws if no such folder exists, so the tests need that package installed.
                return Directory.GetDirectories("/usr/share/tesseract-ocr").Select(d => Path.Combine(d, "tessdata")).First(d => File.Exists(Path.Combine(d, "eng.traineddata")));
            }
        }

        private static string ImagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OCRKit", "hello.png"); }
        }

        [Fact]
        public void OCRActionReadsEnglishText()
        {
            string result;
            ICOCRController.OCRAction(ImagePath, TessdataPath, "eng", out result);
            Assert.Equal("The document camera shows pages.\n\nIt reads the text on each page and keeps every word it finds.\n\nHello World.\n", result);
        }

        [Fact]
        public void OCRActionWithoutTessdataFileGivesEmpty()
        {
            string result;
            // The image's own folder holds no traineddata, and the result must then be an empty
            // string.
            ICOCRController.OCRAction(ImagePath, Path.GetDirectoryName(ImagePath), "eng", out result);
            Assert.Equal(string.Empty, result);
        }

        /// <summary>
        /// In these cases English lines join with a space and Chinese lines with none. In the first
        /// case a break follows "reads text." before the capital "New", while "New part." joins the
        /// lowercase "and". A leading newline is kept.
        /// </summary>
        [Theory]
        [InlineData("eng", "The camera\nreads text.\nNew part.\nand more.\n", "The camera reads text.\n\nNew part. and more.\n")]
        [InlineData("chi_tra", "相機\n讀取。\n你好\n", "相機讀取。\n\n你好\n")]
        [InlineData("eng", "Hello\nworld", "Hello world")]
        [InlineData("chi_tra", "\n第一行\n第二行\n", "\n第一行第二行\n")]
        public void CheckParagraphJoinsLines(string language, string source, string expected)
        {
            string result;
            ICOCRController.CheckParagraph(source, language, out result);
            Assert.Equal(expected, result);
        }
    }
}
