#region Using directives


using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ProFit.Application.FittingLogicCore;
using ProFit.DataTracking;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Http;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;

using Newtonsoft.Json;

#endregion

#nullable enable

namespace Zenrovio.Inspire.Framework.FittingLogicCore.Telriria;

/// <summary>
/// Tracks the adjustments that the fitter makes during a fitting session.
/// The global and program parameter values are captured before and after fitting for each side
/// and are either written to a local JSON file or uploaded to the tracking service.
/// </summary>
internal static class TelririaDataTracking
{
    private const string TELRIRIA_BEFORE_ADJUSTMENT = "Before";
    private const string TELRIRIA_AFTER_ADJUSTMENT = "After";
    private const string TELRIRIA_SERIAL_NUMBER = "SerialNumber";
    private const string TELRIRIA_PROGRAM_ADJUSTMENTS = "ProgramAdjustments";
    private const string TELRIRIA_GLOBAL_ADJUSTMENTS = "GlobalAdjustments";

    // access to the service itself
    private const string TELRIRIA_STAGING_ENDPOINT = "https://staging.tracking-upload.example/upload";
    private const string TELRIRIA_PRODUCTION_ENDPOINT = "https://tracking-upload.example/upload";
    private const string TELRIRIA_TOKEN = "<AUTHORIZATION_TOKEN>";

    private const string TELRIRIA_DATA_TRACKING = "TelririaFiles";

    private static readonly JsonSerializerSettings _jsonSerializerSettings = new()
    {
            Formatting = Formatting.Indented
    };

    /// <summary>
    /// Holds the before and after data across calls until a session completes. It is reset after
    /// processing or on any failure.
    /// </summary>
    private static TelririaFittingAdjustmentData? _telririaFittingAdjustmentData;

    /// <summary>
    /// Call with startFitting true before fitting and false after, once per side. Data is emitted
    /// only after every side that recorded a before state also has an after state.
    /// </summary>
    public static void TrackTelririaFittingSession(IFittingInstrument fittingInstrument, bool startFitting)
    {
        TelririaDataTrackingEnvironment telririaDataTrackingEnvironment = GetTelririaDataTrackingEnvironment(fittingInstrument);
        if (telririaDataTrackingEnvironment == TelririaDataTrackingEnvironment.Disabled)
        {
            return;
        }

        (IDictionary<string, object> vhaParameterValuesBefore, IDictionary<string, object> vhaPresetParameterValuesBefore) =
                GetVirtualHearingAidParametersForDataTracking(fittingInstrument.VirtualHearingAid);

        Side side = fittingInstrument.Side;
        try
        {
            // Nothing is recorded when the device reports no global parameters.
            if (vhaParameterValuesBefore.Any())
            {
                var data = new Dictionary<string, object>
                           {
                                   { TELRIRIA_GLOBAL_ADJUSTMENTS, vhaParameterValuesBefore },
                                   { TELRIRIA_PROGRAM_ADJUSTMENTS, vhaPresetParameterValuesBefore },
                           };
                if (startFitting)
                {
                    // only grab serial number during the before state
                    var serialNumber = fittingInstrument.SerialNumber;

                    // Add throws on a duplicate key, so a second start for the same side without
                    // completion fails. The catch block then discards all pending data.
                    _telririaFittingAdjustmentData ??= new TelririaFittingAdjustmentData();

                    if (side == Side.Right)
                    {
                        _telririaFittingAdjustmentData.Right.Add(TELRIRIA_SERIAL_NUMBER, serialNumber);
                        _telririaFittingAdjustmentData.Right.Add(TELRIRIA_BEFORE_ADJUSTMENT, data);
                    }

                    if (side == Side.Left)
                    {
                        _telririaFittingAdjustmentData.Left.Add(TELRIRIA_SERIAL_NUMBER, serialNumber);
                        _telririaFittingAdjustmentData.Left.Add(TELRIRIA_BEFORE_ADJUSTMENT, data);
                    }
                }
                else
                {
                    if (side == Side.Right)
                    {
                        // This throws if no start was recorded. The catch block swallows the error
                        // and clears the data.
                        _telririaFittingAdjustmentData!.Right.Add(TELRIRIA_AFTER_ADJUSTMENT, data);
                    }

                    if (side == Side.Left)
                    {
                        _telririaFittingAdjustmentData!.Left.Add(TELRIRIA_AFTER_ADJUSTMENT, data);
                    }

                    // We need to ensure that we only track when the data is populated for both left and right
                    // fitting sides as well as before and after states are present.
                    if (_telririaFittingAdjustmentData!.Right.ContainsKey(TELRIRIA_BEFORE_ADJUSTMENT) &&
                        !_telririaFittingAdjustmentData.Right.ContainsKey(TELRIRIA_AFTER_ADJUSTMENT))
                    {
                        return;
                    }

                    if (_telririaFittingAdjustmentData.Left.ContainsKey(TELRIRIA_BEFORE_ADJUSTMENT) &&
                        !_telririaFittingAdjustmentData.Left.ContainsKey(TELRIRIA_AFTER_ADJUSTMENT))
                    {
                        return;
                    }

                    // at this point, we will upload and have a complete fitting session
                    _telririaFittingAdjustmentData.Date = DateTime.UtcNow;
                    // The cast assumes the programmer information is ZenvaTec. Any other type
                    // throws and the session data is dropped.
                    _telririaFittingAdjustmentData.PeerID = ((ZenvaTecProgrammerInformation)fittingInstrument.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation).PeerId;

                    // Local mode prunes old files, then appends to today's file.
                    if (telririaDataTrackingEnvironment == TelririaDataTrackingEnvironment.Local)
                    {
                        // retain files for 4 days rolling
                        const int DAYS_FOR_ROLLING_WINDOW = 4;
                        // cleanup old log files that do not need retention
                        CleanUpTelririaLogFiles(TimeSpan.FromDays(DAYS_FOR_ROLLING_WINDOW));

                        // write JSON data to disk
                        LogFeatureAsJson(_telririaFittingAdjustmentData);
                    }
                    else if (telririaDataTrackingEnvironment == TelririaDataTrackingEnvironment.Staging ||
                             telririaDataTrackingEnvironment == TelririaDataTrackingEnvironment.Production)
                    {
                        // upload to server JSON data
                        PostJsonTelriria(telririaDataTrackingEnvironment, JsonConvert.SerializeObject(_telririaFittingAdjustmentData, _jsonSerializerSettings));
                    }

                    // nullify after the processing is done
                    _telririaFittingAdjustmentData = null;
                }
            }
        }
        catch
        {
            _telririaFittingAdjustmentData = null;
        }
    }

