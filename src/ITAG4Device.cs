/*
 * Talks to the logger over a request/response USB link. Each request is a hex string made of a
 * command prefix, a payload, an FCS and an AA trailer, sent with WriteAndReadAsync. Every reply
 * goes through DataRecieved_Parse, which files its payload in AllData or ReceiveAllData under a
 * key taken from the reply header, while callers poll those lists under _lock until their key
 * appears. Property getters fetch device pages on demand through GetValue, so reading any getter
 * may cause USB traffic and blocking waits. Writes are staged with SetValue and then sent,
 * echo-verified and confirmed by DoWrite.
 */
using Device.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DordaRelCommon;
using TorvaRix.Common;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DordaRelCore.Config.Common;

namespace TorvaRix
{
    /// <summary>
    /// One instance owns the reply caches, the staged writes and the lock for one connected unit.
    /// </summary>
    public class ITAG4Device : IDevice
    {
        /// <summary>
        /// SaveCfgFileToDisk joins this prefix directly to the file name, so it must already end
        /// with a path separator.
        /// </summary>
        public string DiskNum { get; set; }
        public string ProductName
        {
            get
            {
                // DeviceID reads page 0 row 0, and the name is looked up by that ID as four
                // lowercase hex digits: a model field of 00FF gives 255 and the lookup key 00ff.
                return DeviceSettingHelper.GetDeviceNameByCode(DeviceID.ToString("x4"));
            }
        }
        public bool isFileCfgAllowed
        {
            // RunStatus reads page 4 from the device, so this check can block on USB I/O; status
            // values 0 to 3 return true.
            get { if (RunStatus < 4) return true; return false; }
        }
        public Device.Net.IDevice UsbDevice { get; set; }
        public string USB_UniqueID { get; set; }
        public IBaseData Data { get; set; }

        private double _Schedule = 0;
        public bool isConnectCompleted
        {
            get { return _ConnectCompleted; }
        }
        public double Schedule
        {
            get { return _Schedule; }
        }
        /// <summary>
        /// Returns the first four hex characters of page 0 row 0 as text, the same characters that
        /// DeviceID parses as a number.
        /// </summary>
        public string QModel
        {
            //获取Model值时需重现从0开始获取
            get { return DordaRelCommon.ListHelper.SubStringEx(GetValue(0, 0), 0, 4); }
        }
        public string SerialNumber
        {
            // The 20 hex characters after the four-character model field of page 0 row 0 are
            // turned into text by Utils.HexToValueString.
            get { return Utils.HexToValueString(DordaRelCommon.ListHelper.SubStringEx(GetValue(0, 0), 4, 20)); }
        }
        public string TripNo
        {
            // The trip number comes from the first 20 hex characters of page 2 row 0.
            get { return Utils.HexToValueString(DordaRelCommon.ListHelper.SubStringEx(GetValue(2, 0), 0, 20)); }
        }
        public int Battery
        {
            get { return -1;}
        }
        public int DataPoints
        {
            //flash总数
            get 
            {
                // Takes four hex characters starting at offset 6 of page 4 row 0; the ?? operator
                // makes sure IntPause is never handed null.
                int temp = DordaRelCommon.ListHelper.IntPause(DordaRelCommon.ListHelper.SubStringEx(GetValue(4, 0), 6, 4) ?? "", System.Globalization.NumberStyles.HexNumber); ;
                // Counts above 64000 are reported as 0, so a field of FFFF, which parses to 65535,
                // yields 0.
                return temp > 64000 ? 0 : temp; 
            }
        }
        public int DeviceID
        {
            // Parses the four model hex characters as a number, so 00FF gives 255. PID and
            // ProductName are both derived from this value.
            get { return DordaRelCommon.ListHelper.IntPause(DordaRelCommon.ListHelper.SubStringEx(GetValue(0, 0), 0, 4), System.Globalization.NumberStyles.HexNumber); }
        }
        public int RunStatus
        {
            // First two hex characters of page 4 row 0; isFileCfgAllowed and CanProgram both
            // branch on this value.
            get { return DordaRelCommon.ListHelper.IntPause(DordaRelCommon.ListHelper.SubStringEx(GetValue(4, 0), 0, 2), System.Globalization.NumberStyles.HexNumber); }
        }
        public int? OverallAlarmStatus
        {
            get
            {
                // Channel 1 alarm modes 0 and 255 produce null, meaning no status is reported. Any
                // other mode maps the alarm flag to 0 when it is zero and to 1 otherwise.
                if (Data.CH1AlarmMode == 0 || Data.CH1AlarmMode == 255)
                {
                    return null;
                }
                else
                {
                    if (Data.CH1AlarmFlag == 0)
                        return 0;
                    else
                        return 1;
                }
            }
        }
        public int? PWD
        {
            get { return null; }
        }
        public string FirmwareVersion
        {
            // The two hex characters at offset 62 of page 0 row 0 serve as the major and minor
            // digits, so 23 becomes X2.3.
            get { string temp = DordaRelCommon.ListHelper.SubStringEx(GetValue(0, 0), 62, 2); return "X" + temp[0] + "." + temp[1]; }
        }
        public double FirmwareVersionCompare
        {
            get 
            { 
                // Reads the same two characters as FirmwareVersion and turns them into a number
                // for comparisons: 23 gives 2 + 3/10 = 2.3.
                string temp = DordaRelCommon.ListHelper.SubStringEx(GetValue(0, 0), 62, 2);
                double tempHigh = char.GetNumericValue(temp[0]);
                double tempLow = (char.GetNumericValue(temp[1]) /10);
                return tempHigh + tempLow;
            }
        }
        public bool IsOpenCalibration
        {
            get { return false; }
        }
        public DateTime CalibrationDate
        {
            // Three bytes (six hex characters) from offset 2 of page 7 row 0 are decoded by
            // ListHelper.HexToDatetime with a length argument of 3.
            get { return DordaRelCommon.ListHelper.HexToDatetime(DordaRelCommon.ListHelper.SubStringEx(GetValue(7, 0), 2, 6), 3); }
        }
        public int CalibrationValidPeriod
        {
            get { return -1; }
        }
        public bool IsOriginalCalibration
        {
            get { return false; }
        }

