/*
 * Declares every value a logger exposes, in groups: query results, configuration values to be
 * written, and readings and statistics from a recorded trip, plus calibration and display
 * settings. Many configuration members are plain strings or small ints whose allowed codes appear
 * only in their summaries, so an implementer must parse and range-check them itself. Channel 1 has
 * five alarm zones, with suffixes 0 to 4, and channel 2 has two, and each zone has separate limit,
 * type and delay members. CH1AlarmType and CH1AlarmDelay are read-only strings, while their
 * per-zone members are settable.
 */
using System;
using System.Collections.Generic;

namespace TorvaRix
{
    public interface IBaseData
    {
        #region Query Command


        // Query Command-- 1
        /// <summary>
        /// QModel
        /// </summary>
        string QModel { get; }

        // Query Command-- 2
        /// <summary>
        /// QSn
        /// </summary>
        string QSn { get; }

        // Query Command-- 3
        /// <summary>
        /// QTemp
        /// </summary>
        string QTemp { get; }

        // Query Command--4
        /// <summary>
        /// QRunStatus
        /// </summary>
        int QRunStatus { get; }

        // Query Command--5
        /// <summary>
        /// Battery
        /// </summary>
        int Battery { get; }

        //Query Command--6
        /// <summary>
        /// PartNumber
        /// </summary>
        string PartNumber { get; set; }

        // Query Command--7
        /// <summary>
        /// QCurPoint
        /// </summary>
        int QCurPoint { get; }

        /// <summary>
        /// CRC and PartNumber are the only members among the queried values that have a setter.
        /// </summary>
        string CRC { get; set; }

        int QVersion { get; }

        string DevModel { get; }

        string DevNo { get; }

        string HardWareAddr { get; }
        /// <summary>
        /// Exposed as an array with no fixed length in the contract, so callers should check its
        /// size before indexing.
        /// </summary>
        string[] Calcultion { get; }


        /// <summary>
        /// ChannelConfi:1 is single channel device;2 is dual channels device
        /// </summary>
        string ChannelConfi { get; }
        /// <summary>
        /// FirmwareVersion is text here, and IDevice also exposes a double FirmwareVersionCompare
        /// beside its own string version.
        /// </summary>
        string FirmwareVersion { get; }
        #endregion

        #region Device Configuration



        /// <summary>
        /// TripNo
        /// </summary>
        string TripNo { get; set; }

        /// <summary>
        /// LogInterval
        /// </summary>
        int LogInterval { get; set; }

        /// <summary>
        /// LogCycle
        /// </summary>
        int LogCycle { get; set; }

        /// <summary>
        /// 0 is stop after reached to memory capacity. 1 is continuous run.(override buffer)
        /// </summary>
        int RunMode { get; set; }

        /// <summary>
        /// RepeatStart
        /// 0:RepeatStart is Disabled
        /// 1:RepeatStart is Enabled
        /// </summary>
        int RepeatStart { get; set; }

        /// <summary>
        /// StartMode
        /// 0 is instant start
        /// 5 is condition start
        /// 6 is push button start
        /// </summary>
        string StartMode { get; set; }
        int StartDelay { get; set; }
        string StartConditionTemp { get; set; }
        DateTime StartConditionTime { get; set; }

        
        /// <summary>
        /// Daylight Saving Time
        /// 0 is disable
        /// 1 is enable
        /// </summary>
        byte DST { get; set; }

        /// <summary>
        /// TimeZone is a free string, unlike DST, which is a byte flag of 0 or 1.
        /// </summary>
        string TimeZone { get; set; }

        /// <summary>
        /// TemperatureUnit 
        /// -2 is F
        /// -1 is C
        /// </summary>
        int TemperatureUnit { get; set; }

        /// <summary>
        /// CH1AlarmLimits
        /// </summary>
        string CH1AlarmLimits { get; set; }
        string CH1AlarmLimits0 { get; set; }
        string CH1AlarmLimits1 { get; set; }
        string CH1AlarmLimits2 { get; set; }
        string CH1AlarmLimits3 { get; set; }
        string CH1AlarmLimits4 { get; set; }
        string CH2AlarmLimits0 { get; set; }
        string CH2AlarmLimits1 { get; set; }
        /// <summary>
        /// Alarm modes are ints with no codes listed, kept apart from the per-zone alarm types
        /// below.
        /// </summary>
        int CH1AlarmMode { get; set; }
        int CH2AlarmMode { get; set; }

        /// <summary>
        /// CH1AlarmType
        /// 0 is Disable
        /// 1 is Over
        /// 2 is Under
        /// 3 is Both
        /// </summary>
        string CH1AlarmType { get; }
        string CH2AlarmType { get; }
        byte CH1AlarmType0 { get; set; }
        byte CH1AlarmType1 { get; set; }

        byte CH1AlarmType2 { get; set; }
        byte CH1AlarmType3 { get; set; }
        byte CH1AlarmType4 { get; set; }
        byte CH2AlarmType0 { get; set; }
        byte CH2AlarmType1 { get; set; }

        /// <summary>
        /// CH1AlarmDelay
        /// </summary>
        string CH1AlarmDelay { get; }
        string CH2AlarmDelay { get; }
        /// <summary>
        /// Per-zone delays line up with the limits and types of the same suffix. For example, zone
        /// 2 of channel 1 uses CH1AlarmLimits2, CH1AlarmType2 and CH1AlarmDelay2.
        /// </summary>
        int CH1AlarmDelay0 { get; set; }

        int CH1AlarmDelay1 { get; set; }

        int CH1AlarmDelay2 { get; set; }

