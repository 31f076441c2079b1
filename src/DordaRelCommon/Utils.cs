/*
 * Hex text helpers shared by the device classes: every request and reply travels as uppercase hex
 * text, two characters a byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DordaRelCommon
{
    public static class Utils
    {
        public static string ToHexString(this byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }

        public static byte[] HexToByte(string hex)
        {
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Uppercase hex of value, zero-padded to bytes * 2 characters: IntToHexString(5, 2) is "0005".
        /// </summary>
        public static string IntToHexString(int value, int bytes)
        {
            return value.ToString("X" + bytes * 2);
        }

        /// <summary>
        /// ASCII text of the bytes, with 00 and FF bytes (the padding of text fields) dropped.
        /// </summary>
        public static string HexToValueString(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return "";
            return Encoding.ASCII.GetString(HexToByte(hex).Where(b => b != 0x00 && b != 0xFF).ToArray());
        }

        public static void SaveTheFile(byte[] bytes, string path)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
