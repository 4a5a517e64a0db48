/*
 * Builds CPU meter layouts from a few user settings. The constructor reads the numbered processor
 * instances from the Processor performance counter category and sets defaults. Every property
 * setter then calls the overridden OnPropertyChanged, which rebuilds the Meters list from the
 * current settings before raising the base notification. CreateCPUMeter turns one processor
 * instance, or a pair of them, into a meter whose counters are counter-path expressions. These are
 * either privileged and user time as two counters or total processor time as one. The three type
 * flags are views over the single _type string and keep one style selected.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace XMC
{
    public class CPUConfig : MeterGroup
    {
        public CPUConfig()
        {
            try
            {
                var cat = new PerformanceCounterCategory("Processor");
                // Instances are sorted by number so meter order is stable; "_Total" is left out and
                // used only for the single combined meter.
                _cpuInstances = cat.GetInstanceNames().Where(x => x != "_Total").OrderBy(x => Int32.Parse(x)).ToArray();
            }
            catch (Exception e)
            {
                // Any failure lands here, including an instance name that does not parse as an
                // integer. With no instances the per-core layouts produce an empty meter list,
                // while the combined _Total layout still works.
                _cpuInstances = new string[] {};
                Debug.Listeners.AddRange(new TraceListener[] { new TextWriterTraceListener(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "error.log")) });
                Trace.WriteLine(e);
                Trace.Flush();
            }

            // The defaults give per-core bars that split privileged and user time, with each
            // logical core shown on its own.
            _enabled = true;
            _name = "cpu";
            _systemColor = "#FFFFFFFF";
            _userColor = Constants.SystemAccentColor;
            _cpuColor = Constants.SystemAccentColor;
            _outlineColor = "#FFFFFFFF";
            _multiCore = true;
            _separateUtilization = true;
            _combineLogicalCores = false;
            _type = "bar";
            _trigger = 0;
            _maxHeight = 24;
        }

        /// <summary>
        /// NullValueHandling.Ignore, used on every serialized setting here, skips nulls in the
        /// settings JSON on load and leaves them out on save, so the constructor defaults stay in
        /// place.
        /// </summary>
        [JsonProperty("multiCore", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MultiCore
        {
            get => _multiCore;
            set
            {
                _multiCore = value;
                OnPropertyChanged();
            }
        }
        
        [JsonProperty("separateUtilization", NullValueHandling = NullValueHandling.Ignore)]
        public bool? SeparateUtilization
        {
            get => _separateUtilization;
            set
            {
                _separateUtilization = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("combineLogicalCores", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CombineLogicalCores
        {
            get => _combineLogicalCores;
            set
            {
                _combineLogicalCores = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The type flags are not serialized themselves; they only read and write _type.
        /// </summary>
        [JsonIgnore]
        public bool BarType
        {
            get => _type.Equals("bar");
            set
            {
                // Setting a flag to true clears the other two. Their setters then only raise a
                // notification, since false changes nothing, but each notification rebuilds the
                // meters, so one selection rebuilds them three times. Setting a flag to false on
                // its own leaves _type unchanged.
                if (value)
                {
                    _type = "bar";
                    PieType = false;
                    TextType = false;
                }

                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool PieType
        {
            get => _type.Equals("pie");
            set
            {
                if (value)
                {
                    _type = "pie";
                    BarType = false;
                    TextType = false;
                }

                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool TextType
        {
            get => _type.Equals("text");
            set
            {
                if (value)
                {
                    _type = "text";
                    BarType = false;
                    PieType = false;
                }

                OnPropertyChanged();
            }
        }

        [JsonProperty("systemColor", NullValueHandling = NullValueHandling.Ignore)]
        public string SystemColor
        {
            get => _systemColor;
            set
            {
                _systemColor = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("userColor", NullValueHandling = NullValueHandling.Ignore)]
        public string UserColor
        {
            get => _userColor;
            set
            {
                _userColor = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("cpuColor", NullValueHandling = NullValueHandling.Ignore)]
        public string CPUColor
        {
            get => _cpuColor;
            set
            {
                _cpuColor = value;
                OnPropertyChanged();
            }
        }

        private MeterConfig CreateCPUMeter(string instance, bool combineLogicalCores = false)
        {
            var cpuMeter = new MeterConfig();
            cpuMeter.Color = _outlineColor;
            // The bar style is drawn as a column meter, while pie and text pass through by name.
            cpuMeter.MeterType = _type == "bar" ? "column" : _type;
            cpuMeter.RefreshRate = RefreshRate;

            // The widths are 8 for bars, 24 for pies, and the shared percent width for text.
            int width = 8;
            if (_type == "pie")
            {
                width = 24;
            }
            else if (_type == "text")
            {
                width = Constants.TextMeterPercentWidth;
            }

            cpuMeter.Width = width;

            var counters = new List<CounterConfig>();
            // "== true" treats a null setting as false, so null falls to the single total-time
            // counter.
            if (_separateUtilization == true)
            {
                var cpuSystemCounter = new CounterConfig();
                cpuSystemCounter.Color = _systemColor;
                // A paired meter averages two logical cores in the counter expression. For
                // instance "2" this gives ((\Processor(2)\% privileged time) + (\Processor(3)\%
                // privileged time)) / 2.0. The instance must parse as an integer, which _Total
                // does not, so _Total is only ever passed unpaired.
                if (combineLogicalCores == false)
                {
                    cpuSystemCounter.CounterPath = "(\\Processor(" + instance + ")\\% privileged time)";
                }
                else
                {
                    var next = (Int32.Parse(instance) + 1).ToString();
                    cpuSystemCounter.CounterPath = "((\\Processor(" + instance + ")\\% privileged time) + (\\Processor("+next+ ")\\% privileged time)) / 2.0";
                }

                // Text meters also need units and a font; the other types leave these unset.
                if (_type == "text")
                {
                    cpuSystemCounter.Units = "percent";
                    cpuSystemCounter.Font = "Segoe UI (TrueType)";
                    cpuSystemCounter.FontSize = 10;
                }

                // Percent counters are scaled from 0 to 100.
                cpuSystemCounter.MinValue = 0;
                cpuSystemCounter.MaxValue = 100;
                counters.Add(cpuSystemCounter);

                var cpuUserCounter = new CounterConfig();
                cpuUserCounter.Color = _userColor;
                if (combineLogicalCores == false)
                {
                    cpuUserCounter.CounterPath = "(\\Processor(" + instance + ")\\% user time)";
                }
                else
                {
                    var next = (Int32.Parse(instance) + 1).ToString();
                    cpuUserCounter.CounterPath = "((\\Processor(" + instance + ")\\% user time) + (\\Processor(" + next + ")\\% user time)) / 2.0";
                }

                if (_type == "text")
                {
                    cpuUserCounter.Units = "percent";
                    cpuUserCounter.Font = "Segoe UI (TrueType)";
                    cpuUserCounter.FontSize = 10;
                }

                cpuUserCounter.MinValue = 0;
                cpuUserCounter.MaxValue = 100;
                counters.Add(cpuUserCounter);
            }
            else
            {
                // Without splitting, one total processor time counter is used.
                var cpuUtilizationCounter = new CounterConfig();
                cpuUtilizationCounter.Color = _cpuColor;
                if (combineLogicalCores == false)
                {
                    cpuUtilizationCounter.CounterPath = "(\\Processor(" + instance + ")\\% processor time)";
                }
                else
                {
                    var next = (Int32.Parse(instance) + 1).ToString();
                    cpuUtilizationCounter.CounterPath = "((\\Processor(" + instance + ")\\% processor time) + (\\Processor(" + next + ")\\% processor time)) / 2.0";
                }

                if (_type == "text")
                {
                    cpuUtilizationCounter.Units = "percent";
                    cpuUtilizationCounter.Font = "Segoe UI (TrueType)";
                    cpuUtilizationCounter.FontSize = 10;
                }

                cpuUtilizationCounter.MinValue = 0;
                cpuUtilizationCounter.MaxValue = 100;
                counters.Add(cpuUtilizationCounter);
            }

            cpuMeter.Counters = counters;

            return cpuMeter;
        }

        /// <summary>
        /// Every property change rebuilds the whole meter list before notifying, so Meters always
        /// matches the current settings.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            var meters = new List<MeterConfig>();
            // A null setting compares unequal to both true and false. With multi-core on and the
            // combine setting null, neither per-core branch matches and the single _Total meter is
            // used.
            if (_multiCore == true && _combineLogicalCores == false)
            {
                foreach (var instance in _cpuInstances)
                {
                    var cpuMeter = CreateCPUMeter(instance);
                    meters.Add(cpuMeter);

                    // Spacers 3 wide go only between meters and never after the last one.
                    if (instance != _cpuInstances.Last())
                    {
                        var spacer = new MeterConfig();
                        spacer.Width = 3;
                        spacer.MeterType = "spacer";
                        meters.Add(spacer);
                    }
                }
            }
            else if (_multiCore == true && _combineLogicalCores == true)
            {
                // iterate through two at a time
                for(int i = 0; i < _cpuInstances.Length; i+=2)
                {
                    var instance = _cpuInstances[i];
                    // With an odd count the last instance has no partner and is shown alone.
                    var cpuMeter = CreateCPUMeter(instance, i + 1 < _cpuInstances.Length);
                    meters.Add(cpuMeter);

                    // No spacer follows the last meter.
                    if (i + 2 < _cpuInstances.Length)
                    {
                        var spacer = new MeterConfig();
                        spacer.Width = 3;
                        spacer.MeterType = "spacer";
                        meters.Add(spacer);
                    }
                }
            }
            else
            {
                // The single-meter view uses the _Total instance unpaired.
                var cpuMeter = CreateCPUMeter("_Total");
                meters.Add(cpuMeter);
            }

            Meters = meters;

            base.OnPropertyChanged(caller);
        }

        private bool? _multiCore;
        private bool? _separateUtilization;
        private bool? _combineLogicalCores;
        private string _systemColor;
        private string _userColor;
        private string _cpuColor;
        /// <summary>
        /// Numeric processor instance names in ascending order, without _Total. The array is empty
        /// if reading the category failed.
        /// </summary>
        private string[] _cpuInstances;
    }
}
