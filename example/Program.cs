/*
 * The library's one short example. It loads a small trip into the stand-in logger (Tempod 90S
 * identity, six readings), reads it through TempodDevice as a program would, writes a new trip
 * number and log interval, and stops the recording.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Stubs;
using TorvaRix;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            DateTime start = new DateTime(2026, 12, 1, 8, 0, 0);
            int interval = 300;
            double[] readings = { 4.5, 5.1, 6.3, 7.9, 6.8, 5.2 };
            int max = Array.IndexOf(readings, readings.Max());
            int min = Array.IndexOf(readings, readings.Min());

            // The trip as the logger keeps it in its memory pages.
            SimulatedLogger logger = new SimulatedLogger();
            logger.Write(0, 0, 0, "0213" + Convert.ToHexString("TP26001"u8));
            logger.Write(0, 0, 30, "0117");
            logger.Write(1, 0, 0, interval.ToString("X8"));
            logger.Write(2, 0, 0, Convert.ToHexString("TRIP-01"u8));
            logger.Write(4, 0, 0, "06" + "00" + "00" + readings.Length.ToString("X4"));
            logger.Write(4, 1, 0, Time(start) + Time(start.AddSeconds(interval * (readings.Length - 1))));
            logger.Write(4, 2, 0, Temp(readings[max]) + Time(start.AddSeconds(interval * max)) + Temp(readings[min]) + Time(start.AddSeconds(interval * min)));
            logger.Write(10, 0, 0, string.Concat(readings.Select(Temp)));

            TempodDevice device = new TempodDevice { UsbDevice = logger };
            device.connectDeviceWithRead();
            for (int i = 0; i < 100 && !device.isConnectCompleted; i++)
                Thread.Sleep(100);

            Console.WriteLine("{0}, serial {1}, firmware {2}, trip {3}", device.ProductName, device.SerialNumber, device.FirmwareVersion, device.TripNo);
            foreach (string reading in device.Data.TempListWithTime)
                Console.WriteLine("  " + reading);
            Console.WriteLine("max {0} at {1:yyyy-MM-dd HH:mm:ss}, min {2} at {3:yyyy-MM-dd HH:mm:ss}", device.Data.MaxTemp, device.Data.MaxTempTime, device.Data.MinTemp, device.Data.MinTempTime);

            device.Data.TripNo = "TRIP-02";
            device.Data.LogInterval = 600;
            Console.WriteLine("DoWrite: {0}; reads back trip {1}, log interval {2} s", device.DoWrite(), device.Data.TripNo, device.Data.LogInterval);

            Console.WriteLine("StopRecord: {0}", device.StopRecord());
            device.connectDevice(false);
            Console.WriteLine("run status: {0}", device.RunStatus);
        }

        /// <summary>
        /// A temperature as the logger keeps it: signed tenths, two bytes.
        /// </summary>
        private static string Temp(double value)
        {
            return ((short)Math.Round(value * 10)).ToString("X4");
        }

        private static string Time(DateTime value)
        {
            return Convert.ToHexString(new[] { (byte)(value.Year - 2000), (byte)value.Month, (byte)value.Day, (byte)value.Hour, (byte)value.Minute, (byte)value.Second });
        }
    }
}
