namespace EVTARA.FIT.FiberChek.Measurement
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Reports whether or not a RibbonConnectorCellState value represents a cell that 
        /// is viewable within the FCPro ribbon.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static bool IsViewable(this RibbonConnectorCellState state)
        {
            return
                state == RibbonConnectorCellState.Pass ||
                state == RibbonConnectorCellState.Fail ||
                state == RibbonConnectorCellState.Captured;
        }
    }

}
