namespace EVTARA.FIT.Zalronex.Cdm
{
    /// <summary>
    /// Test types for the Zalronex CDM in FiberChek Pro
    /// </summary>
    public enum FitCdmTestType
    {
        /// <summary>
        /// Single-fiber connector
        /// </summary>
        Single,
        /// <summary>
        /// MPO/MTP connector
        /// </summary>
        MPO
    }

    /// <summary>
    /// Analysis types for the Zalronex CDM in FiberChek Pro
    /// </summary>
    public enum FitCdmAnalysisType
    {
        /// <summary>
        /// Run analysis and prepare report
        /// </summary>
        Analysis,
        /// <summary>
        /// Do not run any analysis (used when there are no images/data to be reported)
        /// </summary>
        None
    }

    /// <summary>
    /// CDM test result status (FiberChek Pro)
    /// </summary>
    public enum CdmResultStatus
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Pass
        /// </summary>
        Pass,
        /// <summary>
        /// Fail
        /// </summary>
        Fail,
        /// <summary>
        /// Marginal
        /// </summary>
        Marginal,
        /// <summary>
        /// Skipped
        /// </summary>
        Skipped,
        /// <summary>
        /// Error
        /// </summary>
        Error
    }
}
