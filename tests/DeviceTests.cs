/*
 * The device classes' own jobs against the stand-in logger: identify a logger, read its memory in
 * the background, read reading blocks, stop a recording, say whether it can be programmed, and
 * factory-initialise it.
 */
using System;
using System.Threading.Tasks;
using Stubs;
using Xunit;

namespace TorvaRix.Tests
{
    /// <summary>
    /// Each test builds a SimulatedLogger memory image with Loggers.Make and Write(page, row,
    /// offset, hex), connects a device class to it, and checks what that class reports. Calling
    /// connectDevice(false) again on the same instance rereads the changed memory.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void Identifies_a_Tempod_from_its_pages()
        {
            // Model 0213 is also the expected QModel, and read as hex it is 531, the DeviceID and
            // PID asserted below. The firmware digits 17 come back as X1.7 and as 1.7.
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S, "TP26001", "17");
            logger.Write(2, 0, 0, Loggers.Ascii("TRIP-9"));
            // Run status 06, then a reading count of 01F4, which is 500.
            logger.Write(4, 0, 0, "06000001F4");
            // After a leading 01, bytes 1A 03 0F give the date 2026-03-15, and 016D gives 365
            // days.
            logger.Write(7, 0, 0, "011A030F016D01");
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);

            Assert.Equal("Tempod 90S", device.ProductName);
            Assert.Equal("0213", device.QModel);
            Assert.Equal("TP26001", device.SerialNumber);
            Assert.Equal(531, device.DeviceID);
            Assert.Equal("531", device.PID);
            Assert.Equal("X1.7", device.FirmwareVersion);
            Assert.Equal(1.7, device.FirmwareVersionCompare, 6);
            Assert.Equal(6, device.RunStatus);
            Assert.Equal(500, device.DataPoints);
            Assert.Equal("TRIP-9", device.TripNo);
            Assert.True(device.IsOpenCalibration);
            Assert.Equal(new DateTime(2026, 3, 15), device.CalibrationDate);
            Assert.Equal(365, device.CalibrationValidPeriod);
            Assert.True(device.IsOriginalCalibration);

            // With FFFF in the count bytes, the reconnected device reports 0 readings rather than
            // 65535.
            logger.Write(4, 0, 3, "FFFF");
            device.connectDevice(false);
            Assert.Equal(0, device.DataPoints);
        }

        /// <summary>
        /// A flag of FF means no password (null), while 00 and 01 pass through as the numeric
        /// state.
        /// </summary>
        [Theory]
        [InlineData("FF", null)]
        [InlineData("00", 0)]
        [InlineData("01", 1)]
        public void Tempod_password_state_comes_from_page_1_row_6(string flag, int? pwd)
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S);
            logger.Write(1, 6, 0, flag);
            Assert.Equal(pwd, Loggers.Connect<TempodDevice>(logger).PWD);
        }

        [Fact]
        public void An_unknown_model_has_no_product_name()
        {
            // Model 0999 matches no known product, so ProductName is null, while model 0105 is
            // named ITAG4.
            ITAG4Device device = Loggers.Connect<ITAG4Device>(Loggers.Make("0999"));
            Assert.Null(device.ProductName);
            Assert.Equal("ITAG4", Loggers.Connect<ITAG4Device>(Loggers.Make(Loggers.ITAG4)).ProductName);
        }

        /// <summary>
        /// The mode byte at page 1 offset 23 gates the status. With 00 or FF it stays null whatever
        /// the flag is. With 01 it follows the flag byte at page 4 offset 1: 0 before that byte is
        /// written and 1 after.
        /// </summary>
        [Theory]
        [InlineData("00", null)]
        [InlineData("FF", null)]
        [InlineData("01", 0)]
        public void Overall_alarm_status_follows_alarm_mode_and_flag(string mode, int? status)
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            logger.Write(1, 0, 23, mode);
            Assert.Equal(status, Loggers.Connect<ITAG4Device>(logger).OverallAlarmStatus);
            logger.Write(4, 0, 1, "01");
            Assert.Equal(status == null ? null : 1, Loggers.Connect<ITAG4Device>(logger).OverallAlarmStatus);
        }

        [Fact]
        public void Connect_with_read_caches_every_page_of_the_trip()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            // 300 readings: pages 0 to 12 hold the trip.
            logger.Write(4, 0, 3, "012C");
            ITAG4Device device = new ITAG4Device { UsbDevice = logger };

            Assert.True(device.connectDeviceWithRead());
            // The test polls isConnectCompleted for up to 30 seconds before checking that
            // Schedule, the progress, has reached at least 100.
            Loggers.WaitUntil(() => device.isConnectCompleted);
            Assert.True(device.Schedule >= 100);
            Assert.True(Loggers.Sent(logger, "68AA31000C07" + new string('0', 64) + "0BAA"));
            // Counting requests before and after reading TempList shows that the 300 readings come
            // from the pages cached by the background read, with no new traffic.
            int sent = logger.Requests.Count;
            Assert.Equal(300, device.Data.TempList.Count);
            Assert.Equal(sent, logger.Requests.Count);
        }

        [Fact]
        public void Connect_with_read_gets_past_a_failed_read_on_every_device_class()
        {
            // Each class's link throws IOException on the first request beginning 68AA31000300.
            // The connect runs on a task with a 20-second limit, so a retry that never ends fails
            // the test instead of hanging it.
            foreach (dynamic device in Loggers.EveryClass(model => new FaultyLink(Loggers.Make(model)) { FailOnce = "68AA31000300" }))
            {
                Task<bool> connecting = Task.Run(() => (bool)device.connectDeviceWithRead());
                Assert.True(connecting.Wait(TimeSpan.FromSeconds(20)) && connecting.Result);
                Loggers.WaitUntil(() => (bool)device.isConnectCompleted);
                // Once the connect completes, the progress must be exactly 100 despite the failed
                // read.
                Assert.Equal(100, (double)device.Schedule);
            }
        }

        [Fact]
        public void Getters_take_turns_on_the_link_with_the_background_read()
        {
            // 2048 readings: pages 0 to 26 hold the trip.
            foreach (dynamic device in Loggers.EveryClass(model => { SimulatedLogger logger = Loggers.Make(model); logger.Write(4, 0, 3, "0800"); return new FaultyLink(logger); }))
            {
                Assert.True(device.connectDeviceWithRead());
                // While the background read runs, the test reads pages 26 down to 11 itself, each
                // 512 hex characters. Overlapped stays false only if no two requests were ever in
                // flight together.
                for (int page = 26; page > 10; page--)
                    Assert.Equal(512, ((string)device.GetValue(page)).Length);
                Loggers.WaitUntil(() => (bool)device.isConnectCompleted);
                Assert.False(((FaultyLink)device.UsbDevice).Overlapped);
            }
        }

        [Fact]
        public void A_row_whose_reply_is_lost_is_asked_for_again()
        {
            // The first request beginning 68AA31000000 gets 64 zero bytes. The serial is still
            // reported correctly, so that blank reply was not taken as data.
            foreach (dynamic device in Loggers.EveryClass(model => new FaultyLink(Loggers.Make(model, "SN0042")) { LoseOnce = "68AA31000000" }))
            {
                Assert.True(device.connectDevice(false));
                Assert.Equal("SN0042", (string)device.SerialNumber);
            }
        }

        [Fact]
        public void GetTempValue_returns_the_readings_block()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S);
            // Temp encodes signed tenths: 4.5, 5.1, -1.2, 6.0 and 7.0 become 002D, 0033, FFF4,
            // 003C and 0046.
            logger.Write(10, 0, 0, Loggers.Temp(4.5) + Loggers.Temp(5.1) + Loggers.Temp(-1.2) + Loggers.Temp(6.0) + Loggers.Temp(7.0));
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);

            Assert.False(device.isGetTempValue(1, 3));
            // GetTempValue(1, 3) skips the first reading and returns the next three, padded with
            // 108 zeros to 120 hex characters.
            Assert.Equal("0033FFF4003C" + new string('0', 108), device.GetTempValue(1, 3));
            Assert.True(device.isGetTempValue(1, 3));
            Assert.Equal("0033FFF4003C" + new string('0', 108), device.GetTempValue(1, 3, true));
            // Only one request starting with 66 was sent across both calls, so the second call did
            // not ask the logger again.
            Assert.Single(logger.Requests, r => r.StartsWith("66"));
        }

        [Fact]
        public void StopRecord_stops_the_logger()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4);
            logger.Write(4, 0, 0, "06");
            ITAG4Device device = Loggers.Connect<ITAG4Device>(logger);
            Assert.Equal(6, device.RunStatus);

            // StopRecord turns run status 6 into 4, which shows after a fresh
            // connectDevice(false).
            Assert.True(device.StopRecord());
            device.connectDevice(false);
            Assert.Equal(4, device.RunStatus);
        }

        [Theory]
        [InlineData("04", false)]
        [InlineData("05", false)]
        [InlineData("02", true)]
        public void A_single_use_model_is_programmable_only_when_ready(string status, bool programmable)
        {
            // For this model only status 02 allows programming. In every case isFileCfgAllowed
            // agrees with CanProgram.
            SimulatedLogger logger = Loggers.Make(Loggers.Tempod90S);
            logger.Write(4, 0, 0, status);
            TempodDevice device = Loggers.Connect<TempodDevice>(logger);
            Assert.Equal(programmable, device.CanProgram());
            Assert.Equal(programmable, device.isFileCfgAllowed);
        }

        [Fact]
        public void FactoryInit_rewrites_page_0()
        {
            SimulatedLogger logger = Loggers.Make(Loggers.ITAG4, "OLD00001");
            logger.Write(0, 1, 0, "A1B2C3D4E5F6");
            ITAG4Device device = Loggers.Connect<ITAG4Device>(logger);

            // Given 0x0107, the reconnected device reports the ITAG4 BIO name and the new serial
            // and part number. The hardware address written at page 0 row 1 is reset to all FF
            // bytes.
            Assert.True(device.FactoryInit(device, "SN77", "0x0107", "PART-1"));
            device.connectDevice(false);
            Assert.Equal("ITAG4 BIO", device.ProductName);
            Assert.Equal("SN77", device.Data.QSn);
            Assert.Equal("FFFFFFFFFFFF", device.Data.HardWareAddr);
            Assert.Equal("PART-1", device.Data.PartNumber);
        }

        [Fact]
        public void FactoryInit_takes_a_model_in_upper_case()
        {
            TempodDevice device = Loggers.Connect<TempodDevice>(Loggers.Make(Loggers.Tempod90S));
            Assert.True(device.FactoryInit(device, "SN78", "010A", "PART-2"));
            // The model 010A is read as hex, giving 0x10A, which is 266.
            Assert.Equal(0x10A, device.DeviceID);
        }
    }
}
