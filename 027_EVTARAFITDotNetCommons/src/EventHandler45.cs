namespace System
{
    /// <summary>
    /// Event handler whose argument type need not derive from EventArgs.
    /// </summary>
    public delegate void EventHandler45<T>(object sender, T e);
}
