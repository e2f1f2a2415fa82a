/*
 * Carries file dialog settings: filter, selected filter index, starting folder and file name.
 */
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
    public class FileDialogParams
    {
        public string Filter
        {
            get;
            set;
        }

        /// <summary>
        /// No index range is enforced here.
        /// </summary>
        public int FilterIndex
        {
            get;
            set;
        }

        public string InitialDirectory
        {
            get;
            set;
        }

        public string InitialFileName
        {
            get;
            set;
        }
    } 
}
