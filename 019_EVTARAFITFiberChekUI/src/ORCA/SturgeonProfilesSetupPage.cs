/*
 * Sets the same list headers and Copy captions as DeviceProfilesSetupPage, but the Obsolete
 * attribute with error set to true makes any use of this type fail to compile.
 */
namespace EVTARA.FIT.FiberChek.UI.ORCA
{
  using System;
  using System.Linq;
  using System.Windows;

  using EVTARA.FIT.DotNetCommons;
  using EVTARA.FIT.FiberChek.UI.Setup;
  using EVTARA.FIT.USBPowerMeter;

  [Obsolete("Use DeviceProfilesSetupPage", true)]
  public class SturgeonProfilesSetupPage : ProfilesSetupPage
  {
    public SturgeonProfilesSetupPage()
      : base()
    {
      LeftListHeader = "Available:".Lookup();
      RightListHeader = "On Device:".Lookup();
      MoveLeftButtonText = "Copy".Lookup();
      MoveRightButtonText = "Copy".Lookup();
    }
  }
}
