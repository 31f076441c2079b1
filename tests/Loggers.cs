/*
 * Builds memory images in the stand-in logger, in the layout the data classes read, and connects
 * device classes to it as a program would.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Device.Net;
using Stubs;
using TorvaRix;
using Xunit;

// The internet clock checks wait a second for each connection; tests running beside them could
// starve the thread pool they need.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaRix.Tests
{
    public static class Loggers
    {
        public const string ITAG4 = "0105";
        public const string Tempod90S = "0213";

        /// <summary>
        /// A logger with an identity row: model code, serial, channel count and firmware digits.
        /// </summary>
        public static SimulatedLogger Make(string model, string serial = "SN0001", string firmware = "27", int channels = 1)
        {
            SimulatedLogger logger = new SimulatedLogger();
            logger.Write(0, 0, 0, model + Ascii(serial));
            logger.Write(0, 0, 30, channels.ToString("X2") + firmware);
            return logger;
        }

        public static T Connect<T>(Device.Net.IDevice usb) where T : IDevice, new()
        {
            T device = new T { UsbDevice = usb };
            Assert.True(device.connectDevice(false));
            return device;
        }

        public static ITAG4BIODevice ConnectBio(Device.Net.IDevice usb)
        {
            ITAG4BIODevice device = new ITAG4BIODevice { UsbDevice = usb };
            Assert.True(device.connectDevice(false));
            return device;
        }

        public static string Ascii(string text)
        {
            return Convert.ToHexString(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Signed tenths, two bytes.
        /// </summary>
        public static string Temp(double value)
        {
            return ((short)Math.Round(value * 10)).ToString("X4");
        }

        public static string Time(DateTime t)
        {
            return Convert.ToHexString(new[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second });
        }

        public static bool Sent(SimulatedLogger logger, string request)
        {
            lock (logger.Requests)
            {
                return logger.Requests.Contains(request);
            }
        }

        public static void WaitUntil(Func<bool> done, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(20);
            Assert.True(done());
        }
    }

    /// <summary>
    /// A USB link whose logger changes one byte of every write echo.
    /// </summary>
    public class CorruptEcho : Device.Net.IDevice
    {
        private readonly SimulatedLogger logger;

        public CorruptEcho(SimulatedLogger logger)
        {
            this.logger = logger;
        }

        public async Task<ReadResult> WriteAndReadAsync(byte[] writeBuffer)
        {
            ReadResult result = await logger.WriteAndReadAsync(writeBuffer);
            if (result.Data[1] == 0x56)
                result.Data[37] ^= 0x01;
            return result;
        }
    }
}
