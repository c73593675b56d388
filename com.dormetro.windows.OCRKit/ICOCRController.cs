/*
 * Runs Tesseract OCR on an image file and returns the recognised text with its line breaks
 * reflowed into paragraphs. OCRAction checks its inputs, picks the language string for the engine,
 * recognises the image, and re-recognises it upright if a quarter or half turn is detected. It
 * then filters out weak English output and passes any remaining text to CheckParagraph.
 * CheckParagraph keeps, replaces or drops each newline run according to punctuation rules that
 * depend on the language.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Tesseract;

namespace com.dormetro.windows.OCRKit
{
    /// <summary>
    /// Holds only static methods and no state, so each call builds and disposes its own Tesseract
    /// engine.
    /// </summary>
    public class ICOCRController
    {
        /// <summary>
        /// The text comes back through the out parameter, which is empty on bad input, unreadable
        /// pages, rejected English text or any caught exception.
        /// </summary>
        public static void OCRAction(string sourcePath, string tessdataPath, string ocrLanguage, out string result)
        {
            result = string.Empty;
            string resultString = string.Empty;

            // Nothing runs unless all three strings are non-empty and both the image and
            // "<tessdataPath>\<ocrLanguage>.traineddata" exist. Only the requested language file
            // is checked here, not the eng file that some codes also load.
            if (!string.IsNullOrEmpty(sourcePath) && !string.IsNullOrEmpty(tessdataPath) && !string.IsNullOrEmpty(ocrLanguage) && File.Exists(sourcePath) && File.Exists(string.Format(@"{0}\{1}.traineddata", tessdataPath, ocrLanguage)))
            {
                string targetLanguage = string.Empty;
                // The European codes are passed through unchanged. chi_tra, chi_sim, jpn, heb and
                // kor get "+eng" appended, so "jpn" becomes "jpn+eng" and Tesseract loads both
                // models. Any other code, including "est", falls to default and is used as given.
                switch (ocrLanguage)
                {
                    case "eng":
                        targetLanguage = ocrLanguage;
                        break;
                    case "fra":
                        targetLanguage = ocrLanguage;
                        break;
                    case "deu":
                        targetLanguage = ocrLanguage;
                        break;
                    case "spa":
                        targetLanguage = ocrLanguage;
                        break;
                    case "ita":
                        targetLanguage = ocrLanguage;
                        break;
                    case "nld":
                        targetLanguage = ocrLanguage;
                        break;

                    case "chi_tra":
                        targetLanguage = string.Format("{0}+eng", ocrLanguage);
                        break;
                    case "chi_sim":
                        targetLanguage = string.Format("{0}+eng", ocrLanguage);
                        break;
                    case "jpn":
                        targetLanguage = string.Format("{0}+eng", ocrLanguage);
                        break;
                    case "heb":
                        targetLanguage = string.Format("{0}+eng", ocrLanguage);
                        break;
                    case "kor":
                        targetLanguage = string.Format("{0}+eng", ocrLanguage);
                        break;

                    default:
                        targetLanguage = ocrLanguage;
                        break;
                }
                try
                {
                    // The using block disposes the engine even when a later step throws.
                    using (TesseractEngine engine = new TesseractEngine(tessdataPath, targetLanguage, EngineMode.Default))
                    {
                        var img = Tesseract.Pix.LoadFromFile(sourcePath);
                        engine.DefaultPageSegMode = PageSegMode.AutoOsd;//原因Tesseract预处理图像方向
                        Tesseract.Page page = engine.Process(img);

                        // 再进一步，重新检测图片方向，如果不是0度则再进行旋转，暂时不需考虑镜像
                        Tesseract.Orientation orientation;
                        float fConfidence;
                        // Only the detected orientation drives the rotation below; a PageUp
                        // result, or any orientation not listed, leaves refreshed false and keeps
                        // the first recognition.
                        page.DetectBestOrientation(out orientation, out fConfidence);

                        bool refreshed = false;
                        Tesseract.Pix oriImg = null;
                        // The angles are in radians: π is 180°, π/2 is 90° and 3π/2 is 270°.
                        // RotationFill.White paints the areas the turn uncovers white, and each
                        // rotation produces a new Pix while img stays as it was.
                        switch (orientation)
                        {
                            case Orientation.PageDown:
                                refreshed = true;
                                oriImg = img.Rotate((float)Math.PI, RotationMethod.AreaMap, RotationFill.White);
                                break;
                            case Orientation.PageLeft:
                                refreshed = true;
                                oriImg = img.Rotate((float)(Math.PI / 2), RotationMethod.AreaMap, RotationFill.White);
                                break;
                            case Orientation.PageRight:
                                refreshed = true;
                                oriImg = img.Rotate((float)((Math.PI * 3) / 2), RotationMethod.AreaMap, RotationFill.White);
                                break;
                        }

                        // The first page is disposed before Process is called again, because the
                        // Tesseract wrapper allows an engine only one live page at a time.
                        if (refreshed)
                        {
                            page?.Dispose();
                            page = null;

                            page = engine.Process(oriImg);

                            // The rotated copy is disposed as soon as it has been recognised. The
                            // original img stays open until the end of the using block.
                            oriImg?.Dispose();
                            oriImg = null;
                        }

                        // IsNullOrWhiteSpace already covers the empty case, so text made only of
                        // spaces or newlines is dropped and resultString stays empty.
                        if (!string.IsNullOrEmpty(page.GetText()) && !string.IsNullOrWhiteSpace(page.GetText()))
                        {
                            // English output is kept only if it contains a non-space character
                            // followed by two letters or digits. For example, "x12" or "The"
                            // passes, but ". , ;" or "a b" is rejected as noise. Other languages
                            // keep any non-blank text.
                            if (ocrLanguage == "eng")
                            {
                                Regex regex = new Regex(@"\S[A-Za-z0-9]{2}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                if (regex.Match(page.GetText()).Length > 0)
                                {
                                    resultString = page.GetText();
                                }
                            }
                            else
                            {
                                resultString = page.GetText();
                            }
                        }

                        page?.Dispose();
                        page = null;
                        img?.Dispose();
                        img = null;
                    }
                }
                catch (Exception)
                {

                }
            }

            // When nothing was recognised or accepted, result keeps the empty value set at the
            // start.
            if (!string.IsNullOrEmpty(resultString))
            {
                CheckParagraph(resultString, ocrLanguage, out result);
            }
            return;
        }

        /// <summary>
        /// Rewrites each run of newlines as a paragraph break, a space, nothing, or the run itself,
        /// and writes the text to the out parameter. heb and kor are returned as they are, and this
        /// check comes before the empty test, so an empty source gives empty either way.
        /// </summary>
        public static void CheckParagraph(string source, string ocrLanguage, out string result)
        {
            result = string.Empty;
            if (ocrLanguage == "heb" || ocrLanguage == "kor")
            {
                result = source;
                return;
            }

            if (!string.IsNullOrEmpty(source))
            {
                // \n+ treats consecutive newlines as one match, so "\n\n\n" is handled as a single
                // break.
                Regex regex = new Regex(@"\n+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (regex.Matches(source).Count > 0)
                {
                    // stratIndex marks the first character of source not yet copied into result.
                    int stratIndex = 0;
                    foreach (Match cell in regex.Matches(source))
                    {
                        // A run is reflowed only when at least one character comes before it and
                        // at least two come after it. Runs at the very start or just before the
                        // end are copied with their newlines intact by the else branch.
                        if (cell.Index + cell.Length + 1 < source.Length && cell.Index > 0)
                        {
                            Regex regexFlag = null;
                            Regex alphabet = null;
                            switch (ocrLanguage)
                            {
                                case "eng":
                                    regexFlag = new Regex(@"[?!.]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    // This pattern and the ones in the other European cases match
                                    // the same set: an uppercase A–Z, a digit or a double quote.
                                    // Lowercase is excluded because IgnoreCase is not set here.
                                    alphabet = new Regex("[A-Z0-9\\\"]", RegexOptions.Compiled);
                                    Match match = regexFlag.Match(source.Substring(cell.Index - 1, 1));
                                    Match matchalphabet = alphabet.Match(source.Substring(cell.Index + cell.Length, 1));
                                    // A break counts as a paragraph end only if the line ends in
                                    // ?, ! or . and the next line starts with a character from
                                    // that set. For example, "end.\nThe" becomes "end.\n\nThe",
                                    // while "the\nnext" becomes "the next".
                                    if (match.Length > 0 && matchalphabet.Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + " ";// 1個空格
                                    }
                                    break;

                                case "fra":
                                    regexFlag = new Regex(@"[?!.]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    alphabet = new Regex("[A-Z0-9\"]", RegexOptions.Compiled);
                                    Match matchf = regexFlag.Match(source.Substring(cell.Index - 1, 1));
                                    Match matchalphabetf = alphabet.Match(source.Substring(cell.Index + cell.Length, 1));
                                    if (matchf.Length > 0 && matchalphabetf.Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + " ";// 1個空格
                                    }
                                    break;

                                case "deu":
                                    regexFlag = new Regex(@"[?!.]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    alphabet = new Regex("[A-Z0-9\"]", RegexOptions.Compiled);
                                    Match matchp = regexFlag.Match(source.Substring(cell.Index - 1, 1));
                                    Match matchalphabetp = alphabet.Match(source.Substring(cell.Index + cell.Length, 1));
                                    if (matchp.Length > 0 && matchalphabetp.Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + " ";// 1個空格
                                    }
                                    break;

                                // "est" can reach this case only when CheckParagraph is called
                                // directly or OCRAction was given "est", which it passes through
                                // unchanged.
                                case "est":
                                    regexFlag = new Regex(@"[?!.]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    alphabet = new Regex("[A-Z0-9\"]", RegexOptions.Compiled);
                                    Match matcht = regexFlag.Match(source.Substring(cell.Index - 1, 1));
                                    Match matchalphabett = alphabet.Match(source.Substring(cell.Index + cell.Length, 1));
                                    if (matcht.Length > 0 && matchalphabett.Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + " ";// 1個空格
                                    }
                                    break;

                                case "ita":
                                    regexFlag = new Regex(@"[?!.]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    alphabet = new Regex("[A-Z0-9\"]", RegexOptions.Compiled);
                                    Match matchi = regexFlag.Match(source.Substring(cell.Index - 1, 1));
                                    Match matchalphabeti = alphabet.Match(source.Substring(cell.Index + cell.Length, 1));
                                    if (matchi.Length > 0 && matchalphabeti.Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + " ";// 1個空格
                                    }
                                    break;

                                case "nld":
                                    regexFlag = new Regex(@"[?!.]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    alphabet = new Regex("[A-Z0-9\"]", RegexOptions.Compiled);
                                    Match mathn = regexFlag.Match(source.Substring(cell.Index - 1, 1));
                                    Match matchalphabetn = alphabet.Match(source.Substring(cell.Index + cell.Length, 1));
                                    if (mathn.Length > 0 && matchalphabetn.Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + " ";// 1個空格
                                    }
                                    break;

                                case "chi_tra":
                                    // Chinese and Japanese use the full-width marks ？！ and 。. A
                                    // break after one of them becomes a paragraph. Any other break
                                    // is removed with no space added, so "文字\n内容" becomes "文字内容".
                                    regexFlag = new Regex("[？！。]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    if (regexFlag.Match(source.Substring(cell.Index - 1, 1)).Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex);// 沒有空格
                                    }
                                    break;

                                case "chi_sim":
                                    regexFlag = new Regex("[？！。]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    if (regexFlag.Match(source.Substring(cell.Index - 1, 1)).Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex);// 沒有空格
                                    }
                                    break;

                                case "jpn":
                                    regexFlag = new Regex("[？！。]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                    if (regexFlag.Match(source.Substring(cell.Index - 1, 1)).Length > 0)
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex) + "\n\n";// 2 個換行
                                    }
                                    else
                                    {
                                        result = result + source.Substring(stratIndex, cell.Index - stratIndex);// 沒有空格
                                    }
                                    break;

                                default:
                                    // For any language without its own case, the text up to and
                                    // including the newline run is copied unchanged.
                                    result = result + source.Substring(stratIndex, cell.Index + cell.Length - stratIndex);
                                    break;
                            }
                        }
                        else
                        {
                            result = result + source.Substring(stratIndex, cell.Index + cell.Length - stratIndex);
                        }

                        // Moving stratIndex past the run means the reflow branches above drop the
                        // original newlines, so a run of any length becomes exactly "\n\n", " " or
                        // nothing.
                        stratIndex = cell.Index + cell.Length;
                    }
                    // Appends the text after the last newline run, or the whole remainder if that
                    // run was copied verbatim.
                    result = result + source.Substring(stratIndex);
                }
                else
                {
                    // Text with no newline needs no reflow and is returned unchanged.
                    result = source;
                }
            }
        }
    }
}
