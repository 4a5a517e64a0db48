using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace XMC
{
    /// <summary>
    /// One group of meters in the settings file, found there by its name. Setting Enabled or
    /// RefreshRate raises OnPropertyChanged, where each group rebuilds its Meters.
    /// </summary>
    public abstract class MeterGroup : INotifyPropertyChanged
    {
        [JsonProperty("name")]
        protected string _name;
        [JsonProperty("type")]
        protected string _type = "bar";
        [JsonProperty("outlineColor")]
        protected string _outlineColor = "#FFFFFFFF";
        [JsonProperty("trigger")]
        protected int _trigger;
        [JsonProperty("maxHeight")]
        protected int _maxHeight = 24;
        protected bool _enabled;
        private int _refreshRate = 3000;

        [JsonProperty("enabled")]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Milliseconds between two readings of each meter.
        /// </summary>
        [JsonProperty("refreshRate")]
        public int RefreshRate
        {
            get => _refreshRate;
            set
            {
                _refreshRate = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("meters")]
        public List<MeterConfig> Meters { get; set; }

        /// <summary>
        /// A bar meter over one performance counter, for the groups that show a single value.
        /// </summary>
        protected MeterConfig CreateCounterMeter(string counterPath, int? maxValue)
        {
            var counter = new CounterConfig();
            counter.Color = Constants.SystemAccentColor;
            counter.CounterPath = counterPath;
            counter.MinValue = 0;
            counter.MaxValue = maxValue;

            var meter = new MeterConfig();
            meter.Color = _outlineColor;
            meter.MeterType = _type == "bar" ? "column" : _type;
            meter.RefreshRate = RefreshRate;
            meter.Width = 8;
            meter.Counters = new List<CounterConfig> { counter };
            return meter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string caller = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }
    }
}
