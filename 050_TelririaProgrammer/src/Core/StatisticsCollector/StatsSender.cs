/*
 * Posts statistics JSON over HTTP to two endpoints through one shared HttpClient. SendStatistics
 * posts the given string unchanged. SendDatadogStatistics wraps the string in a log entry tagged
 * from session info and posts that instead.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core.StatisticsCollector
{
    /// <summary>
    /// JsonInclude is needed because System.Text.Json skips fields by default; JsonPropertyName
    /// sets each field's name in the JSON.
    /// </summary>
    internal class DatadogLogEntry
    {
        [JsonInclude]
        [JsonPropertyName("ddsource")]
        public readonly string Source = "csharp";
        [JsonInclude]
        [JsonPropertyName("ddtags")]
        public string Tags;
        [JsonInclude]
        [JsonPropertyName("hostname")]
        public string Host;
        [JsonInclude]
        [JsonPropertyName("service")]
        public readonly string Service = "a1p-csharp-lib";
        [JsonInclude]
        [JsonPropertyName("message")]
        public string Message;

    }

    internal sealed class StatsSender
    {
        private string _statEndpoint = "https://stats-api.example/prod/stats";
        private string _ddIntakeEndpoint = "https://http-intake.logs.datadoghq.eu/api/v2/logs";

        /// <summary>
        /// The headers added in the constructor go out with every request from both send methods.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        public StatsSender()
        {
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("DD-API-KEY", "<DATADOG_API_KEY>");
        }

        public async Task SendStatistics(string serializedObject)
        {
            var content = new StringContent(serializedObject, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(_statEndpoint, content).ConfigureAwait(false);
            // A non-success status code raises HttpRequestException to the caller.
            response.EnsureSuccessStatusCode();
        }

        public async Task SendDatadogStatistics(SessionInfo info, string serializedStatisticsObject)
        {
            // The tags are comma-separated key:value pairs. The statistics JSON goes into Message
            // as a string, so it is escaped inside the outer entry.
            DatadogLogEntry logEntry = new DatadogLogEntry {
                Host = info.PeerID,
                Tags = $"oce.env:{info.TransportLayerType},a1p.version:{info.SDKVersion},a1p.edition:{info.Edition},a1p.lib_version:{info.ProgrammerVersion}",
                Message = serializedStatisticsObject
            };

            string serializedLogEntry = JsonSerializer.Serialize(logEntry);
            var content = new StringContent(serializedLogEntry, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(_ddIntakeEndpoint, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
    }
}
