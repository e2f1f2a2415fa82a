using System;
using System.ComponentModel;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A framed SCF message stream to one device (a single link, or a composite of USB/TCP/Bluetooth links).
    /// </summary>
    public interface ISCFBinaryMsgStream : IMessageStream<SCFBinaryMessage>, ISCFDeviceInfo, IDetachable
    {
        event EventHandler<ExceptionEventArgs> InputProcException;
        event EventHandler<ExceptionEventArgs> OutputProcException;
        event CancelEventHandler LostHeartbeat;
        event EventHandler RegainedHeartbeat;
        event EventHandler ConnectionTypeChanged;
        HardwareID HardwareID { get; }
        DeviceFamily DeviceFamily { get; }
        void ShowDiagWindow(bool show);
    }

    /// <summary>
    /// Receives every message a stream sends and receives (the engineering console's log).
    /// </summary>
    public interface ISCFMessageLogger
    {
        void LogReceivedMessage(string cxnString, string renderedMsg, byte typeCode, byte[] msgData);
        void LogSentMessage(string cxnString, string renderedMsg, object typeCode, byte[] msgData);
    }

    /// <summary>
    /// Progress of a multi-part transfer from the device: Current parts of Target.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int current, int target)
        {
            Current = current;
            Target = target;
        }

        public int Current { get; private set; }

        public int Target { get; private set; }
    }
}
