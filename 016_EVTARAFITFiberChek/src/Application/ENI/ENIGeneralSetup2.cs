/*
 * Setup group titled "General" for one ENI device host, offering a command that takes a screenshot
 * on the device and saves it as a PNG to a path the user chooses. The base class gets the title,
 * event scope, logger factory and the full names of the setup preview-closed and setup-closed
 * window events.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.ENI;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class ENIGeneralSetup2 : Applications.Setup.SetupGroup
    {
        private IENIDeviceHost _device;
        private IFileDialogService _fileDialogSvc;
        private CATActionCommand _screenShotCmd;
        private IMessageBoxService _msgBoxSvc;

        public ENIGeneralSetup2(IENIDeviceHost device, IFileDialogService fileDialogSvc, IEventScope eventScope, IMessageBoxService msgBoxSvc, ILoggerFactory loggerFactory)
            : base((LocalizedString)"General", eventScope, loggerFactory, DotNetCommons.MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), DotNetCommons.MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _device = device;
            _fileDialogSvc = fileDialogSvc;
            _screenShotCmd = new CATActionCommand(this, "SaveScreenShot", SaveScreenShotImpl);
            _msgBoxSvc = msgBoxSvc;
        }

        public ICATCommand SaveScreenShot
        {
            get
            {
                return _screenShotCmd;
            }
        }

        private void SaveScreenShotImpl()
        {
            // The capture happens before any dialog; on failure the device's cached error is
            // logged and the user is never asked for a path.
            if (!_device.DoScreenShot())
            {
                Logger.Warn("Failed to do screen shot. Error message: {0}", _device.LastErrorCached);
                return;
            }
            FileDialogParams dialogParams = new FileDialogParams();
            dialogParams.Filter = "Portable Network Graphic Files (*.png)|*.png";
            string fileName = this._fileDialogSvc.GetSaveFilePath(dialogParams);
            // A cancelled or blank path saves nothing; the image is fetched from the device with
            // GetLastScreenShot only after a path is given.
            if (!DotNetCommons.MiscUtils.IsNullOrWhiteSpace(fileName))
            {
                Graphix.GraphicsEngine.Current.Save(_device.GetLastScreenShot(), fileName, Graphix.ImageFormat.Png);
            }
        }

        /// <summary>
        /// Nothing to commit, because the only action here, saving a screenshot, takes effect at
        /// once.
        /// </summary>
        public override void CommitChanges()
        {
        }
    }
}
