/*
 * Staging rows with SetValue and writing them with DoWrite, on each device class.
 */
using System;
using Stubs;
using Xunit;

namespace TorvaRix.Tests
{
    /// <summary>
    /// Each test stages bytes with SetValue, writes them with DoWrite against a logger built by
    /// Loggers.Make, and checks the result by reading back with GetValue or by the hex requests the
    /// logger recorded. In these tests DoWrite returns 1 on success and -1 on failure. The
    /// CorruptEcho and FaultyLink links inject a changed echo or one failed request.
    /// </summary>
    public class WriteTests
    {
        /// <summary>
        /// 64 hex digits, which is 32 bytes, matching the length 32 staged at offset 0.
        /// </summary>
        private const string Row = "00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF";

        [Fact]
        public void DoWrite_writes_the_staged_rows_on_every_device_class()
        {
            SimulatedLogger itag = Loggers.Make(Loggers.ITAG4);
            ITAG4Device itagDevice = Loggers.Connect<ITAG4Device>(itag);
            Assert.True(itagDevice.SetValue(2, 3, 0, 32, Row));
            // Two bytes at offset 30 cover bytes 30 and 31, so row 4 read back ends in ABCD.
            Assert.True(itagDevice.SetValue(2, 4, 30, 2, "ABCD"));
            Assert.Equal(1, itagDevice.DoWrite());
            Assert.Equal(Row, itagDevice.GetValue(2, 3));
            Assert.EndsWith("ABCD", itagDevice.GetValue(2, 4));
            // This exact request must appear in the logger's record; the changed-echo test expects
            // it to be absent.
            Assert.True(Loggers.Sent(itag, "68C01401" + new string('0', 66) + "AA"));

            SimulatedLogger tempod = Loggers.Make(Loggers.Tempod90S);
            TempodDevice tempodDevice = Loggers.Connect<TempodDevice>(tempod);
            Assert.True(tempodDevice.SetValue(2, 3, 0, 32, Row));
            Assert.Equal(1, tempodDevice.DoWrite());
            Assert.Equal(Row, tempodDevice.GetValue(2, 3));

            SimulatedLogger bio = Loggers.Make("0107");
            ITAG4BIODevice bioDevice = Loggers.ConnectBio(bio);
            Assert.True(bioDevice.SetValue(2, 3, 0, 32, Row));
            Assert.Equal(1, bioDevice.DoWrite());
            Assert.Equal(Row, bioDevice.GetValue(2, 3));
        }

        [Fact]
        public void SetValue_refuses_a_value_whose_length_does_not_match()
        {
            ITAG4Device device = Loggers.Connect<ITAG4Device>(Loggers.Make(Loggers.ITAG4));
            // A length of 2 bytes needs 4 hex digits, and "ABCDEF" has 6.
            Assert.False(device.SetValue(1, 0, 0, 2, "ABCDEF"));
            // Offset 31 plus 2 bytes reaches byte 32, one past the 32-byte rows written elsewhere
            // here.
            Assert.False(device.SetValue(1, 0, 31, 2, "ABCD"));
        }

        [Fact]
        public void DoWrite_fails_when_an_echo_differs()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            // Flips bit 0 of byte 37 in every reply whose second byte is 0x56, so that echo no
            // longer matches what was sent.
            ITAG4Device device = Loggers.Connect<ITAG4Device>(new CorruptEcho(logger));
            Assert.True(device.SetValue(2, 3, 0, 32, Row));
            Assert.Equal(-1, device.DoWrite());
            Assert.False(Loggers.Sent(logger, "68C01401" + new string('0', 66) + "AA"));
        }

        [Fact]
        public void DoWrite_on_a_Tempod_sends_the_rows_again_after_a_failed_send()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S);
            // The first request starting with 685572 throws, yet DoWrite still returns 1 and the
            // row reads back, so the rows were sent again.
            TempodDevice device = Loggers.Connect<TempodDevice>(new FaultyLink(logger) { FailOnce = "685572" });
            Assert.True(device.SetValue(2, 3, 0, 32, Row));
            Assert.Equal(1, device.DoWrite());
            Assert.Equal(Row, device.GetValue(2, 3));
        }

        [Fact]
        public void DoWrite_fails_when_the_logger_clock_is_off()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S);
            // The logger's clock runs 10 seconds off, and DoWrite returns -1 even though SetValue
            // accepted the row.
            logger.ClockOffset = TimeSpan.FromSeconds(10);
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);
            Assert.True(device.SetValue(2, 3, 0, 32, Row));
            Assert.Equal(-1, device.DoWrite());
        }
    }
}
