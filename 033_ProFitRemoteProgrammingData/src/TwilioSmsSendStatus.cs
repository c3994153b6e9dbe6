/*
 * An SMS send status with its created and sent times. Both times are non-nullable DateTime, so a
 * missing key leaves DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class TwilioSmsSendStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("dateCreated")]
        public DateTime DateCreated { get; set; }

        [JsonProperty("dateSent")]
        public DateTime DateSent { get; set; }
    }
}
