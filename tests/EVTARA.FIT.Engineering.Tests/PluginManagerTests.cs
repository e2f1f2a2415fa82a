using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.Engineering;
using EVTARA.FIT.Engineering.Automation;
using Xunit;

[assembly: PluginAssembly]

namespace EVTARA.FIT.Engineering.Tests
{
    /// <summary>
    /// A plugin that the test assembly itself carries, found when the assembly lies in the plugin folder.
    /// </summary>
    public class TestPlugin : IFITCommTestPlugin
    {
        public void OnInitialize(FITCommTest model) { }

        public void OnWindowShown(object window) { }
    }

    public class PluginManagerTests
    {
        /// <summary>
        /// As the program starts: plugin settings are loaded, assemblies carrying [PluginAssembly] in the
        /// plugin folder are discovered and loaded, and the enabled ones construct their plugin types.
        /// </summary>
        [Fact]
        public void DiscoversLoadsAndConstructsEnabledPlugins()
        {
            string dir = Path.Combine(Path.GetTempPath(), "FCTPlugins_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string settings = Path.Combine(dir, "PluginManagerSettings.json");
            try
            {
                File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(dir, "TestPlugins.dll"));
                File.Copy(typeof(FITCommTest).Assembly.Location, Path.Combine(dir, "NotAPlugin.exe"));
                File.WriteAllText(settings, "{ \"Directory\": " + Newtonsoft.Json.JsonConvert.ToString(dir) +
                    ", \"Plugins\": { \"Missing.dll\": { \"IsEnabled\": true } } }");

                var manager = PluginManager2.Instance;
                manager.LoadSettings(settings);
                manager.DiscoverPlugins();

                var found = manager.Plugins.Single(p => p.FilePath == Path.Combine(dir, "TestPlugins.dll"));
                Assert.True(found.Validated);
                Assert.True(found.IsEnabled);
                // A file without the attribute is no plugin; an entry of the settings without a file stays unvalidated.
                Assert.DoesNotContain(manager.Plugins, p => p.FilePath.EndsWith("NotAPlugin.exe"));
                Assert.False(manager.Plugins.Single(p => p.FilePath.EndsWith("Missing.dll")).Validated);

                var plugins = manager.ConstructPlugins();
                Assert.Single(plugins);
                Assert.Equal(typeof(TestPlugin).FullName, plugins[0].GetType().FullName);

                found.IsEnabled = false;
                Assert.Empty(manager.ConstructPlugins());
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
