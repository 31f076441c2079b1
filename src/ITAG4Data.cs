/*
 * The trip and settings of an ITAG4 logger, read and staged through its device.
 */
namespace TorvaRix
{
    public class ITAG4Data : BaseData
    {
        public ITAG4Data(ITAG4Device device) : base(device.GetValue, device.SetValue)
        {
        }
    }
}
