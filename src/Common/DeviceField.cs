/*
 * Holds fixed hexadecimal model codes, two run-status values and two firmware version numbers, all
 * compile-time constants shared across the library.
 */
namespace TorvaRix.Common
{
    public class DeviceField
    {
        public enum NoReuseDeviceStatus
        {
            Recording = 4,
            Stopped = 5
        }
       public enum NoReuseDevice
        {
            ITAG4_BIO = 0x107,
            ITAG4 = 0x105,
            ITAG4_SP = 0x108,
            Tempod_90S = 0x213
        }

        public const double TempodVersion = 2.7;
        public const double Tempod90sVersion = 1.6;

    }
}
