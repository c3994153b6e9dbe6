/*
 * Declares read-only getters for the firmware parameter identifiers behind device-wide data-log
 * values. These cover on time and last reset time, battery and emergency counters, streaming time,
 * accessory volume, log enable and clear state, air conduction thresholds and gain at kneepoints.
 */
namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    /// <summary>
    /// Every member is a getter returning a fully qualified ParameterIdentifier, and none is
    /// nullable, unlike several members of the preset-level provider.
    /// </summary>
    public interface IDataLogParameterIdProvider
    {
        /// <summary>
        /// Time values are split across paired identifiers, one named for hours and one for
        /// seconds, and the same split is used for last reset time and stream time.
        /// </summary>
        Common.ComponentFramework.Data.ParameterIdentifier AidOnTimeHours { get; }
        Common.ComponentFramework.Data.ParameterIdentifier AidOnTimeSeconds { get; }
        Common.ComponentFramework.Data.ParameterIdentifier AidLastResetTimeHours { get; }
        Common.ComponentFramework.Data.ParameterIdentifier AidLastResetTimeSeconds { get; }
        Common.ComponentFramework.Data.ParameterIdentifier BatteryChargeCycleCount { get; }
        Common.ComponentFramework.Data.ParameterIdentifier AverageBatteryLife { get; }
        Common.ComponentFramework.Data.ParameterIdentifier MemoryPresetUsagePercentage { get; }
        Common.ComponentFramework.Data.ParameterIdentifier BatteryChangeTimeStamp { get; }
        Common.ComponentFramework.Data.ParameterIdentifier DetectedFallsCount { get; }
        Common.ComponentFramework.Data.ParameterIdentifier FallDetectionCancelCount { get; }
        Common.ComponentFramework.Data.ParameterIdentifier ManualEmergencyAlertCount { get; }
        Common.ComponentFramework.Data.ParameterIdentifier ManualEmergencyAlertCancelCount { get; }
        Common.ComponentFramework.Data.ParameterIdentifier EmergencyManagementFailedCommunicationCount { get; }
        Common.ComponentFramework.Data.ParameterIdentifier StreamTimeHours { get; }
        Common.ComponentFramework.Data.ParameterIdentifier StreamTimeSeconds { get; }
        Common.ComponentFramework.Data.ParameterIdentifier AccesoryVolumePerInputType { get; }
        Common.ComponentFramework.Data.ParameterIdentifier DataLogEnable { get; }
        Common.ComponentFramework.Data.ParameterIdentifier DataLogClearedTime { get; }
        Common.ComponentFramework.Data.ParameterIdentifier AirConductionThresholds { get; }
        /// <summary>
        /// The kneepoint gains are three separate identifiers, one per kneepoint, not one
        /// identifier holding an array.
        /// </summary>
        Common.ComponentFramework.Data.ParameterIdentifier MecoGainAtFirstKneepoint { get; }
        Common.ComponentFramework.Data.ParameterIdentifier MecoGainAtSecondKneepoint { get; }
        Common.ComponentFramework.Data.ParameterIdentifier MecoGainAtThirdKneepoint { get; }

    }
}
