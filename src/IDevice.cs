/*
 * Declares the contract for one connected USB logger. It covers identity from the USB layer,
 * connection and recording control, calibration, clock and configuration-file checks, and summary
 * values such as battery, run status and alarms. The full logged record is reached through Data as
 * an IBaseData. Results come back as bools, int codes, or through out and ref parameters.
 */
using Device.Net;
using System;

namespace TorvaRix
{
    public interface IDevice
    {
        string DiskNum { get; set; }
        string ProductName { get; }
        /// <summary>
        /// Written fully qualified because, inside namespace TorvaRix, the bare name IDevice
        /// resolves to this interface, not the Device.Net one.
        /// </summary>
        Device.Net.IDevice UsbDevice { get; set; }
        string USB_UniqueID { get; set; }
        string VID { get; set; }
        string PID { get; }

        IBaseData Data { get; set; }
        bool Reset();
        bool connectDevice(bool isReading);
        bool connectDeviceWithRead();
        bool disconnectDevice();
        int DoWrite();
        bool StopRecord();
        bool OpenCalibration();
        bool CloseCalibration();
        bool CalibrationReminder(DateTime CalibrationDate, int CalibrationValidPeriod);
        bool CalibrationTemperatureData();
        bool FileCfgNotify(int trytimes);
        bool CheckingRTCC(out Common.ErrorMessage? errorMessage);
        bool CfgFileConfigCheck(string cmd, out DordaRelCommon.FailReason fr);
        int NTPTimeCheck(out DordaRelCommon.FailReason fr);
        /// <summary>
        /// Returns nothing, so its outcome is reported only by updating the ComResObject passed by
        /// ref.
        /// </summary>
        void CfgDevice(int trytimes, IDevice ConnectDevice, byte[] byteReader, ref Common.ComResObject comResObject, bool? NtpCheckRes);
        bool isConnectCompleted { get; }
        double Schedule { get; }
        string QModel { get; }
        string SerialNumber { get; }
        int Battery { get; }
        int DataPoints { get; }
        int DeviceID { get; }
        int RunStatus { get; }
        int? OverallAlarmStatus { get; }
        int? PWD { get; }
        string FirmwareVersion { get; }

        double FirmwareVersionCompare { get; }
        bool CanProgram();
        bool isFileCfgAllowed { get; }

        bool IsOpenCalibration { get; }
        DateTime CalibrationDate { get; }
        int CalibrationValidPeriod { get; }
        bool IsOriginalCalibration { get; }
        bool FactoryInit(IDevice ConnectDevice, string serialNumber, string model, string tripNo);
    }

}
