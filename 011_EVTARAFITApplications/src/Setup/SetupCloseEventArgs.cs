using System;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.Applications.Setup
{
    /// <summary>
    /// An EventArgs type for Setup group Close commands.
    /// </summary>
    public class SetupCloseEventArgs
    {
        #region Constructors

        public SetupCloseEventArgs(ISetupGroup source, bool commitChanges)
        {
            Source = source;
            CommitChanges = commitChanges;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// The ISetupGroup source of the close request.
        /// </summary>
        public ISetupGroup Source
        {
            get;
            private set;
        }

        /// <summary>
        /// For PreviewClosed this is the requested commit flag. For FinalClosed it is the
        /// changesCommitted value passed to DoFinalClose.
        /// </summary>
        public bool CommitChanges
        {
            get;
            private set;
        }

        #endregion // Properties
    }
}
