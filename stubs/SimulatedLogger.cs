/*
 * A plain stand-in for the logger hardware, handed to the device classes as their UsbDevice by the
 * tests and the example. It holds 600 pages x 8 rows x 32 bytes of memory, zero at the start, and a
 * clock (UTC now + ClockOffset), and answers each request the device classes send from them. Every
 * reply is 64 bytes, zero-padded; the frame check byte of a request is not verified, and a request
 * it does not know gets a zero reply.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Device.Net;

namespace Stubs
{
    public class SimulatedLogger : IDevice
    {
        private readonly byte[] memory = new byte[600 * 8 * 32];

        /// <summary>
        /// Skews the logger's clock against the PC's.
        /// </summary>
        public TimeSpan ClockOffset { get; set; }

        /// <summary>
        /// What the logger answers to a configuration check (68C01801): 55 accepted, 57 refused.
        /// </summary>
        public string CheckReply { get; set; } = "55";

        /// <summary>
        /// Each request received, as hex.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// Loads hex bytes into memory at a page, row and byte offset; a long value runs on into
        /// the next rows.
        /// </summary>
        public void Write(int page, int row, int offset, string hex)
        {
            Convert.FromHexString(hex).CopyTo(memory, page * 256 + row * 32 + offset);
        }

        public Task<ReadResult> WriteAndReadAsync(byte[] writeBuffer)
        {
            string request = Convert.ToHexString(writeBuffer);
            lock (Requests)
            {
                Requests.Add(request);
            }
            string reply = "";
            if (request.StartsWith("68AA31"))
            {
                reply = "68AB32" + request.Substring(6, 6) + Row(request);
            }
            else if (request.StartsWith("685572"))
            {
                Write(Convert.ToInt32(request.Substring(6, 4), 16), Convert.ToInt32(request.Substring(10, 2), 16), 0, request.Substring(12, 64));
                reply = "685673" + request.Substring(6, 6) + Row(request);
            }
            else if (request.StartsWith("68C01201"))
            {
                DateTime now = DateTime.UtcNow + ClockOffset;
                reply = "68C11201" + Convert.ToHexString(new byte[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second });
            }
            else if (request.StartsWith("68C01001"))
            {
                memory[4 * 256] = 4;
                reply = "68C1100155";
            }
            else if (request.StartsWith("68C01701") || request.StartsWith("68C01401"))
            {
                reply = "68C1" + request.Substring(4, 4) + "55";
            }
            else if (request.StartsWith("68C01801"))
            {
                reply = "68C11801" + CheckReply;
            }
            else if (request.StartsWith("68FA72"))
            {
                // The data is everything between the header (with offset and length) and the
                // frame check and trailer bytes.
                Write(0, 0, Convert.ToInt32(request.Substring(6, 2), 16), request.Substring(10, request.Length - 14));
                reply = "68FB73" + request.Substring(6, 2);
            }
            else if (request.StartsWith("66"))
            {
                // Length two-byte readings from reading byte 2 x index on.
                int start = 10 * 256 + 2 * Convert.ToInt32(request.Substring(2, 4), 16);
                int length = Convert.ToInt32(request.Substring(6, 2), 16);
                reply = request.Substring(0, 8) + Convert.ToHexString(memory, start, 2 * length);
            }
            byte[] data = new byte[64];
            byte[] bytes = Convert.FromHexString(reply);
            Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length));
            return Task.FromResult(new ReadResult(data));
        }

        private string Row(string request)
        {
            return Convert.ToHexString(memory, Convert.ToInt32(request.Substring(6, 4), 16) * 256 + Convert.ToInt32(request.Substring(10, 2), 16) * 32, 32);
        }
    }
}
