/*
 * Defines the terms for one logger command round trip: the requested action, its outcome and
 * numeric error codes. ComResObject carries the action, an optional error and a serial number back
 * to the caller.
 */
namespace TorvaRix.Common
{
    public enum ComAction
    {
        Program,
        Stop,
        Init
    }
    public enum ActionRes
    {
        Programmed,
        Stopped,
        error
    }
    public enum ErrorMessage
    {
        UnrecognizedCommand,
        DeviceNotfound,
        ErrorApplyingConfigurationProfile,
        ConfigurationFileError,
        NotAllowedToConfigureCurrentDevice,
        ChangeCFGFileError,
        CheckConfigurationResError,
        NotificationDeviceStartConfigurationError,
        /// <summary>
        /// Members without an explicit value count up from the one before.
        /// TripDescriptionModifiedFailed is therefore 12 and MissingOrIncorrectAccessKey is 19, and
        /// inserting a member shifts every later implicit code.
        /// </summary>
        ConfigurationTimeError = 9,
        ReportTitleModifiedFailed = 11,
        TripDescriptionModifiedFailed,
        TripDescriptionContainsIllegalCharacters,
        TripDescriptionCharactersOverLengthLimit,
        ReportTitleContainsIllegalCharacters,
        ReportTitleCharactersOverLengthLimit,
        InvalidParameterValue,
        ConfigurationFileToBeAppliedDoesMatchTargetDevice,
        MissingOrIncorrectAccessKey,
        /// <summary>
        /// 21 and 22 equal the codes returned by NTPTimeHelper.LocalVsNTPcheck, so a nonzero result
        /// of that method can be cast straight to this enum.
        /// </summary>
        InternetConnectionError=21,
        TimeDifferenceFound,
        FailedToStopRecording=31,
        DeviceIsNotRecording,
        CurrentCfgFileLengthError = 41,
        NoFileFound,
        TempodOldVersionConfigurationTimeError=51,
        ProgramRunError=52,
    }
    public class ComResObject
    {
        public ComAction? ComAction
        {
            get
            {
                return comAction;
            }
            set {
                comAction = value;
            }
        }
        public ErrorMessage? ErrorMes
        {
            get
            {
                return errorMes;
            }
            set
            {
                errorMes = value;
            }
        }
        public string SeriesNumber { get; set; }
        ComAction? comAction = null;
        /// <summary>
        /// Stays null until a failure is recorded, so a null ErrorMes means no error was set on
        /// this result.
        /// </summary>
        ErrorMessage? errorMes = null;
        
        public ComResObject(ComAction comAction)
        {
            this.ComAction = comAction;
        }


    }

}
