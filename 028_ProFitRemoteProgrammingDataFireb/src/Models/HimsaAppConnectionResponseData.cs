/*
 * JSON reply about a HIMSA app connection: whether it exists, which permissions are missing, a
 * status string, and error and message fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data.Firebase.Models
{
    [Serializable]
    public class HimsaAppConnectionResponseData
    {
        [JsonProperty("connectionExists")]
        public bool ConnectionExists { get; set; }

        /// <summary>
        /// Stays null, not empty, when the reply has no missingPermissions field.
        /// </summary>
        [JsonProperty("missingPermissions")]
        public List<string> MissingPermissions { get; set; }

        [JsonProperty("himsaConnectionStatus")]
        public string HimsaConnectionStatus { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
