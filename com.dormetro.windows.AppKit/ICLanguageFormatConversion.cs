/*
 * Maps a language tag to one the app supports, falling back to "en" for empty input, another
 * format type or an unsupported language.
 */
using System.Globalization;
using System.Linq;

namespace com.dormetro.windows.AppKit
{
    public class ICLanguageFormatConversion
    {
        public enum LanguageFormatType
        {
            App
        }

        private static readonly string[] _appLanguages = { "en", "fr", "de", "es", "ja", "it", "nl", "ko" };

        public static void TransformLanguageFormat(string input, LanguageFormatType type, out string output)
        {
            output = "en";
            if (string.IsNullOrEmpty(input) || type != LanguageFormatType.App)
            {
                return;
            }

            // Underscores become hyphens and case is dropped, so "zh_TW" and "zh-tw" are treated
            // alike.
            var name = input.Replace('_', '-').ToLowerInvariant();
            if (name == "zh" && CultureInfo.CurrentCulture.Name.StartsWith("zh"))
            {
                //Two-letter name: the region of the current culture tells Traditional from Simplified
                name = CultureInfo.CurrentCulture.Name.ToLowerInvariant();
            }

            if (name.StartsWith("zh"))
            {
                // Traditional regions and scripts map to "zh-TW" and any other Chinese tag to
                // "zh-CN"; for example "zh_HK" gives "zh-TW", and a bare "zh" under a non-Chinese
                // culture gives "zh-CN".
                output = (name.Contains("tw") || name.Contains("hk") || name.Contains("mo") || name.Contains("hant")) ? "zh-TW" : "zh-CN";
            }
            else if (_appLanguages.Contains(name.Split('-')[0]))
            {
                // Only the language part is kept, so "de-AT" gives "de".
                output = name.Split('-')[0];
            }
        }
    }
}
