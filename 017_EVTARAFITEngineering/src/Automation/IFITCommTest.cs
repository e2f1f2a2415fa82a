/*
 * Defines the interface to a connected device. A connection is opened from a connection string,
 * which can be picked from GetAvailableConnections, and closed again. Read-only properties give
 * the connection state and the device's model, serial number, firmware version and label. Text
 * commands go out with or without an argument and timeout, and replies come back as CmdResponse or
 * MultiPartResponse. Logged device messages are raised through the DeviceMessageLogged event.
 */
using System;
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Engineering.Automation
{
    public interface IFITCommTest
    {
        void ConnectDevice(string cxnString);

        void DisconnectDevice();

        string ConnectionString
        {
            get;
        }

        string[] GetAvailableConnections();

        bool IsDeviceConnected
        {
            get;
        }

        string DeviceModel
        {
            get;
        }

        string DeviceSerialNumber
        {
            get;
        }

        string DeviceFirmwareVersion
        {
            get;
        }

        string DeviceLabel
        {
            get;
        }

        void Send(string msg);

        CmdResponse SendAndReceive(string cmd);

        CmdResponse SendAndReceive(string cmd, int timeout);

        CmdResponse SendAndReceive(string cmd, string arg);

        CmdResponse SendAndReceive(string cmd, string arg, int timeout);

        CmdResponse Receive(string cmd);

        CmdResponse Receive(string cmd, int timeout);

        MultiPartResponse SendAndReceiveMultiPart(string sendCmd, string receiveCmd, string completionEcho, int timeout);

        event EventHandler45<string> DeviceMessageLogged;

        void UPDSendDeviceMessageLogs(int listenerPort);
    }
}
