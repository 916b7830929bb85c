using System;
using System.IO;
using Concept.Utils;
using Concept.Utils.UserPreference;
using Xunit;

namespace OStudioFramework.Tests
{
    /// <summary>
    /// Loading the plugins named in the user options when the studio starts.
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void StoredPluginsAreLoadedAndAFailedFirstRunIsLoggedAndResetsTheOptions()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);

            // On a first run, a plugin that fails to load resets the user options instead of
            // opening the plugins dialog.
            File.WriteAllText(Path.Combine(ConceptUtilsUtils.ApplicationDataPath, OStudioUtils.FirstRunFile), string.Empty);
            UserOptions.WriteStrings("Plugins", new[] { "Missing.dll" });
            new Configuration();
            Assert.False(UserOptions.HasItem("Plugins"));

            // The failure is in the log that the plugins dialog's warning points to.
            using (StreamReader log = new StreamReader(new FileStream(Path.Combine(ConceptUtilsUtils.ApplicationDataPath, "Logs", "Plugins.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Missing.dll", log.ReadToEnd());

            // Stored paths are relative to the program folder; the list holds them absolute.
            UserOptions.WriteStrings("Plugins", new[] { "Concept.Model.Wpf.dll" });
            Configuration configuration = new Configuration();
            Assert.Equal(new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Concept.Model.Wpf.dll") }, configuration.PluginFiles);
        }
    }
}
