/*
 * Gives one address-configuration interface over two kinds of camera. Connect uses the device's
 * Model to choose either a managed BtzModelSCamera or a natively allocated _pleoraCamera, and
 * later calls go to whichever of the two is non-null. Name, Ip, SubnetMask and Gateway read the
 * DeviceInfo kept at Connect, so they show the values known when connecting, not ones set later
 * through SetIp. Disconnect tears down and nulls whichever object exists, and Dispose(true)
 * reaches it once through Delete.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace IxdaLia
{
    public class CameraIPConfig : IDisposable
    {
        /// <summary>
        /// Disposal logic
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Replaced by Connect even when the model is unknown; it is the source of Name, Ip,
        /// SubnetMask and Gateway.
        /// </summary>
        private DeviceInfo _deviceInfo;
        /// <summary>
        /// A single Connect sets only one of _pleoraCamera and _sCamera; null means there is no
        /// connection of that kind.
        /// </summary>
        unsafe private ValvobexPleoraCamera* _pleoraCamera;
        private BtzModelSCamera _sCamera;

        unsafe public CameraIPConfig()
        {
            m_disposed = false;
            _pleoraCamera = null;
        }

        private void Destruct()
        {

            this.Delete(true);
            System.GC.SuppressFinalize(this);
        }

        private void FinalizeUnmanaged()
        {
            this.Delete(false);
        }

        /// <summary>
        /// Explicitly disconnects from camera
        /// </summary>
        unsafe public void Disconnect()
        {
            // The wrapper is closed and then disposed, which frees its native object; nulling the
            // field makes a repeated Disconnect do nothing.
            if (this._sCamera != null)
            {
                this._sCamera.Disconnect();
                this._sCamera.Dispose();
                this._sCamera = null;
            }
            if (this._pleoraCamera != null)
            {
                // Close, destruct and free run in the reverse order of the setup in Connect, and
                // then the pointer is cleared.
                NativeMethods.PleoraCameraDisconnect(this._pleoraCamera);
                NativeMethods.PleoraCameraDestruct(this._pleoraCamera);
                NativeMethods.delete(this._pleoraCamera);
                this._pleoraCamera = null;
            }
        }

        /// <summary>
        /// Keeps the DeviceInfo, then connects through the camera object that its Model calls
        /// for. Only ConnectionNoError and ConnectionFailed keep the camera object.
        /// </summary>
        unsafe public CameraError Connect(DeviceInfo deviceInfo)
        {
            this._deviceInfo = deviceInfo;
            CameraError result;
            switch (deviceInfo.Model)
            {
                case CameraModel.MODEL_A320S:
                case CameraModel.MODEL_Ax8:
                    this._sCamera = new BtzModelSCamera();
                    result = this._sCamera.Connect(deviceInfo);
                    break;
                case CameraModel.MODEL_A320G:
                case CameraModel.MODEL_GCAM:
                    // Allocated with the native allocator and constructed in place before
                    // connecting by MAC address; Disconnect later undoes this.
                    this._pleoraCamera = (ValvobexPleoraCamera*)NativeMethods.@new(sizeof(ValvobexPleoraCamera));
                    NativeMethods.PleoraCameraConstruct(this._pleoraCamera);
                    result = NativeMethods.PleoraCameraConnect(this._pleoraCamera, deviceInfo.MACAddress);
                    break;
                default:
                    // Returns before the error check below, so no camera object is created,
                    // although _deviceInfo has already been replaced.
                    return CameraError.CameraUnknown;
            }
            // ConnectionFailed keeps the object so that SetIpDisconnected can still reach the
            // camera. Any other failure runs Disconnect, which leaves both fields null, so SetIp
            // then returns false.
            if (result != CameraError.ConnectionNoError && result != CameraError.ConnectionFailed)
            {
                this.Disconnect();
            }
            return result;
        }

        /// <summary>
        /// Sets a fixed address, mask and gateway (DHCP off) over the connection; returns whether
        /// the camera took them.
        /// </summary>
        unsafe public bool SetIp(string ip, string subnetMask, string gateway)
        {
            // The BtzModelSCamera path is tried first. With neither object present, as before
            // Connect or after a freed failure, the result is false.
            if (this._sCamera != null)
            {
                return this._sCamera.SetIP(ip, subnetMask, gateway);
            }
            if (this._pleoraCamera != null)
            {
                return NativeMethods.PleoraCameraSetIp(this._pleoraCamera, ip, subnetMask, gateway);
            }
            return false;
        }

        /// <summary>
        /// Forces the address, or DHCP, onto the camera by its MAC address without a connection,
        /// through the camera object that the model calls for; false for an unknown model.
        /// </summary>
        unsafe public bool SetIpDisconnected(string ip, string subnetMask, string gateway, bool useDhcp, CameraModel model)
        {
            // The model argument, not the model kept at Connect, picks the object. That object
            // must still exist from a Connect that ended in ConnectionNoError or ConnectionFailed;
            // otherwise && short-circuits to false without touching the camera.
            switch (model)
            {
                case CameraModel.MODEL_A320S:
                case CameraModel.MODEL_Ax8:
                    return this._sCamera != null && this._sCamera.SetIPDisconnected(ip, subnetMask, gateway, useDhcp);
                case CameraModel.MODEL_A320G:
                case CameraModel.MODEL_GCAM:
                    return this._pleoraCamera != null && NativeMethods.PleoraCameraSetIpDisconnected(this._pleoraCamera, ip, subnetMask, gateway, useDhcp);
                default:
                    return false;
            }
        }

        unsafe public void EnableDhcp()
        {
            // Both objects are tried in turn, and nothing reports whether the camera accepted
            // DHCP; with neither present the call does nothing.
            if (this._sCamera != null)
            {
                this._sCamera.EnableDHCP();
            }
            if (this._pleoraCamera != null)
            {
                NativeMethods.PleoraCameraEnableDhcp(this._pleoraCamera);
            }
        }

        public virtual bool IsSetDhcpSupported
        {
            get
            {
                // A BtzModelSCamera connection is reported as supporting DHCP without asking; only
                // _pleoraCamera is queried, and no connection gives false.
                if (this._sCamera != null)
                {
                    return true;
                }
                unsafe
                {
                    if (this._pleoraCamera != null)
                    {
                        return NativeMethods.PleoraCameraIsSetDhcpSupported(this._pleoraCamera);
                    }
                    return false;
                }
            }
        }

        public virtual bool IsDhcpEnabled
        {
            get
            {
                unsafe
                {
                    // Asks the connected object, unlike Ip and the other properties read from
                    // _deviceInfo; with no connection the answer is false.
                    if (this._sCamera != null)
                    {
                        return this._sCamera.IsDHCPEnabled();
                    }
                    if (this._pleoraCamera != null)
                    {
                        return NativeMethods.PleoraCameraIsDhcpEnabled(this._pleoraCamera);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns device name
        /// </summary>
        public virtual string Name
        {
            get
            {
                return this._deviceInfo.Name;
            }
        }
        /// <summary>
        /// Get current IP
        /// </summary>
        public virtual string Ip
        {
            get
            {
                return this._deviceInfo.IPAddress;
            }
        }

        /// <summary>
        /// Get current subnetmask
        /// </summary>
        public virtual string SubnetMask
        {
            get
            {
                return this._deviceInfo.SubnetMask;
            }
        }

        /// <summary>
        /// Get default gateway
        /// </summary>
        public virtual string Gateway
        {
            get
            {
                return this._deviceInfo.DefaultGateway;
            }
        }

        /// <summary>
        /// Disconnect runs only on the first call with disposing true. A call with false, as from
        /// FinalizeUnmanaged, only marks the object disposed, so a later Dispose will not
        /// disconnect.
        /// </summary>
        private void Delete(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    this.Disconnect();
                }
            }
            this.m_disposed = true;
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
    }
}
