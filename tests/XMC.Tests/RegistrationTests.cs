/*
 * Checks that XMetersConfiguration refuses wrong registration keys, short and long, whether they
 * are set through its properties or loaded from the settings file. The first test expects no
 * registration and a minimum refresh rate of 3, and then finds both values saved unchanged. The
 * second edits a file made by a first start, loads it again, and expects the same wrong key back,
 * no registration and meters in all four groups.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace XMC.Tests
{
    /// <summary>
    /// The check stays in force: only wrong keys are tried.
    /// </summary>
    public class RegistrationTests : ProfileTest
    {
        /// <summary>
        /// Sixteen characters repeated 32 times give a 512-character key, the long form beside the
        /// dashed short one.
        /// </summary>
        private static readonly string WrongLongKey = string.Concat(Enumerable.Repeat("0123456789ABCDEF", 32));

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WrongKeyIsRefusedAndStillSaved(bool longKey)
        {
            var key = longKey ? WrongLongKey : "0123-4567-89AB-CDEF";
            var config = new XMetersConfiguration();
            config.RegistrationEmail = "someone@example.com";
            config.RegistrationKey = key;

            Assert.False(config.XMetersIsRegistered);
            Assert.Equal(3, config.MinimumMeterRefreshRate);
            // The values are written only after the save delay, so the file is read after that
            // wait.
            Thread.Sleep(SaveDelay);
            var file = ReadSettingsFile();
            Assert.Equal("someone@example.com", (string)file["registrationEmail"]);
            Assert.Equal(key, (string)file["registrationKey"]);
        }

        [Fact]
        public void FileWithWrongLongKeyLoads()
        {
            new XMetersConfiguration();
            // The first start writes a default file, and this wait lets its pending write finish
            // before the file is edited.
            Thread.Sleep(SaveDelay);
            var file = ReadSettingsFile();
            file["registrationEmail"] = "someone@example.com";
            file["registrationKey"] = WrongLongKey;
            File.WriteAllText(Constants.XMetersConfigPath, file.ToString());

            var config = new XMetersConfiguration();

            Assert.False(config.XMetersIsRegistered);
            Assert.Equal(WrongLongKey, config.RegistrationKey);
            // A refused key still leaves each group with its meters built.
            Assert.All(new MeterGroup[] { config.cpuConfig, config.memoryConfig, config.storageConfig, config.networkConfig },
                group => Assert.NotEmpty(group.Meters));
        }
    }
}
