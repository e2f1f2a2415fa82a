using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;

namespace EVTARA.FIT.ENI
{
  /// <summary>
  /// This class discovers all serial port streams and converts each one to ENIDeviceHost
  /// </summary>
  public class ENIDeviceHostDiscovery : DiscoveryBase<IENIDeviceHost, string>, IENIDeviceHostDiscovery2
  {
    private static readonly ILogger Logger = LoggingService.GetLogger(typeof(ENIDeviceHostDiscovery));

    private COMPortStreamDiscovery _serialStreamDisco;


    public ENIDeviceHostDiscovery()
      : base(d => d.ConnectionPathID.ToString())
    {
      // Ports already present are probed in the constructor, one after another, each waiting up to
      // 500 ms.
      _serialStreamDisco = new COMPortStreamDiscovery(new HardwareID[] { new HardwareID(0, 0) });

      foreach (var ss in _serialStreamDisco.GetAvailableItems())
      {
        AddSerialStream(ss);
      }

      _serialStreamDisco.ItemArrived += serialStreamDisco_ItemArrived;
      _serialStreamDisco.ItemRemoved += serialStreamDisco_ItemRemoved;
    }

    private void serialStreamDisco_ItemArrived(object sender, DiscoveryEventArgs<COMPortStream> e)
    {
      AddSerialStream(e.Item);
    }

    private void serialStreamDisco_ItemRemoved(object sender, DiscoveryEventArgs<COMPortStream> e)
    {
      RemoveSerialStream(e.Item);
    }

    /// <summary>
    /// Tries to load the device at the given serial port. If successful, creates a ENIDeviceHost and adds it to our collection of devices
    /// </summary>
    /// <param name="ss"></param>
    private void AddSerialStream(COMPortStream ss)
    {
      // check if we already have it
      if (Items.ContainsKey(ss.ConnectionString))
        return;

      // A port that does not answer is not added; TestPort schedules its own retry.
      if (!TestPort(ss))
        return;

      Logger.Debug("Adding SerialStream: " + ss.ConnectionString);
      var deviceHost = new ENIDeviceHost(new ENIDeviceInterface(ss));
      AddItem(deviceHost);
      Logger.Debug("Added SerialStream: " + ss.ConnectionString);
    }

    private void RemoveSerialStream(COMPortStream ss)
    {
      // check if we don't have it
      if (!Items.ContainsKey(ss.ConnectionString))
        return;

      Logger.Debug("Removing SerialStream: " + ss.ConnectionString);
      var deviceHost = Items[ss.ConnectionString];
      RemoveItem(deviceHost);
      ((IDisposable)deviceHost).Dispose();
      Logger.Debug("Removed SerialStream: " + ss.ConnectionString);
    }

    /// <summary>
    /// Sends a simple command and waits up to 500ms for a response. Prevents stray bytes in serial port from creating problems for discovery.
    /// </summary>
    /// <param name="ss"></param>
    /// <returns></returns>
    private bool TestPort(COMPortStream ss)
    {
      Logger.Trace("Testing port {0}...", ss.ConnectionString);
      ss.Open();
      if (!ss.IsOpen)
      {
        ss.Dispose();
        Logger.Error("Cannot open Serial port {0}", ss.ConnectionString);
        return false;
      }

      // A new event is made for each test and held locally, so tests of different ports do not share it.
      var testPortDataReadEvent = new ManualResetEvent(false);
      void onTestPortDataRead(object sender, byte[] msg)
      {
        // Replies of two bytes or fewer, such as a bare line ending, do not count as an answer.
        if (msg != null && msg.Length > 2)
        {
          testPortDataReadEvent.Set();
        }
      }

      ss.MessageReceived += onTestPortDataRead;
      byte[] buffer = System.Text.Encoding.ASCII.GetBytes(":SYSTEM:DEV:DATA:INST:NAME?\r\n");
      ss.Send(buffer);

      // Waits 500 ms for a reply of more than two bytes.
      if (!testPortDataReadEvent.WaitOne(500))
      {
        Logger.Trace("Test on port {0} failed. Closing port and retrying in 5 seconds.", ss.ConnectionString);
        ss.MessageReceived -= onTestPortDataRead;
        ss.Dispose();

        // One retry is scheduled per failed attempt, 5 s later. The retry calls AddSerialStream,
        // which tests the port again, so a silent port keeps being retried every 5 s.
        System.Timers.Timer retryTimer = new System.Timers.Timer(5000);
        retryTimer.AutoReset = false;
        retryTimer.Start();
        retryTimer.Elapsed +=  (o, e) => {
          AddSerialStream(ss);
          retryTimer.Stop();
          retryTimer.Dispose();
        };
        
        return false;
      }

      ss.MessageReceived -= onTestPortDataRead;
      Logger.Trace("Test on port {0} succeed.", ss.ConnectionString);
      return true;
    }

    #region Dispose support

    public void Dispose()
    {
      // The null check and reset make a second Dispose call do nothing.
      if (_serialStreamDisco != null)
      {
        _serialStreamDisco.ItemArrived -= serialStreamDisco_ItemArrived;
        _serialStreamDisco.ItemRemoved -= serialStreamDisco_ItemRemoved;
        _serialStreamDisco.Dispose();
        _serialStreamDisco = null;
      }
    }
    #endregion Dispose support
  }
}
