/*
 * Stand-in for the Device.Net library, which no package registry here serves: only the members
 * the library calls. A caller hands a Device.Net.IDevice to a device class as UsbDevice; here that
 * is the stand-in logger, Stubs.SimulatedLogger.
 */
using System.Threading.Tasks;

namespace Device.Net
{
    /// <summary>
    /// One request/response USB link: the request bytes go out and the reply bytes come back.
    /// </summary>
    public interface IDevice
    {
        Task<ReadResult> WriteAndReadAsync(byte[] writeBuffer);
    }

    /// <summary>
    /// The bytes of one reply.
    /// </summary>
    public struct ReadResult
    {
        public ReadResult(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
