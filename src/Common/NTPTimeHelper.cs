/*
 * Compares the local clock with public NTP servers and fetches NTP time, trying hosts in order
 * until one answers. The host list used depends on whether CultureInfo.CurrentCulture is zh-CN.
 * Both methods block the calling thread on asynchronous requests.
 */
using System;
using System.Threading.Tasks;
using Yort.Ntp;

namespace TorvaRix.Common
{
   public class NTPTimeHelper
    {
        /// <summary>
        /// 0.15 minutes is 9 seconds. LocalVsNTPcheck accepts a difference of at most this much in
        /// either direction.
        /// </summary>
        public static TimeSpan TimeError = TimeSpan.FromMinutes(0.15);//0.15minutes error
        static string[] DomesticHost = new string[]
        {
            "asia.pool.ntp.org",
            "time.windows.com",
            "ntp.ntsc.ac.cn",
            "time1.cloud.tencent.com",
            "ntp.aliyun.com"
        };
        static  string[] ForeignHost = new string[]
        {
            "time-a.nist.gov",
            "pool.ntp.org",
            "0.nz.pool.ntp.org",
            "1.nz.pool.ntp.org",
            "2.nz.pool.ntp.org",
            "3.nz.pool.ntp.org",
            "north-america.pool.ntp.org",
            "europe.pool.ntp.org",
            "south-america.pool.ntp.org",

        };

        /// <summary>
        /// * 0 equals OK.
        ///       * 21 equals NTPServerIsNotAvailable.
        ///       * 22 equals TheTimeBetweenLocalComputerAndNTPServerDoesNotMatch.
        /// </summary>
        public static int LocalVsNTPcheck()
        {
          
            string[]  HostArray;
            Nullable<RequestTimeResult> ntpResult = null;
            if (System.Globalization.CultureInfo.CurrentCulture.Name== "zh-CN")
            {
                HostArray = DomesticHost;
            }
            else
            {
                HostArray =ForeignHost;
            }
            for (int i = 0; i < HostArray.Length; i++)
            {
                try
                {
                    NtpClient asyncTestClient = new NtpClient(HostArray[i]);
                    var resultAsyncTTL = asyncTestClient.RequestTimeAsync();
                    // Waits at most 3 seconds per host. On timeout, ntpResult stays null and the
                    // loop moves to the next host, leaving that request task running unobserved.
                    if (Task.WhenAny(resultAsyncTTL, Task.Delay(3*1000)).Result == resultAsyncTTL)
                        ntpResult = resultAsyncTTL.Result;
                  

                    if (ntpResult.HasValue)
                        break;
                }
                catch (Exception)
                {
                    // An exception on the last host returns 21 at once, while a timeout on the
                    // last host falls through to the null check below.
                    if (i == HostArray.Length - 1)
                        return (int)ErrorMessage.InternetConnectionError;

                }
            }
            if (!ntpResult.HasValue)
                return (int)ErrorMessage.InternetConnectionError;
            // ReceivedAt is the local time the reply arrived, so the difference is the local
            // clock's offset. Duration drops the sign: a clock 12 seconds behind gives 12 seconds,
            // over the 9-second limit, and returns 22, while 5 seconds either way returns 0.
            TimeSpan diffTime = ntpResult.Value.NtpTime - ntpResult.Value.ReceivedAt;
            if (diffTime.Duration() <= TimeError.Duration())
                return 0;
            else
                return (int)ErrorMessage.TimeDifferenceFound;
        }
        public static DateTime GetNTPtime()
        {
            string[] HostArray;
            Nullable<RequestTimeResult> ntpResult = null;
            if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN")
            {
                HostArray = DomesticHost;
            }
            else
            {
                HostArray = ForeignHost;
            }
            for (int i = 0; i < HostArray.Length; i++)
            {
                try
                {
                 NtpClient   asyncTestClient = new NtpClient(HostArray[i]);
                    // There is no timeout here, so each host blocks until its request completes or
                    // throws.
                    ntpResult = asyncTestClient.RequestTimeAsync().Result;
                    if (ntpResult.HasValue)
                        break;
                }
                catch (Exception)
                {
                }
            }

            // If every host fails, there is no time to give.
            if (!ntpResult.HasValue)
                throw new InvalidOperationException("No NTP server answered");
            return ntpResult.Value.NtpTime;
        }
    }
}
