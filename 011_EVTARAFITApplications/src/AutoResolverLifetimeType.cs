namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Specifies the lifetime of a type automatically resolved from an auto-resolver.
    /// </summary>
    public enum AutoResolverLifetimeType
    {
        /// <summary>
        /// No lifetime management - a new instance will be created each time we resolve.
        /// </summary>
        None,
        /// <summary>
        /// Container-controlled lifetime - the container is given a reference to the newly-created instance.
        /// </summary>
        ContainterControlled,
        /// <summary>
        /// External lifetime - the resolver holds a weak ref to the resolved instance. Intended for views.
        /// </summary>
        ExternallyControlled,
        Transient = None,
        SingleOnAppBootstrapper = ContainterControlled
    }
}
