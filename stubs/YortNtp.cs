/*
 * Stand-in for the Yort.Ntp library, which no package registry here serves: only the members
 * NTPTimeHelper calls. RequestTimeAsync makes a real SNTP request over UDP port 123 to the named
 * host and reads the server's transmit time from the reply.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Yort.Ntp
{
    public class NtpClient
    {
        private readonly string host;

        public NtpClient(string host)
        {
            this.host = host;
        }

        /// <summary>
        /// Throws when the host does not resolve or no reply comes within three seconds.
        /// </summary>
        public async Task<RequestTimeResult> RequestTimeAsync()
        {
            IPAddress[] addresses = await Dns.GetHostAddressesAsync(host);
            using (UdpClient udp = new UdpClient(addresses[0].AddressFamily))
            using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
            {
                byte[] request = new byte[48];
                // LI = 0, version 3, mode 3 (client)
                request[0] = 0x1B;
                await udp.SendAsync(request, new IPEndPoint(addresses[0], 123), timeout.Token);
                UdpReceiveResult reply = await udp.ReceiveAsync(timeout.Token);
                DateTime receivedAt = DateTime.UtcNow;
                if (reply.Buffer.Length < 48)
                    throw new InvalidOperationException("NTP reply too short");
                // Transmit timestamp at byte 40: seconds since 1900 and a 32-bit fraction, big-endian.
                ulong seconds = BinaryPrimitives.ReadUInt32BigEndian(reply.Buffer.AsSpan(40));
                ulong fraction = BinaryPrimitives.ReadUInt32BigEndian(reply.Buffer.AsSpan(44));
                long ticks = (long)(seconds * TimeSpan.TicksPerSecond + ((fraction * TimeSpan.TicksPerSecond) >> 32));
                return new RequestTimeResult(new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(ticks), receivedAt);
            }
        }
    }

    public struct RequestTimeResult
    {
        public RequestTimeResult(DateTime ntpTime, DateTime receivedAt)
        {
            NtpTime = ntpTime;
            ReceivedAt = receivedAt;
        }

        /// <summary>
        /// The server's time, UTC.
        /// </summary>
        public DateTime NtpTime { get; }

        /// <summary>
        /// The local UTC time the reply arrived.
        /// </summary>
        public DateTime ReceivedAt { get; }
    }
}