    /// <summary>
    /// Returns sorted global parameters and, for each enabled editable preset, a sorted map of its
    /// parameters. Preset keys look like "[2] Env".
    /// </summary>
    private static (IDictionary<string, object>, IDictionary<string, object>) GetVirtualHearingAidParametersForDataTracking(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha)
    {
        var vhaParameterValues = new SortedDictionary<string, object>();
        var vhaPresetParameterValues = new SortedDictionary<string, object>();

        foreach (KeyValuePair<ParameterIdentifier, object> item in vha.SerializationOrchestrator.Serialize())
        {
            vhaParameterValues.Add(item.Key.ToString(), item.Value);
        }

        // A disabled preset is skipped and does not appear in the output.
        foreach (int programNumber in PresetUtils.GetAllEditablePresets(false, vha))
        {
            if (PresetUtils.IsPresetEnabled(vha, programNumber))
            {
                var presetValues = new SortedDictionary<string, object>();
                var presetKey = string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", programNumber, PresetUtils.GetPresetEnvironment(vha, programNumber));

                foreach (KeyValuePair<ParameterIdentifier, object> presetEntry in vha.SerializationOrchestrator.SerializePreset(programNumber))
                {
                    presetValues.Add(presetEntry.Key.ToString(), presetEntry.Value);
                }

                // Add throws if two presets format to the same key.
                vhaPresetParameterValues.Add(presetKey, presetValues);
            }
        }

        return (vhaParameterValues, vhaPresetParameterValues);
    }

    /// <summary>
    /// Log specified feature to log
    /// </summary>
    private static void LogFeatureAsJson(object objectToSerialize)
    {
        var logFileName = GetCurrentTelririaLogFileName();
        if (!File.Exists(logFileName))
        {
            File.Create(logFileName).Close();
        }

        // account for previously saved data
        string rawTextInFile = File.ReadAllText(logFileName);
        // An empty file deserializes to null, which is replaced by a new list.
        var savedData = JsonConvert.DeserializeObject<List<object>>(rawTextInFile) ?? new List<object>();
        savedData.Add(objectToSerialize);

        // all new data will be up to date
        rawTextInFile = JsonConvert.SerializeObject(savedData, _jsonSerializerSettings);
        File.WriteAllText(logFileName, rawTextInFile);
    }

