/*
 * Carrier details nested inside PhoneInfo, read from snake_case JSON keys. Every field, including
 * the mobile country and network codes and the error code, is kept as a string.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class PhoneInfoCarrier
    {
        [JsonProperty("mobile_country_code")]
        public string MobileCountryCode { get; set; }

        [JsonProperty("mobile_network_code")]
        public string MobileNetworkCode { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }
    }
}
