using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.BT
{
    public interface IBTDialogService
    {
        /// <summary>
        /// testComments is passed by ref, so the call may change the caller's comments.
        /// </summary>
        bool SaveAlmeTraReport(string fileName, ref string testComments, UserInfo userInfo);

        /// <summary>
        /// Returns a string. testComments is by ref, as in SaveAlmeTraReport.
        /// </summary>
        string SaveFile(FileDialogParams @params, ref string testComments, UserInfo userInfo);
    }
}
