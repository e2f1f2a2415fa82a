/*
 * Wraps a discovered DirectFiber2Lib IOV9120Camera so it can be passed where an
 * IMicroscopeDevInterface is expected. The connection path is the camera's hash code, or 0 when no
 * camera is given. All connection, messaging and event members of the explicit interfaces throw
 * NotSupportedException, except ConnectionPathID, ModelInfo (which returns null) and Dispose.
 */
using System;
using DirectFiber2Lib;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    class ComMicroscopeDevInterface : IMicroscopeDevInterface
    {
        public ComMicroscopeDevInterface(IOV9120Camera DF2LibCamera, 
            object discoverer)
        {
            this.DF2LibCamera = DF2LibCamera;
            if (DF2LibCamera != null)
            {
                // The ID is boxed as an int, and only the camera object's hash code identifies the
                // connection.
                this.ConnectionPathID = DF2LibCamera.GetHashCode();
            }
            else
            {
                this.ConnectionPathID = 0;
            }
            this.Discoverer = discoverer;
        }

        public IOV9120Camera DF2LibCamera { get; private set; }

        #region IDeviceInterface implementation
        public object ConnectionPathID
        {
            get;
            private set;
        }
        void IDeviceInterface.Connect()
        {
            throw new NotSupportedException();
        }

        void IDeviceInterface.Disconnect()
        {
            throw new NotSupportedException();
        }

        bool IDeviceInterface.IsConnected
        {
            get { throw new NotSupportedException(); }
        }

        bool IDeviceInterface.IsDisposed
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The explicit interface member returns the same boxed value as the public property.
        /// </summary>
        object IDeviceInterface.ConnectionPathID
        {
            get { return ConnectionPathID; }
        }

        string IDeviceInterface.ModelInfo
        {
            get { return null; }
        }

        event EventHandler IDeviceInterface.Disconnected
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
        #endregion

        #region ISendInterfaceMessage implementation
        bool ISendInterfaceMessage.SendInterfaceMessage(InterfaceMessage msg)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IInterfaceMessageReceived implementation
        event EventHandler<InterfaceMessageEventArgs> IInterfaceMessageReceived.InterfaceMessageReceived
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Unlike the analog wrapper, disposal stops the camera's acquisition when a camera is
        /// present, then drops the discoverer reference. The camera reference itself is kept.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (DF2LibCamera != null)
            {
                DF2LibCamera.StopAcquire();
            }
            this.Discoverer = null;
        }
        #endregion

        #region IDiscoverable implementation
        public object Discoverer { get; private set; }
        #endregion
    }
}
