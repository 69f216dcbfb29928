using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Stubs;

namespace IxdaLia
{
    /// <summary>
    /// The library's native functions. Each member function of a native class takes its object as
    /// the first argument. Bonjour, the Pleora SDK and the cameras are reached through the
    /// stand-in in stubs/ (CameraNetwork).
    /// </summary>
    internal static unsafe class NativeMethods
    {
        private const string BonjourCameras = "bonjour";
        private const string GigEVisionCameras = "gige";

        public static void* @new(int size)
        {
            return (void*)Marshal.AllocHGlobal(size);
        }

        public static void delete(void* pointer)
        {
            Marshal.FreeHGlobal((IntPtr)pointer);
        }

        public static void BonjourScannerConstruct(CBonjourScanner* scanner)
        {
            *scanner = default(CBonjourScanner);
            scanner->deviceCapacity = 8;
            scanner->devices = (BonjourDevice*)Marshal.AllocHGlobal(scanner->deviceCapacity * sizeof(BonjourDevice));
        }

        public static void BonjourScannerDestruct(CBonjourScanner* scanner)
        {
            for (int i = 0; i < scanner->deviceCount; i += 1)
            {
                FreeBonjourDeviceName(scanner->devices + i);
            }
            Marshal.FreeHGlobal((IntPtr)scanner->devices);
            *scanner = default(CBonjourScanner);
        }

        public static void SetBonjourDeviceReplyHandler(CBonjourScanner* scanner, void* handler)
        {
            scanner->deviceReplyHandler = handler;
        }

        public static void SetBonjourResolveReplyHandler(CBonjourScanner* scanner, void* handler)
        {
            scanner->resolveReplyHandler = handler;
        }

        public static void StartBonjourScanner(CBonjourScanner* scanner)
        {
            scanner->running = 1;
        }

        public static void StopBonjourScanner(CBonjourScanner* scanner)
        {
            scanner->running = 0;
        }

        /// <summary>
        /// Keeps a copy of an added device (and of its name), to be resolved on every scan until
        /// a browse no longer finds it.
        /// </summary>
        public static void AddBonjourDeviceReply(CBonjourScanner* scanner, BonjourDevice* device)
        {
            if (scanner->deviceCount == scanner->deviceCapacity)
            {
                scanner->deviceCapacity *= 2;
                scanner->devices = (BonjourDevice*)Marshal.ReAllocHGlobal((IntPtr)scanner->devices,
                    (IntPtr)(scanner->deviceCapacity * sizeof(BonjourDevice)));
            }
            BonjourDevice* copy = scanner->devices + scanner->deviceCount;
            *copy = *device;
            SetBonjourDeviceName(copy, GetBonjourDeviceName(device));
            scanner->deviceCount += 1;
        }

        /// <summary>
        /// One browse and resolve cycle of a started scanner. The browse hands each device that
        /// left the network to the device reply handler as a removal, and each new one as an
        /// addition, all but the last of a batch marked as more coming. Then every kept device is
        /// resolved and handed to the resolve reply handler.
        /// </summary>
        public static void ProcessBonjourScanner(CBonjourScanner* scanner)
        {
            if (scanner->running == 0)
            {
                return;
            }
            List<NetworkCamera> cameras = CameraNetwork.Find(BonjourCameras);
            List<string> known = new List<string>();
            for (int i = scanner->deviceCount - 1; i >= 0; i -= 1)
            {
                string name = GetBonjourDeviceName(scanner->devices + i);
                if (cameras.Exists(c => c.Name == name))
                {
                    known.Add(name);
                    continue;
                }
                BonjourDevice removed = scanner->devices[i];
                scanner->deviceCount -= 1;
                for (int j = i; j < scanner->deviceCount; j += 1)
                {
                    scanner->devices[j] = scanner->devices[j + 1];
                }
                removed.isAdd = 0;
                removed.isMoreComing = 0;
                CallDeviceReplyHandler(scanner, &removed);
                FreeBonjourDeviceName(&removed);
            }
            List<NetworkCamera> added = cameras.FindAll(c => !known.Contains(c.Name));
            for (int i = 0; i < added.Count; i += 1)
            {
                BonjourDevice device = default(BonjourDevice);
                SetBonjourDeviceName(&device, added[i].Name);
                device.isAdd = 1;
                device.isMoreComing = i + 1 < added.Count ? 1 : 0;
                CallDeviceReplyHandler(scanner, &device);
                FreeBonjourDeviceName(&device);
            }
            for (int i = 0; i < scanner->deviceCount; i += 1)
            {
                string name = GetBonjourDeviceName(scanner->devices + i);
                NativeDeviceInfo info;
                SetNativeDeviceInfo(&info, cameras.Find(c => c.Name == name));
                if (scanner->resolveReplyHandler != null)
                {
                    Marshal.GetDelegateForFunctionPointer<NativeHandlerBonjourResolveReply>((IntPtr)scanner->resolveReplyHandler)(&info);
                }
            }
        }

