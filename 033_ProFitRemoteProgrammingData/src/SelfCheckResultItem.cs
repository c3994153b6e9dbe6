/*
 * One self-check result for an item, side and serial number. State and side are strings, not
 * enums, so any value in the JSON is accepted.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class SelfCheckResultItem
    {
        [JsonProperty("item")]
        public string Item { get; set; }

        [JsonProperty("selfCheckState")]
        public string SelfCheckState { get; set; }

        [JsonProperty("side")]
        public string Side { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
    }
}
