using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Text helpers: non-ASCII characters as \uXXXX escapes (as the service stores them), and file names from paths.
    /// </summary>
    public static class StringExtentions
    {
        private static readonly Regex UnicodeEscape = new Regex(@"\\u([0-9A-Fa-f]{4})");

        /// <summary>
        /// Writes each non-ASCII character as \uXXXX.
        /// </summary>
        public static string EncodeNonAsciiCharacters(this string value)
        {
            if (value == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (char c in value)
            {
                sb.Append(c > 127 ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns \uXXXX escapes back into their characters.
        /// </summary>
        public static string DecodeEncodedNonAsciiCharacters(this string value)
        {
            return value == null ? null : UnicodeEscape.Replace(value, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }

        public static string ConvertUnicode(this string value)
        {
            return DecodeEncodedNonAsciiCharacters(value);
        }

        /// <summary>
        /// The extension of a file path without its dot, lower case; the default when it has none.
        /// </summary>
        public static string FileExtention(this string path, string defaultExtension = null)
        {
            int dot = path?.LastIndexOf('.') ?? -1;
            return dot < 0 || dot < path.LastIndexOf('/') || dot == path.Length - 1 ? defaultExtension : path.Substring(dot + 1).ToLowerInvariant();
        }

        /// <summary>
        /// The file name of a path without its folder and extension.
        /// </summary>
        public static string GetFilenameFromPath(this string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }
    }
}
