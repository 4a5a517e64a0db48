using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace XMC
{
    /// <summary>
    /// One meter that the band draws; a spacer has only its type and width.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy), ItemNullValueHandling = NullValueHandling.Ignore)]
    public class MeterConfig
    {
        public string Color { get; set; }
        public string MeterType { get; set; }
        public int? RefreshRate { get; set; }
        public int Width { get; set; }
        public List<CounterConfig> Counters { get; set; }
    }

    /// <summary>
    /// One performance counter expression that a meter reads; the font settings are for text meters.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy), ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CounterConfig
    {
        public string Color { get; set; }
        public string CounterPath { get; set; }
        public string Units { get; set; }
        public string Font { get; set; }
        public int? FontSize { get; set; }
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }
    }
}
