using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The host's iPhone, wrapping the device library's AMDevice.
    /// </summary>
    public class IOSDevice : IMobileDevice
    {
        public IOSDevice(AMDevice device)
        {
            BaseDevice = device;
        }

        public AMDevice BaseDevice { get; private set; }
    }
}
