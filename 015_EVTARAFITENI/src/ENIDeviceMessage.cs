using System.Net.Sockets;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.ENI
{
  /// <summary>
  /// A device message whose IsQuery flag can be set only from inside this assembly.
  /// </summary>
  public class ENIDeviceMessage : DeviceMessage
  {
    public ENIDeviceMessage(object typeCode, byte[] data)
      : base(typeCode, data)
    {

    }

    /// <summary>
    /// Indicates whether this message is a query.
    /// </summary>
    public bool IsQuery
    {
      get;
      internal set;
    }
  }
}
