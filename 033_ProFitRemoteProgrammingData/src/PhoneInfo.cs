/*
 * Phone number details bound from snake_case JSON keys. Carrier details sit in a nested
 * PhoneInfoCarrier object, which stays null when its key is absent.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class PhoneInfo
    {
        [JsonProperty("country_code")]
        public string CountryCode { get; set; }

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("national_format")]
        public string NationalFormat { get; set; }

        [JsonProperty("carrier")]
        public PhoneInfoCarrier Carrier { get; set; }
    }
}
