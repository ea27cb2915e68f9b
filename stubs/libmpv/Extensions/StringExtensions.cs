// Stand-in for the string helpers of the mpv wrapper library (libmpv.Extensions), which is not part of
// this program's source. Written from the callers in src/; each helper does its work through .NET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace libmpv.Extensions
{
    /// <summary>
    /// Gives callers string tests, searches, number parsing and path pieces that answer bad input
    /// without throwing. Most helpers answer null with an empty text, -1, false or 0; numbers that
    /// do not parse give 0, and an invalid path gives an empty extension or name. UnsafeSubstring
    /// alone passes its arguments straight to Substring. The shared UTF-8 encoding is strict and
    /// throws on malformed bytes, so TryGetFromBase64String returns false and leaves the input as
    /// its result, which FromBase64 then hands back.
    /// </summary>
    public static class StringExtensions
    {
        public const string Empty = "";

        private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool Any(this string value) => !string.IsNullOrEmpty(value);

        public static bool Any<T>(this ICollection<T> items) => items != null && items.Count > 0;

        public static string TrimFast(this string value) => value == null ? Empty : value.Trim();

        public static bool EqualsFast(this string value, string other) => string.Equals(value, other, StringComparison.Ordinal);

        public static string ToStringSafeNullEmptyWhiteSpace(this object value)
        {
            string text = value?.ToString();
            return string.IsNullOrWhiteSpace(text) ? Empty : text;
        }

        public static char FirstOrDefault(this string value) => string.IsNullOrEmpty(value) ? '\0' : value[0];

        public static bool IsHttp(this string value) =>
            value != null && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        public static int FastIndexOfIgnoreCase(this string value, string search) =>
            value == null || search == null ? -1 : value.IndexOf(search, StringComparison.OrdinalIgnoreCase);

        public static int FastIndexOfString(this string value, string search) =>
            value == null || search == null ? -1 : value.IndexOf(search, StringComparison.Ordinal);

        public static int IndexOfQuick(this string value, char c) => value == null ? -1 : value.IndexOf(c);

        public static string UnsafeSubstring(this string value, int start, int length) => value.Substring(start, length);

        /// <summary>First position in the text of any of the (non-empty) words, or -1.</summary>
        public static int IndexOfAnyArray(this string value, string[] words) => IndexOfAny(value, words, StringComparison.Ordinal);

        public static int IndexOfAnyArrayInsensitive(this string value, string[] words) => IndexOfAny(value, words, StringComparison.OrdinalIgnoreCase);

        private static int IndexOfAny(string value, string[] words, StringComparison comparison)
        {
            int found = -1;
            if (value == null || words == null) return found;
            foreach (string word in words)
            {
                if (string.IsNullOrEmpty(word)) continue;
                int index = value.IndexOf(word, comparison);
                if (index != -1 && (found == -1 || index < found)) found = index;
            }
            return found;
        }

        public static bool IsDigit(this string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            foreach (char c in value)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }

        public static long ParseLong(this string value) => FastNumber.ParseLong(value);

        public static int ParseInt(this string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : 0;

        /// <summary>The extension with its dot (".m3u"), or an empty text when there is none or the path is not valid.</summary>
        public static string SafeExtension(this string path)
        {
            try
            {
                return Path.GetExtension(path) ?? Empty;
            }
            catch (ArgumentException)
            {
                return Empty;
            }
        }

        public static string SafeFileName(this string path)
        {
            try
            {
                return Path.GetFileName(path) ?? Empty;
            }
            catch (ArgumentException)
            {
                return Empty;
            }
        }

        public static string FastToUpper(this string value) => value == null ? Empty : value.ToUpperInvariant();

        /// <summary>Decodes base64 of UTF-8 text; a text that is not that comes back unchanged and the result is false.</summary>
        public static bool TryGetFromBase64String(this string value, out string decoded)
        {
            decoded = value;
            if (string.IsNullOrEmpty(value)) return false;
            try
            {
                decoded = StrictUtf8.GetString(Convert.FromBase64String(value));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static string FromBase64(this string value)
        {
            value.TryGetFromBase64String(out string decoded);
            return decoded;
        }

        /// <summary>An absolute http or https address with a host.</summary>
        public static bool IsValidPortal(this string value) =>
            Uri.TryCreate(value?.Trim(), UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Length > 0;

        /// <summary>Six hexadecimal pairs separated by ':' or '-', e.g. 00:1A:79:00:00:01.</summary>
        public static bool IsValidMac(this string value) =>
            value != null && Regex.IsMatch(value.Trim(), "^[0-9A-Fa-f]{2}([:-][0-9A-Fa-f]{2}){5}$");
    }
}
