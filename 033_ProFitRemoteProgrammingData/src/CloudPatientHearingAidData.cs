/*
 * Describes one hearing aid as the cloud service sends it in JSON, with each property mapped by
 * its JsonProperty key. Values are kept as received: the fit time is a raw long, style and
 * receiver cable length are ints, and the side, power level, firmware and marketing names are
 * strings, none of them checked or converted.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class CloudPatientHearingAidData
    {
        [JsonProperty("activeSnapshot")]
        public string ActiveSnapshot { get; set; }

        [JsonProperty("fitTime")]
        public long FitTime { get; set; }

        [JsonProperty("style")]
        public int Style { get; set; }

        /// <summary>
        /// Side is a free string, not an enum, so any value the service sends is accepted.
        /// </summary>
        [JsonProperty("side")]
        public string Side { get; set; }

        [JsonProperty("matrix")]
        public string Matrix { get; set; }

        [JsonProperty("powerLevel")]
        public string PowerLevel { get; set; }

        [JsonProperty("receiverCableLength")]
        public int ReceiverCableLength { get; set; }

        [JsonProperty("receiverType")]
        public string ReceiverType { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Lets one record name a second aid; nothing here checks it against SerialNumber.
        /// </summary>
        [JsonProperty("otherAidSerialNumber")]
        public string OtherAidSerialNumber { get; set; }

        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        [JsonProperty("marketingProductName")]
        public string MarketingProductName { get; set; }

        [JsonProperty("marketingStyleName")]
        public string MarketingStyleName { get; set; }

        [JsonProperty("marketingProductSeries")]
        public string MarketingProductSeries { get; set; }

        [JsonProperty("tier")]
        public string Tier { get; set; }

        [JsonProperty("productProfile")]
        public string ProductProfile { get; set; }
    }
}
