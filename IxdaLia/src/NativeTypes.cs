using System.Runtime.InteropServices;

namespace IxdaLia
{
    /// <summary>
    /// A camera as the native scans hand it over: NUL-terminated texts and the model's value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeDeviceInfo
    {
        public fixed sbyte name[64];
        public fixed sbyte ipAddress[16];
        public fixed sbyte subnetMask[16];
        public fixed sbyte defaultGateway[16];
        public fixed sbyte macAddress[18];
        public fixed sbyte interfaceName[32];
        public int model;
    }

    /// <summary>
    /// A Bonjour browse reply. The name is a string as the native side keeps it: up to 15
    /// characters stand in the 16 bytes at byte 4; when nameCapacity is 16 or more those bytes
    /// hold a pointer to the text instead.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public unsafe struct BonjourDevice
    {
        [FieldOffset(0)] public int isMoreComing;
        [FieldOffset(4)] public fixed sbyte name[16];
        [FieldOffset(20)] public uint nameLength;
        [FieldOffset(24)] public uint nameCapacity;
        [FieldOffset(28)] public int isAdd;
    }

    /// <summary>
    /// The Bonjour scanner: the two reply handlers (native function pointers), whether it is
    /// started, and the devices added from browse replies, which each scan resolves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CBonjourScanner
    {
        public void* deviceReplyHandler;
        public void* resolveReplyHandler;
        public int running;
        public BonjourDevice* devices;
        public int deviceCount;
        public int deviceCapacity;
    }

    /// <summary>
    /// A GigE Vision camera reached through the Pleora SDK, known by its MAC address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ValvobexPleoraCamera
    {
        public fixed sbyte macAddress[18];
    }

    /// <summary>
    /// The connection to an S-type camera's resources, known by its MAC address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct NativeResourceMgr
    {
        public fixed sbyte macAddress[18];
    }
}
