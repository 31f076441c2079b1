/*
 * Applying a configuration file with CfgDevice: the file lands in DiskNum and the logger is told
 * the outcome.
 */
using System;
using System.IO;
using Stubs;
using TorvaRix.Common;
using Xunit;

namespace TorvaRix.Tests
{
    public class ConfigFileTests
    {
        private static readonly byte[] File1 = { 1, 2, 3, 4 };

        private static string NewDisk()
        {
            string disk = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(disk);
            return disk + Path.DirectorySeparatorChar;
        }

        private static ComResObject Apply(IDevice device, bool? ntpChecked)
        {
            ComResObject result = new ComResObject(ComAction.Program);
            device.CfgDevice(1, device, File1, ref result, ntpChecked);
            return result;
        }

        [Theory]
        [InlineData(null, "55")]
        [InlineData(true, "5501")]
        public void An_ITAG4_gets_the_file_and_the_check(bool? ntpChecked, string check)
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            ITAG4Device device = Loggers.Connect<ITAG4Device>(logger);
            device.DiskNum = NewDisk();

            Assert.Null(Apply(device, ntpChecked).ErrorMes);
            Assert.Equal(File1, File.ReadAllBytes(device.DiskNum + "te.cfg"));
            Assert.True(Loggers.Sent(logger, "68C01801" + check + "AA"));
        }

        [Fact]
        public void A_missing_disk_fails_to_apply()
        {
            ITAG4Device device = Loggers.Connect<ITAG4Device>(Loggers.Make(Loggers.ITAG4));
            device.DiskNum = Path.Combine(Path.GetTempPath(), "no-such-disk-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Assert.Equal(ErrorMessage.ErrorApplyingConfigurationProfile, Apply(device, null).ErrorMes);
        }

        [Fact]
        public void A_newer_Tempod_refusing_the_check_is_missing_its_key()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S, firmware: "17");
            logger.CheckReply = "57";
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);
            device.DiskNum = NewDisk();
            Assert.Equal(ErrorMessage.MissingOrIncorrectAccessKey, Apply(device, null).ErrorMes);
            Assert.True(Loggers.Sent(logger, "68C01701" + new string('0', 66) + "AA"));
        }

        [Fact]
        public void A_newer_Tempod_with_a_skewed_clock_is_told_56()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S, firmware: "17");
            logger.ClockOffset = TimeSpan.FromMinutes(5);
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);
            device.DiskNum = NewDisk();
            Assert.Equal(ErrorMessage.ConfigurationTimeError, Apply(device, null).ErrorMes);
            Assert.True(Loggers.Sent(logger, "68C0180156AA"));
        }

        [Fact]
        public void An_older_Tempod_compares_the_save_with_the_configuration_time()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S, firmware: "16");
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);
            device.DiskNum = NewDisk();
            Assert.Equal(ErrorMessage.TempodOldVersionConfigurationTimeError, Apply(device, null).ErrorMes);

            Assert.True(device.SetValue(2, 0, 0, 2, "4142"));
            Assert.Equal(1, device.DoWrite());
            Assert.Null(Apply(device, null).ErrorMes);
            Assert.DoesNotContain(logger.Requests, r => r.StartsWith("68C01701") || r.StartsWith("68C01801"));
        }

        [Fact]
        public void An_ITAG4_BIO_returns_a_code_for_each_step()
        {
            SimulatedLogger logger = Loggers.Make("0107");
            ITAG4BIODevice device = Loggers.ConnectBio(logger);
            ComResObject result = new ComResObject(ComAction.Program);
            device.DiskNum = NewDisk();
            Assert.Equal(0, device.CfgDevice(1, null, File1, ref result, null));
            Assert.Equal(File1, File.ReadAllBytes(device.DiskNum + "DordaRel_Device_.cfg"));

            logger.ClockOffset = TimeSpan.FromMinutes(5);
            Assert.Equal(9, device.CfgDevice(1, null, File1, ref result, null));
            Assert.True(Loggers.Sent(logger, "68C0180156AA"));
            logger.ClockOffset = TimeSpan.Zero;
            logger.CheckReply = "57";
            Assert.Equal(6, device.CfgDevice(1, null, File1, ref result, null));
            logger.CheckReply = "55";
            device.DiskNum += "missing" + Path.DirectorySeparatorChar;
            Assert.Equal(8, device.CfgDevice(1, null, File1, ref result, null));
        }
    }
}
