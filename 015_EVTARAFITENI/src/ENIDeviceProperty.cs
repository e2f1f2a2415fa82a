/*
 * SetValue sends the set request and then reads the property back within the same timeout. It
 * returns true only if that read succeeds and the value read equals the requested one under
 * object.Equals.
 */
using System;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.ENI
{
  public class ENIDeviceProperty<T> : DeviceProperty<T>
  {
    public ENIDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender)
      : base(name, messageType, msgSender)
    {
    }

    public ENIDeviceProperty(string name, object messageType, ISendInterfaceMessage msgSender, WaitHandle cancelWaitHandle)
      : base(name, messageType, msgSender, cancelWaitHandle)
    {
    }


    public override bool SetValue(WaitTimeOut timeOut, T value)
    {
      // Send the request...
      RequestSetValue(value);

      T current;
      return GetValue(timeOut, out current) && object.Equals(value, current);
    }
  }
}
