/*
 * Reads a logger's settings and recorded trip out of its memory pages, and stages new settings,
 * through two delegates of its device: GetValue(page, row) gives a row as 64 hex characters, and
 * SetValue(page, row, index, length, value) stages bytes of a row for DoWrite. A row is 32 bytes;
 * numbers are unsigned big-endian unless signed, temperatures are signed tenths shown with one
 * decimal, texts are ASCII padded with 00, and times are six bytes YY MM DD hh mm ss in UTC. The
 * readings start at page 10: one temperature each on a single-channel logger, a temperature and a
 * humidity on a dual-channel one. ITAG4, ITAG4 BIO and Tempod share this memory map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DordaRelCommon;
using DordaRelCore.Config.Common;

namespace TorvaRix
{
    /// <summary>
    /// BaseData maps each property onto fixed bytes of the logger's memory, using page, row, byte
    /// offset and length. Every read goes through Hex, which calls getValue afresh, cuts the field
    /// out and parses it with Number, Temp, Text or Time. Every setter encodes its value with
    /// SetNumber, SetTemp, TextHex or TimeHex and passes it to setValue, so nothing reaches the
    /// logger until the device writes what was staged. Only the four reading lists are cached, and
    /// Readings builds them from ChannelConfi, CH1LogCount, LogInterval and LogStartTime.
    /// </summary>
    public class BaseData : IBaseData
    {
        /// <summary>
        /// Each getter calls this delegate again; no row is kept here.
        /// </summary>
        private readonly Func<int, int, string> getValue;
        private readonly Func<int, int, int, int, string, bool> setValue;

        /// <summary>
        /// Readings are read once and kept; their setters replace what is kept.
        /// </summary>
        private List<string> tempList, rhList, tempListWithTime, rhListWithTime;

        public BaseData(Func<int, int, string> getValue, Func<int, int, int, int, string, bool> setValue)
        {
            this.getValue = getValue;
            this.setValue = setValue;
        }

        #region 内存读写

        /// <summary>
        /// length bytes of a row from byte offset on, as hex; empty when the row could not be read.
        /// </summary>
        private string Hex(int page, int row, int offset, int length)
        {
            // SubStringEx gives null when the row is missing or too short for offset + length, and
            // ?? turns that into "". The parsers then yield 0, "0.0", "" or DateTime.MinValue.
            // Hex(0, 0, 2, 10) takes characters 4 to 23 of the row.
            return getValue(page, row).SubStringEx(2 * offset, 2 * length) ?? "";
        }

        private int Number(int page, int row, int offset, int length)
        {
            // An empty field gives 0. A four-byte field with its top bit set parses as a negative
            // int, so 80000000 comes back as int.MinValue.
            return Hex(page, row, offset, length).IntPause(NumberStyles.HexNumber);
        }

        private string Temp(int page, int row, int offset)
        {
            // The short cast makes the two bytes signed: FFCE is 65486, then -50, then "-5.0".
            return ((short)Number(page, row, offset, 2) / 10.0).ToString("0.0", CultureInfo.InvariantCulture);
        }

        private string Text(int page, int row, int offset, int length)
        {
            // 00 and FF bytes are dropped, so padding never shows in the text.
            return Utils.HexToValueString(Hex(page, row, offset, length));
        }

        private DateTime Time(int page, int row, int offset)
        {
            // Six bytes that make no valid date, or an empty field, give DateTime.MinValue.
            return Hex(page, row, offset, 6).HexToDatetime(6);
        }

        /// <summary>
        /// Stages value as length bytes, two's complement for a negative value.
        /// </summary>
        private void SetNumber(int page, int row, int offset, int length, int value)
        {
            // IntToHexString(value, 4) gives eight digits, and the last 2 x length are kept. -50
            // in two bytes is FFFFFFCE, kept as FFCE; 300 in one byte is 0000012C, kept as 2C, so
            // high bytes are cut without notice.
            setValue(page, row, offset, length, Utils.IntToHexString(value, 4).Substring(8 - 2 * length));
        }

        private void SetTemp(int page, int row, int offset, string value)
        {
            // The text must parse in invariant culture or double.Parse throws. "-5.25" becomes
            // -52.5, which Math.Round takes to the even -52, staged as FFCC.
            SetNumber(page, row, offset, 2, (int)Math.Round(double.Parse(value, CultureInfo.InvariantCulture) * 10));
        }

        /// <summary>
        /// ASCII of value, cut or padded with 00 to length bytes, as hex.
        /// </summary>
        private static string TextHex(string value, int length)
        {
            // A zeroed buffer supplies the 00 padding; a null value gives all zeros.
            byte[] bytes = new byte[length];
            byte[] text = Encoding.ASCII.GetBytes(value ?? "");
            // Text longer than length bytes is cut; characters outside ASCII arrive as '?'.
            Array.Copy(text, bytes, Math.Min(text.Length, length));
            return Utils.ToHexString(bytes);
        }

        /// <summary>
        /// YY MM DD hh mm ss, the first count bytes.
        /// </summary>
        private static string TimeHex(DateTime value, int count)
        {
            // The year is stored as year - 2000 in one byte: 2026 is 1A, and years outside 2000 to
            // 2255 wrap.
            byte[] bytes = { (byte)(value.Year - 2000), (byte)value.Month, (byte)value.Day, (byte)value.Hour, (byte)value.Minute, (byte)value.Second };
            return Utils.ToHexString(bytes.Take(count).ToArray());
        }

        /// <summary>
        /// A text that runs over whole rows, 32 bytes a row.
        /// </summary>
        private string LongText(int page, int firstRow, int rows)
        {
            // Each row is read and stripped of padding on its own, then the parts are joined.
            return string.Concat(Enumerable.Range(firstRow, rows).Select(row => Text(page, row, 0, 32)));
        }

        private void SetLongText(int page, int firstRow, int rows, string value)
        {
            // The hex holds 64 characters a row, and row i gets characters 64i to 64i + 63.
            string hex = TextHex(value, 32 * rows);
            for (int i = 0; i < rows; i++)
                setValue(page, firstRow + i, 0, 32, hex.Substring(64 * i, 64));
        }

        private static string Joined(int count, Func<int, string> value)
        {
            // Zones are joined by commas, as "-5.0,0.0,8.0,0.0,0.0".
            return string.Join(",", Enumerable.Range(0, count).Select(value));
        }

        /// <summary>
        /// Stages each zone given in a joined list, up to count zones.
        /// </summary>
        private static void SetJoined(string value, int count, Action<int, string> set)
        {
            // Missing entries leave their zones unstaged, and entries past count are ignored. A
            // null value throws here, and an empty entry throws in the temperature parse.
            string[] values = value.Split(',');
            for (int i = 0; i < values.Length && i < count; i++)
                set(i, values[i]);
        }

        private int[] Numbers(int page, int row, int offset, int length, int count)
        {
            // Fields follow one another, length bytes apart, starting at offset.
            return Enumerable.Range(0, count).Select(i => Number(page, row, offset + i * length, length)).ToArray();
        }

        private DateTime[] Times(int page, int row, int count)
        {
            // Times are six bytes apart, so five of them fill the first 30 bytes of a row.
            return Enumerable.Range(0, count).Select(i => Time(page, row, 6 * i)).ToArray();
        }

        private string[] Temps(int page, int row, int count)
        {
            return Enumerable.Range(0, count).Select(i => Temp(page, row, 2 * i)).ToArray();
        }

        /// <summary>
        /// The readings of one channel (0 temperature, 1 humidity) from page 10 on; reading i was
        /// taken at LogStartTime + i x LogInterval seconds.
        /// </summary>
        private List<string> Readings(int channel, bool withTime)
        {
            List<string> list = new List<string>();
            // A reading takes 4 bytes on a dual-channel logger (ChannelConfi "2") and 2 bytes
            // otherwise.
            int size = ChannelConfi == "2" ? 4 : 2;
            // Asking for humidity on a single-channel logger gives an empty list.
            if (2 * channel >= size)
                return list;
            // The count, interval and start are each read once before the loop instead of once per
            // reading.
            int count = CH1LogCount;
            int interval = LogInterval;
            DateTime start = LogStartTime;
            for (int i = 0; i < count; i++)
            {
                // b is the reading's byte position from page 10 on. For dual-channel, i 70,
                // channel 1: b = 282, which is page 11, row 0, offset 26. A reading never
                // straddles a row because 2 and 4 divide 32.
                int b = i * size + 2 * channel;
                string value = Temp(10 + b / 256, b % 256 / 32, b % 32);
                // With start 08:00, interval 300 and i 2, the entry is "2026-12-01 08:10:00,6.3".
                list.Add(withTime ? start.AddSeconds((double)i * interval).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "," + value : value);
            }
            return list;
        }

        #endregion

        #region Query Command

        /// <summary>
        /// Four hex digits such as "0213", which DevModel lowercases before the name lookup.
        /// </summary>
        public string QModel { get { return Hex(0, 0, 0, 2); } }

        public string QSn { get { return Text(0, 0, 2, 10); } }

        public string QTemp { get { return Temp(4, 0, 11); } }

        /// <summary>
        /// This is the same byte as RunStatus.
        /// </summary>
        public int QRunStatus { get { return Number(4, 0, 0, 1); } }

        public int Battery { get { return Number(4, 0, 10, 1); } }

        public string PartNumber { get { return Text(0, 3, 0, 16); } set { setValue(0, 3, 0, 16, TextHex(value, 16)); } }

        public int QCurPoint { get { return Number(4, 0, 3, 2); } }

        /// <summary>
        /// The setter stages the given hex unchecked.
        /// </summary>
        public string CRC { get { return Hex(1, 0, 27, 2); } set { setValue(1, 0, 27, 2, value); } }

        /// <summary>
        /// The firmware digits of page 0 row 0 byte 31: 27 for version 2.7.
        /// </summary>
        public int QVersion { get { return Hex(0, 0, 31, 1).IntPause(NumberStyles.Integer); } }

        /// <summary>
        /// Null when the code is not a known model.
        /// </summary>
        public string DevModel { get { return DeviceSettingHelper.GetDeviceNameByCode(QModel.ToLower()); } }

        public string DevNo { get { return QSn; } }

        public string HardWareAddr { get { return Hex(0, 1, 0, 6); } }

        public string[] Calcultion { get { return Temps(7, 2, 8); } }

        /// <summary>
        /// The byte is shown in decimal; "2" selects the four-byte layout in Readings.
        /// </summary>
        public string ChannelConfi { get { return Number(0, 0, 30, 1).ToString(); } }

        /// <summary>
        /// QVersion 27 gives "X2.7"; an unreadable byte gives 0 and so "X0.0".
        /// </summary>
        public string FirmwareVersion { get { return "X" + QVersion / 10 + "." + QVersion % 10; } }

        #endregion

        #region Device Configuration

        /// <summary>
        /// Ten bytes, so "TRIP-02" is staged with three 00 bytes after it.
        /// </summary>
        public string TripNo { get { return Text(2, 0, 0, 10); } set { setValue(2, 0, 0, 10, TextHex(value, 10)); } }

        /// <summary>
        /// Seconds between readings, the step Readings uses for each reading's time.
        /// </summary>
        public int LogInterval { get { return Number(1, 0, 0, 4); } set { SetNumber(1, 0, 0, 4, value); } }

        public int LogCycle { get { return Number(1, 0, 4, 2); } set { SetNumber(1, 0, 4, 2, value); } }

        public int RunMode { get { return Number(1, 0, 6, 1); } set { SetNumber(1, 0, 6, 1, value); } }

        public int RepeatStart { get { return Number(1, 0, 7, 1); } set { SetNumber(1, 0, 7, 1, value); } }

        /// <summary>
        /// The setter needs a decimal number, or int.Parse throws.
        /// </summary>
        public string StartMode { get { return Number(1, 0, 8, 1).ToString(); } set { SetNumber(1, 0, 8, 1, int.Parse(value)); } }

        public int StartDelay { get { return Number(1, 0, 9, 2); } set { SetNumber(1, 0, 9, 2, value); } }

        public string StartConditionTemp { get { return Temp(1, 0, 11); } set { SetTemp(1, 0, 11, value); } }

        public DateTime StartConditionTime { get { return Time(1, 0, 13); } set { setValue(1, 0, 13, 6, TimeHex(value, 6)); } }

        public byte DST { get { return (byte)Number(1, 0, 19, 1); } set { SetNumber(1, 0, 19, 1, value); } }

        public string TimeZone { get { return Text(1, 1, 0, 8); } set { setValue(1, 1, 0, 8, TextHex(value, 8)); } }

        /// <summary>
        /// The byte is read as signed, so FF gives -1.
        /// </summary>
        public int TemperatureUnit { get { return (sbyte)Number(1, 0, 20, 1); } set { SetNumber(1, 0, 20, 1, value); } }

        public string CH1AlarmLimits
        {
            // Five zone limits in page 1 row 2, at bytes 0, 2, 4, 6 and 8.
            get { return Joined(5, z => Temp(1, 2, 2 * z)); }
            set { SetJoined(value, 5, (z, limit) => SetTemp(1, 2, 2 * z, limit)); }
        }
        /// <summary>
        /// These share bytes with CH1AlarmLimits, so a later set of either wins in what is staged.
        /// </summary>
        public string CH1AlarmLimits0 { get { return Temp(1, 2, 0); } set { SetTemp(1, 2, 0, value); } }
        public string CH1AlarmLimits1 { get { return Temp(1, 2, 2); } set { SetTemp(1, 2, 2, value); } }
        public string CH1AlarmLimits2 { get { return Temp(1, 2, 4); } set { SetTemp(1, 2, 4, value); } }
        public string CH1AlarmLimits3 { get { return Temp(1, 2, 6); } set { SetTemp(1, 2, 6, value); } }
        public string CH1AlarmLimits4 { get { return Temp(1, 2, 8); } set { SetTemp(1, 2, 8, value); } }
        public string CH2AlarmLimits0 { get { return Temp(1, 3, 0); } set { SetTemp(1, 3, 0, value); } }
        public string CH2AlarmLimits1 { get { return Temp(1, 3, 2); } set { SetTemp(1, 3, 2, value); } }

        public int CH1AlarmMode { get { return Number(1, 0, 23, 1); } set { SetNumber(1, 0, 23, 1, value); } }
        public int CH2AlarmMode { get { return Number(1, 0, 24, 1); } set { SetNumber(1, 0, 24, 1, value); } }

        /// <summary>
        /// Read-only list of the bytes 10 to 14 that CH1AlarmType0 to 4 set one by one.
        /// </summary>
        public string CH1AlarmType { get { return Joined(5, z => Number(1, 2, 10 + z, 1).ToString()); } }
        public string CH2AlarmType { get { return Joined(2, z => Number(1, 3, 4 + z, 1).ToString()); } }
        public byte CH1AlarmType0 { get { return (byte)Number(1, 2, 10, 1); } set { SetNumber(1, 2, 10, 1, value); } }
        public byte CH1AlarmType1 { get { return (byte)Number(1, 2, 11, 1); } set { SetNumber(1, 2, 11, 1, value); } }
        public byte CH1AlarmType2 { get { return (byte)Number(1, 2, 12, 1); } set { SetNumber(1, 2, 12, 1, value); } }
        public byte CH1AlarmType3 { get { return (byte)Number(1, 2, 13, 1); } set { SetNumber(1, 2, 13, 1, value); } }
        public byte CH1AlarmType4 { get { return (byte)Number(1, 2, 14, 1); } set { SetNumber(1, 2, 14, 1, value); } }
        public byte CH2AlarmType0 { get { return (byte)Number(1, 3, 4, 1); } set { SetNumber(1, 3, 4, 1, value); } }
        public byte CH2AlarmType1 { get { return (byte)Number(1, 3, 5, 1); } set { SetNumber(1, 3, 5, 1, value); } }

        /// <summary>
        /// Two-byte delays at bytes 15 to 23 of row 2.
        /// </summary>
        public string CH1AlarmDelay { get { return Joined(5, z => Number(1, 2, 15 + 2 * z, 2).ToString()); } }
        public string CH2AlarmDelay { get { return Joined(2, z => Number(1, 3, 6 + 2 * z, 2).ToString()); } }
        public int CH1AlarmDelay0 { get { return Number(1, 2, 15, 2); } set { SetNumber(1, 2, 15, 2, value); } }
        public int CH1AlarmDelay1 { get { return Number(1, 2, 17, 2); } set { SetNumber(1, 2, 17, 2, value); } }
        public int CH1AlarmDelay2 { get { return Number(1, 2, 19, 2); } set { SetNumber(1, 2, 19, 2, value); } }
        public int CH1AlarmDelay3 { get { return Number(1, 2, 21, 2); } set { SetNumber(1, 2, 21, 2, value); } }
        public int CH1AlarmDelay4 { get { return Number(1, 2, 23, 2); } set { SetNumber(1, 2, 23, 2, value); } }

        public string CH2AlarmLimits
        {
            // Channel 2 has two zones, at bytes 0 and 2 of page 1 row 3.
            get { return Joined(2, z => Temp(1, 3, 2 * z)); }
            set { SetJoined(value, 2, (z, limit) => SetTemp(1, 3, 2 * z, limit)); }
        }
        public int CH2AlarmDelay0 { get { return Number(1, 3, 6, 2); } set { SetNumber(1, 3, 6, 2, value); } }
        public int CH2AlarmDelay1 { get { return Number(1, 3, 8, 2); } set { SetNumber(1, 3, 8, 2, value); } }

        /// <summary>
        /// Stamped by the device's DoWrite; kept in this object.
        /// </summary>
        public DateTime WriteTime { get; set; }

        public string Language { get { return Text(1, 1, 8, 8); } set { setValue(1, 1, 8, 8, TextHex(value, 8)); } }

        /// <summary>
        /// Four rows give 128 bytes; DescriptionLength is a separate byte that this setter leaves
        /// unchanged.
        /// </summary>
        public string Description { get { return LongText(2, 1, 4); } set { SetLongText(2, 1, 4, value); } }
        public int DescriptionLength { get { return Number(1, 0, 25, 1); } set { SetNumber(1, 0, 25, 1, value); } }
        /// <summary>
        /// Two rows give 64 bytes; PDFReportTitleLength is not updated with it.
        /// </summary>
        public string PDFReportTitle { get { return LongText(3, 0, 2); } set { SetLongText(3, 0, 2, value); } }
        public int PDFReportTitleLength { get { return Number(1, 0, 26, 1); } set { SetNumber(1, 0, 26, 1, value); } }

        public string UnderTemperature { get { return Temp(1, 1, 16); } set { SetTemp(1, 1, 16, value); } }
        public string OverTemperature { get { return Temp(1, 1, 18); } set { SetTemp(1, 1, 18, value); } }

        #endregion

        #region Device reading results

        public int RunStatus { get { return Number(4, 0, 0, 1); } }
        public int CH1AlarmFlag { get { return Number(4, 0, 1, 1); } }
        public int CH2AlarmFlag { get { return Number(4, 0, 2, 1); } }
        /// <summary>
        /// These are the same bytes as QCurPoint, and their value is the number of readings
        /// Readings returns.
        /// </summary>
        public int CH1LogCount { get { return Number(4, 0, 3, 2); } }
        public int CH2LogCount { get { return Number(4, 0, 5, 2); } }
        public int StopReason { get { return Number(4, 0, 7, 1); } }
        public int Daysremainingbattery { get { return Number(4, 0, 8, 2); } }
        public string ErrorCodes { get { return Hex(4, 0, 16, 2); } }

        /// <summary>
        /// Reading 0's time; the later times come from LogInterval.
        /// </summary>
        public DateTime LogStartTime { get { return Time(4, 1, 0); } }
        public DateTime LogEndTime { get { return Time(4, 1, 6); } }
        public DateTime LogNowTime { get { return Time(4, 1, 12); } }

        /// <summary>
        /// Row 2 holds max temperature and time at 0 to 7, min at 8 to 15, max humidity at 16 to
        /// 23, and min humidity at 24 to 31.
        /// </summary>
        public string MaxTemp { get { return Temp(4, 2, 0); } }
        public string MaxRH { get { return Temp(4, 2, 16); } }
        public DateTime MaxTempTime { get { return Time(4, 2, 2); } }
        public DateTime MaxRHTime { get { return Time(4, 2, 18); } }
        public string MinTemp { get { return Temp(4, 2, 8); } }
        public string MinRH { get { return Temp(4, 2, 24); } }
        public DateTime MinTempTime { get { return Time(4, 2, 10); } }
        public DateTime MinRHTime { get { return Time(4, 2, 26); } }

        /// <summary>
        /// The first read is kept even when it is empty, so a list read before the trip is loaded
        /// stays until a setter replaces it; setting null makes the next read build it again.
        /// </summary>
        public List<string> TempList { get { return tempList ?? (tempList = Readings(0, false)); } set { tempList = value; } }
        public List<string> RHList { get { return rhList ?? (rhList = Readings(1, false)); } set { rhList = value; } }
        public List<string> TempListWithTime { get { return tempListWithTime ?? (tempListWithTime = Readings(0, true)); } set { tempListWithTime = value; } }
        public List<string> RHListWithTime { get { return rhListWithTime ?? (rhListWithTime = Readings(1, true)); } set { rhListWithTime = value; } }

        public string CH1AvgTemp { get { return Temp(4, 1, 18); } }
        public string CH2AvgRH { get { return Temp(4, 1, 24); } }
        public string CH1MKT { get { return Temp(4, 1, 20); } }
        public string STDEV { get { return Temp(4, 1, 22); } }

        /// <summary>
        /// Two bytes read as signed.
        /// </summary>
        public int Loop { get { return (short)Number(4, 0, 13, 2); } }

        /// <summary>
        /// Five two-byte totals for channel 1 at bytes 0 to 9 of page 4 row 3, then channel 2's two
        /// at 20 to 23.
        /// </summary>
        public int[] CH1AllZoneOverTempTimeStatArray { get { return Numbers(4, 3, 0, 2, 5); } }
        public int[] CH2AllZoneOverTempTimeStatArray { get { return Numbers(4, 3, 20, 2, 2); } }
        public int[] CH1AllZoneOverTempTimesStatArray { get { return Numbers(4, 3, 10, 1, 5); } }
        public int[] CH2AllZoneOverTempTimesStatArray { get { return Numbers(4, 3, 24, 1, 2); } }
        public int[] CH1AllZoneAlartStatusArray { get { return Numbers(4, 3, 15, 1, 5); } }
        public int[] CH2AllZoneAlartStatusArray { get { return Numbers(4, 3, 26, 1, 2); } }
        public DateTime[] CH1FirstAlarmTimeArray { get { return Times(4, 4, 5); } }
        /// <summary>
        /// Channel 2's two times take bytes 0 to 11 of page 5 row 0, just before MarkTimeCount at
        /// byte 12.
        /// </summary>
        public DateTime[] CH2FirstAlarmTimeArray { get { return Times(5, 0, 2); } }

        public int MarkTimeCount { get { return Number(5, 0, 12, 1); } }

        /// <summary>
        /// Five marks a row in page 5 rows 1 to 3, so at most fifteen.
        /// </summary>
        public string[] MarkTimeArray
        {
            get
            {
                // Mark i sits at row 1 + i / 5, offset 6 x (i % 5): mark 7 is row 2, offset 12. An
                // invalid time prints as "0001-01-01 00:00:00".
                return Enumerable.Range(0, Math.Min(MarkTimeCount, 15))
                    .Select(i => Time(5, 1 + i / 5, 6 * (i % 5)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).ToArray();
            }
        }

        /// <summary>
        /// This returns the cached list object itself, not a copy.
        /// </summary>
        public List<string> GetTempListAndTime()
        {
            return TempListWithTime;
        }

        public List<string> GetRHListAndTime()
        {
            return RHListWithTime;
        }

        public int RepeatStartFlag { get { return Number(4, 0, 15, 1); } }

        #endregion

        /// <summary>
        /// True only for the byte 01; the setter stages 01 or 00.
        /// </summary>
        public bool IsOpenCalibration { get { return ListHelper.BootPause(Hex(7, 0, 0, 1)); } set { SetNumber(7, 0, 0, 1, value ? 1 : 0); } }
        /// <summary>
        /// Only YY MM DD is stored, so the time of day reads back as midnight.
        /// </summary>
        public DateTime CalibrationDate { get { return Hex(7, 0, 1, 3).HexToDatetime(3); } set { setValue(7, 0, 1, 3, TimeHex(value, 3)); } }
        public int CalibrationValidPeriod { get { return Number(7, 0, 4, 2); } set { SetNumber(7, 0, 4, 2, value); } }
        /// <summary>
        /// Two bytes, read as signed.
        /// </summary>
        public int CalibrationPointData { get { return (short)Number(7, 0, 7, 2); } set { SetNumber(7, 0, 7, 2, value); } }
        public string[] CalibrationDataArray { get { return Temps(7, 1, 8); } }
        public bool IsOriginalCalibration { get { return ListHelper.BootPause(Hex(7, 0, 6, 1)); } }
        public int DisableButtonStop { get { return Number(1, 0, 21, 1); } set { SetNumber(1, 0, 21, 1, value); } }

        /// <summary>
        /// The text is read as a date and staged as the logger's local time.
        /// </summary>
        public string LocalTime { set { setValue(1, 1, 20, 6, TimeHex(DateTime.Parse(value, CultureInfo.InvariantCulture), 6)); } }

        /// <summary>
        /// The raw byte, as two hex digits.
        /// </summary>
        public string DFP { get { return Hex(1, 0, 22, 1); } }
    }
}