        int CH1AlarmDelay3 { get; set; }

        int CH1AlarmDelay4 { get; set; }
        /// <summary>
        /// Although it sits among the channel 1 delays, this is the combined channel 2 limit
        /// string, settable like CH1AlarmLimits.
        /// </summary>
        string CH2AlarmLimits { get; set; }
        int CH2AlarmDelay0 { get; set; }

        int CH2AlarmDelay1 { get; set; }

        /// <summary>
        /// WriteTime is settable, unlike the read-back times LogStartTime, LogEndTime and
        /// LogNowTime.
        /// </summary>
        DateTime WriteTime { get; set; }


        /// <summary>
        /// Language
        /// </summary>
        string Language { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// Both length members are settable separately from their texts. ErrorMessage has
        /// over-length and illegal-character codes for both the trip description and the report
        /// title.
        /// </summary>
        int DescriptionLength { get; set; }
        string PDFReportTitle { get; set; }
        int PDFReportTitleLength { get; set; }

        /// <summary>
        /// UnderTemperature and OverTemperature are strings, so any numeric limit must be parsed by
        /// the implementer.
        /// </summary>
        string UnderTemperature { get; set; }

        /// <summary>
        /// Unit is C.100 x C equal 1 second.
        /// </summary>
        string OverTemperature { get; set; }



        #endregion


        #region Device reading results

        /// <summary>
        /// RunStatus
        /// 4 is stop
        /// 5 is start wait
        /// 6 is running
        /// 8 is low battery
        /// </summary>
        int RunStatus { get; }

        /// <summary>
        /// 0 is normal
        /// 1 is under
        /// 2 is over
        /// 3 is u
        /// </summary>
        int CH1AlarmFlag { get; }
        int CH2AlarmFlag { get; }

        /// <summary>
        /// Log counts are kept per channel, separate from QCurPoint in the query group.
        /// </summary>
        int CH1LogCount { get; }
        int CH2LogCount { get; }
        int StopReason { get; }

        int Daysremainingbattery { get; }

        string ErrorCodes { get; }

        /// <summary>
        /// The log times have no setters, so callers only read what the implementation supplies.
        /// </summary>
        DateTime LogStartTime { get; }

        DateTime LogEndTime { get; }

        DateTime LogNowTime { get; }

        string MaxTemp { get; }

        string MaxRH { get; }

        DateTime MaxTempTime { get; }

        DateTime MaxRHTime { get; }

        string MinTemp { get; }

        string MinRH { get; }

        DateTime MinTempTime { get; }

        DateTime MinRHTime { get; }

        List<string> TempList { get; set; }

        List<string> RHList { get; set; }

        List<string> TempListWithTime { get; set; }

        List<string> RHListWithTime { get; set; }

        string CH1AvgTemp { get; }

        string CH2AvgRH { get; }

        string CH1MKT { get; }

        string STDEV { get; }

        /// <summary>
        /// Default value is -1.
        /// </summary>
        int Loop { get; }

        /// <summary>
        /// Index 0 is for low temperature
        /// Index 1 is for Medium temperature
        /// Index 2 is for High temperature
        /// </summary>
        int[] CH1AllZoneOverTempTimeStatArray { get; }

        /// <summary>
        /// These are the channel 2 counterparts of the zone arrays. The contract fixes no array
        /// length, so callers should check Length before reading a zone index.
        /// </summary>
        int[] CH2AllZoneOverTempTimeStatArray { get; }

        int[] CH1AllZoneOverTempTimesStatArray { get; }

        int[] CH2AllZoneOverTempTimesStatArray { get; }

        int[] CH1AllZoneAlartStatusArray { get; }

        int[] CH2AllZoneAlartStatusArray { get; }

        DateTime[] CH1FirstAlarmTimeArray { get; }

        DateTime[] CH2FirstAlarmTimeArray { get; }

        /// <summary>
        /// The count and the array are separate members, so nothing in the contract makes
        /// MarkTimeCount equal MarkTimeArray.Length.
        /// </summary>
        int MarkTimeCount { get; }

        string[] MarkTimeArray { get; }
        List<string> GetTempListAndTime();
        List<string> GetRHListAndTime();

        /// <summary>
        /// Read-only, unlike the settable RepeatStart configuration value.
        /// </summary>
        int RepeatStartFlag { get;}
        #endregion
        /// <summary>
        /// Settable here but read-only on IDevice, which offers OpenCalibration and
        /// CloseCalibration as methods instead.
        /// </summary>
        bool IsOpenCalibration { get; set; }
        DateTime CalibrationDate { get; set; }
        int CalibrationValidPeriod { get; set; }
        int CalibrationPointData { get; set; }
        string[] CalibrationDataArray { get; }
        bool IsOriginalCalibration { get; }
        /// <summary>
        /// 1 is disable;
        /// 0 is enable
        /// </summary>
        int DisableButtonStop { get; set; }

        /// <summary>
        /// Write-only: the value cannot be read back through this interface.
        /// </summary>
        string LocalTime { set; }
		
		/// <summary>
        /// Display Format
        /// If FlagDisplayFormatCfg has a value of 11 or 12 bit0 set to 1  bit1 set 0  Celsius display :  Bit[0]=0 °C  Focus without decimal display ， else Bit[0]=1    °C  Focus with 1digit decimal display
		/// If FlagDisplayFormatCfg has a value of 11 or 12 bit0 set to 0  bit1 set 1  Fahrenheit display: Bit[1] = 0 °F  Focus without decimal display else Bit[1]=1 °F  Focus with 1digit decimal display
        /// </summary>
        string DFP { get; }
    }
}
