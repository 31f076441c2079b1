/*
 * Framing of the link layer: a request is command + payload + frame check byte + end byte.
 */
namespace DordaRelCommon
{
    public static class DordaRelHelper
    {
        /// <summary>
        /// Appends the frame check byte, the XOR of the payload's bytes, as two hex digits.
        /// </summary>
        public static string AddFCS(string hex)
        {
            byte fcs = 0;
            foreach (byte b in Utils.HexToByte(hex))
                fcs ^= b;
            return hex + Utils.IntToHexString(fcs, 1);
        }

        /// <summary>
        /// The bytes of cmd + AddFCS(data) + end.
        /// </summary>
        public static byte[] GetLinkBytes(string cmd, string data, string end, string serialNumber, string tripNo)
        {
            return Utils.HexToByte(cmd + AddFCS(data) + end);
        }
    }
}
