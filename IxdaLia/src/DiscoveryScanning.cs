/*
 * Runs the two camera scans of Discovery. Start builds a native Bonjour scanner in unmanaged
 * memory, gives it two managed reply callbacks, then starts one thread that drives the scanner and
 * one that polls for GigE Vision cameras, each turning about once a second. The GigE Vision thread
 * converts each device found into a DeviceInfo and passes it to OnDeviceUpdated. Stop ends both
 * threads before it frees the scanner they share.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace IxdaLia
{
    public partial class Discovery
    {
        /// <summary>
        /// Sizes the stack buffer each GigE Vision scan fills; FindPleoraDevices caps its count at
        /// this, so at most 64 cameras are reported per pass.
        /// </summary>
        private const int MaxPleoraDevices = 64;
        private const int ScanIntervalMilliseconds = 1000;

        /// <summary>
        /// Only devices whose address has every bit of this mask set raise DeviceUpdated; empty
        /// lets every device through.
        /// </summary>
        public string FilterSubnetMask
        {
            get
            {
                return this.m_FilterSubnetMask;
            }
            set
            {
                this.m_FilterSubnetMask = value;
            }
        }

        /// <summary>
        /// Creates and starts the Bonjour scanner with both reply handlers, and starts the Bonjour
        /// and the Pleora scan threads.
        /// </summary>
        unsafe public void Start()
        {
            // The scanner lives in unmanaged memory, so its address stays fixed while native calls
            // and callbacks use it; Stop frees it with delete.
            this.m_bonjourScanner = (CBonjourScanner*)NativeMethods.@new(sizeof(CBonjourScanner));
            NativeMethods.BonjourScannerConstruct(this.m_bonjourScanner);

            this.m_handlerBonjourDeviceReply = new NativeHandlerBonjourDeviceReply(this.BonjourHandlerDeviceReply);
            // The scanner keeps only a raw function pointer, so each GCHandle keeps its delegate
            // from being collected while that pointer may still be called.
            this.m_refHandleBonjourDeviceReply = GCHandle.Alloc(this.m_handlerBonjourDeviceReply);
            this.m_handlerBonjourResolveReply = new NativeHandlerBonjourResolveReply(this.BonjourHandlerResolveReply);
            this.m_refHandleBonjourResolveReply = GCHandle.Alloc(this.m_handlerBonjourResolveReply);
            NativeMethods.SetBonjourDeviceReplyHandler(this.m_bonjourScanner,
                (void*)Marshal.GetFunctionPointerForDelegate(this.m_handlerBonjourDeviceReply));
            NativeMethods.SetBonjourResolveReplyHandler(this.m_bonjourScanner,
                (void*)Marshal.GetFunctionPointerForDelegate(this.m_handlerBonjourResolveReply));
            // Both handlers are set before the scanner is started, so the first pass already
            // delivers its replies.
            NativeMethods.StartBonjourScanner(this.m_bonjourScanner);

            this.StartBonjourScanningThread();
            this.StartScanPleoraDevicesThread();
        }

        /// <summary>
        /// Signals both threads, waits for them, then releases the scanner; no event follows.
        /// </summary>
        unsafe public void Stop()
        {
            this.StopBonjourScanningThread(true);
            this.StopScanPleoraDevicesThread(true);
            this.StopBonjourScanningThread(false);
            this.StopScanPleoraDevicesThread(false);
            this.UnRegisterHandler();
            // Freed only after both threads are stopped, since BonjourScanThread passes this
            // pointer to ProcessBonjourScanner; the null check makes a second Stop skip this step.
            if (this.m_bonjourScanner != null)
            {
                NativeMethods.BonjourScannerDestruct(this.m_bonjourScanner);
                NativeMethods.delete(this.m_bonjourScanner);
                this.m_bonjourScanner = null;
            }
        }

        unsafe private void BonjourScanThread(object parameter)
        {
            while (!this.m_CloseBonjourScanThread)
            {
                NativeMethods.ProcessBonjourScanner(this.m_bonjourScanner);
                // Sleeps in 50 ms steps so a close request is seen within about 50 ms: at most 20
                // sleeps, 1000 ms, per pass.
                for (int waited = 0; waited < ScanIntervalMilliseconds && !this.m_CloseBonjourScanThread; waited += 50)
                {
                    Thread.Sleep(50);
                }
            }
        }

        unsafe private void ScanPleoraDevicesThread(object parameter)
        {
            // Allocated once for the thread's life and refilled each pass; SetNativeDeviceInfo
            // clears each entry before filling it.
            NativeDeviceInfo* devices = stackalloc NativeDeviceInfo[MaxPleoraDevices];
            // Scans at once, then again after each 1000 ms wait; WaitOne returns true once
            // m_QuitPleoraThread is set, which ends the loop.
            do
            {
                int count = NativeMethods.FindPleoraDevices(devices, MaxPleoraDevices);
                for (int i = 0; i < count; i += 1)
                {
                    // Each camera found goes to OnDeviceUpdated on every pass, changed or not.
                    this.OnDeviceUpdated(this.BonjourDeviceInfoToDeviceInfo(devices + i));
                }
            }
            while (!this.m_QuitPleoraThread.WaitOne(ScanIntervalMilliseconds));
        }

        /// <summary>
        /// Converts a native device, from a Bonjour resolve or a Pleora scan; the MAC address is
        /// its DeviceId.
        /// </summary>
        unsafe private DeviceInfo BonjourDeviceInfoToDeviceInfo(NativeDeviceInfo* pInfo)
        {
            DeviceInfo deviceInfo = new DeviceInfo();
            deviceInfo.Name = new string(pInfo->name);
            deviceInfo.IPAddress = new string(pInfo->ipAddress);
            deviceInfo.SubnetMask = new string(pInfo->subnetMask);
            deviceInfo.DefaultGateway = new string(pInfo->defaultGateway);
            deviceInfo.MACAddress = new string(pInfo->macAddress);
            deviceInfo.InterfaceName = new string(pInfo->interfaceName);
            // The model arrives as an int and is cast as it is, so a number outside CameraModel
            // keeps its value.
            deviceInfo.DeviceId = deviceInfo.MACAddress;
            deviceInfo.Model = (CameraModel)pInfo->model;
            return deviceInfo;
        }
    }
}
