/*
 * Helpers that cut fields out of the hex rows the device classes cache and turn them into values.
 */
using System;
using System.Globalization;

namespace DordaRelCommon
{
    public static class ListHelper
    {
        /// <summary>
        /// The substring, or null when s is null or too short for it.
        /// </summary>
        public static string SubStringEx(this string s, int start, int length)
        {
            if (s == null || s.Length < start + length)
                return null;
            return s.Substring(start, length);
        }

        /// <summary>
        /// The parsed int, 0 when s does not parse.
        /// </summary>
        public static int IntPause(this string s, NumberStyles style)
        {
            int value;
            return int.TryParse(s, style, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// count bytes read as year - 2000, month, day[, hour, minute, second]; DateTime.MinValue
        /// when they make no date.
        /// </summary>
        public static DateTime HexToDatetime(this string hex, int count)
        {
            try
            {
                byte[] b = Utils.HexToByte(hex);
                return new DateTime(2000 + b[0], b[1], b[2], count > 3 ? b[3] : 0, count > 3 ? b[4] : 0, count > 3 ? b[5] : 0);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// True for the byte 01.
        /// </summary>
        public static bool BootPause(string hex)
        {
            return hex == "01";
        }
    }
}