        /// <summary>
        /// A GigE Vision discovery through the Pleora SDK: fills devices with up to maxDevices
        /// cameras and returns how many.
        /// </summary>
        public static int FindPleoraDevices(NativeDeviceInfo* devices, int maxDevices)
        {
            List<NetworkCamera> cameras = CameraNetwork.Find(GigEVisionCameras);
            int count = Math.Min(cameras.Count, maxDevices);
            for (int i = 0; i < count; i += 1)
            {
                SetNativeDeviceInfo(devices + i, cameras[i]);
            }
            return count;
        }

        public static void PleoraCameraConstruct(ValvobexPleoraCamera* camera)
        {
            *camera = default(ValvobexPleoraCamera);
        }

        public static void PleoraCameraDestruct(ValvobexPleoraCamera* camera)
        {
            *camera = default(ValvobexPleoraCamera);
        }

        public static CameraError PleoraCameraConnect(ValvobexPleoraCamera* camera, string macAddress)
        {
            return Connect(camera->macAddress, macAddress);
        }

        public static void PleoraCameraDisconnect(ValvobexPleoraCamera* camera)
        {
            camera->macAddress[0] = 0;
        }

        public static bool PleoraCameraIsDhcpEnabled(ValvobexPleoraCamera* camera)
        {
            NetworkCamera found = FindCamera(GigEVisionCameras, camera->macAddress);
            return found != null && found.Dhcp;
        }

        /// <summary>
        /// Whether the camera can be set to DHCP, as its discovery reply tells; no connection is
        /// needed.
        /// </summary>
        public static bool PleoraCameraIsSetDhcpSupported(ValvobexPleoraCamera* camera)
        {
            NetworkCamera found = FindCamera(GigEVisionCameras, camera->macAddress);
            return found != null && found.DhcpSupported;
        }

        public static void PleoraCameraEnableDhcp(ValvobexPleoraCamera* camera)
        {
            Configure(camera->macAddress, null, null, null, true, false);
        }

        public static bool PleoraCameraSetIp(ValvobexPleoraCamera* camera, string ip, string subnetMask, string gateway)
        {
            return Configure(camera->macAddress, ip, subnetMask, gateway, false, false);
        }

        /// <summary>
        /// Forces the address, or DHCP, onto the camera by its MAC address, without a connection.
        /// </summary>
        public static bool PleoraCameraSetIpDisconnected(ValvobexPleoraCamera* camera, string ip, string subnetMask, string gateway, bool useDhcp)
        {
            return Configure(camera->macAddress, ip, subnetMask, gateway, useDhcp, true);
        }

        public static void ResourceMgrConstruct(NativeResourceMgr* comm)
        {
            *comm = default(NativeResourceMgr);
        }

        public static void ResourceMgrDestruct(NativeResourceMgr* comm)
        {
            *comm = default(NativeResourceMgr);
        }

        public static CameraError ResourceMgrConnect(NativeResourceMgr* comm, string macAddress)
        {
            return Connect(comm->macAddress, macAddress);
        }

        public static void ResourceMgrDisconnect(NativeResourceMgr* comm)
        {
            comm->macAddress[0] = 0;
        }

        public static bool ResourceMgrIsDhcpEnabled(NativeResourceMgr* comm)
        {
            NetworkCamera found = FindCamera(BonjourCameras, comm->macAddress);
            return found != null && found.Dhcp;
        }

