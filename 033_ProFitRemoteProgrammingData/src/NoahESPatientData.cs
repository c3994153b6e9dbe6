/*
 * A patient's name and two IDs, current and legacy, bound from the JSON keys patientId,
 * legacyPatientId, firstName and lastName.
 */
using System;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class NoahESPatientData
    {
        [JsonProperty("patientId")]
        public string NoahESPatientID { get; set; }

        [JsonProperty("legacyPatientId")]
        public string LegacyPatientId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

    }
}
