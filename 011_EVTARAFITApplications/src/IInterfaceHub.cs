namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A service that exposes a core library type to apps. It 
    /// enables an extension framework that makes use of the core type easier to
    /// use.
    /// </summary>
    /// <typeparam name="T">The exposed dependency type.</typeparam>
    /// <remarks>
    /// This allows modules to access library types without the library needing
    /// to "surface" the interface by "importing" the implementation.
    /// </remarks>
    public interface IInterfaceHub<T> where T : class
    {
        /// <summary>
        /// Adds an implementation that will be used for accessing the dependency in the current context. 
        /// </summary>
        /// <param name="impl">The implementation to add.</param>
        void AddImplementation(T impl);

        /// <summary>
        /// Pass the same instance that was given to AddImplementation.
        /// </summary>
        void RemoveImplementation(T impl);

    }
}
