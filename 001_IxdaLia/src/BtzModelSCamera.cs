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

        private void IPRefresh()
        {
        }


        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            // Suppressing finalization after Dispose(true) means the finalizer never runs once
            // this object is explicitly disposed.
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
