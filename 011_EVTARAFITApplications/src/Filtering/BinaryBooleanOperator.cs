namespace EVTARA.FIT.Applications.Filtering
{
    /// <summary>
    /// Combines two filter results (for example AND or OR).
    /// </summary>
    public delegate bool BinaryBooleanOperator(bool left, bool right);
}
