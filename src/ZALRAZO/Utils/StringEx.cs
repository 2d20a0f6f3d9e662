using System.Globalization;
using System.Text.RegularExpressions;

namespace ZALRAZO.Utils
{
    /// <summary>
    /// String helpers. Named StringEx (as PathEx) so that it never clashes with System.String in
    /// files importing both System and ZALRAZO.Utils.
    /// </summary>
    public static class StringEx
    {
        static readonly Regex _escapedChar = new Regex(@"\\u(?<code>[0-9a-fA-F]{4})");

        /// <summary>
        /// Turns the \uXXXX escapes of a text into the characters they stand for.
        /// </summary>
        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            if (value == null)
                return null;
            return _escapedChar.Replace(value, m => ((char)int.Parse(m.Groups["code"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// Removes every carriage return and line feed.
        /// </summary>
        public static string RemoveLineBreaks(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}