    /// <summary>
    /// Runs the upload on a background task. Failures are only logged at debug level and never
    /// reach the caller.
    /// </summary>
    private static void PostJsonTelriria(TelririaDataTrackingEnvironment environment, string jsonData)
    {
        var headers = new Dictionary<string, string>
                      {
                              { "authorizationToken", TELRIRIA_TOKEN },
                      };

        // fire and forget under a task since the service can be "hanging" based on the internet connection
        // this by design should not block execution
        Task.Run(async () =>
        {
            try
            {
                var endpoint = environment switch
                {
                        TelririaDataTrackingEnvironment.Staging => TELRIRIA_STAGING_ENDPOINT,
                        TelririaDataTrackingEnvironment.Production => TELRIRIA_PRODUCTION_ENDPOINT,
                        _ => throw new NotImplementedException($"The following environment is not mapped to an endpoint: {environment}"),
                };
                await HttpClientInstance.PutWithErrorsReturnedAsync(endpoint, jsonData, headers);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(nameof(TelririaDataTracking)).Debug(string.Format(CultureInfo.InvariantCulture, "TelririaDataTracking failed to upload JSON: {0}", ex.Message));
            }
        });
    }

    private static string GetCurrentTelririaLogFileName()
    {
        // This directory differs from the one CleanUpTelririaLogFiles prunes.
        _ = Directory.CreateDirectory(DataTrackingFileOperations.LocalApplicationDataDirectory + @"\TelririaFiles\");

        // The file name is the machine name followed by the UTC date, then "telriria.json".
        return Path.Combine(DataTrackingFileOperations.LocalApplicationDataDirectory + @"\TelririaFiles\",
                            string.Format(CultureInfo.InvariantCulture,
                                          "{0}{1}{2}.{3}",
                                          Environment.MachineName,
                                          DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                                          "telriria",
                                          "json"));
    }

    private static void CleanUpTelririaLogFiles(TimeSpan daysBack)
    {
        // Compares local creation times against a local-time cutoff.
        DateTime dateymd = DateTime.Now.Subtract(daysBack);

        var directory = Path.Combine(DataTrackingFileOperations.LocalApplicationDataDirectory, TELRIRIA_DATA_TRACKING);
        _ = Directory.CreateDirectory(directory);

        var fileNames = Directory.GetFiles(directory);

        foreach (var fileName in fileNames)
        {
            // we will only dig into files that are older than the number of days explicitly specified
            if (File.GetCreationTime(fileName) < dateymd)
            {
                File.Delete(fileName);
            }
        }
    }

    /// <summary>
    /// The Local setting is checked before DisallowDataTracking, so Local wins when both are set.
    /// Any programmer that is not a ZenvaTec on Prod goes to Staging.
    /// </summary>
    private static TelririaDataTrackingEnvironment GetTelririaDataTrackingEnvironment(this IFittingInstrument fi)
    {
        if (AppConfigSettings.GetAppSettingBool("UseLocalA1PDataTracking") == true)
        {
            return TelririaDataTrackingEnvironment.Local;
        }

        if (AppConfigSettings.GetAppSettingBool("DisallowDataTracking") == true)
        {
            return TelririaDataTrackingEnvironment.Disabled;
        }

        if (fi.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation is ZenvaTecProgrammerInformation ppi &&
            ppi.RuntimeConfiguration.Environment == ZenvaTecEnvironment.Prod)
        {
            return TelririaDataTrackingEnvironment.Production;
        }

        return TelririaDataTrackingEnvironment.Staging;
    }
}

/// <summary>
/// POCO to define data to transmit for Telriria tracking
/// </summary>
internal class TelririaFittingAdjustmentData
{
    /// <summary>
    /// Public fields, so Newtonsoft serializes them as they are named.
    /// </summary>
    public DateTime Date;
    public string? PeerID;
    public IDictionary<string, object> Right = new Dictionary<string, object>();
    public IDictionary<string, object> Left = new Dictionary<string, object>();
}
