using System;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.NEW.Settings;
using Microsoft.Practices.Unity;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The program's start up to ApplicationModel.Startup, the steps that FCProUIBootstrapper.Configure runs after
    /// the container (database, settings, translations), on the application container of the tests.
    /// </summary>
    public class StartupTests
    {
        /// <summary>The bootstrapper's load steps over the one container the process has.</summary>
        private class StartSteps : FCProAppBootstrapper
        {
            public StartSteps(IUnityContainer container)
            {
                Container = container;
            }

            public void Configure()
            {
                LoadDatabase();
                LoadSettings();
                LoadLocalizedResources();
            }
        }

        [Fact]
        public void StartLoadsDatabaseSettingsAndTheEnglishTranslations()
        {
            var container = TestEnvironment.Container;
            MiscUtils.CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database"),
                Path.Combine(FCProEnvironment.InstallDirectory, "Database"), true);
            new StartSteps(container).Configure();

            Assert.NotNull(container.Resolve<IFCProAppSettings>());
            Assert.True(File.Exists(Path.Combine(FCProEnvironment.AppDataDirectory, "Database", "Database2.xml")));
            Assert.Equal("en-US", TranslationTables.ActualLanguage);
            Assert.Equal("This report cannot be saved as HTML.", "CannotSaveHTMLError".Localize());
        }
    }
}
