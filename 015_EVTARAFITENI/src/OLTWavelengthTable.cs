/*
 * An empty class with only a parameterless constructor; it holds no data.
 */
namespace EVTARA.FIT.ENI
{
    public class OLTWavelengthTable
    {
        public OLTWavelengthTable()
        {
        }
    }
}
