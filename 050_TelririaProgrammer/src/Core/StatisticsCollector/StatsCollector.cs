using Telriria.Programmer.Core.Log;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telriria.Programmer.Core.StatisticsCollector;

internal struct SessionInfo
{
    public string PeerID { get; set; }
    public string RalvitecRTCID { get; set; }
    public string DoctorRTCID { get; set; }
    public string PatientRTCID { get; set; }
    public string SDKVersion { get; set; }
    public string ProgrammerVersion { get; set; }
    public string Edition { get; set; }
    public string CoreIdentity { get; set; }
    public bool AreVersionsCompatible { get; set; }
    public string RemoteAppPlatform { get; set; }
    public string TransportLayerType { get; set; }

}
/// <summary>
/// Snapshot serialized for each push; ReadableStats is kept off the JSON by JsonIgnore.
/// </summary>
internal struct StatsSession
{

    /// <summary>
    /// Contains general session identifiers
    /// </summary>
    [JsonInclude]
    public SessionInfo Info;
    /// <summary>
    /// Timestamp for when this Statistics collection object was created
    /// </summary>
    public DateTime StartTime { get; set; }
    /// <summary>
    /// Timestamp for when the statistics collection got stopped
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Serialized stats from all the sources
    /// </summary>
    [JsonIgnore]
    public string ReadableStats;

    /// <summary>
    /// Map of raw JSON returned by the various providers
    /// </summary>
    public Dictionary<string, JsonElement> Sources { get; set; }
}

/// <summary>
/// A sort of bag of useful Statistics eligile for an application stack.
/// </summary>
internal sealed class StatsCollector
{
    private StatsSession _currentSession = new();
    private System.Threading.Timer? _statsPumpTimer;

    private List<IStatisticsSource> _statisticsSources;
    private StatsSender _statisticsSender = new();


    public StatsCollector()
    {
        _statisticsSources = new List<IStatisticsSource>();
    }

    /// <summary>
    /// Creates a new Statistics source
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T CreateSource<T>() where T : class, IStatisticsSource, new()
    {
        T toRet = new T();
        _statisticsSources.Add(toRet);
        return toRet;
    }
    /// <summary>
    /// Retrieves if found any instance of an IStatistics source given its Type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T? GetSource<T>() where T : class, IStatisticsSource => _statisticsSources.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Ask every source to re-sink all the latest values
    /// </summary>
    /// <returns></returns>
    private async Task RefreshStatisticsSources()
    {
        foreach (IStatisticsSource stats in _statisticsSources)
        {
            LogManager.InternalLogger.TraceFormat("About to refresh statistics of source: {0}", stats.GetType().Name);
            await stats.PullStatistics().ConfigureAwait(false);
            LogManager.InternalLogger.TraceFormat("Correctly refreshed statistics of source: {0}", stats.GetType().Name);
        }
    }

    /// <summary>
    /// Retrieve the whole statistics collection
    /// </summary>
    /// <returns>
    /// Returns a tuple containing the human readable session statistics and a map of key/value JSON encoded statistics
    /// </returns>
    public (string, Dictionary<string, JsonElement>) RetrieveStatistics()
    {
        string finalstats = (
            $"---------------------------------------------\n" +
            $"Telriria Programmer - Statistics session dump\n" +
            $"Copyright (c) 2020-2024 Telriria Spa\n" +
            $"Proudly developed by Ralvitec Srl\n" +
            $"---------------------------------------------\n" +
            $"\tSession started at {_currentSession.StartTime}\n" +
            $"\tRegistered stats providers: {_statisticsSources.Count}\n" +
            $"\tPeer ID: {_currentSession.Info.PeerID}\n" +
            $"\tRTC IDs: A1P {_currentSession.Info.RalvitecRTCID} - Web App {_currentSession.Info.DoctorRTCID} - Mobile App {_currentSession.Info.PatientRTCID}\n" +
            $"\tLocal core version: {_currentSession.Info.ProgrammerVersion}\tRemote: {_currentSession.Info.SDKVersion}\n" +
            $"\tProgrammer edition: {_currentSession.Info.Edition}\n" +
            $"\tCore identity: {_currentSession.Info.CoreIdentity}\n" +
            $"Start dumping all registered statistics providers.\n\n"
            )
            +
            String.Join("\n", _statisticsSources.Select(source => source.GetUserReadableStats()));

        // Keyed by type name, so two sources of the same type make ToDictionary throw an
        // ArgumentException.
        var statisticsDictionary = _statisticsSources.Select(s => (s.GetType().Name, s.GetRawSerializedStats())).ToDictionary((pair) => pair.Item1, (pair) => pair.Item2);

        return (finalstats, statisticsDictionary);

    }
    #region Stream processing and Sending
    internal string SerializeSessionStatistics()
    {
        (string finalstats, var statisticsDictionary) = RetrieveStatistics();

        // Sources and ReadableStats are overwritten on every push, so each payload shows only the
        // latest snapshot.
        _currentSession.Sources = statisticsDictionary;
        _currentSession.ReadableStats = finalstats;
        return JsonSerializer.Serialize(_currentSession);
    }
    #endregion

