/*
 * Connects a byte stream to the device message pipeline in both directions. Received bytes pass
 * through a logging adapter into a synchronizer. Each message it delivers is traced and then
 * handed to a composite processor, which can raise interface messages as InterfaceMessageReceived
 * and produce device messages that are sent back through the synchronizer and then traced.
 * SendInterfaceMessage feeds outgoing interface messages into the same composite processor.
 * Connect opens the stream, Disconnect and Dispose both dispose it and raise Disconnected, and
 * IsConnected and IsDisposed report the stream's state.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI
{
  public class ENIDeviceInterface : IDeviceInterface, ISendInterfaceMessage, IInterfaceMessageReceived, IDisposable, IDiscoverable
  {
    #region Common Fields
    private ByteStreamLoggingAdapter _loggingAdapter = null;
    private IMessageStream<byte[]> _byteStream = null;
    private CompositeMessageProcessor _msgProcessor = null;
    private IODeviceMsgSynchronizer2 _synchronizer = null;
    #endregion

    #region ctor's
    public ENIDeviceInterface(IMessageStream<byte[]> byteStream)
    {
      _byteStream = byteStream;
      // A stream that is already a logging adapter is used as it is. Any other stream is wrapped,
      // and only this new wrapper gets the CR/LF trim characters. A null connection string is
      // passed on as the text "NULL".
      _loggingAdapter = _byteStream as ByteStreamLoggingAdapter;
      if (_loggingAdapter == null)
      {
        _loggingAdapter = new ByteStreamLoggingAdapter(byteStream, byteStream.ConnectionString ?? "NULL");
        _loggingAdapter.TrimChars = new char[] { '\r', '\n' };
      }

      _msgProcessor = new CompositeMessageProcessor();

      // Add common message processor
      AddMessageProcessor(new CommonMessageProcessor());

      // Hook into processing
      _msgProcessor.DeviceMessageReady += msgProcessor_DeviceMessageReady;
      _msgProcessor.InterfaceMessageReady += msgProcessor_InterfaceMessageReady;

      // The synchronizer is built on the adapter, not the raw stream, so every message sent or
      // received goes through the logging layer.
      _synchronizer = new IODeviceMsgSynchronizer2(_loggingAdapter);
      _synchronizer.DeviceMessageReceived += synchronizer_DeviceMessageReceived;
    }
    #endregion

    #region Event Hookups

    private void synchronizer_DeviceMessageReceived(object sender, DeviceMessageEventArgs e)
    {
      // Trace subscribers see each received message before the processors handle it.
      if (TraceReceivedMessages != null)
        TraceReceivedMessages(this, e);

      _msgProcessor.ProcessMessage(e.Message);
    }

    private void msgProcessor_InterfaceMessageReady(object sender, InterfaceMessageEventArgs e)
    {
      if (InterfaceMessageReceived != null)
        InterfaceMessageReceived(this, e);
    }

    private void msgProcessor_DeviceMessageReady(object sender, DeviceMessageEventArgs e)
    {
      // The message is queued for sending before the send trace fires.
      _synchronizer.SendDeviceMessage(e.Message);
      if (TraceSendMessages != null)
        TraceSendMessages(this, e);
    }

    public event EventHandler<DeviceMessageEventArgs> TraceReceivedMessages;
    public event EventHandler<DeviceMessageEventArgs> TraceSendMessages;

    /// <summary>
    /// These events are forwarded to the synchronizer, so handlers attach to it directly rather
    /// than to this object.
    /// </summary>
    public event EventHandler<ExceptionEventArgs> InputProcException { add { this._synchronizer.InputProcException += value; } remove { this._synchronizer.InputProcException -= value; } }
    public event EventHandler<ExceptionEventArgs> OutputProcException { add { this._synchronizer.OutputProcException += value; } remove { this._synchronizer.OutputProcException -= value; } }
    public event EventHandler Disconnected;
    #endregion
    #region Internal methods

    internal IMessageProcessor AddMessageProcessor(IMessageProcessor msgProc)
    {
      IMessageProcessor current = null;
      // A MessageProcessorBase matches an existing child only if both its type and its AppName are
      // the same, so one type can be registered once per app name. Any other processor matches on
      // type alone. For example, adding a second processor of an existing type with the same
      // AppName returns the first one and adds nothing.
      if (msgProc is MessageProcessorBase)
      {
        string appName = ((MessageProcessorBase)msgProc).AppName;
        current = _msgProcessor.Children.OfType<MessageProcessorBase>()
                                .FirstOrDefault(p => p.GetType() == msgProc.GetType() && p.AppName == appName);
      }
      else
      {
        current = _msgProcessor.Children.FirstOrDefault(p => p.GetType() == msgProc.GetType());
      }

      // If the processor doesn't exist just add it, otherwise
      // return the existing one.
      if (current == null)
      {
        // The caller's own instance is returned only when it was actually added, so callers must
        // use the return value.
        _msgProcessor.AddChild(msgProc);
        return msgProc;
      }
      else
      {
        return current;
      }
    }

    internal void RemoveMessageProcessor(IMessageProcessor msgProc)
    {
      _msgProcessor.RemoveChild(msgProc);
    }

    internal bool WaitForSendQueueEmpty(int timeout)
    {
      return _synchronizer.WaitForSendQueueEmpty(timeout);
    }

    #endregion

    #region IDeviceInterface Members

    public void Connect()
    {
      _byteStream.Open();
    }

    public void Disconnect()
    {
      _byteStream.Dispose();
      if (Disconnected != null)
        Disconnected(this, EventArgs.Empty); 
    }

    public bool IsConnected
    {
      get { return _byteStream.IsOpen; }
    }

    public bool IsDisposed
    {
      get { return _byteStream.IsDisposed; }
    }

    #endregion

    #region IDiscoverable Members

    public object ConnectionPathID
    {
      get { return _byteStream.ConnectionString; }
    }

    /// <summary>
    /// No model or discoverer information is available at this level, so both report null.
    /// </summary>
    public string ModelInfo
    {
      get { return null; }
    }

    public object Discoverer
    {
      get { return null; }
    }

    #endregion

    #region ISendInterfaceMessage Members

    /// <summary>
    /// Always returns true; whether a processor handled the message is not reported.
    /// </summary>
    public bool SendInterfaceMessage(InterfaceMessage msg)
    {
      // Dispatch to the the message processors to be handled
      _msgProcessor.ProcessMessage(msg);
      return true;
    }

    public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      if (_loggingAdapter != null)
      {
        _loggingAdapter.Dispose();
      }
      if (_byteStream != null)
      {
        _byteStream.Dispose();
      }
      if (Disconnected != null)
        Disconnected(this, EventArgs.Empty);
    }

    #endregion
  }
}
