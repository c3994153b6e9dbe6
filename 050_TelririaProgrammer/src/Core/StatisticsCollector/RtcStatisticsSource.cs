/*
 * Pulls RTC session statistics through an event-based handshake. PullStatistics stores a fresh
 * completion source, raises OnPollStatistics, and waits up to 2 seconds. During that wait a
 * listener must answer by calling AddStatistics with a JSON string. AddStatistics parses the
 * string and completes the pending wait. The parsed object feeds the readable dump, while the raw
 * JSON string is kept for the serialized getters. Reset clears all three fields, so a later
 * AddStatistics with no pull in progress only stores the JSON.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Utilities;

namespace Telriria.Programmer.Core.StatisticsCollector
{
    internal sealed class RtcStatisticsSource : IStatisticsSource
    {
        /// <summary>
        /// Set only after a pull completes with parsed data, so a failed or timed-out pull keeps
        /// the previous value.
        /// </summary>
        private SessionStatistics _latestSessionStatistics = null;
        private TaskCompletionSource<SessionStatistics> _statsTask;
        /// <summary>
        /// Updated only when the string parses, so bad input leaves the last good JSON in place; it
        /// is parsed again on every GetRawSerializedStats call.
        /// </summary>
        private string _currentSerializedStats = null;

        public event EventHandler OnPollStatistics;

        public RtcStatisticsSource()
        {
        }

        public void Reset()
        {
            _latestSessionStatistics = null;
            _statsTask = null;
            _currentSerializedStats = null;
        }

        /// <summary>
        /// Property names are matched camelCase and case-insensitively, and DateTime values are
        /// read as integer microseconds since the Unix epoch.
        /// </summary>
        private T DeserializeStats<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions()
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true,
                Converters = { new MicrosecondEpochConverter() }
            });
        }

        /// <summary>
        /// Completes the waiting PullStatistics, if any; _statsTask is null before the first pull and
        /// after Reset, and then nothing is completed.
        /// </summary>
        public void AddStatistics(string serializedStatistics)
        {
            // The field is copied before parsing so that this call completes the task that was
            // pending when it started.
            var statsTask = _statsTask;
            try
            {
                var deserializedStats = DeserializeStats<SessionStatistics>(serializedStatistics);
                _currentSerializedStats = serializedStatistics;
                statsTask?.TrySetResult(deserializedStats);
            }
            catch (Exception e)
            {
                LogManager.InternalLogger.Warn("Failed to parse RTC Manager statistics:", e);
                statsTask?.TrySetException(e);
            }
        }

        public async Task PullStatistics()
        {
            try
            {
                // Continuations run asynchronously, so the code after the await does not run
                // inline on the thread that calls AddStatistics.
                var statsTask = new TaskCompletionSource<SessionStatistics>(TaskCreationOptions.RunContinuationsAsynchronously);
                _statsTask = statsTask;
                using (var ct = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                {
                    // Fires after 2 seconds; if AddStatistics has already completed the task,
                    // TrySetException does nothing.
                    ct.Token.Register(() => statsTask.TrySetException(new TimeoutException("Maximum time elapsed to collect for statistics.")));

                    LogManager.InternalLogger.Debug("About to pull statistics from RTC Statistics collector.");
                    // With no subscriber, nothing calls AddStatistics, so the pull ends by timeout
                    // and is only logged.
                    OnPollStatistics?.Invoke(this, null);
                    var latestStats = await statsTask.Task.ConfigureAwait(false);
                    LogManager.InternalLogger.Debug("Correctly retrieved and saved RTC Statistics.");

                    _latestSessionStatistics = latestStats;
                }
            }
            catch (Exception e)
            {
                // Parse errors and timeouts are swallowed here, so awaiting PullStatistics never
                // throws.
                LogManager.InternalLogger.Warn($"Failed to retrieve RTC Manager statistics:", e);
            }
        }

        public string GetUserReadableStats()
        {
            if (_latestSessionStatistics == null)
            {
                return "No RTC statistics yet.";
            }

            return string.Join("\n",
                _latestSessionStatistics.DumpActiveIcePair(),
                _latestSessionStatistics.DumpDatachannelStatistics()
            );
        }

        /// <summary>
        /// Gives "{}" before any statistics have been stored.
        /// </summary>
        public string GetSerializedStats() => GetRawSerializedStats().ToString();

        public JsonElement GetRawSerializedStats()
        {
            if (_currentSerializedStats == null)
                return DeserializeStats<JsonElement>("{}");

            return DeserializeStats<JsonElement>(_currentSerializedStats);
        }
    }
}
