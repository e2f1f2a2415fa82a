/*
 * Internal automation surface: a connectivity check, message boxes, the master device filter,
 * generic app-setting access by path, and commands sent to the device that return a response.
 */
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Automation
{
    #region IInternalApi

    public interface IInternalApi
    {
        // Misc. Commands:
        string SayHello();
        bool IsConnected { get; }

        // Device Commands:

        MessageBoxResponse ShowMessageBox(string msg);
        MessageBoxResponse ShowMessageBox(string msg, MessageBoxResponse possibleResponses, MessageBoxType msgBoxType);

        IDeviceFilter MasterDeviceFilter { get; }

        // New Generic Config 5/8/2014:
        bool GetAppSetting<T>(string path, out T value);
        bool SetAppSetting<T>(string path, T value);

        /// <summary>
        /// timeout defaults to -1 when the caller leaves it out. The overload below also passes an
        /// argument string.
        /// </summary>
        SCFCmdResponse DeviceSendAndReceive(string cmd, int timeout = -1);
        SCFCmdResponse DeviceSendAndReceive(string cmd, string arg, int timeout = -1);
    }

    #endregion // IInternalApi
}
