namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A service that provides an abstract mechanism for switching the concrete implementation 
    /// handed to the sub-apps that use it.
    /// </summary>
    /// <typeparam name="T">The type of the instance to switch.</typeparam>
    public interface IInterfaceSwitch<T> where T : class
    {
        /// <summary>
        /// Sets or clears the implementation that will be used for accessing the dependency in the current context. 
        /// </summary>
        /// <param name="implementation">The implementation to switch to (can be null).</param>
       void SetImplementation(T implementation);
    }
}
