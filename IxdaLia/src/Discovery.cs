/*
 * Keeps a list of discovered cameras and raises DeviceFound, DeviceLost and DeviceUpdated as
 * native m_bonjourScanner callbacks arrive; separate background threads run the scanner loop and
 * ScanPleoraDevicesThread. Device replies carry only a name: an add raises DeviceFound and is
 * handed back to the scanner, and a removal drops entries with that name from m_devices and raises
 * DeviceLost. Resolve replies carry a full DeviceInfo, which AddDevice filters by
 * m_FilterSubnetMask and then inserts or replaces by DeviceId before DeviceUpdated is raised.
 * Dispose(true) reaches Stop once through Delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Diagnostics.CodeAnalysis;

namespace IxdaLia
{
    public partial class Discovery : IDisposable
    {
        public event EventHandler<DeviceEventArgs> DeviceFound
        {
            // Synchronized add and remove lock on this instance, so concurrent subscribers cannot
            // lose each other's Combine or Remove.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DeviceFoundEvent = (EventHandler<DeviceEventArgs>)System.Delegate.Combine(DeviceFoundEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DeviceFoundEvent = (EventHandler<DeviceEventArgs>)System.Delegate.Remove(DeviceFoundEvent, value);
            }
        }
        private EventHandler<DeviceEventArgs> DeviceFoundEvent;
        protected void raise_DeviceFound(object sender, DeviceEventArgs e)
        {
            if (DeviceFoundEvent != null)
                DeviceFoundEvent(sender, e);
        }
        public event EventHandler<DeviceEventArgs> DeviceLost
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DeviceLostEvent = (EventHandler<DeviceEventArgs>)System.Delegate.Combine(DeviceLostEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DeviceLostEvent = (EventHandler<DeviceEventArgs>)System.Delegate.Remove(DeviceLostEvent, value);
            }
        }
        protected void raise_DeviceLost(object sender, DeviceEventArgs e)
        {
            // Copying to a local first means a handler removed on another thread after the null
            // check cannot leave a null delegate to call.
            EventHandler<DeviceEventArgs> handler = DeviceLostEvent;
            if (handler != null)
                handler(sender, e);
        }
        public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DeviceUpdatedEvent = (EventHandler<DeviceUpdatedEventArgs>)System.Delegate.Combine(DeviceUpdatedEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DeviceUpdatedEvent = (EventHandler<DeviceUpdatedEventArgs>)System.Delegate.Remove(DeviceUpdatedEvent, value);
            }
        }
        private EventHandler<DeviceEventArgs> DeviceLostEvent;

        private EventHandler<DeviceUpdatedEventArgs> DeviceUpdatedEvent;

        protected void raise_DeviceUpdated(object sender, DeviceUpdatedEventArgs e)
        {
            if (DeviceUpdatedEvent != null)
                DeviceUpdatedEvent(sender, e);
        }

        private bool m_disposed;
        /// <summary>
        /// Doubles as its own lock object for every change; AddDevice keys entries by DeviceId,
        /// while OnDeviceLost matches them by Name.
        /// </summary>
        private List<DeviceInfo> m_devices;
        /// <summary>
        /// UnRegisterHandler clears each native handler before freeing the GCHandle beside its
        /// delegate.
        /// </summary>
        private NativeHandlerBonjourResolveReply m_handlerBonjourResolveReply;
        private GCHandle m_refHandleBonjourResolveReply;
        private NativeHandlerBonjourDeviceReply m_handlerBonjourDeviceReply;
        private GCHandle m_refHandleBonjourDeviceReply;
        unsafe private CBonjourScanner* m_bonjourScanner = null;
        private Thread m_BonjourScanThread = null;
        /// <summary>
        /// Set by StopBonjourScanningThread and cleared by StartBonjourScanningThread before a new
        /// thread starts.
        /// </summary>
        private bool m_CloseBonjourScanThread = false;
        private Thread m_PleoraThread = null;
        private AutoResetEvent m_QuitPleoraThread;
        /// <summary>
        /// Empty turns off filtering in AddDevice; otherwise it must be four dot-separated numbers
        /// from 0 to 255.
        /// </summary>
        private string m_FilterSubnetMask = string.Empty;

        unsafe public Discovery()
        {
            m_disposed = false;
            m_devices = new List<DeviceInfo>();
            m_handlerBonjourResolveReply = null;
            m_bonjourScanner = null;
            m_FilterSubnetMask = string.Empty;
        }

        private void Destruct()
        {

            Delete(true);
            System.GC.SuppressFinalize(this);
        }

        private void FinalizeUnmanaged()
        {
            this.Delete(false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                Delete(false);
            }
            else
            {
                Delete(true);
                System.GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Delete(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    // Stop runs only on the first Delete(true); Delete(false) just sets
                    // m_disposed.
                    this.Stop();
                }
            }
            this.m_disposed = true;
        }

        private void OnDeviceFound(Device device)
        {
            // The found device is not added to m_devices here, since only its name is known;
            // m_devices is filled by AddDevice from resolve replies.
            EventHandler<DeviceEventArgs> handler = DeviceFoundEvent;
            if (handler != null)
            {
                DeviceEventArgs args = new DeviceEventArgs();
                args.Device = device;
                handler(this, args);
            }
        }

        private void OnDeviceLost(Device device)
        {
            Monitor.Enter(this.m_devices);
            try
            {
                // Iterating a copy lets Remove change m_devices inside the loop. Every entry whose
                // Name matches is removed and raises its own DeviceLost, so two matching entries
                // give two events and none gives no event.
                DeviceInfo[] localCopy = this.m_devices.ToArray();
                for (int i = 0; i < localCopy.Length; i += 1)
                {
                    DeviceInfo d = localCopy[i];
                    if (d.Name == device.Name)
                    {
                        this.m_devices.Remove(d);
                        DeviceEventArgs devicelost = new DeviceEventArgs();
                        devicelost.Device = device;
                        // Handlers run while the lock on m_devices is held, so they block
                        // AddDevice on other threads until they return.
                        this.raise_DeviceLost(this, devicelost);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this.m_devices);
            }
        }
        private void OnDeviceUpdated(DeviceInfo device)
        {
            // DeviceUpdated is raised for both a new device and a replaced one; a device rejected
            // by the filter raises nothing.
            if (this.AddDevice(device))
            {
                EventHandler<DeviceUpdatedEventArgs> handler = DeviceUpdatedEvent;
                if (handler != null)
                {
                    DeviceUpdatedEventArgs args = new DeviceUpdatedEventArgs();
                    args.Device = device;
                    handler(this, args);
                }
            }
        }

        private bool AddDevice(DeviceInfo device)
        {
            // should we add this one?
            if (!string.IsNullOrEmpty(m_FilterSubnetMask))
            {
                // byte.Parse throws on an empty or out-of-range part, and indexing throws when
                // there are fewer than four parts, in both the mask and the address.
                string[] bytesMask = m_FilterSubnetMask.Split(new char[] { '.' });
                byte mask0 = byte.Parse(bytesMask[0]);
                byte mask1 = byte.Parse(bytesMask[1]);
                byte mask2 = byte.Parse(bytesMask[2]);
                byte mask3 = byte.Parse(bytesMask[3]);

                string[] bytes = device.IPAddress.Split(new char[] { '.' });
                byte ip0 = byte.Parse(bytes[0]);
                byte ip1 = byte.Parse(bytes[1]);
                byte ip2 = byte.Parse(bytes[2]);
                byte ip3 = byte.Parse(bytes[3]);

                if (mask0 != 0)
                    if ((ip0 & mask0) != mask0)
                        return false;
                if (mask1 != 0)
                    if ((ip1 & mask1) != mask1)
                        return false;
                if (mask2 != 0)
                    if ((ip2 & mask2) != mask2)
                        return false;
                if (mask3 != 0)
                    if ((ip3 & mask3) != mask3)
                        return false;
            }

            Monitor.Enter(this.m_devices);
            try
            {
                for (int i = 0; i < this.m_devices.Count; i += 1)
                {
                    // A matching DeviceId replaces the stored entry in place, so order is kept and
                    // this method adds no duplicate ids.
                    if (this.m_devices[i].DeviceId == device.DeviceId)
                    {
                        this.m_devices[i] = device;
                        return true;
                    }
                }
                this.m_devices.Add(device);
            }
            finally
            {
                Monitor.Exit(this.m_devices);
            }
            return true;
        }

        unsafe private void UnRegisterHandler()
        {
            if (this.m_bonjourScanner != null)
            {
                // The scanner is stopped and both native handlers are cleared before the GCHandles
                // are freed, so the scanner holds no delegate the collector could reclaim. The
                // scanner pointer itself is neither freed nor cleared.
                NativeMethods.StopBonjourScanner(this.m_bonjourScanner);
                NativeMethods.SetBonjourDeviceReplyHandler(this.m_bonjourScanner, null);
                NativeMethods.SetBonjourResolveReplyHandler(this.m_bonjourScanner, null);

                if (this.m_refHandleBonjourResolveReply.IsAllocated)
                {
                    this.m_refHandleBonjourResolveReply.Free();
                }
                this.m_handlerBonjourResolveReply = null;
                if (this.m_refHandleBonjourDeviceReply.IsAllocated)
                {
                    this.m_refHandleBonjourDeviceReply.Free();
                }
                this.m_handlerBonjourDeviceReply = null;
            }
        }

        unsafe private void BonjourHandlerResolveReply(NativeDeviceInfo* pInfo)
        {
            // A null reply is ignored; otherwise the native info is converted and goes through the
            // filter in AddDevice.
            if (pInfo != null)
            {
                DeviceInfo deviceInfo = this.BonjourDeviceInfoToDeviceInfo(pInfo);
                this.OnDeviceUpdated(deviceInfo);
            }
        }

        unsafe private void BonjourHandlerDeviceReply(BonjourDevice* pInfo)
        {
            if (pInfo != null)
            {
                Device d = new Device();
                // Native flags are integers where any non-zero value means true, for both
                // isMoreComing and isAdd.
                d.MoreComing = pInfo->isMoreComing != 0;

                // convert bonjour name to device
                sbyte* name = pInfo->name;
                // The name is read as a null-terminated string in the reply's name field. When
                // nameCapacity is 16 or more, that field instead holds a pointer to the string.
                if (pInfo->nameCapacity >= 16)
                {
                    name = *(sbyte**)name;
                }
                d.Name = new string(name);

                if (pInfo->isAdd != 0)
                {
                    this.OnDeviceFound(d);
                    // The reply goes back to the scanner only after the DeviceFound handlers
                    // return; removals are not passed back.
                    NativeMethods.AddBonjourDeviceReply(m_bonjourScanner, pInfo);
                }
                else
                    this.OnDeviceLost(d);
            }
        }

        private void StopBonjourScanningThread(bool bPreAsynchroStop)
        {
            if (this.m_BonjourScanThread != null)
            {
                try
                {
                    // With bPreAsynchroStop true, only the flag is set and the thread reference is
                    // kept, so a later call with false can still wait for it.
                    this.m_CloseBonjourScanThread = true;
                    if (!bPreAsynchroStop)
                    {
                        // Waits up to 15 seconds for the thread to end by itself, then aborts it
                        // and waits 5 more seconds; exceptions are swallowed, and the field is
                        // then cleared.
                        if (!this.m_BonjourScanThread.Join(15000))
                        {
                            try
                            {
                                this.m_BonjourScanThread.Abort();
                                this.m_BonjourScanThread.Join(5000);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        this.m_BonjourScanThread = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void StartBonjourScanningThread()
        {
            this.m_CloseBonjourScanThread = false;
            // Stop must come before a new Start, because this overwrites m_BonjourScanThread and
            // the flag was just cleared for every thread reading it.
            this.m_BonjourScanThread = new Thread(new ParameterizedThreadStart(this.BonjourScanThread));
            this.m_BonjourScanThread.Priority = ThreadPriority.BelowNormal;
            this.m_BonjourScanThread.Name = "VALVOBEX Bonjour Scanning Thread";
            this.m_BonjourScanThread.Start();
        }

        private void StopScanPleoraDevicesThread(bool bPreAsynchroStop)
        {
            if (this.m_PleoraThread != null)
            {
                // Signalling the AutoResetEvent releases one wait on it; as in
                // StopBonjourScanningThread, bPreAsynchroStop true skips the join and keeps the
                // reference.
                this.m_QuitPleoraThread.Set();
                if (!bPreAsynchroStop)
                {
                    if (!this.m_PleoraThread.Join(15000))
                    {
                        try
                        {
                            this.m_PleoraThread.Abort();
                            this.m_PleoraThread.Join(5000);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    this.m_PleoraThread = null;
                }
            }
        }

        private void StartScanPleoraDevicesThread()
        {
            // A fresh unsignalled event replaces any earlier one, so a stop signal from a previous
            // run does not carry over to this thread.
            this.m_QuitPleoraThread = new AutoResetEvent(false);
            this.m_PleoraThread = new Thread(new ParameterizedThreadStart(this.ScanPleoraDevicesThread));
            this.m_PleoraThread.Name = "VALVOBEX Scan Pleora Devices";
            this.m_PleoraThread.Priority = ThreadPriority.Normal;
            this.m_PleoraThread.Start();
        }
    }
}
