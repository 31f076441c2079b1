/*
 * Caches every logger reply in sorted lists keyed by a reply prefix plus page and row in hex.
 * Nearly every read or command follows one pattern: build a hex frame with a frame check sequence,
 * send it through the USB device and parse the reply on the same thread, then poll the cache under
 * a shared lock with a bounded sleep loop and retry a fixed number of times. Connecting loads
 * memory pages on background threads, and the device properties cut fields out of cached pages,
 * fetching a page when it is missing. Writing a configuration takes two steps: SetValue stages row
 * edits, then DoWrite pushes each row, compares the echoes, and needs a clock check and a
 * configuration acknowledgement before it reports success. Every outcome of DoWrite clears all
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Device.Net;
using DordaRelCommon;
using TorvaRix.Common;

namespace TorvaRix
{
    /// <summary>
    /// Data stays null until connectDevice runs, so members that read Data (DoRead, DoWrite,
    /// OverallAlarmStatus, SaveCfgFileToDisk) need a connect first.
    /// </summary>
    public class TempodDevice : IDevice
    {
        public IBaseData Data { get; set; }

        private bool _isUpdateFirmwareCompleted = false;

        public bool isUpdateFirmwareCompleted => _isUpdateFirmwareCompleted;

        /// <summary>
        /// Becomes true only after DoRead has fetched every page it needs without an exception.
        /// </summary>
        private bool _ConnectCompleted = false;
        public bool isConnectCompleted { get => _ConnectCompleted;}

        #region HidR0Lib

        /// <summary>
        /// Save the decoded received data into the class to ready for the UI layer obtain.
        /// </summary>
        /// <param name="Data"></param>
        private void DataRecieved_Parse(byte[] Data)
        {
            // The reply is handled as a hex string, so every offset below counts two characters
            // per byte. The first four characters select a fixed-layout reply and the first two
            // select a command-style reply.
            string DataReceived = Utils.ToHexString(Data);

            string strHeader = DataReceived.Substring(0, 4);
            string strCmd = DataReceived.Substring(0, 2);

            string strKey = string.Empty, strValue = string.Empty;

            switch (strHeader)
            {
                // The key is the first 12 characters (six bytes) and the value is the next 64 (32
                // bytes), so the reply needs at least 76 characters or Substring throws
                // ArgumentOutOfRangeException to the caller. The indexer overwrites an earlier
                // reply with the same key.
                case "68AB":
                    strKey = DataReceived.Substring(0, 12);
                    strValue = DataReceived.Substring(12, 64);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;

                // Same 12 plus 64 layout as the previous branch, but stored in ReceiveAllData
                // instead of AllData.
                case "6856":
                    strKey = DataReceived.Substring(0, 12);
                    strValue = DataReceived.Substring(12, 64);
                    lock (_lock)
                    {
                        ReceiveAllData[strKey] = strValue;
                    }
                    break;

                // The key is 10 characters and the value 68, so the reply needs 78 characters in
                // all.
                case "68C3":
                    strKey = DataReceived.Substring(0, 10);
                    strValue = DataReceived.Substring(10, 68);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;

                // The key is 8 characters and the value 12, so the reply needs 20 characters.
                case "68C1":
                    strKey = DataReceived.Substring(0, 8);
                    strValue = DataReceived.Substring(8, 12);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;

                // Only the four-character header is the key, so each new reply of this kind
                // replaces the previous one. The value is 76 characters, 80 in all.
                case "6838":
                    strKey = DataReceived.Substring(0, 4);
                    strValue = DataReceived.Substring(4, 76);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;

                // Same 8 plus 12 layout as the earlier eight-character-key branch.
                case "810B":
                    strKey = DataReceived.Substring(0, 8);
                    strValue = DataReceived.Substring(8, 12);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;
            }

            // These command-style replies carry an 8-character key and a 120-character value, 128
            // characters in all. They use Add rather than the indexer, so a second reply whose key
            // is already cached throws ArgumentException, and that reaches the caller of
            // DataRecieved_Parse.
            if (strCmd == "66")
            {
                strKey = DataReceived.Substring(0, 8);
                strValue = DataReceived.Substring(8, 120);
                lock (_lock)
                {
                    AllData.Add(strKey, strValue);
                }
            }

            // Same 8 plus 120 layout and same duplicate rule, stored in ReceiveAllData.
            if (strCmd == "76")
            {
                strKey = DataReceived.Substring(0, 8);
                strValue = DataReceived.Substring(8, 120);
                lock (_lock)
                {
                    ReceiveAllData.Add(strKey, strValue);
                }
            }

            if (strCmd == "77")
            {
                strKey = DataReceived.Substring(0, 8);
                strValue = DataReceived.Substring(8, 120);
                lock (_lock)
                {
                    ReceiveAllData.Add(strKey, strValue);
                }
            }
        }

        /// <summary>
        /// Get specified page number / row number value then return the value. 
        /// </summary>
        /// <param name="temperatureNum">start page number</param>
        /// <param name="length">row number</param>
        /// <returns></returns>
        public bool isGetTempValue(int TemperatureNum, int Length)
        {
            // Builds the key GetTempValue caches under: reading 16 with length 8 gives
            // ReadTempValueResponse + "0010" + "08". It only checks presence and never sends a
            // request.
            string strKey = PDFCmd.ReadTempValueResponse + TemperatureNum.ToString("X4") + Length.ToString("X2");
            return AllData.ContainsKey(strKey);
        }

        #endregion

        #region IDevice

        /// <summary>
        /// Connect to the device currently.
        /// </summary>
        /// <returns></returns>
        public bool connectDevice(bool isReading)
        {
            try
            {
                // Starts from an empty reply cache and an empty record of sent requests, so values
                // read from an earlier connection are not reused. Clearing ReadDone makes the next
                // DoRead fetch pages again.
                AllData = new SortedList<string, string>();
                SendDataAllData = new SortedList<string, string>();

                ReadDone = false;
                // Data is replaced on each connect.
                Data = new TempodData(this);
                if (ProductName != null)
                    ProductName.Trim();

                return true;
            }
            catch (Exception)
            {
                // Any exception here, including one raised while ProductName reads page 0 from the
                // device, is reported as false.
                return false;
            }
        }

        /// <summary>
        /// Always returns true. GetValue and DoRead call it after a failure.
        /// </summary>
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

            // When no acknowledgement is cached yet, the configuration request is sent and the
            // cache is polled every 100 ms for up to about 10 s.
            string strKey = PDFCmd.ConfigurationResponse;
            try
            {
                if (!AllData.ContainsKey(strKey))
                {
                    string send = Utils.IntToHexString(0, 32);
                    send = DordaRelHelper.AddFCS(send);
                    byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ConfigurationRequest + send + "AA")).Result.Data;
                    DataRecieved_Parse(datas);

                    int waitTimeout = 100;
                    while (waitTimeout-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(strKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }

                // If the key never arrived, the indexer throws KeyNotFoundException, which the
                // catch below turns into false. Only a value starting with "55" counts as success.
                if (AllData[strKey].StartsWith("55"))
                    res = true;
            }
            catch (Exception)
            {
                res = false;
            }

            return res;
        }

        public bool connectDeviceWithRead()
        {
            bool res = connectDevice(false);

            if (res)
            {
                isread = false;
                // The first thread pre-reads pages 1 to 6, rows 0 to 7 of each, except that page 4
                // stops after row 4 and page 5 stops after row 3. That makes 41 rows in total.
                Thread readRowsThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        for (int page = 1; page < 7; page++)
                        {
                            for (int h = 0; h < 8; h++)
                            {
                                ReadRow(page, h);
                                if (page == 4 && h == 4)
                                {
                                    break;
                                }
                                else if (page == 5 && h == 3)
                                {
                                    break;
                                }
                            }
                        }
                        isread = true;
                    }
                    catch
                    {
                        // A failed read also ends the wait below; DoRead then reads what is
                        // missing.
                        isread = true;
                    }
                }));
                readRowsThread.IsBackground = true;
                readRowsThread.Start();

                // The calling thread spins on isread, so DoRead below starts only after the
                // pre-read has ended.
                while (!isread)
                {

                }

                // The full page read runs in the background, so this method returns while DoRead
                // is still filling the cache. Schedule and isConnectCompleted show its progress.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        DoRead();
                    }
                    catch
                    {

                    }
                }));
                thread.IsBackground = true;
                thread.Start();

            }

            return res;
        }

        public bool disconnectDevice()
        {
            // Clearing ReadDone makes the next DoRead fetch every page again.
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
        /// Percentage set by DoRead as it passes each page index.
        /// </summary>
        public double Schedule => _Schedule;
        double _Schedule = 0;

        public void DoRead()
        {
            #region Thread pbRead

            if (!ReadDone)
            {
                try
                {
                    #region 
                    // The count of pages to fetch is 10 plus one page for every 128 logged
                    // readings. With 1000 readings this is 10 + 7 = 17, so pages 0 to 17 are read,
                    // eight rows each.
                    int totalTemp = Data.CH1LogCount;
                    int NeedReadRowNum = 10 + totalTemp / 128;

                    // The loop passes a fixed 600 indexes but requests only pages up to
                    // NeedReadRowNum. GetValue answers from the cache for rows already pre-read.
                    for (int page = 0; page < 600; page++)
                    {
                        if (page <= NeedReadRowNum)
                        {
                            for (int h1 = 0; h1 < 8; h1++)
                                GetValue(page, h1);
                        }
                        // With NeedReadRowNum 17 the value reaches 100 at page 17 (18 * 100 / 18)
                        // and stays there for the later indexes.
                        _Schedule = (Convert.ToDouble(Math.Min(page, NeedReadRowNum) + 1) * 100) / Convert.ToDouble(NeedReadRowNum + 1);
                    }
                    // Both flags are set only when the loop finishes without an exception.
                    _ConnectCompleted = true;
                    ReadDone = true;
                    #endregion
                }
                catch (Exception ex)
                {
                    // On failure ReadDone stays false so a later DoRead starts over. The exception
                    // is only written to the console.
                    ReadDone = false;
                    Console.WriteLine(ex.Message + ex.StackTrace);
                    Reset();
                }
            }
            #endregion
        }
        public int DoWrite()
                {
                    // Records the UTC moment of the write in Data before any row is sent.
                    // NewDoWrite then allows three retries after an exception.
                    Data.WriteTime = DateTime.UtcNow;

                    return NewDoWrite(3);
                }
        /// <summary>
        /// 更改时间校验新写法
        /// </summary>
        /// <returns></returns>

        private int NewDoWrite(int trytimes)
        {
            try
            {
                #region NewDoWrite
                //根据pagenumber和row获取对应value值，写入对象中
                foreach (KeyValuePair<string, string> pair in _WriteRowDataAllData)
                {
                    // Page and row are parsed back from the staged key, which SetValue and
                    // GetWriteValue build as WriteRequest plus four hex digits of page and two of
                    // row. Offset 6 therefore assumes a six-character prefix; a key ending in
                    // "000703" gives page 7, row 3.
                    int pageNumber = Convert.ToInt32(pair.Key.Substring(6, 4), 16);
                    int row = Convert.ToInt32(pair.Key.Substring(10, 2), 16);
                    WriteRow(pageNumber, row, pair.Value);

                    // For each row, waits up to 100 polls of 10 ms (about 1 s) for the echo to
                    // appear in ReceiveAllData. A missing echo is not an error here, but it makes
                    // the comparison below fail.
                    string strKey_back = PDFCmd.WriteResponse + pageNumber.ToString("X4") + row.ToString("X2");
                    if (!ReceiveAllData.ContainsKey(strKey_back))
                    {
                        int waitTimeout = 100;
                        while (waitTimeout-- > 0)
                        {
                            lock (_lock)
                            {
                                if (ReceiveAllData.ContainsKey(strKey_back))
                                {
                                    break;
                                }
                            }

                            Thread.Sleep(10);
                        }
                    }
                }

                //满足复合条件后，对照两个对象
                bool res1 = false;
                // Gives late echoes 300 ms to arrive before the comparison.
                Thread.Sleep(300);
                // Every staged row needs an echo equal to its staged value. The first missing or
                // different row ends the loop with res1 false. With no staged rows the loop never
                // runs and res1 stays false.
                foreach (KeyValuePair<string, string> pair in _WriteRowDataAllData)
                {

                    int pageNumber = Convert.ToInt32(pair.Key.Substring(6, 4), 16);
                    int row = Convert.ToInt32(pair.Key.Substring(10, 2), 16);
                    string strKey_back = PDFCmd.WriteResponse + pageNumber.ToString("X4") + row.ToString("X2");

                    if (ReceiveAllData.ContainsKey(strKey_back))
                    {
                        if (pair.Value == ReceiveAllData[strKey_back])
                        {
                            res1 = true;
                        }
                        else
                        {
                            res1 = false;
                            break;
                        }
                    }
                    else
                    {
                        res1 = false;
                        break;
                    }
                }

                // Success needs, in this order, matching echoes, a device clock within 3 s of UTC
                // (with up to three retries) and a configuration acknowledgement. Short-circuiting
                // skips both device queries once the echoes have failed.
                ErrorMessage? errorMessage = new ErrorMessage?();

                //系统时间校验
                if (res1 && CheckingRTCC(3, out errorMessage) && Configuration())
                {
                    // All the caches are cleared on every outcome, so the next write starts with
                    // no staged rows and no stale replies.
                    ReceiveAllData = new SortedList<string, string>();
                    _WriteRowDataAllData = new SortedList<string, string>();
                    AllData = new SortedList<string, string>();
                    SendDataAllData = new SortedList<string, string>();
                    return 1; //写入成功
                }
                else
                {
                    ReceiveAllData = new SortedList<string, string>();
                    _WriteRowDataAllData = new SortedList<string, string>();
                    AllData = new SortedList<string, string>();
                    SendDataAllData = new SortedList<string, string>();

                    return -1; //校验失败。。。
                }
                #endregion
            }
            catch (Exception)
            {
                // After an exception the reply caches are cleared and the method calls itself with
                // one try fewer, sending the staged rows again. It returns 0 only when no tries
                // remain, and only then drops the staged rows.
                ReceiveAllData = new SortedList<string, string>();
                AllData = new SortedList<string, string>();
                SendDataAllData = new SortedList<string, string>();
                if (trytimes > 0)
                {
                    return NewDoWrite(trytimes -= 1);
                }
                else
                {
                    _WriteRowDataAllData = new SortedList<string, string>();
                    return 0; // Communication failure
                }
            }
        }



        public bool CheckingRTCC(out ErrorMessage? errorMessage)
        {
            // Allows one retry after an exception, fewer than the three used by NewDoWrite.
            return CheckingRTCC(1, out errorMessage);
        }
        /// <summary>
        /// 对系统时间的校验
        /// </summary>
        /// <returns>bool true正常  false 系统时间异常</returns>
        public bool CheckingRTCC(int trytimes, out ErrorMessage? errorMessage)
        {
            string strKey = PDFCmd.NewCheckingRTCCResponse;
            try
            {
                // 如果不是第一次发送message依赖于上次所得结果，第一次发送时不存在key=strKey时，没有remove操作
                if (AllData.ContainsKey(strKey))
                {
                    AllData.Remove(strKey);
                }
                if (!AllData.ContainsKey(strKey))
                {
                    // The request body is a zero-filled payload with a frame check sequence. The
                    // reply is parsed at once, and the 10 s poll below matters only if that reply
                    // did not carry the expected key.
                    string rtccCmd = Utils.IntToHexString(0, 6);
                    rtccCmd = DordaRelHelper.AddFCS(rtccCmd);
                    byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewCheckingRTCCRequest + rtccCmd + "AA")).Result.Data;
                    DataRecieved_Parse(datas);
                    int waitTimeout = 100;
                    while (waitTimeout-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(strKey))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
                // A reply starting with "00" is treated as a clock error.
                bool res = AllData[strKey].StartsWith("00");
                if (res)
                {
                    errorMessage = ErrorMessage.ConfigurationTimeError;
                    return false;
                }
                else
                {
                    byte[] bytes = Utils.HexToByte(AllData[strKey]);
                    // The reply bytes are the year past 2000, month, day, hour, minute and second.
                    // Out-of-range values make the constructor throw, which leads into the retry
                    // path. The device time is compared as UTC.
                    DateTime deviceTime = new DateTime(2000 + bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                    DateTime GreenWichTimeNow = DateTime.UtcNow;

                    // Both bounds are strict: a device at 12:00:02 against UTC 12:00:00 passes,
                    // but exactly 3 s apart fails.
                    if (deviceTime < GreenWichTimeNow.AddSeconds(3) && deviceTime > GreenWichTimeNow.AddSeconds(-3))
                    {
                        errorMessage = null;
                        return true;
                    }
                    else
                    {
                        errorMessage = ErrorMessage.ConfigurationTimeError;
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                // An inner exception thrown from a MoveNext method is reported as DeviceNotfound
                // without a retry. Any other exception retries until trytimes reaches zero.
                if (ex.InnerException != null && ex.InnerException.TargetSite.Name.Equals("MoveNext"))
                {
                    errorMessage = ErrorMessage.DeviceNotfound;
                    return false;
                }
                if (trytimes > 0)
                    return CheckingRTCC(trytimes -= 1, out errorMessage);
                else
                {
                    errorMessage = ErrorMessage.ConfigurationTimeError;
                    return false;
                }

            }
        }
        public string GetCRC16Check()
        {
            return "";
        }

        public string GetTempValue(int TemperatureNum, int Length)
        {
            // Non-blocking form: it sends the request once and returns "" while no value is
            // cached.
            return GetTempValue(TemperatureNum, Length, false);
        }
        public string GetTempValue(int TemperatureNum, int Length, bool isload)
        {
            string strKey = PDFCmd.ReadTempValueResponse + TemperatureNum.ToString("X4") + Length.ToString("X2");

            if (!AllData.ContainsKey(strKey))
            {
                // The request is sent and its reply parsed, then recorded in SendDataAllData under
                // the request key, and only if it is not already recorded, so repeated calls send
                // no duplicates.
                string strSend = Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1) + Utils.IntToHexString(0, 60);
                string str = PDFCmd.ReadTempValueRequest + Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1);

                if (!SendDataAllData.ContainsKey(str))
                {
                    byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ReadTempValueRequest + strSend)).Result.Data;
                    DataRecieved_Parse(datas);
                    SendDataAllData[str] = PDFCmd.ReadTempValueRequest + strSend;
                }

                if (isload)
                {
                    // When isload is true, waits up to 100000 polls of 1 ms for the value to
                    // appear.
                    int waitTimeout = 100000;
                    while (waitTimeout-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(strKey))
                            {
                                break;
                            }
                        }

                        Thread.Sleep(1);
                    }
                }
            }

            if (AllData.ContainsKey(strKey))
            {
                // A value containing "FFFF" is discarded together with its queued request, and the
                // read is repeated in blocking mode.
                if (AllData[strKey].Contains("FFFF"))
                {
                    //可能设备没有正确往电脑传数据，重新获取
                    string str = PDFCmd.ReadTempValueRequest + Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1);

                    SendDataAllData.Remove(str);
                    AllData.Remove(strKey);
                    return GetTempValue(TemperatureNum, Length, true);
                }
                else
                {
                    lock (_lock)
                    {
                        return AllData[strKey];
                    }
                }
            }
            else
                return "";
        }

        public string GetValue(int page)
        {
            // Joins rows 0 to 7 of a page in order. A row that could not be read adds an empty
            // string.
            StringBuilder strValue = new StringBuilder();
            for (int i = 0; i < 8; i++)
                strValue.Append(GetValue(page, i));
            return strValue.ToString();
        }
        public string GetValue(int page, int row)
        {
            // Three extra attempts by default. A row is read under the lock, so a getter on the
            // caller's thread and the DoRead thread take turns on the reply lists and the USB
            // link.
            lock (_lock)
            {
                return GetValue(page, row, 3);
            }
        }
        private string GetValue(int page, int row, int trytimes)
        {
            // The cache key is ReadResponse plus the page as four hex digits and the row as two,
            // so page 4 row 0 gives the suffix "000400".
            string strKey = PDFCmd.ReadResponse + page.ToString("X4") + row.ToString("X2");

            // Whether to send the read CMD to the device again.
            if (!AllData.ContainsKey(strKey))
            {
                // ReadRow parses the reply on this thread, so the 100 ms poll that follows usually
                // finds the key at once.
                ReadRow(page, row);

                int waitTimeout = 100;
                while (waitTimeout-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(strKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }

            }

            if (!AllData.ContainsKey(strKey))
            {
                // After four attempts in total the device is reset and an empty string is
                // returned. The properties below then cut their fields from that empty string.
                // Each attempt drops the record of the sent request, so ReadRow asks again.
                if (trytimes > 0)
                {
                    SendDataAllData.Remove(PDFCmd.ReadRequest + Utils.IntToHexString(page, 2) + Utils.IntToHexString(row, 1));
                    return GetValue(page, row, trytimes -= 1);
                }
                else
                {
                    this.Reset();
                    return "";
                }
            }
            else
            {
                lock (_lock)
                {
                    return AllData[strKey];
                }
            }
        }
        public string GetWriteValue(int page, int row, int trytimes)
        {
            // Staged rows use the same key that SetValue updates and NewDoWrite parses. A row not
            // yet staged starts as the device's current row, so SetValue changes only its own
            // bytes, and that starting value is stored so later edits build on it.
            string strKey = PDFCmd.WriteRequest + page.ToString("X4") + row.ToString("X2");

            if (!_WriteRowDataAllData.ContainsKey(strKey))
            {
                string str = GetValue(page, row);
                _WriteRowDataAllData[strKey] = str;
                return str;
            }
            else
            {
                lock (_lock)
                {
                    return _WriteRowDataAllData[strKey];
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
        private string ReadRow(int pageNo, int row, int trytime)
        {
            // The payload is page, row and a zero-filled body with a frame check sequence. The
            // closing "AA" is added outside the checksum.
            string strSend = Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1) + Utils.IntToHexString(0, 32);
            strSend = DordaRelHelper.AddFCS(strSend);
            string s = PDFCmd.ReadRequest + Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1);
            // A request already recorded in SendDataAllData is not sent again until GetValue's
            // retries drop the record. The record is written only after the reply has been
            // parsed.
            if (!SendDataAllData.ContainsKey(s))
            {
                byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ReadRequest + strSend + "AA")).Result.Data;
                DataRecieved_Parse(datas);
                SendDataAllData[s] = PDFCmd.ReadRequest + strSend + "AA";
            }


            SendDataAllData[s] = PDFCmd.ReadRequest + strSend + "AA";
            string strKey = PDFCmd.ReadResponse + Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1);
            // Waits up to 1000 polls of 1 ms for the reply key. Callers read the value from
            // AllData, because this method always returns an empty string.
            if (!AllData.ContainsKey(strKey))
            {
                int waitTimeout = 1000;
                while (waitTimeout-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(strKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            return "";
        }

        public bool StopRecord()
        {
            return StopRecord(3);
        }
        private bool StopRecord(int trytimes)
        {
            bool result = false;
            // An earlier acknowledgement is dropped and the stop request sent, then the cache is
            // polled every 100 ms for up to 10 s, with up to three more attempts. Only one
            // starting with "55" means success.
            string strKey = PDFCmd.NewStopRecordResponse;
            if (AllData.ContainsKey(strKey))
            {
                AllData.Remove(strKey);
            }

            if (!AllData.ContainsKey(strKey))
            {
                string send = Utils.IntToHexString(0, 32);
                send = DordaRelHelper.AddFCS(send);
                ReadResult datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewStopRecordRequest + send + "AA")).Result;
                DataRecieved_Parse(datas.Data);

                int waitTimeout = 100;
                while (waitTimeout-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(strKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }

            if (!AllData.ContainsKey(strKey))
            {
                if (trytimes > 0)
                {
                    return StopRecord(trytimes -= 1);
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
                    if (AllData[strKey].StartsWith("55"))
                        result = true;
                }
                return result;
            }
        }

        public string WriteRow(int pageNo, int RowNo, string pageValue)
        {
            return WriteRow(pageNo, RowNo, pageValue, 3);
        }
        private string WriteRow(int pageNo, int RowNo, string pageValue, int trytime)
        {

            // The frame is page, row and the row value with a frame check sequence. It is sent
            // with the request prefix and closing "AA" and the echo is parsed into
            // ReceiveAllData; the method returns an empty string.
            string strSend = Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(RowNo, 1) + pageValue;
            strSend = DordaRelHelper.AddFCS(strSend);

            byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.WriteRequest + strSend + "AA")).Result.Data;
            DataRecieved_Parse(datas);

            return "";
        }

        public bool SetValue(int page, int row, int index, int length, string value)
        {
            try
            {
                // Index and length are in bytes, and each byte is two hex characters. Index 2,
                // length 3 and value "AABBCC" replace characters 4 to 9 of the staged row and
                // leave the rest unchanged.
                string s = PDFCmd.WriteRequest + page.ToString("X4") + row.ToString("X2");

                string svalue = GetWriteValue(page, row, 3);
                if (string.IsNullOrEmpty(svalue))
                    throw new Exception("Can not get value");
                // A length mismatch, or an index past the end of the row, throws. The catch
                // returns false and the staged row is left unchanged.
                if (value.Length != length * 2)
                    throw new Exception("400 invalid value and length");
                string write = svalue.Substring(0, index * 2) + value + svalue.Substring(index * 2 + length * 2);

                lock (_lock)
                {
                    _WriteRowDataAllData[s] = write;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        ///
        /// 设备三码
        /// 

        public string PID => Convert.ToString(DeviceID);
        public string VID { get; set; }
        public string DiskNum { get; set; }
        /// <summary>
        /// Looked up by the device ID as four lowercase hex digits, so each read may fetch page 0
        /// from the device when the cache is empty.
        /// </summary>
        public string ProductName { get => DordaRelCore.Config.Common.DeviceSettingHelper.GetDeviceNameByCode(this.DeviceID.ToString("x4")); }
        /// <summary>
        /// Every request goes through this device's WriteAndReadAsync and blocks on Result.
        /// </summary>
        public Device.Net.IDevice UsbDevice { get; set; }
        public String USB_UniqueID { get; set; }


        #region 设备信息，同共版代码

        /// <summary>
        /// Page 0 row 0 holds the identity. Its first four characters are the model code, also
        /// parsed as DeviceID, and the next 20 are the serial number, decoded by HexToValueString.
        /// </summary>
        public string QModel => ListHelper.SubStringEx(GetValue(0, 0), 0, 4);
        public string SerialNumber => Utils.HexToValueString(ListHelper.SubStringEx(GetValue(0, 0), 4, 20));
        /// <summary>
        /// The trip number is the first 20 characters of page 2 row 0.
        /// </summary>
        public string TripNo => Utils.HexToValueString(ListHelper.SubStringEx(GetValue(2, 0), 0, 20));

        /// <summary>
        /// Null when the alarm mode is 0 or 255. Otherwise 0 if the alarm flag is clear and 1 if it
        /// is set.
        /// </summary>
        public int? OverallAlarmStatus
        {
            get
            {
                if (Data.CH1AlarmMode == 0 || Data.CH1AlarmMode == 255) { return null; }
                if (Data.CH1AlarmFlag == 0) { return 0; }
                else { return 1; }
            }
        }

        /// <summary>
        /// The battery level is not read from the device; the value is always -1.
        /// </summary>
        public int Battery => -1;
        public int DataPoints
        {
            get
            {
                // The count is two bytes at characters 6 to 9 of page 4 row 0, read as hex. Values
                // above 64000 are reported as 0, so "FFFF" (65535) gives 0.
                var temppoints = ListHelper.IntPause(ListHelper.SubStringEx(GetValue(4, 0), 6, 4) ?? "", NumberStyles.HexNumber);
                return temppoints > 64000 ? 0 : temppoints;
            }
        }

        public int DeviceID => ListHelper.IntPause(ListHelper.SubStringEx(GetValue(0, 0), 0, 4), NumberStyles.HexNumber);
        public int? PWD
        {
            get
            {
                // Page 1 row 0 is fetched before row 6 is read. The password state is the first
                // byte of page 1 row 6: 255 gives null, 0 gives 0, and any other value gives 1.
                GetValue(1, 0);
                if (ListHelper.IntPause(ListHelper.SubStringEx(GetValue(1, 6), 0, 2), NumberStyles.HexNumber) == 255) { return null; }
                else if (ListHelper.IntPause(ListHelper.SubStringEx(GetValue(1, 6), 0, 2), NumberStyles.HexNumber) == 0) { return 0; }
                else { return 1; }
            }
        }
        public int RunStatus
        {
            get
            {
                // The run status is the first byte of page 4 row 0.
                return ListHelper.IntPause(ListHelper.SubStringEx(GetValue(4, 0), 0, 2), NumberStyles.HexNumber);
            }
        }
        public bool isFileCfgAllowed {
            get{
                // Configuration by file is allowed only while RunStatus is below 4.
                if(this.RunStatus<4)//readys
                    return true;
                else return false;
            }
        }

        
        public string FirmwareVersion
        {
            get
            {
                // The version is the two characters at offset 62 of page 0 row 0, so "27" gives
                // "X2.7".
                string strVersion = ListHelper.SubStringEx(GetValue(0, 0), 62, 2);
                return "X" + strVersion[0] + "." + strVersion[1];
            }
        }

        public double FirmwareVersionCompare
        {
            get
            {
                // The two digits become a number for comparison: "27" gives 2 + 0.7 = 2.7.
                // Char.GetNumericValue returns -1 for a non-digit.
                string strVersion = ListHelper.SubStringEx(GetValue(0, 0), 62, 2);
                double main = Char.GetNumericValue(strVersion[0]);
                double sub = Char.GetNumericValue(strVersion[1]) / 10;
                return main + sub;
            }
        }

        /// <summary>
        /// All calibration fields come from page 7 row 0: the enable flag at characters 0-1, a
        /// three-byte date at 2-7, a two-byte valid period at 8-11 and the original-calibration
        /// flag at 12-13.
        /// </summary>
        public bool IsOpenCalibration => ListHelper.BootPause(ListHelper.SubStringEx(GetValue(7, 0), 0, 2));
        public DateTime CalibrationDate => ListHelper.HexToDatetime(ListHelper.SubStringEx(GetValue(7, 0), 2, 6), 3);
        public int CalibrationValidPeriod => ListHelper.IntPause(ListHelper.SubStringEx(GetValue(7, 0), 8, 4), NumberStyles.HexNumber);
        public bool IsOriginalCalibration => ListHelper.BootPause(ListHelper.SubStringEx(GetValue(7, 0), 12, 2));

        /// <summary>
        /// Replaces the staging list used by SetValue and NewDoWrite. There is no getter.
        /// </summary>
        public SortedList<string, string> WriteRowDataAllData
        {
            set { _WriteRowDataAllData = value; }
        }
        #endregion

        /// <summary>
        /// 开启校验
        /// </summary>
        /// <returns></returns>
        /// 

        public bool OpenCalibration()
        {
            // Always returns false, as do the other calibration methods below.
            return false;
        }

        #region IDeviceData
        /// <summary>
        /// 校验关闭
        /// </summary>
        /// <returns></returns>
        public bool CloseCalibration()
        {
            return false;
        }
        /// <summary>
        /// 校验提醒
        /// </summary>
        /// <returns></returns>
        public bool CalibrationReminder(DateTime CalibrationDate, int CalibrationValidPeriod)
        {
            return false;
        }

        /// <summary>
        /// 触发温度校准请求
        /// </summary>
        /// <returns></returns>
        public bool CalibrationTemperatureData()
        {
            return false;
        }
        public bool FileCfgNotify(int trytimes)
        {
            bool result = false;
            // Drops any earlier acknowledgement so the result reflects this request only.
            string strKey = PDFCmd.CfgFileConfigResponse;
            if (AllData.ContainsKey(strKey))
            {
                AllData.Remove(strKey);
            }
            if (!AllData.ContainsKey(strKey))
            {
                //发送数据

                string send = Utils.IntToHexString(0, 32);
                // The body is a zero-filled payload with a frame check sequence.
                send = DordaRelHelper.AddFCS(send);
                byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.CfgFileConfigRequest + send + "AA")).Result.Data;
                DataRecieved_Parse(datas);

                //超时
                int waitTimeout = 10;
                // A shorter wait than most commands here: 10 polls of 100 ms, about 1 s per
                // attempt, with trytimes further attempts.
                while (waitTimeout-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(strKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }

            if (!AllData.ContainsKey(strKey))
            {
                if (trytimes > 0)
                    return FileCfgNotify(trytimes -= 1);
                else
                {
                    return false;
                }
            }
            else
            {
                lock (_lock)
                {
                    // Only an acknowledgement starting with "55" counts as success.
                    if (AllData[strKey].StartsWith("55"))
                        result = true;
                }
                return result;
            }

        }
        public bool CfgFileConfigCheck(string cmd, out FailReason fr)
        {
            // Three retries by default.
            return CfgFileConfigCheck(3, cmd, out fr);
        }
        private bool CfgFileConfigCheck(int trytimes, string cmd, out FailReason fr)
        {
            bool result = false;
            string strKey = PDFCmd.CfgFileConfigCheckResponse;
            if (AllData.ContainsKey(strKey))
            {
                AllData.Remove(strKey);
            }
            if (!AllData.ContainsKey(strKey))
            {
                //发送数据

                // The caller's code string is the whole body and is sent without a frame check
                // sequence. CfgDevice and CompareToServerTime pass "55" or "56".
                byte[] datas = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.CfgFileConfigCheckRequest + cmd + "AA")).Result.Data;
                DataRecieved_Parse(datas);

                //超时
                int waitTimeout = 10;
                while (waitTimeout-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(strKey))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }

            if (!AllData.ContainsKey(strKey))
            {
                if (trytimes > 0)
                    return CfgFileConfigCheck(trytimes -= 1, cmd, out fr);//通信失败
                else
                {
                    // Every attempt timed out, so the failure is TransferFail.
                    fr = FailReason.TransferFail;
                    return false;
                }
            }
            else
            {
                lock (_lock)
                {
                    // A reply starting with "55" means accepted, and one starting with "57" maps
                    // to ContentNoneSense. Any other reply returns false with NoFail, so callers
                    // must test the return value and not only fr.
                    if (AllData[strKey].StartsWith("55"))
                    {
                        result = true;
                    }
                    else if (AllData[strKey].StartsWith("57"))
                    {
                        fr = FailReason.ContentNoneSense;
                        result = false;
                        return result;
                    }
                }

                fr = FailReason.NoFail;
                return result;
            }
        }
        public int NTPTimeCheck(out FailReason fr)
        {
            // Returns 0 when the clock is in sync or no server gave a usable answer, 22 when the
            // offset exceeds 10 s, and 21 after nine failed attempts.
            return CompareToServerTime(out fr);
        }

        [Obsolete("use NTPTimeHelper.LocalVsNTPcheck instead")]
        public int CompareToServerTime(out FailReason fr)
        {
            int result = 0;
            int NTPtry = 9;
            string errCode = "56";
            fr = FailReason.None;
            DateTime NTPDateTime;
            string[] NTPHosts = { "time-c.nist.gov", "time-d.nist.gov", "nist1-macon.macon.ga.us", "wolfnisttime.com", "nist.netservicesgroup.com", "nisttime.carsoncity.k12.mi.us", "nist1-lnk.binary.net", "wwv.nist.gov", "time.nist.gov", "utcnist.colorado.edu", "utcnist2.colorado.edu", "nist-time-server.eoni.com", "nist-time-server.eoni.com" };
            System.Random rnd = new Random();
            // The hosts are shuffled with a new Random and the first nine in that order are tried.
            foreach (string ntpAddress in NTPHosts.OrderBy(x => rnd.NextDouble()).Take(9))
            {
                try
                {
                    String NTPresponse = string.Empty;
                    using TcpClient tcpClient = new TcpClient();

                    // Port 13 is the Daytime service. If the connection is not made within 1 s the
                    // response stays empty, and the host is skipped without counting as a failure.
                    if (tcpClient.ConnectAsync(ntpAddress, 13).Wait(1000))
                    {
                        using (StreamReader reader = new StreamReader(tcpClient.GetStream()))
                        {
                            NTPresponse = reader.ReadToEnd();
                        }
                    }

                    if (!String.IsNullOrEmpty(NTPresponse))
                    {
                        // Fields are separated by spaces: index 1 holds the date as YY-MM-DD,
                        // index 2 the time as HH:MM:SS and index 5 the health code. A reply with
                        // fewer than six fields skips the host.
                        string[] tokens = NTPresponse.Split(' ');
                        if (tokens.Length >= 6)
                        {
                            string health = tokens[5];
                            if (health == "0") //  health = 0 the server is known to be in sync.
                            {
                                string[] dateTokens = tokens[1].Split('-');
                                string[] timeTokens = tokens[2].Split(':');
                                // The year has two digits, so 2000 is added. The server time is
                                // compared with UtcNow.
                                NTPDateTime = new DateTime(Convert.ToInt32(dateTokens[0]) + 2000, Convert.ToInt32(dateTokens[1]), Convert.ToInt32(dateTokens[2]),
                                    Convert.ToInt32(timeTokens[0]), Convert.ToInt32(timeTokens[1]), Convert.ToInt32(timeTokens[2]));
                                DateTime dt = DateTime.UtcNow;

                                // More than 10 s apart in either direction gives 22, otherwise 0.
                                // In both cases the first healthy server decides.
                                if (Math.Abs((dt - NTPDateTime).TotalSeconds) > 10)
                                {
                                    result = (int)ErrorMessage.TimeDifferenceFound;
                                }
                                return result; // success.
                            }
                        }
                    }
                }
                catch
                {
                    // Only exceptions count toward the limit of nine failures. Reaching it reports
                    // "56" to the device and returns 21.
                    NTPtry -= 1;
                    if (NTPtry == 0)
                    {
                        CfgFileConfigCheck(errCode, out fr);
                        result = (int)ErrorMessage.InternetConnectionError;//NTP服务器 failed to connect to ntp times
                        return result;
                    }
                }
            }
            // Reached when no host gave a healthy answer and fewer than nine exceptions occurred,
            // so the result is still 0.
            return result;
        }

        public void CfgDevice(int trytimes, IDevice Device_Connected, byte[] byteReader, ref ComResObject comResObject, bool? NtpCheckRes)
        {
            // The firmware threshold is Tempod90sVersion (1.6) for a Tempod 90S and TempodVersion
            // (2.7) otherwise. The comparison is strict, so "27" (2.7) takes the older path and
            // "28" (2.8) takes the newer path with device notifications.
            double TempodDeviceVersion = Device_Connected.DeviceID == (int)DeviceField.NoReuseDevice.Tempod_90S ? DeviceField.Tempod90sVersion : DeviceField.TempodVersion;

            string errCode = "55";
            double FwversionCompare = Device_Connected.FirmwareVersionCompare;
            if (FwversionCompare > TempodDeviceVersion)
            {
                // On newer firmware the device must acknowledge the start of file configuration
                // before the file is written. Otherwise the error is set and nothing is saved.
                if (FileCfgNotify(trytimes))
                {
                }
                else
                {
                    comResObject.ErrorMes = ErrorMessage.NotificationDeviceStartConfigurationError;
                    return;
                }

            }

            // The file is written for both firmware paths. For older firmware, SaveCfgFileToDisk
            // checks timing itself by comparing the save time with the configured time.
            SaveCfgFileToDisk(Device_Connected, byteReader, TempodDeviceVersion, ref comResObject);
            if (comResObject.ErrorMes != null)
            {

            }
            else
            {
                if (FwversionCompare > TempodDeviceVersion)
                {
                    FailReason fr = FailReason.None;
                    // Newer firmware is asked to confirm the file with code "55". TransferFail and
                    // ContentNoneSense map to distinct errors, and any other failure returns
                    // without setting an error.
                    if (CfgFileConfigCheck(errCode, out fr))
                    {
                    }
                    else
                    {
                        switch (fr)
                        {
                            case FailReason.TransferFail: comResObject.ErrorMes = ErrorMessage.CheckConfigurationResError; break;
                            case FailReason.ContentNoneSense: comResObject.ErrorMes = ErrorMessage.MissingOrIncorrectAccessKey; break;
                            default: break;
                        }
                        return;
                    }
                }
                ErrorMessage? errorMessage;
                // Clock check with one retry. On success errCode becomes "5501" only when
                // NtpCheckRes is true, and stays "55" when it is false or null. On failure "56" is
                // recorded together with the clock error.
                if (CheckingRTCC(out errorMessage))
                {
                    if (NtpCheckRes != null)
                    {

                        if ((bool)NtpCheckRes)
                        {
                            errCode = "5501";
                        }
                    }
                    else
                    {
                        errCode = "55";
                    }
                }
                else
                {
                    errCode = "56";
                    comResObject.ErrorMes = errorMessage;
                }

                // Only the failure code is sent back, and only to newer firmware. Its result is
                // not checked.
                if (errCode == "56")
                {
                    if (FwversionCompare > TempodDeviceVersion)
                    {
                        FailReason fr = FailReason.None;
                        CfgFileConfigCheck(errCode, out fr);
                    }
                }

            }
        }

        public static void SaveCfgFileToDisk(IDevice Device_Connected, byte[] byteReader, double TempodDeviceVersion, ref ComResObject comResObject)
        {


            try
            {
                // The path is DiskNum joined directly to the file name, so DiskNum must already
                // end with a directory separator, as a drive root does.
                string cfgName = "te.cfg";
                var cfgPath = Device_Connected.DiskNum + cfgName;
                FileInfo cfgFile = new FileInfo(cfgPath);

                if (cfgFile.Exists)
                {
                    // An existing file gets its creation time set to local now before it is
                    // overwritten.
                    cfgFile.CreationTime = DateTime.Now;
                }

                Utils.SaveTheFile(byteReader, cfgPath);

                // At or below the threshold no device acknowledgement is used. Instead the write
                // is accepted only when the UTC save time is within 3 s of the ConfigTime held by
                // Data.
                if (Device_Connected.FirmwareVersionCompare <= TempodDeviceVersion)
                {
                    if (File.Exists(cfgPath))
                    {
                        var WriteTime = DateTime.UtcNow;        // Get the time when save te.cfg data 
                        // The cast needs Data to be a TempodData. Any other type throws and is
                        // reported as ErrorApplyingConfigurationProfile.
                        var TempData = (TempodData)Device_Connected.Data;
                        var ConfigTime = TempData.ConfigTime;       // Get the time when device apply configuration data
                        if (Math.Abs(WriteTime.Subtract(ConfigTime).TotalSeconds) > 3)
                        {
                            comResObject.ErrorMes = ErrorMessage.TempodOldVersionConfigurationTimeError;
                        }
                    }
                }

            }
            catch (Exception )
            {
                // Any exception, from the file system or from the cast, becomes this one error.
                comResObject.ErrorMes = ErrorMessage.ErrorApplyingConfigurationProfile;
            }


        }

        public static void WriteTxt(string filePath, string massage)
        {
            //开始写入 
            if (!File.Exists(filePath))
            {
                // Creates an empty file when it is missing, then appends the message as one line.
                // The directory must already exist.
                FileStream fs = new FileStream(filePath, FileMode.Create);
                fs.Close();
            }
            using (StreamWriter sw = File.AppendText(filePath))
            {
                sw.WriteLine(massage);
            }
        }


        public bool CanProgram()
        {
            bool res = true;
            DeviceField.NoReuseDevice noReuseDevice;
            // Spaces in the product name become underscores so it can match a NoReuseDevice member
            // name, so "A B" is tried as "A_B". For such a product, RunStatus 4 or 5 forbids
            // programming; every other product can always be programmed.
            if (Enum.TryParse(ProductName.Replace(" ", "_"), out noReuseDevice))
            {
                if (RunStatus == (int)DeviceField.NoReuseDeviceStatus.Recording || RunStatus == (int)DeviceField.NoReuseDeviceStatus.Stopped)
                    res = false;
            }
            return res;
        }

        #endregion

        #endregion

        /// <summary>
        /// Set by the pre-read thread in connectDeviceWithRead when it ends, even on a failed read,
        /// and the calling thread spins on it.
        /// </summary>
        volatile bool isread = false;

        public bool FactoryInit(IDevice ConnectDevice, string serialNumber, string model, string tripNo)
        {
            // Drops an earlier acknowledgement. Because the key was just removed, all eight row
            // writes below are always sent.
            string strKey = PDFCmd.FactoryInitResponse;
            if (AllData.ContainsKey(strKey))
            {
                AllData.Remove(strKey);
            }

            if (!AllData.ContainsKey(strKey))
            {
                for (int i = 0; i < 8; i++)
                {
                    switch (i)
                    {
                        case 0:
                            // When the lower-cased ID contains "0x", its first two characters are
                            // removed, so "0x1234" becomes "1234".
                            string lowerModel = model.ToLower();
                            if (lowerModel.Contains("0x"))
                                model = model.Substring(2);
                            string str = model;
                            // Row 0 is the device ID followed by the low byte of each
                            // serial-number character as two lowercase hex digits, padded with "F"
                            // to 32 characters. "1234" with "AB12" gives "1234" + "41423132" +
                            // twenty "F". Longer input is neither padded nor cut.
                            for (int j = 0; j < serialNumber.Length; j++)
                            {
                                str += ((byte)(serialNumber[j])).ToString("x2");
                            }
                            int leftNumber = 32 - str.Length;
                            for (int j = 0; j < leftNumber; j++)
                            {
                                str += "F";
                            }
                            FactoryInitWriteData(str, i);
                            break;
                        case 1:
                            // Rows 1, 2 and 4 to 7 are all filled by GetMsg.
                            FactoryInitWriteData(GetMsg(), i);
                            break;
                        case 2:
                            FactoryInitWriteData(GetMsg(), i);
                            break;
                        case 3:
                            // Row 3 encodes tripNo the same way, without an ID prefix.
                            str = string.Empty;
                            for (int j = 0; j < tripNo.Length; j++)
                            {
                                str += ((byte)(tripNo[j])).ToString("x2");
                            }
                            leftNumber = 32 - str.Length;
                            for (int j = 0; j < leftNumber; j++)
                            {
                                str += "F";
                            }
                            FactoryInitWriteData(str, i);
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
                        default:
                            break;
                    }
                }
            }

            // All caches are cleared so that SerialNumber and DeviceID below are read again from
            // the device instead of from the cache.
            SendDataAllData.Clear();
            ReceiveAllData.Clear();
            AllData.Clear();
            // Success needs the re-read serial to equal serialNumber and the ID, as four hex
            // digits, to equal model after the "0x" removal, in either case.
            if (ConnectDevice.SerialNumber.Equals(serialNumber) && ConnectDevice.DeviceID.ToString("x4").Equals(model, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
                return false;
        }
        void FactoryInitWriteData(string msg, int index)
        {
            // The header is FactoryInitRequest, then the byte offset index * 32 as two lowercase
            // hex digits, then the length 32 as "20"; index 3 gives "60" and index 7 gives "e0".
            // SerialNumber and TripNo are read through GetValue for every row sent.
            byte[] datas = UsbDevice.WriteAndReadAsync(DordaRelHelper.GetLinkBytes(PDFCmd.FactoryInitRequest + (index * 32).ToString("x2") + 32.ToString("x2"), msg, "AA", SerialNumber, TripNo)).Result.Data;
            DataRecieved_Parse(datas);
        }
        string GetMsg()
        {
            // Builds a row of all "F": the zero-filled hex string from IntToHexString with every
            // '0' replaced by 'F'.
            string str = Utils.IntToHexString(0, 32);
            str = str.Replace('0', 'F');
            return str;
        }

        /// <summary>
        /// Reply cache keyed by reply prefix plus page and row in hex. DataRecieved_Parse fills it,
        /// and GetValue, the properties and every command read it.
        /// </summary>
        public SortedList<string, string> AllData = new SortedList<string, string>();

        /// <summary>
        /// Echoes of written rows, which NewDoWrite compares against the staged rows.
        /// </summary>
        public SortedList<string, string> ReceiveAllData = new SortedList<string, string>();

        /// <summary>
        /// Requests already sent or queued, keyed by request prefix plus page and row. An existing
        /// entry stops a repeat send in ReadRow and a repeat queue entry in GetTempValue.
        /// </summary>
        public SortedList<string, string> SendDataAllData = new SortedList<string, string>();

        /// <summary>
        /// Staged row values waiting for NewDoWrite, keyed by WriteRequest plus page and row.
        /// </summary>
        SortedList<string, string> _WriteRowDataAllData = new SortedList<string, string>();

        /// <summary>
        /// Monitor held by cache updates, by the polling loops that check for replies and by
        /// GetValue while it reads a row.
        /// </summary>
        public object _lock = new object();
        /// <summary>
        /// True once DoRead has finished. Later DoRead calls do nothing until connectDevice or
        /// disconnectDevice clears it.
        /// </summary>
        bool ReadDone = false;
    }
}
