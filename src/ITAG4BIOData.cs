/*
 * The trip and settings of an ITAG4 BIO logger, read and staged through its device.
 */
namespace TorvaRix
{
    public class ITAG4BIOData : BaseData
    {
        public ITAG4BIOData(ITAG4BIODevice device) : base(device.GetValue, device.SetValue)
        {
        }
    }
}
