/*
 * String helpers for building requests: they turn a URL or a bare host into a Uri, Base64-encode
 * UTF-8 text and URL-encode text.
 */
using System;
using System.Text;
using System.Net;

namespace GalmeNo.Helpers
{
    public static class StringExtensions
    {
        public static Uri BecomeUri(this string url)
        {
            if (!url.StartsWith("http"))
            {
                return new UriBuilder("https", url).Uri;
            }
            return new Uri(url);
        }

        public static string ToBase64(this string self)
        {
            // For example, "ab" becomes bytes 61 62, which encode to "YWI=".
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(self));
        }

        public static string UrlEncode(this string self)
        {
            return WebUtility.UrlEncode(self);
        }
    }
}