        /// <summary>
        /// Writes the IP resources: DHCP, or else the fixed address, mask and gateway; forced
        /// reaches the camera by its MAC address without a connection.
        /// </summary>
        public static bool ResourceMgrSetIp(NativeResourceMgr* comm, string ip, string subnetMask, string gateway, bool useDhcp, bool forced)
        {
            return Configure(comm->macAddress, ip, subnetMask, gateway, useDhcp, forced);
        }

        private static CameraError Connect(sbyte* macAddressField, string macAddress)
        {
            SetText(macAddressField, 18, macAddress);
            switch (CameraNetwork.Connect(macAddress))
            {
                case CameraAnswer.OK:
                    return CameraError.ConnectionNoError;
                case CameraAnswer.NotFound:
                    return CameraError.CameraNotFound;
                case CameraAnswer.AccessDenied:
                    return CameraError.CameraLocked;
                default:
                    return CameraError.ConnectionFailed;
            }
        }

        private static bool Configure(sbyte* macAddress, string ip, string subnetMask, string gateway, bool dhcp, bool forced)
        {
            return CameraNetwork.Configure(new string(macAddress), ip, subnetMask, gateway, dhcp, forced) == CameraAnswer.OK;
        }

        private static NetworkCamera FindCamera(string kind, sbyte* macAddress)
        {
            string mac = new string(macAddress);
            return CameraNetwork.Find(kind).Find(c => string.Equals(c.MACAddress, mac, StringComparison.OrdinalIgnoreCase));
        }

        private static void CallDeviceReplyHandler(CBonjourScanner* scanner, BonjourDevice* device)
        {
            if (scanner->deviceReplyHandler != null)
            {
                Marshal.GetDelegateForFunctionPointer<NativeHandlerBonjourDeviceReply>((IntPtr)scanner->deviceReplyHandler)(device);
            }
        }

        /// <summary>
        /// The model text maps to the CameraModel of the same name; any other is MODEL_UNKNOWN.
        /// </summary>
        private static void SetNativeDeviceInfo(NativeDeviceInfo* info, NetworkCamera camera)
        {
            *info = default(NativeDeviceInfo);
            SetText(info->name, 64, camera.Name);
            SetText(info->ipAddress, 16, camera.IPAddress);
            SetText(info->subnetMask, 16, camera.SubnetMask);
            SetText(info->defaultGateway, 16, camera.DefaultGateway);
            SetText(info->macAddress, 18, camera.MACAddress);
            SetText(info->interfaceName, 32, camera.InterfaceName);
            CameraModel model;
            if (!Enum.TryParse("MODEL_" + camera.Model, true, out model))
            {
                model = CameraModel.MODEL_UNKNOWN;
            }
            info->model = (int)model;
        }

        /// <summary>
        /// Copies text into a field of size bytes, cut to fit, always NUL-terminated.
        /// </summary>
        private static void SetText(sbyte* field, int size, string text)
        {
            byte[] bytes = Encoding.Default.GetBytes(text ?? string.Empty);
            int length = Math.Min(bytes.Length, size - 1);
            Marshal.Copy(bytes, 0, (IntPtr)field, length);
            field[length] = 0;
        }

        private static string GetBonjourDeviceName(BonjourDevice* device)
        {
            return new string(device->nameCapacity >= 16 ? *(sbyte**)device->name : device->name);
        }

        /// <summary>
        /// A name of up to 15 bytes stands in the device; a longer one is allocated outside it.
        /// </summary>
        private static void SetBonjourDeviceName(BonjourDevice* device, string name)
        {
            byte[] bytes = Encoding.Default.GetBytes(name);
            sbyte* text = device->name;
            device->nameLength = (uint)bytes.Length;
            device->nameCapacity = 15;
            if (bytes.Length >= 16)
            {
                device->nameCapacity = (uint)bytes.Length;
                text = (sbyte*)Marshal.AllocHGlobal(bytes.Length + 1);
                *(sbyte**)device->name = text;
            }
            SetText(text, bytes.Length + 1, name);
        }

        private static void FreeBonjourDeviceName(BonjourDevice* device)
        {
            if (device->nameCapacity >= 16)
            {
                Marshal.FreeHGlobal((IntPtr)(*(sbyte**)device->name));
            }
        }
    }
}
