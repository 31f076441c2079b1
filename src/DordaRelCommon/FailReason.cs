/*
 * Why a command to the logger failed. Several names stand for one value, as the device classes
 * use them.
 */
namespace DordaRelCommon
{
    public enum FailReason
    {
        None = 0,
        NoFail = None,
        Success = None,
        /// <summary>
        /// No reply after the retries.
        /// </summary>
        TransferFail,
        CannotConnect = TransferFail,
        NotReceivedCallback = TransferFail,
        /// <summary>
        /// The logger answered 57.
        /// </summary>
        ContentNoneSense
    }
}
