/*
 * Wraps one natively allocated resource manager for a camera reached by its MAC address and passes
 * DHCP and address calls straight to it through _comm. Connect must run first, since it allocates
 * and constructs the object. Disconnect only closes the link. Dispose destroys and frees the
 * object and clears _comm, so a second Dispose does nothing.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics.CodeAnalysis;

namespace IxdaLia
{
    public class BtzModelSCamera : IDisposable
    {
        unsafe private NativeResourceMgr* _comm;
        private CameraModel _model;

        unsafe public BtzModelSCamera()
        {
            _comm = null;
        }

        /// <summary>
        /// Opens the resource connection to the camera, known by its MAC address. On
        /// ConnectionFailed _comm stays, so that SetIPDisconnected can still reach the camera.
        /// </summary>
        unsafe public CameraError Connect(DeviceInfo device)
        {
            // Raw memory from the native allocator is constructed in place on the next line;
            // Dispose undoes both steps in reverse order.
            this._comm = (NativeResourceMgr*)NativeMethods.@new(sizeof(NativeResourceMgr));
            NativeMethods.ResourceMgrConstruct(this._comm);
            return NativeMethods.ResourceMgrConnect(this._comm, device.MACAddress);
        }

        unsafe public void Disconnect()
        {
            if (this._comm != null)
            {
                NativeMethods.ResourceMgrDisconnect(this._comm);
            }
        }

        unsafe public bool IsDHCPEnabled()
        {
            return NativeMethods.ResourceMgrIsDhcpEnabled(this._comm);
        }

        unsafe public void EnableDHCP()
        {
            // Passes no address, mask or gateway and sets the DHCP flag; the final false matches
            // SetIP, unlike SetIPDisconnected.
            NativeMethods.ResourceMgrSetIp(this._comm, null, null, null, true, false);
        }

        /// <summary>
        /// Sets a fixed address, mask and gateway (DHCP off); returns whether the camera took them.
        /// </summary>
        unsafe public bool SetIP(string ip, string subnetMask, string gateway)
        {
            return NativeMethods.ResourceMgrSetIp(this._comm, ip, subnetMask, gateway, false, false);
        }

        unsafe public bool SetIPDisconnected(string ip, string subnetMask, string gateway, bool useDhcp)
        {
            // Same call as SetIP, except that the final argument is true and the DHCP flag comes
            // from the caller.
            return NativeMethods.ResourceMgrSetIp(this._comm, ip, subnetMask, gateway, useDhcp, true);
        }

        private void IPRefresh()
        {
        }


        unsafe protected virtual void Dispose(bool disposing)
        {
            if (this._comm != null)
            {
                NativeMethods.ResourceMgrDestruct(this._comm);
                NativeMethods.delete(this._comm);
                this._comm = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
