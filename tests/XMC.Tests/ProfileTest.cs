using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The settings file is one per profile, so tests that use it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XMC.Tests
{
    /// <summary>
    /// Starts each test with no settings file, in the temporary profile.
    /// </summary>
    public abstract class ProfileTest : IDisposable
    {
        /// <summary>
        /// Longer than the 500 ms after which a change is written.
        /// </summary>
        protected const int SaveDelay = 800;

        protected ProfileTest()
        {
            // XMC.Tests.runsettings points the profile at a temporary folder.
            Assert.StartsWith(Path.GetTempPath(), Constants.XMetersConfigPath);
            File.Delete(Constants.XMetersConfigPath);
        }

        protected static JObject ReadSettingsFile()
        {
            return JObject.Parse(File.ReadAllText(Constants.XMetersConfigPath));
        }

        protected static string[] GroupNamesInFile()
        {
            return ReadSettingsFile()["meterGroups"].Select(group => (string)group["name"]).ToArray();
        }

        /// <summary>
        /// Lets a pending write finish before the next test deletes the file.
        /// </summary>
        public void Dispose()
        {
            Thread.Sleep(SaveDelay);
        }
    }
}
