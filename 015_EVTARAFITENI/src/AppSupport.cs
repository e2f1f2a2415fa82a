/*
 * Holds eight capability flags as plain settable booleans. The default constructor turns on only
 * MScope and leaves the other seven false. The copy constructor reads all eight flags from another
 * IAppSupport.
 */
namespace EVTARA.FIT.ENI
{
  /// <summary>
  /// Concrete class implementing the IAppSupport interface.
  /// </summary>
  public class AppSupport : IAppSupport
  {
    public AppSupport()
    {
      MScope = true;
    }

    /// <summary>
    /// Reads each flag straight from other, so a null argument throws NullReferenceException.
    /// </summary>
    public AppSupport(IAppSupport other)
    {
      MScope        = other.MScope;
      PCM           = other.PCM;
      BBPow         = other.BBPow;
      PON           = other.PON;
      Loss          = other.Loss;
      ReturnLoss    = other.ReturnLoss;
      Tier1         = other.Tier1;
      Tier1MFR      = other.Tier1MFR;
    }

    public bool MScope { get; set; }
    public bool PCM { get; set; }
    public bool BBPow { get; set; }
    public bool PON { get; set; }
    public bool Loss { get; set; }
    public bool ReturnLoss { get; set; }
    public bool Tier1 { get; set; }
    public bool Tier1MFR { get; set; }
  }
}
