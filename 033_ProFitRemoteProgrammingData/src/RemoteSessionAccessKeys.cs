/*
 * Holds a remote session's connection token, session ID and API key, bound from JSON and exposed
 * through IRemoteSessionAccessKeys.
 */
using System;
using Newtonsoft.Json;
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class RemoteSessionAccessKeys : IRemoteSessionAccessKeys
    {
        [JsonProperty("connectionToken")]
        public string ConnectionToken { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }
    }
}