        /// <summary>
        /// Replaces the whole staged write set. NewDoWrite sends every entry, so each key must have
        /// the WriteRequest + page (X4) + row (X2) form that SetValue builds.
        /// </summary>
        public SortedList<string, string> WriteRowDataAllData { set { _WriteRowDataAllData = value; } }
        public bool isGetTempValue(int TemperatureNum, int Length)
        {
            // Checks the cache only and sends no request; the key is the same one that
            // GetTempValue waits for.
            string ReceiveKey = PDFCmd.ReadTempValueResponse + TemperatureNum.ToString("X4") + Length.ToString("X2");
            return AllData.ContainsKey(ReceiveKey);
        }

        #region INewDevice members
        public bool connectDevice(bool isReading)
        {
            try
            {
                // Discarding the old AllData and the record of sent requests forces every later
                // getter to read from the device again.
                AllData = new System.Collections.Generic.SortedList<string, string>();
                SendDataAllData = new SortedList<string, string>();
                ReadDone = false;
                Data = new ITAG4Data(this);
                // Reading ProductName performs the first device read of page 0 row 0. A USB
                // failure in that read throws into the catch block, so the method returns false.
                if (ProductName != null)
                    ProductName.Trim();
                return true;
            }
            catch (Exception)
            {
                Reset();
                return false;
            }
        }

