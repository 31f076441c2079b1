/*
 * Checking the logger's clock against the PC, and the PC's clock against internet time. No time
 * server resolves here, so the internet checks take their failure paths.
 */
using System;
using DordaRelCommon;
using Stubs;
using TorvaRix.Common;
using Xunit;

namespace TorvaRix.Tests
{
    public class ClockTests
    {
        /// <summary>
        /// The resolver here drops a few lookups, and a dropped one outlasts the checks' waits
        /// (a second to connect, three seconds against the logger's clock), so those checks get
        /// a few tries.
        /// </summary>
        private static bool InSomeTry(Func<bool> check)
        {
            for (int i = 0; i < 5; i++)
            {
                if (check())
                    return true;
            }
            return false;
        }

        [Theory]
        [InlineData(30, true)]
        [InlineData(-90, false)]
        public void CheckingRTCC_allows_a_minute_on_an_ITAG4(int offset, bool passes)
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            logger.ClockOffset = TimeSpan.FromSeconds(offset);
            ErrorMessage? error;
            Assert.Equal(passes, Loggers.Connect<ITAG4Device>(logger).CheckingRTCC(out error));
            Assert.Equal(passes ? null : ErrorMessage.ConfigurationTimeError, error);
        }

        [Fact]
        public void CheckingRTCC_allows_three_seconds_on_a_Tempod()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S);
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);
            ErrorMessage? error;
            Assert.True(device.CheckingRTCC(out error));
            logger.ClockOffset = TimeSpan.FromSeconds(10);
            Assert.False(device.CheckingRTCC(out error));
            Assert.Equal(ErrorMessage.ConfigurationTimeError, error);
        }

        [Fact]
        public void CheckingNtpTime_compares_with_the_PC_when_no_server_answers()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            ITAG4Device device = Loggers.Connect<ITAG4Device>(logger);
            Assert.True(InSomeTry(() => device.CheckingNtpTime(0)));
            logger.ClockOffset = TimeSpan.FromSeconds(30);
            Assert.False(device.CheckingNtpTime(0));
        }

        [Fact]
        public void NTPTimeHelper_reports_no_server()
        {
            Assert.Equal(21, NTPTimeHelper.LocalVsNTPcheck());
            Assert.Throws<InvalidOperationException>(() => NTPTimeHelper.GetNTPtime());
        }

        [Fact]
        public void NTPTimeCheck_reports_no_server_to_the_logger()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            ITAG4Device device = Loggers.Connect<ITAG4Device>(logger);
            FailReason fr;
            Assert.True(InSomeTry(() => device.NTPTimeCheck(out fr) == 21));
            Assert.True(Loggers.Sent(logger, "68C0180156AA"));

            SimulatedLogger bio = Loggers.Make("0107");
            ITAG4BIODevice bioDevice = Loggers.ConnectBio(bio);
            Assert.True(InSomeTry(() => bioDevice.NTPTimeCheck(out fr) == 21));
            Assert.True(Loggers.Sent(bio, "68C0180156AA"));
        }
    }
}
