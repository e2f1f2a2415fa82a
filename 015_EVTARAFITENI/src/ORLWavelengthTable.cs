/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace EVTARA.FIT.ENI
{
    public class ORLWavelengthTable
    {
        public ORLWavelengthTable()
        { }
    }
}
