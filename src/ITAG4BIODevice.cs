/*
 * Talks to the data logger through a Device.Net IDevice by sending hex-encoded request frames and
 * filing each parsed reply in sorted lists keyed by the reply's leading hex characters. The
 * property getters and readers slice fields out of those cached rows. GetValue and ReadRow request
 * a page row once, then poll AllData under _lock until the reply appears. connectDeviceWithRead
 * caches setup rows on one thread, then runs DoRead on another to pull every log page while
 * updating Schedule. Writes are staged with SetValue, then DoWrite passes each row to WriteRow,
 * compares the echoes in ReceiveAllData, and confirms the device clock and configuration reply
 * before clearing the caches. Clock checks compare the device time with the PC, an NTP server or
 * daytime servers, and CfgDevice chains notice, file save, clock check and check command into one
 * status code.
 */
using Device.Net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DordaRelCommon;
using TorvaRix.Common;

namespace TorvaRix
{
    /// <summary>
    /// Holds one connected logger: the IDevice used for I/O, the reply caches every getter reads
    /// from, and the rows staged for writing; the caches are shared between the caller's thread and
    /// the background reader threads.
    /// </summary>
    public class ITAG4BIODevice
    {
        /// <summary>
        /// Set by DoRead on each loop pass as (min(i, cishu) + 1) × 100 / (cishu + 1) and exposed
        /// as Schedule, so it reaches 100 with the last page read.
        /// </summary>
        private double _Schedule = 0;
        public string DiskNum { get; set; }
        public string ProductName { get { return "ITAG4 BIO"; } }
        public bool isFileCfgAllowed
        {
            // RunStatus 4 or more blocks file configuration; anything below 4 allows it.
            get { if (RunStatus >= 4) return false; else return true; }
        }
        public Device.Net.IDevice UsbDevice { get; set; }
        public string USB_UniqueID { get; set; }
        public IBaseData Data { get; set; }
        /// <summary>
        /// value is or not connect completed. 
        /// </summary>
        public bool isConnectCompleted { get { return _ConnectCompleted; } }
        /// <summary>
        /// read progress in percent
        /// </summary>
        public double Schedule { get { return _Schedule; } }
        /// <summary>
        /// Parsed replies keyed by the frame's leading hex characters (header, and for row reads
        /// also page and row); getters and wait loops look values up here.
        /// </summary>
        public SortedList<string, string> AllData = new SortedList<string, string>();
        /// <summary>
        /// Echoes of written rows, filled from frames with header 6856; NewDoWrite compares them
        /// with the staged rows.
        /// </summary>
        public SortedList<string, string> ReceiveAllData = new SortedList<string, string>();
        /// <summary>
        /// Requests already sent or queued, keyed by request header plus page and row; a present
        /// key stops ReadRow from sending that row again and GetTempValue from queueing it again.
        /// </summary>
        public SortedList<string, string> SendDataAllData = new SortedList<string, string>();
        /// <summary>
        /// Rows staged for writing, keyed by WriteRequest plus four hex digits of page and two of
        /// row, each holding a full row of hex text.
        /// </summary>
        private SortedList<string, string> _WriteRowDataAllData = new SortedList<string, string>();
        /// <summary>
        /// Guards the sorted lists between DataRecieved_Parse, the polling loops and GetValue's row
        /// reads, since SortedList is not safe for concurrent use.
        /// </summary>
        public object _lock = new object();
        /// <summary>
        /// True after a full DoRead pass; DoRead does nothing while it is set, and connectDevice
        /// and disconnectDevice clear it.
        /// </summary>
        private bool ReadDone = false;
        /// <summary>
        /// Set only when DoRead has read all its pages.
        /// </summary>
        private bool _ConnectCompleted = false;
        /// <summary>
        /// Set by the setup-read thread in connectDeviceWithRead when it ends, even on a failed
        /// read; the caller spins on it before starting DoRead.
        /// </summary>
        private volatile bool isread = false;
        /// <summary>
        /// model No.
        /// </summary>
        public string QModel
        {
            get
            {
                // First four hex characters (two bytes) of page 0 row 0; DeviceID reads the same
                // characters as a number.
                return GetValue(0, 0).SubStringEx(0, 4);
            }
        }
        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Characters 4 to 23 of page 0 row 0, ten bytes, turned into text by
                // Utils.HexToValueString.
                return Utils.HexToValueString(GetValue(0, 0).SubStringEx(4, 20));
            }
        }
        /// <summary>
        /// battery state
        /// </summary>
        public int Battery
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// the number of data row
        /// </summary>
        public int DataPoints
        {
            get
            {
                // Hex characters 6 to 9 of page 4 row 0 (bytes 3 and 4) hold the count, e.g.
                // "01F4" gives 500; a null slice becomes an empty string before parsing, and
                // counts above 64000 are reported as 0.
                int i = (GetValue(4, 0).SubStringEx(6, 4) ?? "").IntPause(NumberStyles.HexNumber);
                return i > 64000 ? 0 : i;
            }
        }
        /// <summary>
        /// the id of device.Range 0~65535(0x0000~0xFFFF)
        /// </summary>
        public int DeviceID
        {
            get
            {
                // Same two bytes as QModel read as hex, e.g. "00FF" gives 255.
                return GetValue(0, 0).SubStringEx(0, 4).IntPause(NumberStyles.HexNumber);
            }
        }
        public int RunStatus
        {
            get
            {
                // First byte of page 4 row 0 read as hex; isFileCfgAllowed compares it with 4.
                return GetValue(4, 0).SubStringEx(0, 2).IntPause(NumberStyles.HexNumber);
            }
        }
        /// <summary>
        /// the alarm status of device.1 is alarming, 0 is no alarming.null is no alarm init
        /// </summary>
        public int? OverallAlarmStatus
        {
            get
            {
                // An alarm mode of 0 or 0xFF means no alarm is set up, so the status is null;
                // otherwise CH1AlarmFlag decides between 0 and 1.
                if (Data.CH1AlarmMode == 0 || Data.CH1AlarmMode == 0xFF)
                {
                    return null;
                }
                else
                {
                    if (Data.CH1AlarmFlag == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
        }
        /// <summary>
        /// the password of configuration.
        /// </summary>
        public int? PWD
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// the version of device
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // Hex characters 62 and 63, the last byte of page 0 row 0, become the two digits,
                // e.g. "12" gives "X1.2".
                string temp = GetValue(0, 0).SubStringEx(62, 2);
                return "X" + temp[0] + "." + temp[1];
            }
        }
        /// <summary>
        /// or not settiing calibration
        /// </summary>
        public bool IsOpenCalibration
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Calibration Date
        /// </summary>
        public DateTime CalibrationDate
        {
            get
            {
                // Hex characters 2 to 7 of page 7 row 0, three bytes, are passed to HexToDatetime
                // with 3.
                return GetValue(7, 0).SubStringEx(2, 6).HexToDatetime(3);
            }
        }
        /// <summary>
        /// CalibrationValidPeriod
        /// </summary>
        public int CalibrationValidPeriod
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// IsOriginalCalibration
        /// </summary>
        public bool IsOriginalCalibration
        {
            get
            {
                return false;
            }
        }
        public bool isGetTempValue(int TemperatureNum, int Length)
        {
            // Uses the same key format as GetTempValue: response header, four hex digits of record
            // number and two of length.
            string s = PDFCmd.ReadTempValueResponse + TemperatureNum.ToString("X4") + Length.ToString("X2");
            return AllData.ContainsKey(s);
        }
        /// <summary>
        /// Replaces the staged rows wholesale; NewDoWrite sends whatever this list holds.
        /// </summary>
        public SortedList<string, string> WriteRowDataAllData { set 
            { _WriteRowDataAllData = value; }  }
        public ITAG4BIODevice()  {            
        }
        /// <summary>
        /// Connect Progress  Custom object my be use, you also create other function
        /// </summary>
        /// <param name="isReading">execute reading</param>
        /// <returns></returns>
        public bool connectDevice(bool isReading)
        {
            try
            {
                // A fresh AllData and SendDataAllData drop every cached reply and the record of
                // sent requests, so later getters read the device again.
                AllData = new SortedList<string, string>();
                SendDataAllData = new SortedList<string, string>();
                ReadDone = false;
                // The data object reads its fields back through this device's getters.
                Data = new ITAG4BIOData(this);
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
            bool r = false;
            string key = PDFCmd.ConfigurationResponse;
            try
            {
                // Sends the configuration request, then waits for a reply under the
                // ConfigurationResponse key, polling every 100 ms for about 10 seconds.
                if (!AllData.ContainsKey(key))
                {
                    string Payload = Utils.IntToHexString(0, 32);
                    Payload = DordaRelHelper.AddFCS(Payload);
                    var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ConfigurationRequest + Payload + "AA")).Result;
                    DataRecieved_Parse(rs.Data);
                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(key))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
                // A missing key makes this lookup throw, which the catch turns into false; a reply
                // starting with "55" counts as success.
                if (AllData[key].StartsWith("55")) r = true;
            }
            catch (Exception)
            {
                r = false;
            }
            return r;
        }
        /// <summary>
        /// Connect Progress  Custom object my be use, you also create other function
        /// </summary>
        /// <returns></returns>
        public bool connectDeviceWithRead()
        {
            bool r = connectDevice(false);
            if (r)
            {
                isread = false;
                // Reads the setup rows: page 1 rows 0 to 5, pages 2, 3 and 6 rows 0 to 7, page 4
                // rows 0 to 4 and page 5 rows 0 to 3; each break ends the row loop after the
                // listed row.
                Thread t=  new Thread(() => {
                    try
                    {
                        for (int i = 1; i < 7; i++)
                        {
                            for (int j = 0; j < 8; j++)
                            {
                                ReadRow(i, j);
                                if (i == 1 && j == 5) break;
                                if (i == 4 && j == 4) break;
                                if (i == 5 && j == 3) break;
                            }
                        }
                        isread = true;
                    }
                    // A failed read also ends the wait below; DoRead then reads what is missing.
                    catch { isread = true; }
                });
                t.IsBackground = true;
                t.Start();
                // Blocks the calling thread until the setup thread sets isread, so DoRead only
                // starts once that thread has ended.
                while(!isread)//初始化完成之后读数据
                {

                }
                // Reads every log page in the background; callers watch Schedule and
                // isConnectCompleted for progress.
                Thread t2 = new Thread(() => {
                    try
                    {
                        DoRead();
                    }
                    catch { }
                });
                t2.IsBackground = true;
                t2.Start();
            }
            return r;
        }

        /// <summary>
        /// Disconnect from device
        /// </summary>
        /// <returns></returns>
        public bool disconnectDevice()
        {
            // Clearing ReadDone lets the next DoRead read all pages again.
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
        public void DoRead()
        {
            if (!ReadDone)
            {
                try
                {
                    int count = Data.CH1LogCount;
                    // Pages to read: 10 plus one per 128 logged points, e.g. 1000 points gives 10
                    // + 7 = 17, so pages 0 to 17 are read.
                    int cishu = 10 + (count / 128);
                    for (int i = 0; i < 600; i++)
                    {
                        // Only indexes up to cishu read rows; later passes leave _Schedule at 100.
                        if (i <= cishu)
                        {
                            // Each GetValue requests a row once and caches it in AllData.
                            for (int j = 0; j < 8; j++)
                                GetValue(i, j);
                        }
                        _Schedule = Convert.ToDouble(Math.Min(i, cishu) + 1) * 100 / Convert.ToDouble(cishu + 1);
                    }
                    _ConnectCompleted = true;
                    ReadDone = true;
                }
                catch (Exception e)
                {
                    // Any failure leaves ReadDone false so a later call starts over.
                    ReadDone = false;
                    Console.WriteLine(e.Message+e.StackTrace);
                    Reset();
                }
            }
        }
        /// <summary>
        /// this value is 1 or is not 1
        /// </summary>
        /// <returns></returns>
        public int DoWrite()
        {
            // Stamps Data.WriteTime with the current UTC time, then writes with up to three
            // retries after an exception.
            Data.WriteTime = DateTime.UtcNow;
            return NewDoWrite(3);
        }
        private int NewDoWrite(int trytimes)
        {
            try
            {
                bool isequels = false;
                foreach(var mydata in _WriteRowDataAllData)
                {
                    // The key is WriteRequest plus four hex digits of page and two of row, so page
                    // and row are parsed from index 6 and 10, which assumes a six-character
                    // WriteRequest.
                    int pagenum = Convert.ToInt32(mydata.Key.Substring(6, 4), 16);
                    int rownum = Convert.ToInt32(mydata.Key.Substring(10, 2), 16);
                    WriteRow(pagenum, rownum, mydata.Value);
                    // After each row, waits up to 10000 polls of 10 ms for the echo with the same
                    // page and row to reach ReceiveAllData before moving on.
                    string key = PDFCmd.WriteResponse + pagenum.ToString("X4") + rownum.ToString("X2");
                    if (!ReceiveAllData.ContainsKey(key))
                    {
                        int times = 10000;
                        while (times-- > 0)
                        {
                            lock (_lock)
                            {
                                if (ReceiveAllData.ContainsKey(key))
                                {
                                    break;
                                }
                            }
                            Thread.Sleep(10);
                        }
                    }

                }
                // Short pause so late echoes are filed before the comparison.
                Thread.Sleep(300);
                // Every staged row must have an echo with exactly the same hex text; the first
                // missing or different one ends the check with isequels false. With no staged rows
                // isequels stays false and the result is -1.
                foreach (var mydata in _WriteRowDataAllData)
                {
                    int pagenum = Convert.ToInt32(mydata.Key.Substring(6, 4), 16);
                    int rownum = Convert.ToInt32(mydata.Key.Substring(10, 2), 16);
                    string key = PDFCmd.WriteResponse + pagenum.ToString("X4") + rownum.ToString("X2");
                    if (ReceiveAllData.ContainsKey(key))
                    {
                        if (mydata.Value == ReceiveAllData[key])
                        {
                            isequels = true;
                        }
                        else
                        {
                            isequels = false;
                            break;
                        }
                    }
                    else
                    {
                        isequels = false;
                        break;
                    }
                }
                // Matching echoes still fail unless the device clock is within 60 seconds of the
                // PC and the configuration reply starts with "55"; only then are the caches
                // cleared so later reads fetch fresh rows.
                if (isequels && CheckingRTCC(3) && Configuration())
                {
                    ReceiveAllData = new SortedList<string, string>();
                    _WriteRowDataAllData = new SortedList<string, string>();
                    AllData = new SortedList<string, string>();
                    SendDataAllData = new SortedList<string, string>();
                    return 1;
                }
                else
                {
                    return -1;//未设置成功
                }
            }
            catch (Exception)
            {
                // Exceptions retry the whole write, e.g. 3 gives up to four passes, then 0; -1
                // means the passes finished but a check failed.
                if (trytimes > 0) return NewDoWrite(trytimes = trytimes - 1);
                return 0;
            }
        }
        public bool CheckingRTCC()
        {
            // One retry after an exception.
            return CheckingRTCC(1);
        }

        public bool CheckingRTCC(int trytimes)
        {
            string key = PDFCmd.NewCheckingRTCCResponse;
            try
            {
                if (AllData.ContainsKey(key))
                {
                    // Dropping the cached reply forces a fresh clock reading.
                    AllData.Remove(key);
                }
                if (!AllData.ContainsKey(key))
                {
                    // The request payload is six zero bytes plus the frame check added by
                    // DordaRelHelper.AddFCS, followed by AA.
                    var temp = Utils.IntToHexString(0, 6);
                    temp = DordaRelHelper.AddFCS(temp);
                    var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewCheckingRTCCRequest + temp + "AA")).Result; 
                     // The direct reply is parsed here, so the wait loop below usually finds the
                     // key at once.
                     DataRecieved_Parse(rs.Data);
                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(key))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
                // A reply starting with "00" is rejected.
                bool isClockError = AllData[key].StartsWith("00");
                if (isClockError) return false;
                byte[] bytes = Utils.HexToByte(AllData[key]);
                // Reply bytes 0 to 5 are year after 2000, month, day, hour, minute and second; a
                // byte out of range throws and triggers a retry.
                DateTime deviceTime = new DateTime(2000 + bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                DateTime currenttime = DateTime.UtcNow;
                // Passes only within 60 seconds of the PC's UTC clock, e.g. device 12:00:30
                // against PC 12:00:00 passes, 12:01:30 fails.
                if (deviceTime < currenttime.AddSeconds(60) && deviceTime > currenttime.AddSeconds(-60))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Exceptions, including a missing reply key, retry until trytimes reaches 0.
                if (trytimes > 0) return CheckingRTCC(trytimes = trytimes - 1);
                return false;
            }
        }

        /// <summary>
        /// Same exchange as CheckingRTCC, but the device time must be within 3 seconds of
        /// GetNetworkTime; since GetNetworkTime falls back to the PC clock on failure, that case
        /// compares against the PC.
        /// </summary>
        public bool CheckingNtpTime(int trytimes)
        {
            string key = PDFCmd.NewCheckingRTCCResponse;
            try
            {
                if (AllData.ContainsKey(key))
                {
                    AllData.Remove(key);
                }
                if (!AllData.ContainsKey(key))
                {
                    var temp = Utils.IntToHexString(0, 6);
                    temp = DordaRelHelper.AddFCS(temp);
                    var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewCheckingRTCCRequest + temp + "AA")).Result;
                    DataRecieved_Parse(rs.Data);
                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(key))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
                bool isClockError = AllData[key].StartsWith("00");
                if (isClockError) return false;
                byte[] bytes = Utils.HexToByte(AllData[key]);
                DateTime deviceTime = new DateTime(2000 + bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
                DateTime currenttime = GetNetworkTime();
                if (deviceTime < currenttime.AddSeconds(3) && deviceTime > currenttime.AddSeconds(-3))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                if (trytimes > 0) return CheckingNtpTime(trytimes = trytimes - 1);
                return false;
            }
        }

        public string GetCRC16Check()
        {
            return "";
        }

        public string GetTempValue(int TemperatureNum, int Length)
        {
            return GetTempValue(TemperatureNum,Length,false);
        }
        /// <summary>
        /// Returns the cached record block for this record number and length, or sends a read
        /// request for it and records it in SendDataAllData; with isload it then waits up to 100000
        /// polls of 1 ms for the reply.
        /// </summary>
        public string GetTempValue(int TemperatureNum, int Length,bool isload)
        {
            string key = PDFCmd.ReadTempValueResponse + TemperatureNum.ToString("X4") + Length.ToString("X2");
            if (!AllData.ContainsKey(key))
            {
                // Request payload: record number as two bytes, length as one byte, then 60 zero
                // bytes.
                string Payload = Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1) + Utils.IntToHexString(0, 60);
                string reSendKey=PDFCmd.ReadTempValueRequest+Utils.IntToHexString(TemperatureNum, 2)+Utils.IntToHexString(Length, 1);
                // Sent only once per key, so repeated calls do not stack requests for the same
                // block.
                if (!SendDataAllData.ContainsKey(reSendKey))
                {
                    var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ReadTempValueRequest + Payload)).Result;
                    DataRecieved_Parse(rs.Data);
                    SendDataAllData[reSendKey] = PDFCmd.ReadTempValueRequest + Payload;//发送，然后等待数据返回
                }
                if (isload)
                {
                    int times = 100*1000;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(key))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(1);
                    }
                }
            }
            if (AllData.ContainsKey(key))
            {
                // Any FFFF in the reply is taken as the request not being received: the queued
                // request and the reply are both dropped, and the call repeats with waiting on.
                if (AllData[key].Contains("FFFF"))//如果值等到的值是FFFF，那么认为手持端没收到，那么清除发送缓存，然后再一次发送
                {
                    string reSendKey = PDFCmd.ReadTempValueRequest + Utils.IntToHexString(TemperatureNum, 2) + Utils.IntToHexString(Length, 1);
                    SendDataAllData.Remove(reSendKey);
                    AllData.Remove(key);
                    return GetTempValue(TemperatureNum, Length, true);
                }
                else
                {
                    lock (_lock)
                    {
                        return AllData[key];
                    }
                }
            }
            // Empty when the block is not cached and isload is false or the wait ran out.
            return "";
        }

        public string GetValue(int page)
        {
            StringBuilder r = new StringBuilder();
            // Concatenates the eight rows of a page, e.g. 8 × 64 = 512 hex characters when every
            // row arrives.
            for (int i = 0; i < 8; i++) r.Append(GetValue(page, i));
            return r.ToString();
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
        string GetValue(int page, int row,int trytimes) {
            // Reply key: ReadResponse plus four hex digits of page and two of row, e.g. page 4 row
            // 0 gives the prefix followed by "000400".
            string key = PDFCmd.ReadResponse + page.ToString("X4") + row.ToString("X2");
            if (!AllData.ContainsKey(key))
            {
                // ReadRow sends unless the page and row are recorded as sent and already waits up
                // to a second; this loop waits a further 100 polls.
                ReadRow(page, row);
                int times = 100;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(key))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }
            }

            // After three more tries with no reply, Reset is called and an empty string returned,
            // so getters see an empty row. Each try drops the record of the sent request, so
            // ReadRow asks again.
            if (!AllData.ContainsKey(key) )
            {if (trytimes > 0)
                {
                    SendDataAllData.Remove(PDFCmd.ReadRequest + Utils.IntToHexString(page, 2) + Utils.IntToHexString(row, 1));
                    return GetValue(page, row, trytimes = trytimes - 1);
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
                    return AllData[key];
                }
            }
        }        

        public string GetWriteValue(int page, int row,int trytimes)
        {
            string key = PDFCmd.WriteRequest + page.ToString("X4") + row.ToString("X2");
            // An unstaged row starts from the device's current row, so SetValue on it changes only
            // its own bytes; a row that cannot be read gives an empty string, which SetValue
            // refuses.
            if (!_WriteRowDataAllData.ContainsKey(key))
            {      
                return GetValue(page, row);
            }
            else
            {
                lock (_lock)
                {
                    return _WriteRowDataAllData[key];
                }
            }
        }


        /// <summary>
        /// 查询状态类型
        /// </summary>
        /// <returns></returns>
        public string QueryStatus()
        {
            return "";
        }
        public string ReadRow(int pageNo, int rowNo)
        {
            return ReadRow(pageNo, rowNo,3);
        }
        string ReadRow(int pageNo, int row,int trytime)//读取这一帧数据
        {
            // Payload: page as two bytes, row as one byte, 32 zero bytes, then the frame check
            // from AddFCS; the request is framed as ReadRequest + payload + AA.
            string Payload = Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1) + Utils.IntToHexString(0, 32);
            Payload = DordaRelHelper.AddFCS(Payload);
            string key01=PDFCmd.ReadRequest+Utils.IntToHexString(pageNo,2)+Utils.IntToHexString(row,1);
            // SendDataAllData marks this row as requested; while its entry stays, later calls only
            // wait and never resend. GetValue's retries drop the entry.
            if (!SendDataAllData.ContainsKey(key01))
            {
                var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.ReadRequest + Payload + "AA")).Result;
                // .Result blocks this thread until WriteAndReadAsync completes, and the reply is
                // parsed straight away.
                DataRecieved_Parse(rs.Data);
                SendDataAllData[key01] = (PDFCmd.ReadRequest + Payload + "AA");//发送了读数据指令，然后把它保存到SendDataAllData
            }
            string key = PDFCmd.ReadResponse + Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(row, 1);
            if (!AllData.ContainsKey(key))//确认一下，有没有返回过来的数据，把这一帧数据存放到AllData
            {
                // Up to 1000 polls of 1 ms for the reply key; the method returns an empty string
                // either way, and callers read AllData.
                int times = 1000;//时间延迟
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(key))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            return "";
        }

        private void DataRecieved_Parse(byte[] Data)//Data即接收到的数据，以68开头，链路层数据解析，当收到一帧数据时DataRecieved_Parse就会被调用，这个函数的主要功能是根据数据包的类型（6856或6838什么的）分类累加入AllData数组 
        {
            // The frame is handled as hex text; its first two bytes choose where it is stored and
            // how it is split. Unknown headers are dropped, and a frame shorter than its split
            // makes Substring throw to the caller.
            string src = Data.ToHexString();
            string headerStr = src.Substring(0, 4);
            string startStr = src.Substring(0, 2);
            string strKey = "", strValue = "";
            switch (headerStr)
            {
                // Row replies: a 12-character key (header, page, row) and a 64-character row.
                case "68AB":
                    strKey = src.Substring(0, 12);
                    strValue = src.Substring(12, 64);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;
                // Write echoes go to ReceiveAllData instead, split the same way as row replies.
                case "6856":
                    strKey = src.Substring(0, 12);
                    strValue = src.Substring(12, 64);
                    lock (_lock)
                    {
                        ReceiveAllData[strKey] = strValue;
                    }
                    break;
                // These replies are split into a 10-character key and a 68-character value.
                case "68C3":
                    strKey = src.Substring(0, 10);
                    strValue = src.Substring(10, 68);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;
                // Short replies: an 8-character key and a 12-character value.
                case "68C1":
                    strKey = src.Substring(0, 8);
                    strValue = src.Substring(8, 12);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;
                // Keyed by the header alone, so each new frame of this type replaces the last.
                case "6838":
                    strKey = src.Substring(0, 4);
                    strValue = src.Substring(4, 76);
                    lock (_lock)
                    {
                        AllData[strKey] = strValue;
                    }
                    break;
            }
            // Frames whose first byte is 66 are stored with an 8-character key and a 120-character
            // value.
            if (startStr == "66")
            {
                strKey = src.Substring(0, 8);
                strValue = src.Substring(8, 120);
                lock (_lock)
                {
                    AllData[strKey] = strValue;
                }
            }
        }


        public bool StopRecord()
        {
            return StopRecord(3);
        }
        bool StopRecord(int trytimes) {
            bool r = false;
            string key = PDFCmd.NewStopRecordResponse;
            try
            {
                // A reply cached from an earlier call is removed, so each call sends again.
                if (AllData.ContainsKey(key))
                {
                    AllData.Remove(key);
                }
                if (!AllData.ContainsKey(key))
                {
                    // Payload is 32 zero bytes plus the frame check.
                    string Payload = DordaRelCommon.Utils.IntToHexString(0, 32);
                    Payload = DordaRelHelper.AddFCS(Payload);
                    var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.NewStopRecordRequest + Payload + "AA")).Result;
                    DataRecieved_Parse(rs.Data);
                    int times = 100;
                    while (times-- > 0)
                    {
                        lock (_lock)
                        {
                            if (AllData.ContainsKey(key))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(100);
                    }
                }
                // No reply within about 10 seconds sends the request again until trytimes runs
                // out.
                if (!AllData.ContainsKey(key)) { if (trytimes > 0) { return StopRecord(trytimes = trytimes - 1); } else return false; }
                lock (_lock)
                {
                    // Success only for a reply starting with "55".
                    if (AllData[key].StartsWith("55")) r = true;
                }
            }
            catch (Exception)
            {
                r = false;
            }
            return r;
        }
        public bool FileCfgNotify(int trytimes) 
        {
            bool r = false;
            string key = PDFCmd.CfgFileConfigResponse;
            // The cached reply is removed first so only a reply to this request counts.
            if (AllData.ContainsKey(key))
            {
                AllData.Remove(key);
            }
            if (!AllData.ContainsKey(key))
            {
                var temp = Utils.IntToHexString(0, 32);
                temp = DordaRelHelper.AddFCS(temp);
                var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.CfgFileConfigRequest + temp + "AA")).Result;
                DataRecieved_Parse(rs.Data);
                // Waits only 10 polls of 100 ms, about one second, before retrying.
                int times = 10;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(key))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            // Each retry sends the request again; after trytimes retries the result is false.
            if (!AllData.ContainsKey(key)) { if (trytimes > 0) { return FileCfgNotify(trytimes = trytimes - 1); } else return false; }
            lock (_lock)
            {
                if (AllData[key].StartsWith("55")) r = true;
            }
            return r;
        }
        public bool CfgFileConfigCheck(string cmd, out FailReason fr)
        {
            return CfgFileConfigCheck(3, cmd,out fr);
        }

        /// <summary>
        /// Sends cmd as the payload exactly as given, with no frame check added; CfgDevice passes
        /// "55" or "56".
        /// </summary>
        bool CfgFileConfigCheck(int trytimes, string cmd, out FailReason fr)
        {
            bool r = false;
            string key = PDFCmd.CfgFileConfigCheckResponse;
            if (AllData.ContainsKey(key))
            {
                AllData.Remove(key);
            }
            if (!AllData.ContainsKey(key))
            {
                var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.CfgFileConfigCheckRequest + cmd + "AA")).Result;
                DataRecieved_Parse(rs.Data);
                int times = 10;
                while (times-- > 0)
                {
                    lock (_lock)
                    {
                        if (AllData.ContainsKey(key))
                        {
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            if (!AllData.ContainsKey(key))
            {
                if (trytimes > 0)
                {
                    return CfgFileConfigCheck(trytimes = trytimes - 1, cmd, out fr);
                }
                else
                {
                    // fr reports only whether a reply arrived; a reply that does not start with
                    // "55" still gives Success together with a false result.
                    fr = FailReason.NotReceivedCallback;
                    return false;
                }
            }
            lock (_lock)
            {
                if (AllData[key].StartsWith("55")) r = true;
                fr = FailReason.Success;
            }
            return r;

        }

        public string WriteRow(int pageNo, int RowNo, string pageValue)
        {
            return WriteRow(pageNo,RowNo,pageValue,3);
        }

        /// <summary>
        /// Builds the framed write request (page as two bytes, row as one byte, row value, frame
        /// check), sends it and parses the echo into ReceiveAllData; it returns an empty string.
        /// </summary>
        string WriteRow(int pageNo, int RowNo, string pageValue,int trytime)
        {
            string Payload = Utils.IntToHexString(pageNo, 2) + Utils.IntToHexString(RowNo, 1) + pageValue;
            Payload = DordaRelHelper.AddFCS(Payload);
            var rs = UsbDevice.WriteAndReadAsync(Utils.HexToByte(PDFCmd.WriteRequest + Payload + "AA")).Result;
            DataRecieved_Parse(rs.Data);
            return "";
        }

        /// <summary>
        /// set value in memory
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public bool SetValue(int page,int row, int index, int length, string value)
        {
            try
            {
                // Same key format NewDoWrite parses page and row from.
                string key = PDFCmd.WriteRequest + page.ToString("X4") + row.ToString("X2");
                string x = GetWriteValue(page, row, 3);
                if (String.IsNullOrEmpty(x)) throw new Exception("Can not get value");
                // index and length count bytes and value is hex text, so value must have exactly
                // length × 2 characters.
                if (value.Length != length * 2) throw new Exception("400 invalid value and length");
                // Splices value into the row text, e.g. index 2, length 3, value "010203" replaces
                // characters 4 to 9 and keeps the rest; an out-of-range index throws and gives
                // false.
                string s = x.Substring(0,index*2)+ value + x.Substring(index*2 + length *2);
                lock (_lock)
                {
                    _WriteRowDataAllData[key] = s;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public string PID { get; set; }
        public string VID { get; set; }
        /// <summary>
        /// Open Calibration
        /// </summary>
        /// <returns></returns>
        public bool OpenCalibration()
        {
            return false;
        }

        /// <summary>
        /// Close Calibration
        /// </summary>
        /// <returns></returns>
        public bool CloseCalibration()
        {
            return false;
        }

        /// <summary>
        /// Notice Calibration
        /// </summary>
        /// <returns></returns>
        public bool CalibrationReminder(DateTime CalibrationDate, Int32 CalibrationValidPeriod)
        {
            return false;
        }

        /// <summary>
        /// Calibration temperature data
        /// </summary>
        /// <returns></returns>
        public bool CalibrationTemperatureData()
        {
            return false;
        }


        /// <summary>
        /// 下推配置文件并检查设备时钟。
        /// </summary>
        /// <param name="trytimes"></param>
        /// <param name="Device_Connected"></param>
        /// <param name="byteReader"></param>
        /// <param name="comResObject"></param>
        /// <returns>0成功;
        /// 7下推失败;
        /// 8配置文件保存失败;
        /// 9RTCC对时失败;
        /// 6CFG文件配置检测失败</returns>
        public int CfgDevice(int trytimes, IDevice Device_Connected, byte[] byteReader, ref ComResObject comResObject, bool? NtpCheckRes)
        {
            int res = 0;
            string cmd = "";


            // Every step below runs even if an earlier one fails, and a later failure overwrites
            // an earlier code, e.g. a failed notify (7) followed by a failed clock check ends as
            // 9, or as 6 if the check command also fails.
            if (FileCfgNotify(trytimes))
            {
            }
            else
            {
                res = 7;
            }          
            // The file goes to the DiskNum path, not through the USB device link.
            if (SaveCfgFileToDisk(DiskNum, byteReader) == 2)
                res = 8;
            // The clock result is passed on to the device as "55" or "56" through
            // CfgFileConfigCheck.
            if (CheckingRTCC())
            {
                cmd = "55";
            }
            else
            {
                cmd = "56";
                res = 9;
            }
            FailReason fr;
            if (CfgFileConfigCheck(cmd, out fr))
            {
            }
            else{
                res = 6;
            }
            return res;
        }

        public static int SaveCfgFileToDisk(string Disk, byte[] byteReader)
        {
            try
            {
                string filename = "DordaRel_Device_.cfg"; //存储文件名;
                // Disk is joined by plain concatenation, so it must end with a path separator,
                // e.g. "E:\" gives "E:\DordaRel_Device_.cfg".
                string path = Disk + filename; //存储文件路径
                FileInfo _fileInfo = new FileInfo(path);
                // An existing file gets its creation time set to now before it is overwritten.
                if (_fileInfo.Exists)
                {
                    _fileInfo.CreationTime = DateTime.Now;
                }
                Utils.SaveTheFile(byteReader, path);
                return 0;
            }
            catch (Exception)
            {
                // Any error, such as a bad path, gives 2, which CfgDevice maps to code 8.
                return 2;
            }
            
        }

        public int NTPTimeCheck(out FailReason fr)
        {
            // Returns 0 when a server agrees within 10 seconds or none gives a usable reply, 22
            // when the PC clock is off, and 21 after nine server errors.
            return CompareToServerTime(out fr);
        }

        public DateTime GetNetworkTime()
        {
            DateTime networktime = DateTime.MinValue;
            try
            {
                byte[] ntpData = new byte[48]; // RFC 2030
                ntpData[0] = 0x1B; // LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

                // Uses the first address the name resolves to; the socket is IPv4 on port 123.
                var addresses = Dns.GetHostEntry("ntp.ntsc.ac.cn").AddressList;
                var ipEndPoint = new IPEndPoint(addresses[0], 123);
                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.Connect(ipEndPoint);
                // A reply slower than three seconds throws, and the catch returns the PC's UTC
                // time instead.
                socket.ReceiveTimeout = 3000;
                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();

                // Bytes 40 to 47 of the reply are the transmit timestamp: whole seconds since 1900
                // and a 32-bit fraction, both big-endian.
                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                // BitConverter reads in host order, so swapping gives the network value on a
                // little-endian host.
                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // Fraction to milliseconds, e.g. a fraction of 0x80000000 adds 500 ms.
                var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
                networktime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)milliseconds);
                return networktime;
            }
            catch (Exception)
            {
                Console.WriteLine("connect to ntpServer:ntp.ntsc.ac.cn failed");
                return DateTime.UtcNow;
            }
        }

        private uint SwapEndianness(ulong x)
        {
            // Reverses the four low bytes, e.g. 0x11223344 becomes 0x44332211; higher bits are
            // dropped.
            return (uint)(((x & 0x000000ff) << 24) + ((x & 0x0000ff00) << 8) + ((x & 0x00ff0000) >> 8) + ((x & 0xff000000) >> 24));
        }

        public int CompareToServerTime(out FailReason fr)
        {
            int res = 0;
            // Counts exceptions, not servers: only a throw decrements it.
            int trytimes = 9; //number of servers tried
            string cmd = "56";
            fr = FailReason.Success;
            string[] TimeServers = new string[] { "time-c.nist.gov","time-d.nist.gov", "nist1-macon.macon.ga.us",
                    "wolfnisttime.com", "nist.netservicesgroup.com", "nisttime.carsoncity.k12.mi.us",
                    "nist1-lnk.binary.net", "wwv.nist.gov", "time.nist.gov", "utcnist.colorado.edu", "utcnist2.colorado.edu",
                    "nist-time-server.eoni.com", "nist-time-server.eoni.com"};
            //Random pick up 9 NTP Server
            var rnd = new Random();
            // Shuffles the list by random keys and tries nine servers on TCP port 13, stopping at
            // the first usable reply.
            foreach (var server in TimeServers.OrderBy<string, double>(x => rnd.NextDouble()).Take<string>(9))
            {
                try
                {
                    string data = string.Empty;
                    using var tcp = new TcpClient();
                    // A server that does not connect within one second yields no data and is
                    // skipped without counting as a failure.
                    if (tcp.ConnectAsync(server, 13).Wait(1000))
                    {
                        using (var sr = new System.IO.StreamReader(tcp.GetStream()))
                        {
                            data = sr.ReadToEnd();
                        }
                    }
                    if (!String.IsNullOrEmpty(data))
                    {
                        // The reply is split on spaces; field 1 is a two-digit-year date with
                        // dashes, field 2 a colon-separated time, and field 5 must be "0" for the
                        // reply to be used.
                        var parts = data.Split(' ');
                        if (parts.Length >= 6)
                        {
                            string valid = parts[5];
                            if (valid == "0")
                            {
                                var d = parts[1].Split('-');
                                var t = parts[2].Split(':');
                                // The year gets 2000 added, and the result is compared with the
                                // PC's UTC clock.
                                DateTime nett = new DateTime(Convert.ToInt32(d[0]) + 2000, Convert.ToInt32(d[1]), Convert.ToInt32(d[2]), Convert.ToInt32(t[0]), Convert.ToInt32(t[1]), Convert.ToInt32(t[2]));
                                DateTime mytimeUtc = DateTime.UtcNow;
                                // More than 10 seconds apart sends "56" to the device and returns
                                // 22; otherwise it returns 0 at once.
                                if (Math.Abs((mytimeUtc - nett).TotalSeconds) > 10)
                                {
                                    res = (int)ErrorMessage.TimeDifferenceFound;
                                    CfgFileConfigCheck(cmd, out fr);
                                    return res;
                                }
                                else
                                {
                                    return res;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // After the ninth exception "56" is sent and 21 returned.
                    trytimes--;
                    if (trytimes == 0)
                    {
                        res = (int)ErrorMessage.InternetConnectionError;
                        CfgFileConfigCheck(cmd, out fr);
                        return res;
                    }
                }
            }
            // Reached when no server gave a usable reply and fewer than nine threw, so the result
            // is 0.
            return res;
        }

        public bool FactoryInit(IDevice ConnectDevice, string serialNumber, string model, string tripNo)
        {
            return false;
        }

    }
}
