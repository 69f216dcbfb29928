using System;

namespace IxdaLia
{
    /// <summary>
    /// A camera as a scan reports it.
    /// </summary>
    public class DeviceInfo
    {
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string MACAddress { get; set; }
        public string InterfaceName { get; set; }
        public string DeviceId { get; set; }
        public CameraModel Model { get; set; }
    }

    /// <summary>
    /// A camera that Bonjour announces or withdraws, known by its name alone.
    /// </summary>
    public class Device
    {
        public string Name { get; set; }
        public bool MoreComing { get; set; }
    }

    public class DeviceEventArgs : EventArgs
    {
        public Device Device { get; set; }
    }

    public class DeviceUpdatedEventArgs : EventArgs
    {
        public DeviceInfo Device { get; set; }
    }
}
