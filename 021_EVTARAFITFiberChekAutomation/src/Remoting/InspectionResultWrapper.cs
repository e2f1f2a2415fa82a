/*
 * Forwards an inspection result's calls to its remote counterpart, first passing a short
 * description of each method call to AutomationUtils.APICall (the TestResult getter is read
 * without one). A user info object that is itself a wrapper is replaced by its remote instance.
 * For file saves, only the file extension is reported, not the path.
 */
using System;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using System.IO;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    class InspectionResultWrapper : Wrapper<IInspectionResult>, IInspectionResult
    {
        public InspectionResultWrapper(IInspectionResult remote)
            : base(remote)
        {
        }

        public TestResult TestResult
        {
            get { return _remote.TestResult; }
        }

        public string GetDetailsXml()
        {
            AutomationUtils.APICall();
            return _remote.GetDetailsXml();
        }

        public string GetDetailsXml(IUserInfo userInfo)
        {
            AutomationUtils.APICall("IUserInfo");
            // Unwrapping sends the remote side its own IUserInfo object rather than this side's
            // wrapper; a plain object or null passes through unchanged.
            var wrapper = userInfo as IWrapper<IUserInfo>;
            if (wrapper != null)
                return _remote.GetDetailsXml(wrapper.RemoteInstance);
            else
                return _remote.GetDetailsXml(userInfo);
        }

        public void SaveImage(string filePath, Magnification magnification, bool scratchView, bool includeOverlays, int width, int height)
        {
            // Falls back to "NA" if GetExtension throws or a null path makes TrimStart throw; for
            // "a.png" the report gets "png".
            string ext = "NA";
            try { ext = Path.GetExtension(filePath).TrimStart('.'); }
            catch { }
            AutomationUtils.APICall("File", ext, magnification, scratchView, includeOverlays, width, height);
            _remote.SaveImage(filePath, magnification, scratchView, includeOverlays, width, height);
        }

        /// <summary>
        /// Reports "Stream" and the image format in place of a file extension.
        /// </summary>
        public void SaveImage(Stream stream, ImageFormat format, Magnification magnification, bool scratchView, bool includeOverlays, int width, int height)
        {
            AutomationUtils.APICall("Stream", format, magnification, scratchView, includeOverlays, width, height);
            _remote.SaveImage(stream, format, magnification, scratchView, includeOverlays, width, height);
        }
    }
}
