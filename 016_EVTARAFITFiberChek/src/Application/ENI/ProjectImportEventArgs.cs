namespace EVTARA.FIT.FiberChek.Application.ENI
{
    /// <summary>
    /// Encapsulates data to send when signaling project import events.
    /// </summary>
    public class ProjectImportEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectImportEventArgs"/> class.
        /// </summary>
        /// <param name="importOperation">The project import operation.</param>
        public ProjectImportEventArgs(ProjectImportOperation importOperation)
        {
            // Only a reference is kept. Handlers see later changes to the operation's counts and
            // status.
            ImportOperation = importOperation;
        }

        /// <summary>
        /// Gets the associated <see cref="ProjectImportOperation"/>.
        /// </summary>
        public ProjectImportOperation ImportOperation { get; private set; }
    }
}
