namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Which way a PropertyBinder copies values between its two properties. The right-hand object is the
    /// source of a one-way binding; the other names are aliases callers use.
    /// </summary>
    public enum PropertyBinderMode
    {
        LeftToRight,
        RightToLeft,
        Both,
        OneWay = RightToLeft,
        Source = RightToLeft,
        TwoWay = Both
    }
}