    public void PrepareSessionInfo(SessionInfo preliminarInfo)
    {
        _currentSession.Info = preliminarInfo;
    }

    public void StartSession(SessionInfo info)
    {
        LogManager.InternalLogger.Debug("Starting Statistics collector session");
        // A null RalvitecRTCID means PrepareSessionInfo was never called, so the whole Info is
        // taken from the argument. Otherwise the prepared RTC IDs are kept and only the version
        // and peer fields are replaced.
        if (_currentSession.Info.RalvitecRTCID == null)
            _currentSession = new StatsSession()
            {
                Info = info
            };
        else
        {
            _currentSession.Info.ProgrammerVersion = info.ProgrammerVersion;
            _currentSession.Info.AreVersionsCompatible = info.AreVersionsCompatible;
            _currentSession.Info.PeerID = info.PeerID;
            _currentSession.Info.SDKVersion = info.SDKVersion;
        }
        // EndTime goes back to MinValue because EndSession uses that value to tell that the
        // session is still running.
        _currentSession.StartTime = DateTime.Now;
        _currentSession.EndTime = DateTime.MinValue;
        // Always overwrites whatever edition came in with the info.
        _currentSession.Info.Edition = "Zenrovio";
        //we can reset others and keep Identificators

        //Reset everything we got
        foreach (var s in _statisticsSources)
            s.Reset();

        if (_currentSession.Sources != null)
            _currentSession.Sources.Clear();
        _currentSession.ReadableStats = string.Empty;

        // From now on, at a safe interval, we update and send data
        _statsPumpTimer = new(
            async (_) => { await PushStatistics().ConfigureAwait(false); },
            null,
            TimeSpan.FromSeconds(2), // we wait two seconds before starting dumping statistics
            Constants.StatisticsSendDelay
            );
    }

    public async Task EndSession(bool refreshBeforeSending = true)
    {
        // A non-MinValue EndTime means the session already ended, so a second call logs a warning
        // and sends nothing.
        if (_currentSession.EndTime != DateTime.MinValue)
        {
            LogManager.InternalLogger.Warn("Statistics collector session already ended.");
            return;
        }
        LogManager.InternalLogger.DebugFormat("Ending Statistics collector session. Refresh before send: {0}", refreshBeforeSending);
        _currentSession.EndTime = DateTime.Now;
        // Stops further timer pushes before the final one. A callback that is already running can
        // still overlap with it.
        _statsPumpTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        await PushStatistics(refreshBeforeSending).ConfigureAwait(false);
    }

    /// <summary>
    /// All exceptions are logged and swallowed here, because the timer callback is async void and
    /// an escaping exception would crash the process.
    /// </summary>
    private async Task PushStatistics(bool shouldRetrieveLatestStatistics = true)
    {
        try
        {
            if (shouldRetrieveLatestStatistics) await RefreshStatisticsSources().ConfigureAwait(false);
            string serializedStatsCollection = SerializeSessionStatistics();
            await _statisticsSender.SendDatadogStatistics(_currentSession.Info, serializedStatsCollection).ConfigureAwait(false);
            LogManager.InternalLogger.Trace("Correctly pushed statistics to remote server.");
        }
        catch (Exception ex)
        {
            LogManager.InternalLogger.Error("Unable to send statistics: ", ex);
        }
    }
}
