/*
 * Drives XMetersConfiguration against the settings file in the temporary profile. The tests cover
 * the defaults written on first start, changes that are written late and read back, a group
 * missing from the file, writes retried while the folder is gone, the meter order, and the CPU
 * layouts built from the processor counter instances. Reading back always goes through a newly
 * constructed configuration, which loads from the file. Waits use SaveDelay, which is longer than
 * the write delay.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace XMC.Tests
{
    public class SettingsTests : ProfileTest
    {
        [Fact]
        public void FirstStartWritesTheFourGroupsWithTheirMeters()
        {
            new XMetersConfiguration();

            // There is no wait before this read, so the first start writes the file at once, with
            // the groups in this order.
            Assert.Equal(new[] { "cpu", "storage", "network", "memory" }, GroupNamesInFile());
            foreach (var group in ReadSettingsFile()["meterGroups"])
            {
                Assert.True((bool)group["enabled"]);
                Assert.NotEmpty(group["meters"]);
                Assert.NotEmpty(group["meters"][0]["counters"]);
            }
        }

        [Fact]
        public void ChangeIsWrittenAfterTheDelayAndReadBack()
        {
            var config = new XMetersConfiguration();
            config.cpuConfig.PieType = true;
            config.memoryConfig.RefreshRate = 1500;

            // Right after the change the file still shows "bar"; only after the delay does it show
            // "pie".
            Assert.Equal("bar", (string)ReadSettingsFile()["meterGroups"][0]["type"]);
            Thread.Sleep(SaveDelay);
            Assert.Equal("pie", (string)ReadSettingsFile()["meterGroups"][0]["type"]);

            var reloaded = new XMetersConfiguration();
            Assert.True(reloaded.cpuConfig.PieType);
            Assert.False(reloaded.cpuConfig.BarType);
            Assert.Equal(1500, reloaded.memoryConfig.RefreshRate);
            // Each memory meter carries the group's rate, because CreateCounterMeter copies
            // RefreshRate into every meter it builds.
            Assert.All(reloaded.memoryConfig.Meters, meter => Assert.Equal(1500, meter.RefreshRate));
            // Spacers are skipped, since they hold only a type and a width.
            Assert.All(reloaded.cpuConfig.Meters.Where(meter => meter.MeterType != "spacer"), meter => Assert.Equal("pie", meter.MeterType));
        }

        [Fact]
        public void FileMissingAGroupIsReplacedByDefaults()
        {
            new XMetersConfiguration();
            var file = ReadSettingsFile();
            // Writes the file back without the memory group.
            file["meterGroups"] = new JArray(file["meterGroups"].Where(group => (string)group["name"] != "memory"));
            File.WriteAllText(Constants.XMetersConfigPath, file.ToString());

            var config = new XMetersConfiguration();

            Assert.NotEmpty(config.memoryConfig.Meters);
            // The missing group gets its default meters, and the file is rewritten with all four
            // groups in the default order.
            Assert.Equal(new[] { "cpu", "storage", "network", "memory" }, GroupNamesInFile());
        }

        [Fact]
        public void SaveIsRetriedWhileTheFolderIsMissing()
        {
            var config = new XMetersConfiguration();
            // With the folder deleted, the delayed write after the next change can't succeed.
            Directory.Delete(Constants.XMetersUserDirPath, true);
            config.CheckForUpdatesPeriodically = true;
            Thread.Sleep(SaveDelay);

            Directory.CreateDirectory(Constants.XMetersUserDirPath);
            // The folder is back, and the second wait gives a retry the time to write the file.
            Thread.Sleep(SaveDelay);
            Assert.True((bool)ReadSettingsFile()["checkForUpdates"]);
        }

        [Fact]
        public void NewMeterOrderRewritesTheGroupsInThatOrder()
        {
            var config = new XMetersConfiguration();
            var order = new Dictionary<string, int> { { "memory", 0 }, { "cpu", 1 }, { "network", 2 }, { "storage", 3 } };
            // The map gives each group name its position; the file's groups follow these
            // positions.
            config.MeterOrder = order;
            Thread.Sleep(SaveDelay);

            Assert.Equal(new[] { "memory", "cpu", "network", "storage" }, GroupNamesInFile());
            Assert.Equal(order, new XMetersConfiguration().MeterOrder);
        }

        [Fact]
        public void CpuLayoutsFollowTheProcessorInstances()
        {
            // Sorting by int.Parse puts the instances in numeric order, so "10" follows "9" and
            // not "1".
            var instances = new PerformanceCounterCategory("Processor").GetInstanceNames()
                .Where(name => name != "_Total").OrderBy(int.Parse).ToArray();
            // The combined layout pairs cores, so this test needs an even count.
            Assert.True(instances.Length >= 2 && instances.Length % 2 == 0, "needs an even number of cores");
            var cpu = new XMetersConfiguration().cpuConfig;

            // Per core, split: privileged and user time for each core, 3-wide spacers between.
            Assert.Equal(2 * instances.Length - 1, cpu.Meters.Count);
            // Even indices hold meters and odd ones spacers, so meter i covers instance i / 2:
            // with 4 cores there are 7 entries, and entry 4 is core 2.
            for (int i = 0; i < cpu.Meters.Count; i++)
            {
                var meter = cpu.Meters[i];
                if (i % 2 == 1)
                {
                    Assert.Equal("spacer", meter.MeterType);
                    Assert.Equal(3, meter.Width);
                    continue;
                }
                Assert.Equal("column", meter.MeterType);
                Assert.Equal(new[] { "(\\Processor(" + instances[i / 2] + ")\\% privileged time)", "(\\Processor(" + instances[i / 2] + ")\\% user time)" },
                    meter.Counters.Select(counter => counter.CounterPath));
            }

            // Combined, split and not split: each pair averaged, spacers between pairs only.
            cpu.CombineLogicalCores = true;
            // With n cores there are n / 2 averaged meters and n / 2 - 1 spacers, n - 1 in all: 4
            // cores give 2 meters and 1 spacer.
            Assert.Equal(instances.Length - 1, cpu.Meters.Count);
            Assert.Equal("((\\Processor(0)\\% user time) + (\\Processor(1)\\% user time)) / 2.0", cpu.Meters[0].Counters[1].CounterPath);
            cpu.SeparateUtilization = false;
            Assert.Equal(instances.Length - 1, cpu.Meters.Count);
            // When not split, each pair has a single processor-time counter in place of privileged
            // and user time.
            Assert.Equal("((\\Processor(0)\\% processor time) + (\\Processor(1)\\% processor time)) / 2.0", cpu.Meters[0].Counters.Single().CounterPath);

            // Per core off: one meter over _Total.
            cpu.MultiCore = false;
            Assert.Equal("(\\Processor(_Total)\\% processor time)", cpu.Meters.Single().Counters.Single().CounterPath);

            // Text meters show percent.
            cpu.TextType = true;
            var text = cpu.Meters.Single();
            Assert.Equal("text", text.MeterType);
            Assert.Equal(Constants.TextMeterPercentWidth, text.Width);
            Assert.Equal("percent", text.Counters.Single().Units);
        }

        [Fact]
        public void CombinedOddCoreCountShowsTheLastCoreAlone()
        {
            var cpu = new XMetersConfiguration().cpuConfig;
            // Reflection sets the private instance list to three cores, so the odd case runs on
            // any machine; the next setter rebuilds the meters.
            typeof(CPUConfig).GetField("_cpuInstances", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cpu, new[] { "0", "1", "2" });
            cpu.CombineLogicalCores = true;

            Assert.Equal(new[] { "column", "spacer", "column" }, cpu.Meters.Select(meter => meter.MeterType));
            // Cores 0 and 1 are averaged, and core 2 keeps its plain, unaveraged path.
            Assert.Equal("(\\Processor(2)\\% user time)", cpu.Meters[2].Counters[1].CounterPath);
        }
    }
}
