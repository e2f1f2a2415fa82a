namespace EVTARA.FIT.Applications.Events
{
    /// <summary>
    /// The order in which an event's handlers run: higher values first. The values are contiguous from zero
    /// (CATEvent walks them by index); the other names are aliases callers use.
    /// </summary>
    public enum SubscriptionPrecedence
    {
        Last = 0,
        Low = 1,
        After = Low,
        Normal = 2,
        Default = Normal,
        Regular = Normal,
        High = 3,
        MaxPrecedence = 4
    }
}
