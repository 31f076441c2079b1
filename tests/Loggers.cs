/*
 * Builds memory images in the stand-in logger, in the layout the data classes read, and connects
 * device classes to it as a program would.
 */
using System;
using System.Diagnostics;
using System.IO;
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

        /// <summary>
        /// One device of each class, each on its own link to a logger of its model.
        /// </summary>
        public static dynamic[] EveryClass(Func<string, Device.Net.IDevice> link)
        {
            return new dynamic[] { new ITAG4Device { UsbDevice = link(ITAG4) }, new TempodDevice { UsbDevice = link(Tempod90S) }, new ITAG4BIODevice { UsbDevice = link("0107") } };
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

    /// <summary>
    /// A USB link to a logger that fails the first request starting with FailOnce, answers the
    /// first one starting with LoseOnce with a blank reply, and notes two requests at once.
    /// </summary>
    public class FaultyLink : Device.Net.IDevice
    {
        private readonly SimulatedLogger logger;
        private int busy;

        public FaultyLink(SimulatedLogger logger)
        {
            this.logger = logger;
        }

        public string FailOnce { get; set; }
        public string LoseOnce { get; set; }
        public bool Overlapped { get; private set; }

        public async Task<ReadResult> WriteAndReadAsync(byte[] writeBuffer)
        {
            string request = Convert.ToHexString(writeBuffer);
            if (Interlocked.Increment(ref busy) > 1)
                Overlapped = true;
            try
            {
                Thread.Sleep(1);
                if (FailOnce != null && request.StartsWith(FailOnce))
                {
                    FailOnce = null;
                    throw new IOException("link failed");
                }
                if (LoseOnce != null && request.StartsWith(LoseOnce))
                {
                    LoseOnce = null;
                    return new ReadResult(new byte[64]);
                }
                return await logger.WriteAndReadAsync(writeBuffer);
            }
            finally
            {
                Interlocked.Decrement(ref busy);
            }
        }
    }
}
