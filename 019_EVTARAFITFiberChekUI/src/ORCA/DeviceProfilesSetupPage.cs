/*
 * Sets up a profiles setup page whose left list shows the available profiles and whose right list
 * shows those on the device, with both move buttons labelled with the looked-up "Copy" text.
 */
namespace EVTARA.FIT.FiberChek.UI.ORCA
{
  using System.Linq;
  using System.Windows;

  using EVTARA.FIT.DotNetCommons;
  using EVTARA.FIT.FiberChek.UI.Setup;

  public class DeviceProfilesSetupPage : ProfilesSetupPage
  {
    public DeviceProfilesSetupPage()
      : base()
    {
      LeftListHeader = "Available:".Lookup();
      RightListHeader = "On Device:".Lookup();
      MoveLeftButtonText = "Copy".Lookup();
      MoveRightButtonText = "Copy".Lookup();
    }

    private void this_Loaded(object sender, RoutedEventArgs e)
    {
    }
  }
}
