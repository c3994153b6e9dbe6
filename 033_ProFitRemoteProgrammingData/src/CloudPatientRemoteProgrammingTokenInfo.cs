/*
 * Carries a remote-programming code, its expiry and the patient's trial details as read from JSON.
 * It also works out the expiry as a UTC DateTime from the stored millisecond count.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class CloudPatientRemoteProgrammingTokenInfo
    {
        /// <summary>
        /// A public field without a JsonProperty attribute that starts as false; Json.NET still
        /// maps public fields under their own name.
        /// </summary>
        public bool IsUsingChinaEndpoints = false;

        [JsonProperty("code")]
        public string RemoteProgrammingToken { get; set; }

        /// <summary>
        /// Audiologist ID
        /// </summary>
        [JsonProperty("audId")]
        public string AudiologistId { get; set; }

        [JsonProperty("codeExpirationTime")]
        public long RemoteProgrammingTokenExpirationMilliseconds { get; set; }

        [JsonProperty("isTrialPatient")]
        public bool IsTrialPatient { get; set; }

        [JsonProperty("trialStartDate")]
        public DateTime? TrialPeriodStartDate { get; set; }

        [JsonProperty("trialLengthInDays")]
        public string TrialPeriodLength { get; set; }

        /// <summary>
        /// Adds the stored milliseconds to the Unix epoch in UTC, recomputed on every read; for
        /// example, 86,400,000 gives exactly one day after the epoch. AddMilliseconds throws if the
        /// result falls outside DateTime's range.
        /// </summary>
        public DateTime RemoteProgrammingTokenExpirationDateTime => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(RemoteProgrammingTokenExpirationMilliseconds);
       
    }
}
