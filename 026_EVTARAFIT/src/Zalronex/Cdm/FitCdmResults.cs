/*
 * Results whose data is typed as FitCdmResultsData, cast from the base object on every read.
 */
namespace EVTARA.FIT.Zalronex.Cdm
{
    public class FitCdmResults : CdmResults
    {
        public new FitCdmResultsData Data { get { return (FitCdmResultsData)base.Data; } set { base.Data = value; } }
    }
}