        public bool Reset()
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Configuration()
        {
            bool res = false;
            // Sends the configuration request, then waits up to 100 polls of 100 ms (about 10 s)
            // for its reply in AllData, and succeeds only when the payload starts with 55. If the
            // key never arrives, the lookup throws KeyNotFoundException and the result is false.
            string ReceiveKey = PDFCmd.ConfigurationResponse;
            try
            {
                if (!AllData.ContainsKey(ReceiveKey))
                {
                    string AllData_Data = Utils.IntToHexString(0, 32);
                    AllData_Data = DordaRelHelper.AddFCS(AllData_Data);
                    byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ConfigurationRequest + AllData_Data + "AA")).Result.Data;
                    DataRecieved_Parse(data);

                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(ReceiveKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }

                if (AllData[ReceiveKey].StartsWith("55"))
                    res = true;
            }
            catch (Exception)
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Prefetches pages 1 to 6 on a background thread and blocks the caller until that thread
        /// finishes. It then starts DoRead on a second background thread and returns without
        /// waiting for it; progress is exposed through Schedule and isConnectCompleted.
        /// </summary>
        public bool connectDeviceWithRead()
        {
            bool connectRes = connectDevice(false);
            if (connectRes)
            {
                isread = false;
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        // Because each break comes after the row is read, page 1 reads rows 0 to
                        // 5, page 4 rows 0 to 4 and page 5 rows 0 to 3, while pages 2, 3 and 6
                        // read all eight rows. Page 0 is already cached by the ProductName read in
                        // connectDevice.
                        for(int ii = 1;ii<7;ii++)
                        {
                            for(int jj=0;jj<8;jj++)
                            {
                                ReadRow(ii, jj);
                                if (ii == 1 && jj == 5)
                                {
                                    break;
                                }
                                else if (ii == 4 && jj == 4)
                                {
                                    break;
                                }
                                else if (ii == 5 && jj == 3)
                                {
                                    break;
                                }
                            }
                        }
                        isread = true;
                    }
                    // A failed read also ends the wait below; DoRead then reads what is missing.
                    catch { isread = true; }
                });
                thread.IsBackground = true;
                thread.Start();
                while (isread == false) ;
                Thread thread_getdata = new Thread(() =>
                {
                    try
                    {
                        DoRead();
                    }
                    catch
                    {
                    }
                });
                thread_getdata.IsBackground = true;
                thread_getdata.Start();
            }
            return connectRes;
        }

        public bool disconnectDevice()
        {
            // Clearing ReadDone lets the next DoRead run its full page scan again; the caches are
            // left as they are.
            ReadDone = false;
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Runs once per connection: after a successful scan, ReadDone blocks further scans until
        /// disconnectDevice or connectDevice clears it.
        /// </summary>
        public void DoRead()
        {
            if (!ReadDone)
            {
                try
                {
                    // Data.CH1LogCount sets how many pages are scanned. With 1000 logged points, j
                    // is 10 + 1000/128 = 17 (integer division), so pages 0 to 17 are read with
                    // eight rows each, and Schedule reaches 100 with page 17 and stays there.
                    int logCount = Data.CH1LogCount;
                    int j = 10 + logCount / 128;
                    for (int i = 0; i < 600; i++)
                    {
                        if (i <= j)
                        {
                            for(int ii=0;ii<8;ii++)
                                GetValue(i, ii);
                        }
                        _Schedule = (Convert.ToDouble(Math.Min(i, j) + 1) * 100) / Convert.ToDouble(j + 1);
                    }
                    // The completion flags are set only if no read threw. On failure ReadDone
                    // stays false, so a later call starts over.
                    _ConnectCompleted = true;
                    ReadDone = true;
                }
                catch (Exception ex)
                {
                    ReadDone = false;
                    Console.WriteLine(ex.Message + ex.StackTrace);
                    Reset();
                }
            }
        }

        public int DoWrite()
        {
            // Stamps Data.WriteTime with the current UTC time and then writes with up to three
            // retries after exceptions. The result is 1 on verified success, -1 when verification
            // or the follow-up checks fail, and 0 when every attempt threw.
            Data.WriteTime = DateTime.UtcNow;
            return NewDoWrite(3);
        }
        /// <summary>
        /// Sends all staged rows, checks each row's echo against its staged value, and then
        /// requires a passing clock check and configuration reply before reporting success.
        /// </summary>
        int NewDoWrite(int trytimes)
        {
            try
            {
                foreach (var pair in _WriteRowDataAllData)
                {
                    // Keys are WriteRequest + four hex digits of page + two of row, so the page is
                    // read at offset 6 and the row at offset 10; this holds only while the prefix
                    // is six characters long. A key ending in 000302 gives page 3, row 2.
                    int pageno = Convert.ToInt32(pair.Key.Substring(6, 4), 16);
                    int rowno = Convert.ToInt32(pair.Key.Substring(10, 2), 16);
                    WriteRow(pageno, rowno, pair.Value);
                    string ReceiveKey = PDFCmd.WriteResponse + pageno.ToString("X4") + rowno.ToString("X2");
                    // Waits up to 10000 polls of 10 ms (about 100 s) for this row's echo to appear
                    // in ReceiveAllData before moving to the next row.
                    if (!ReceiveAllData.ContainsKey(ReceiveKey))
                    {
                        int times = 10000;
                        while (times-- > 0)
                        {
                            lock (_lock)
                            {
                                if (ReceiveAllData.ContainsKey(ReceiveKey))
                                {
                                    break;
                                }
                            }
                            Thread.Sleep(10);
                        }
                    }
                }

                // Allows 300 ms before the verification pass reads ReceiveAllData.
                Thread.Sleep(300);
                bool temp = false;
                // Every staged row must have an echo equal to its staged value, and the first
                // missing or different echo fails the whole write. With nothing staged, temp stays
                // false and the method returns -1.
                foreach (var pair in _WriteRowDataAllData)
                {
                    int pageno = Convert.ToInt32(pair.Key.Substring(6, 4), 16);
                    int rowno = Convert.ToInt32(pair.Key.Substring(10, 2), 16);
                    string ReceiveKey = PDFCmd.WriteResponse + pageno.ToString("X4") + rowno.ToString("X2");
                    if (ReceiveAllData.ContainsKey(ReceiveKey))
                    {
                        if (pair.Value == ReceiveAllData[ReceiveKey])
                        {
                            temp = true;
                        }
                        else
                        {
                            temp = false;
                            break;
                        }
                    }
                    else
                    {
                        temp = false;
                        break;
                    }
                }
                ErrorMessage? errorMes = null;
                // The clock check and the configuration reply are tried only after verification
                // passes, and in that order, because && stops at the first false operand.
                if (temp && CheckingRTCC(3, out errorMes) && Configuration())
                {
                    // On success all caches and the staged rows are discarded, so later getters
                    // read the device's new contents.
                    ReceiveAllData = new System.Collections.Generic.SortedList<string, string>();
                    _WriteRowDataAllData = new SortedList<string, string>();
                    AllData = new System.Collections.Generic.SortedList<string, string>();
                    SendDataAllData = new SortedList<string, string>();
                    return 1;
                }
                return -1;
            }
            catch (Exception)
            {
                // Any exception, including a failed USB call, repeats the whole send-and-verify
                // pass; starting from 3, that is up to four attempts before returning 0.
                if (trytimes > 0) return NewDoWrite(trytimes -= 1);
                return 0;
            }
        }
        public bool CheckingRTCC(out ErrorMessage? errorMes)
        {
            return this.CheckingRTCC(1, out errorMes);
        }
        public bool CheckingRTCC(int trytimes, out ErrorMessage? errorMes)
        {
            string ReceiveKey = PDFCmd.NewCheckingRTCCResponse;
            try
            {
                // A previous clock reply is removed first, so the comparison always uses a freshly
                // read device time.
                if (this.AllData.ContainsKey(ReceiveKey))
                {
                    this.AllData.Remove(ReceiveKey);
                }
                if (!AllData.ContainsKey(ReceiveKey))
                {
                    string AllData_Data = Utils.IntToHexString(0, 6);
                    AllData_Data = DordaRelHelper.AddFCS(AllData_Data);
                    // The request is the clock command with six zero bytes, an FCS and the AA
                    // trailer. The reply is parsed at once, and the loop below waits up to 10 s if
                    // that reply did not carry the expected key.
                    byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewCheckingRTCCRequest + AllData_Data + "AA")).Result.Data;
                    DataRecieved_Parse(data);

                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(ReceiveKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }

                // A reply payload starting with 00 counts as a clock error, and no time is
                // decoded.
                bool res = AllData[ReceiveKey].StartsWith("00");
                if (res)
                {
                    errorMes = ErrorMessage.ConfigurationTimeError;
                    return false;
                }

                byte[] bytes = Utils.HexToByte(AllData[ReceiveKey]);
                // The six reply bytes are years since 2000, then month, day, hour, minute and
                // second. Out-of-range values make the DateTime constructor throw, which leads to
                // the retry path.
                DateTime devicetime = new DateTime(2000 + bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                DateTime servertime = DateTime.UtcNow;
                // Passes only when the device clock is strictly within 60 seconds of
                // DateTime.UtcNow on either side, so a device 61 s fast fails.
                if (devicetime < servertime.AddSeconds(60) && devicetime > servertime.AddSeconds(-60))
                {
                    errorMes = null;
                    return true;
                }

                errorMes = ErrorMessage.ConfigurationTimeError;
                return false;
            }
            catch (Exception e)
            {
                // An inner exception whose throwing method is named MoveNext, which is how
                // exceptions raised inside async methods such as the USB call appear, is reported
                // as DeviceNotfound at once with no retry.
                if (e.InnerException != null && e.InnerException.TargetSite.Name.Equals("MoveNext"))
                {
                    errorMes = ErrorMessage.DeviceNotfound;
                    return false;
                }
                // Other failures, such as a missing reply key, retry until trytimes reaches zero.
                // The one-argument overload therefore allows two attempts, and NewDoWrite allows
                // four.
                if (trytimes > 0) return CheckingRTCC(trytimes -= 1, out errorMes);
                errorMes = ErrorMessage.ConfigurationTimeError;
                return false;
            }
        }

        public bool CheckingNtpTime(int trytimes)
        {
            string ReceiveKey = PDFCmd.NewCheckingRTCCResponse;
            try
            {
                if (this.AllData.ContainsKey(ReceiveKey))
                {
                    this.AllData.Remove(ReceiveKey);
                }
                if (!AllData.ContainsKey(ReceiveKey))
                {
                    string AllData_Data = Utils.IntToHexString(0, 6);
                    AllData_Data = DordaRelHelper.AddFCS(AllData_Data);
                    byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewCheckingRTCCRequest + AllData_Data + "AA")).Result.Data;
                    DataRecieved_Parse(data);

                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(ReceiveKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }

                // A 00 reply gives false at once, without a retry.
                bool res = AllData[ReceiveKey].StartsWith("00");
                if (res)
                    return false;

                byte[] bytes = Utils.HexToByte(AllData[ReceiveKey]);
                DateTime devicetime = new DateTime(2000 + bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                // Compares against GetNetworkTime rather than the PC clock. GetNetworkTime falls
                // back to DateTime.UtcNow when the server is unreachable, so a failed lookup turns
                // this into a check against the local clock.
                DateTime servertime = GetNetworkTime();
                // The tolerance here is strictly under 3 seconds either way, much tighter than the
                // 60 seconds in CheckingRTCC.
                if (devicetime < servertime.AddSeconds(3) && devicetime > servertime.AddSeconds(-3))
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                // Any exception, including an impossible date in the reply, is retried; the last
                // attempt returns false with no error detail.
                if (trytimes > 0) return CheckingNtpTime(trytimes -= 1);
                return false;
            }
        }

        public string GetCRC16Check()
        {
            return "";
        }

        public string GetTempValue(int TemperatureNum, int Length)
        {
            return GetTempValue(TemperatureNum, Length, false);
        }

        public string GetTempValue(int TemperatureNum, int Length, bool isload)
        {
            string ReceiveKey = PDFCmd.ReadTempValueResponse + TemperatureNum.ToString("X4") + Length.ToString("X2");
            if (!AllData.ContainsKey(ReceiveKey))
            {
                // The request payload is the point index as two bytes, the length as one byte and
                // 60 zero bytes. It is sent and its reply parsed, then recorded in SendDataAllData
                // under prefix, index and length; a request already recorded is not sent again.
                string SendData = Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1) + Utils.IntToHexString(0, 60);

                string ReadTempValueRequestKey = PDFCmd.ReadTempValueRequest + Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1);
                if (!SendDataAllData.ContainsKey(ReadTempValueRequestKey))
                {
                    byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ReadTempValueRequest + SendData)).Result.Data;
                    DataRecieved_Parse(data);
                    SendDataAllData[ReadTempValueRequestKey] = PDFCmd.ReadTempValueRequest + SendData;
                }

                // The call blocks only when isload is true, polling every 1 ms up to 100000 times,
                // which is at least 100 s.
                if (isload)
                {
                    int times = 100000;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(ReceiveKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
            }

            if (AllData.ContainsKey(ReceiveKey))
            {
                // A reply containing FFFF anywhere is dropped together with its queued request and
                // fetched again with isload set, so the repeat call waits for a fresh reply.
                if (AllData[ReceiveKey].Contains("FFFF"))
                {
                    string ReadTempValueRequestKey = PDFCmd.ReadTempValueRequest + Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1);
                    SendDataAllData.Remove(ReadTempValueRequestKey);

                    AllData.Remove(ReceiveKey);
                    return GetTempValue(TemperatureNum, Length, true);
                }
                else
                {
                    lock (_lock)
                    {
                        return AllData[ReceiveKey];
                    }
                }
            }
            else
                return "";
        }
        /// <summary>
        /// Joins rows 0 to 7 of a page. A row that could not be read adds an empty string, so the
        /// result can be shorter than eight full rows.
        /// </summary>
        public string GetValue(int page)
        {
            StringBuilder res = new StringBuilder();
            for (int i = 0; i < 8; i++)
                res.Append(GetValue(page, i));
            return res.ToString();
        }
        public string GetValue(int page, int row)
        {
            // A row is read under the lock, so a getter on the caller's thread and the DoRead
            // thread take turns on the reply lists and the USB link.
            lock (_lock)
            {
                return GetValue(page, row, 3);
            }
        }

        string GetValue(int page, int row, int trytimes)
        {
            // The key must match what DataRecieved_Parse stores: the ReadResponse prefix, the page
            // as four hex digits and the row as two.
            string ReceiveKey = PDFCmd.ReadResponse + page.ToString("X4") + row.ToString("X2");
            if (!AllData.ContainsKey(ReceiveKey))
            {
                // ReadRow sends the request unless it is recorded as sent and already polls up to
                // 1000 times; this loop adds up to 100 more polls of 1 ms.
                ReadRow(page, row);

                int times = 100;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(ReceiveKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            if (!AllData.ContainsKey(ReceiveKey))
            {
                // Makes three retries by default, each dropping the record of the sent request so
                // that ReadRow asks again; after the last one it calls Reset and returns an empty
                // string.
                if (trytimes > 0)
                {
                    SendDataAllData.Remove(PDFCmd.ReadRequest + Utils.IntToHexString(page, 2) + Utils.IntToHexString(row, 1));
                    return GetValue(page, row, trytimes -= 1);
                }
                else
                {
                    Reset();
                    return "";
                }
            }
            else
            {
                lock (_lock)
                {
                    return AllData[ReceiveKey];
                }
            }
        }

        /// <summary>
        /// Returns the staged image of a row, or the device's row from GetValue when nothing is
        /// staged, so SetValue on an unstaged row changes only its own bytes. A row that cannot be
        /// read gives an empty string, which SetValue refuses.
        /// </summary>
        public string GetWriteValue(int page, int row, int trytimes)
        {
            string ReceiveKey = PDFCmd.WriteRequest + page.ToString("X4") + row.ToString("X2");
            if (!_WriteRowDataAllData.ContainsKey(ReceiveKey))
            {
                return GetValue(page, row);
            }
            else
            {
                lock (_lock)
                {
                    return _WriteRowDataAllData[ReceiveKey];
                }
            }
        }
        public string QueryStatus()
        {
            return "";
        }
        public string ReadRow(int pageNo, int rowNo)
        {
            return ReadRow(pageNo, rowNo, 3);
        }

        string ReadRow(int pageNo, int row, int trytime)
        {
            // The request payload is the page as two bytes, the row as one byte and 32 zero bytes,
            // followed by the FCS from DordaRelHelper.AddFCS.
            string SendData = Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1) + Utils.IntToHexString(0, 32);
            SendData = DordaRelHelper.AddFCS(SendData);
            string ReadRequestKey = PDFCmd.ReadRequest + Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1);
            // SendDataAllData records every request already sent, so each row goes to the device
            // only once until its entry is dropped, as GetValue's retries do, or the list is
            // cleared, as FactoryInit does.
            if (!SendDataAllData.ContainsKey(ReadRequestKey))
            {
                // The reply is parsed straight away, and the request is recorded only after that
                // succeeds. A call that throws therefore leaves the row eligible to be sent again.
                byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ReadRequest + SendData + "AA")).Result.Data;
                DataRecieved_Parse(data);
                SendDataAllData[ReadRequestKey] = PDFCmd.ReadRequest + SendData + "AA";
            }
            //超时处理
            string ReceiveKey = PDFCmd.ReadResponse + Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1);
            // Polls up to 1000 times at 1 ms for the reply key. The return value is always empty,
            // so callers read the row from AllData.
            if (!AllData.ContainsKey(ReceiveKey))
            {
                int times = 1000;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(ReceiveKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }
            }

            return "";
        }


        void DataRecieved_Parse(byte[] Data)
        {
            // The reply is converted to a hex string, and its first four characters decide how
            // many characters form the key and how many form the payload.
            string tempdata = Utils.ToHexString(Data);
            string tempinstruction = tempdata.Substring(0, 4);
            string temp1instruction = tempdata.Substring(0, 2);
            string tempreceiveKey = "";
            string tempdataValue = "";

            switch (tempinstruction)
            {
                // Uses a 12-character key (6 bytes) and a 64-character payload (32 bytes), stored
                // in AllData; a repeated key overwrites the earlier payload.
                case "68AB":
                    tempreceiveKey = tempdata.Substring(0, 12);
                    tempdataValue = tempdata.Substring(12, 64);
                    lock (_lock)
                    {
                        AllData[tempreceiveKey] = tempdataValue;
                    }
                    break;
                // Same split as the branch above, but filed in ReceiveAllData, the list that
                // NewDoWrite checks for echoes of written rows.
                case "6856":
                    tempreceiveKey = tempdata.Substring(0, 12);
                    tempdataValue = tempdata.Substring(12, 64);
                    lock (_lock)
                    {
                        ReceiveAllData[tempreceiveKey] = tempdataValue;
                    }
                    break;
                // Uses a 10-character key and a 68-character payload.
                case "68C3":
                    tempreceiveKey = tempdata.Substring(0, 10);
                    tempdataValue = tempdata.Substring(10, 68);
                    lock (_lock)
                    {
                        AllData[tempreceiveKey] = tempdataValue;
                    }
                    break;
                // Uses an 8-character key and a 12-character payload, which is 6 bytes.
                case "68C1":
                    tempreceiveKey = tempdata.Substring(0, 8);
                    tempdataValue = tempdata.Substring(8, 12);
                    lock (_lock)
                    {
                        AllData[tempreceiveKey] = tempdataValue;
                    }
                    break;
                // The four-character prefix alone is the key, followed by a 76-character payload.
                case "6838":
                    tempreceiveKey = tempdata.Substring(0, 4);
                    tempdataValue = tempdata.Substring(4, 76);
                    lock (_lock)
                    {
                        AllData[tempreceiveKey] = tempdataValue;
                    }
                    break;
            }
            // Checked separately from the switch: replies starting with 66 use an 8-character key
            // and a 120-character payload, and Add throws ArgumentException if the key is already
            // present. Replies matching no case are ignored, and replies too short for their split
            // throw from Substring.
            if (temp1instruction == "66")
            {
                tempreceiveKey = tempdata.Substring(0, 8);
                tempdataValue = tempdata.Substring(8, 120);
                lock (_lock)
                {
                    AllData.Add(tempreceiveKey, tempdataValue);
                }
            }
        }

        public bool StopRecord()
        {
            return StopRecord(3);
        }
        bool StopRecord(int trytimes)
        {
            bool res = false;
            string ReceiveKey = PDFCmd.NewStopRecordResponse;
            try
            {
                // An earlier stop reply is removed first, so each call sends the request. It
                // carries 32 zero bytes plus an FCS and waits up to 10 s.
                if (AllData.ContainsKey(ReceiveKey))
                {
                    AllData.Remove(ReceiveKey);
                }
                if (!AllData.ContainsKey(ReceiveKey))
                {
                    string AllData_Data = Utils.IntToHexString(0, 32);
                    AllData_Data = DordaRelHelper.AddFCS(AllData_Data);
                    ReadResult data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewStopRecordRequest + AllData_Data + "AA")).Result;
                    DataRecieved_Parse(data.Data);

                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(ReceiveKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
                // A missing reply is retried, three times by default, and a reply that arrives
                // succeeds only when its payload starts with 55. Exceptions such as a failed USB
                // call return false with no retry.
                if (!AllData.ContainsKey(ReceiveKey))
                {
                    if (trytimes > 0)
                    {
                        return StopRecord(trytimes -= 1);
                    }
                    return false;
                }
                lock (_lock)
                {
                    if (AllData[ReceiveKey].StartsWith("55"))
                        res = true;
                }
            }
            catch (Exception)
            {
                res = false;
            }

            return res;
        }

        public bool FileCfgNotify(int trytimes)
        {
            bool res = false;
            string ReceiveKey = PDFCmd.CfgFileConfigResponse;
            // Any earlier reply is removed, so the result reflects this request only.
            if (AllData.ContainsKey(ReceiveKey))
            {
                AllData.Remove(ReceiveKey);
            }
            if (!AllData.ContainsKey(ReceiveKey))
            {
                string AllData_Data = Utils.IntToHexString(0, 32);
                AllData_Data = DordaRelHelper.AddFCS(AllData_Data);
                byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.CfgFileConfigRequest + AllData_Data + "AA")).Result.Data;
                DataRecieved_Parse(data);

                // Waits only 10 polls of 100 ms (about 1 s) before retrying, so trytimes 2 means
                // up to three sends. An exception from the USB call is not caught here and reaches
                // the caller.
                int times = 10;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(ReceiveKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            if (!AllData.ContainsKey(ReceiveKey))
            {
                if (trytimes > 0)
                {
                    return FileCfgNotify(trytimes -= 1);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                lock (_lock)
                {
                    if (AllData[ReceiveKey].StartsWith("55"))
                        res = true;
                }
                return res;
            }
        }

        public bool CfgFileConfigCheck(string cmd, out FailReason fr)
        {
            return CfgFileConfigCheck(3, cmd, out fr);
        }
        bool CfgFileConfigCheck(int trytimes, string cmd, out FailReason fr)
        {
            bool res = false;
            string ReceiveKey = PDFCmd.CfgFileConfigCheckResponse;
            if (AllData.ContainsKey(ReceiveKey))
            {
                AllData.Remove(ReceiveKey);
            }
            if (!AllData.ContainsKey(ReceiveKey))
            {
                // The payload is exactly cmd, with no FCS added, between the check command prefix
                // and the AA trailer. CfgDevice passes 55, 5501 or an empty string, and
                // CompareToServerTime passes 56.
                byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.CfgFileConfigCheckRequest + cmd + "AA")).Result.Data;
                DataRecieved_Parse(data);

                int times = 10;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(ReceiveKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            // With no reply, fr becomes CannotConnect once the retries run out. With a reply, fr
            // is None even when the payload does not start with 55 and the result is false.
            if (!AllData.ContainsKey(ReceiveKey))
            {
                if (trytimes > 0)
                {
                    return CfgFileConfigCheck(trytimes -= 1, cmd, out fr);
                }
                else
                {
                    fr = FailReason.CannotConnect;
                    return false;
                }
            }
            else
            {
                lock (_lock)
                {
                    if (AllData[ReceiveKey].StartsWith("55"))
                        res = true;
                    fr = FailReason.None;
                }
                return res;
            }
        }

        public string WriteRow(int pageNo, int RowNo, string pageValue)
        {
            return WriteRow(pageNo, RowNo, pageValue, 3);
        }
        string WriteRow(int pageNo, int RowNo, string pageValue, int trytime)
        {
            // The frame payload is the page as two bytes, the row as one byte and the row data,
            // followed by the FCS; it is sent with the write prefix and AA trailer, and the echo is
            // parsed into ReceiveAllData.
            string SendData = Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(RowNo, 1)
                + pageValue;
            SendData = DordaRelHelper.AddFCS(SendData);
            byte[] data = this.UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.WriteRequest + SendData + "AA")).Result.Data;
            DataRecieved_Parse(data);
            return "";
        }

        public bool SetValue(int page, int row, int index, int length, string value)
        {
            try
            {
                string ReceiveKey = PDFCmd.WriteRequest + page.ToString("X4") + row.ToString("X2");
                string temp = GetWriteValue(page, row, 3);
                if (string.IsNullOrEmpty(temp))
                    throw new Exception("Can not get value");
                // The value is hex with two characters per byte, so a length of 2 needs a
                // 4-character value.
                if (value.Length != length * 2)
                    throw new Exception("400 invalid value and length");
                // Splices the value into the staged row at byte offset index. With index 3 and
                // length 2, characters 0 to 5 are kept, 4 characters are inserted and the row
                // resumes at character 10. A range past the end of the row throws from Substring,
                // and the method returns false.
                string tempResult = temp.Substring(0, index * 2) + value + temp.Substring(index * 2 + length * 2);
                lock (_lock)
                {
                    // Only the staged copy changes; nothing reaches the device until DoWrite.
                    _WriteRowDataAllData[ReceiveKey] = tempResult;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion INewDevice member

        /// <summary>
        /// Decimal text of DeviceID, so model 00FF gives 255.
        /// </summary>
        public string PID { get { return Convert.ToString(DeviceID); } }
        public string VID { get; set; }
        public bool OpenCalibration()
        {
            return false;
        }

        public bool CloseCalibration()
        {
            return false;
        }

        public bool CalibrationReminder(DateTime CalibrationDate, int CalibrationValidPeriod)
        {
            return false;
        }

        public bool CalibrationTemperatureData()
        {
            return false;
        }
        /// <summary>
        /// Runs the file configuration sequence: notify the device, copy the file to DiskNum, check
        /// the device clock, then send the confirmation command. Each failing step records its
        /// error in comResObject.ErrorMes and stops; full success leaves ErrorMes unchanged.
        /// </summary>
        public void CfgDevice(int trytimes, IDevice Device_Connected, byte[] byteReader, ref ComResObject comResObject, bool? NtpCheckRes)
        {
            string cmd = "";
            if (this.FileCfgNotify(trytimes))
            {

            }
            else
            {
                comResObject.ErrorMes = ErrorMessage.NotificationDeviceStartConfigurationError;
                return;
            }

            // The file is copied only after the device has answered the notification with 55.
            if (!ITAG4Device.SaveCfgFileToDisk(DiskNum, byteReader))
            {
                comResObject.ErrorMes = ErrorMessage.ErrorApplyingConfigurationProfile;
                return;
            }
            else
            {
                ErrorMessage? errorMes = null;
                if (this.CheckingRTCC(out errorMes))
                {
                    // A null NtpCheckRes sends 55 and true sends 5501. False leaves cmd empty, so
                    // an empty payload is sent.
                    if (NtpCheckRes != null)
                    {
                        if ((bool)NtpCheckRes)
                            cmd = "5501";
                    }
                    else
                    {
                        cmd = "55";
                    }
                }
                else
                {
                    // On a clock failure the error from CheckingRTCC is passed on, and no
                    // confirmation is sent.
                    cmd = "56";
                    comResObject.ErrorMes = errorMes;
                    return;
                }
                FailReason fr = FailReason.None;
                if (!this.CfgFileConfigCheck(cmd, out fr))
                {
                    comResObject.ErrorMes = ErrorMessage.CheckConfigurationResError;
                    return;
                }
            }
        }

        public static bool SaveCfgFileToDisk(string Disk, byte[] byteReader)
        {
            try
            {                
                string fileName = "te.cfg";
                // Disk is joined to te.cfg exactly as given, so it must already end with a path
                // separator.
                string diskPath = Disk + fileName;

                FileInfo fi1 = new System.IO.FileInfo(diskPath);
                // An existing file gets its creation time set to the local current time before
                // Utils.SaveTheFile writes the bytes.
                if (fi1.Exists)
                {
                    fi1.CreationTime = DateTime.Now;
                }

                Utils.SaveTheFile(byteReader, diskPath);

                return true;
            }
            catch (Exception)
            {
                // Any exception, such as a missing drive, results in false.
                return false;
            }
        }

        /// <summary>
        /// Returns the CompareToServerTime code: 0 when within 10 s or when no usable answer came,
        /// 22 when further off, and 21 after nine connection failures.
        /// </summary>
        public int NTPTimeCheck(out FailReason fr)
        {
            return CompareToServerTime(out fr);
        }
        /// <summary>
        /// 获取线上网络时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetNetworkTime()
        {
            // DateTime.MinValue is replaced on success, and failures return DateTime.UtcNow.
            // Callers therefore cannot tell a server time from the local clock.
            DateTime dateTime = DateTime.MinValue;
            try
            {
                //NTP message size - 16 bytes of the digest (RFC 2030)
                var ntpData = new byte[48];

                //Setting the Leap Indicator, Version Number and Mode values
                //LI = 0 (no warning)
                //VN = 3 (IPv4 only)
                //Mode = 3 (Client Mode)
                ntpData[0] = 0x1B;

                // Takes the first address that DNS returns and queries it over an IPv4 UDP socket
                // on port 123.
                IPAddress[] addresses = Dns.GetHostEntry("ntp.ntsc.ac.cn").AddressList;

                var ipEndPoint = new IPEndPoint(addresses[0], 123);
                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                socket.Connect(ipEndPoint);
                //Stops code hang if NTP is blocked
                socket.ReceiveTimeout = 3000;

                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();

                //To get the "Transmit Timestamp" subarray
                //only 4bytes from 40 are the seconds since 1/1/1900, so we only need to do this.
                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                //Swap endianness
                intPart = this.SwapEndianness(intPart);
                fractPart = this.SwapEndianness(fractPart);

                // Seconds become milliseconds, and the 32-bit fraction is scaled by 1000/2^32, so
                // a fraction of 0x80000000 adds 500 ms.
                var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

                // Counting from the NTP era start in UTC keeps the result in UTC, comparable with
                // the device time and DateTime.UtcNow.
                dateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)milliseconds);

                return dateTime;
            }
            catch (Exception)
            {
                Console.WriteLine("connect to ntpServer:" + "ntp.ntsc.ac.cn" + " failed");
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Reverses the byte order of the low 32 bits. This turns NTP's big-endian fields into
        /// their values after BitConverter read them little-endian on a little-endian host:
        /// 0x12345678 becomes 0x78563412.
        /// </summary>
        private uint SwapEndianness(ulong x)
        {
            return
                (uint)(((x & 0x000000ff) << 24) + ((x & 0x0000ff00) << 8) + ((x & 0x00ff0000) >> 8) + ((x & 0xff000000) >> 24));
        }
        [Obsolete("use NTPTimeHelper.LocalVsNTPcheck instead")]
        public int CompareToServerTime(out FailReason fr)
        {
            int tempres = 0;
            int times = 9;
            string cmd = "56";
            fr = FailReason.None;
            DateTime servertime;

            string[] servers = {
                                    "time-c.nist.gov",
                                    "time-d.nist.gov",
                                    "nist1-macon.macon.ga.us",
                                    "wolfnisttime.com",
                                    "nist.netservicesgroup.com",
                                    "nisttime.carsoncity.k12.mi.us",
                                    "nist1-lnk.binary.net",
                                    "wwv.nist.gov",
                                    "time.nist.gov",
                                    "utcnist.colorado.edu",
                                    "utcnist2.colorado.edu",
                                    "nist-time-server.eoni.com",  //Phoenix
                                    "nist-time-server.eoni.com"  //Phoenix
                                };

            Random rnd = new Random();

            // Shuffles the list by sorting on random keys and tries at most nine servers.
            foreach (var server in servers.OrderBy(x => rnd.NextDouble()).Take(9))
            {
                try
                {
                    string timecheckString = string.Empty;
                    using TcpClient tclient = new TcpClient();

                    // Uses the daytime service on TCP port 13. If a connection is not made within
                    // 1000 ms, the string stays empty and the next server is tried.
                    if (tclient.ConnectAsync(server, 13).Wait(1000))
                    {
                        using (var sr = new StreamReader(tclient.GetStream()))
                        {
                            timecheckString = sr.ReadToEnd();
                        }
                    }

                    if (!string.IsNullOrEmpty(timecheckString))
                    {
                        string[] ss = timecheckString.Split(' ');
                        // Fields are split on single spaces: index 1 is yy-mm-dd, index 2 is
                        // hh:mm:ss and index 5 is the health flag. Any value but 0 skips the
                        // server.
                        if (ss.Length >= 6)
                        {
                            string health = ss[5];//0 is health
                            if (health == "0")
                            {
                                string[] ss1 = ss[1].Split('-');
                                //day=[10011];[yy-mm-dd]utc;[hh:mm:ss]06
                                string[] ss2 = ss[2].Split(':');
                                // The two-digit year is offset by 2000. The time parsed is the
                                // server's UTC time.
                                servertime = new DateTime(Convert.ToInt32(ss1[0]) + 2000, Convert.ToInt32(ss1[1]), Convert.ToInt32(ss1[2]), Convert.ToInt32(ss2[0]), Convert.ToInt32(ss2[1]), Convert.ToInt32(ss2[2]));

                                //UTC
                                DateTime localtime = DateTime.UtcNow;

                                //秒级比较
                                if (Math.Abs((localtime - servertime).TotalSeconds) > 10)
                                {
                                    // A gap of more than 10 s between server and local UTC returns
                                    // 22. Within 10 s, 0 is returned at once and no further
                                    // servers are asked.
                                    return tempres = (int)ErrorMessage.TimeDifferenceFound;
                                }
                                else
                                {
                                    return tempres;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Only exceptions count toward the nine-failure limit; on the ninth, 56 is
                    // sent through CfgFileConfigCheck and 21 is returned. Empty or unhealthy
                    // answers don't count, so running out of servers that way returns 0.
                    times -= 1;
                    if (times == 0)
                    {
                        this.CfgFileConfigCheck(cmd, out fr);
                        return tempres = (int)ErrorMessage.InternetConnectionError;
                    }
                }
            }

            return tempres;
        }

        public bool CanProgram()
        {
            // The product name, with spaces turned into underscores, is matched case-insensitively
            // against the NoReuseDevice names. Those models are blocked only when RunStatus is 4
            // or 5, and all other models can always be programmed.
            if (Enum.TryParse(ProductName.Replace(" ", "_"), true, out Common.DeviceField.NoReuseDevice NoReuseDevice))
            {
                if (RunStatus != (int)Common.DeviceField.NoReuseDeviceStatus.Recording && RunStatus != (int)Common.DeviceField.NoReuseDeviceStatus.Stopped)
                { return true; }
                else return false;
            }
            else
            {
                return true;
            }
        }
        public bool FactoryInit(IDevice ConnectDevice, string serialNumber, string model, string tripNo)
        {
                string ReceiveKey = PDFCmd.FactoryInitResponse;
                // Any earlier factory reply is removed. The replies are parsed, but the result
                // depends only on the final serial and model comparison.
                if (AllData.ContainsKey(ReceiveKey))
                {
                    AllData.Remove(ReceiveKey);
                }
                if (!AllData.ContainsKey(ReceiveKey))
                {
                    for (int i = 0; i < 8; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                // A 0x prefix is found case-insensitively and the first two
                                // characters are dropped, so 0x1234 and 1234 both become 1234.
                                string temp = model.ToLower();
                                if (temp.Contains("0x"))
                                    model = model.Substring(2);
                                string msg = model;
                                // Each serial character becomes two lowercase hex digits of its
                                // low byte, and the row is padded with F to 32 characters. Model
                                // 1234 with serial AB gives 12344142 followed by 24 F characters;
                                // text already longer than 32 characters is sent unpadded.
                                for (int j = 0; j < serialNumber.Length; j++)
                                {
                                    msg += (((byte)serialNumber[j]).ToString("x2"));
                                }
                                int max = 32 - msg.Length;
                                for (int j = 0; j < max; j++)
                                {
                                    msg += "F";
                                }
                                FactoryInitWriteData(msg, i);
                                break;
                            case 1:
                                // Rows with no user data are written as all F from GetMsg.
                                FactoryInitWriteData(GetMsg(), i);
                                break;
                            case 2:
                                FactoryInitWriteData(GetMsg(), i);
                                break;
                            case 3://tripNo
                                msg = string.Empty;
                                // An empty or null trip number means row 3 is not written.
                                if (string.IsNullOrEmpty(tripNo))
                                {
                                    break;
                                }
                                for (int j = 0; j < tripNo.Length; j++)
                                {
                                    msg += (((byte)tripNo[j]).ToString("x2"));
                                }
                                max = 32 - msg.Length;
                                for (int j = 0; j < max; j++)
                                {
                                    msg += "F";
                                }
                                FactoryInitWriteData(msg, i);
                                break;
                            case 4:
                                FactoryInitWriteData(GetMsg(), i);
                                break;
                            case 5:
                                FactoryInitWriteData(GetMsg(), i);
                                break;
                            case 6:
                                FactoryInitWriteData(GetMsg(), i);
                                break;
                            case 7:
                                FactoryInitWriteData(GetMsg(), i);
                                break;
                        }
                    }
                }
                // Clearing every cache makes the comparison below read the serial number and model
                // fresh from the device.
                SendDataAllData.Clear();
                ReceiveAllData.Clear();
                AllData.Clear();
            // The model must be given as four hex digits, after any 0x, to match
            // DeviceID.ToString("x4") in either case: 12ab and 12AB both can match.
            if (ConnectDevice.SerialNumber.Equals(serialNumber) && ConnectDevice.DeviceID.ToString("x4").Equals(model, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read replies keyed by response prefix, page and row, or by command reply prefix; getters
        /// and command methods poll this list.
        /// </summary>
        public SortedList<string, string> AllData = new SortedList<string, string>();
        /// <summary>
        /// Write echoes, which NewDoWrite compares against the staged rows.
        /// </summary>
        public SortedList<string, string> ReceiveAllData = new SortedList<string, string>();
        /// <summary>
        /// Requests already sent or queued, keyed by request prefix, page and row; ReadRow and
        /// GetTempValue skip any key found here.
        /// </summary>
        public SortedList<string, string> SendDataAllData = new SortedList<string, string>();
        /// <summary>
        /// Staged row images keyed by WriteRequest, page and row. SetValue builds them or
        /// WriteRowDataAllData replaces them, and DoWrite sends them.
        /// </summary>
        SortedList<string, string> _WriteRowDataAllData = new SortedList<string, string>();
        /// <summary>
        /// Guards the lists while parse results are stored, while waiting callers check for their
        /// keys and while GetValue reads a row.
        /// </summary>
        public object _lock = new object();

        /// <summary>
        /// Set by a completed DoRead scan, which stops repeated full scans.
        /// </summary>
        private bool ReadDone = false;

        private bool _ConnectCompleted = false;
        /// <summary>
        /// Each factory row is addressed by the byte offset index * 32, written as two hex digits,
        /// with a fixed length of 32 (hex 20): row 3 sends offset 60. SerialNumber and TripNo are
        /// read from the device here, so each call may trigger page reads.
        /// </summary>
        private void FactoryInitWriteData(string msg, int index)
        {
            byte[] receiveData = this.UsbDevice.WriteAndReadAsync(DordaRelHelper.GetLinkBytes(PDFCmd.FactoryInitRequest + (index * 32).ToString("x2") + 32.ToString("x2"), msg, "AA", SerialNumber, TripNo)).Result.Data;
            DataRecieved_Parse(receiveData);
        }
        private string GetMsg()
        {
            // Replaces every 0 in the zero string from IntToHexString with F, giving an all-F row
            // of the same length.
            string msg = Utils.IntToHexString(0, 32);
            msg = msg.Replace('0', 'F');
            return msg;
        }
        volatile bool isread = false;
    }
}
