using System.IO;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Zalronex;
using Microsoft.Practices.Unity;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    public partial class StrataSyncV2Tests
    {
        /// <summary>
        /// At the next start the client is at its built-in address and the settings come from the
        /// saved file: the manager the container builds talks to the saved server.
        /// </summary>
        [Fact]
        public void ASyncAfterARestartGoesToTheSavedServer()
        {
            var saved = new FCProAppSettings();
            saved.StrataSync.BaseUrl = TestEnvironment.Container.Resolve<IStrataSync>().BaseUrl;
            string prefs = Path.Combine(_dataDir, "User_Prefs.xml");
            new XDocument(saved.ToXElement()).Save(prefs);
            StrataSyncConfig.BaseUrl = Constants.BaseUrl_Production;
            StrataSyncAPI.Configure();

            TestEnvironment.Container.RegisterInstance(new FCProAppSettings(prefs).StrataSync);
            var manager = TestEnvironment.Container.Resolve<StrataSyncManager2>();
            Assert.NotNull(manager.PerformLogin().AccessToken);
            Assert.Equal(SyncResult2.Success, manager.SyncAll(null));
        }
    }
}
