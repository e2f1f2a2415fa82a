namespace EVTARA.FIT.FiberChek
{
    public enum InspectionAlgorithm
    {
        // Not very descriptive, as the real difference is bitwise versus intmage based FSD, but most of
        // our inspections use it, therefore it's the name we use in the menu.
        COMInspection,
        PInvokeInspection
    }
}
