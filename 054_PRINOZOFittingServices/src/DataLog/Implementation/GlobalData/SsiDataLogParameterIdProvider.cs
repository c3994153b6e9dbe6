/*
 * Supplies the non-Piccolo mapping from data log quantities to named device parameters. Each
 * property builds a new ParameterIdentifier from a fixed name on every access, so the provider
 * holds no state. The factory picks it when the platform is not Piccolo. StreamingDataLogService
 * uses its identifiers both to request parameters and as keys into the values read back. That only
 * works if identifiers built from the same name match as keys.
 */
namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    public class SsiDataLogParameterIdProvider : IDataLogParameterIdProvider
    {
        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AidOnTimeHours
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogAidTimeHours");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AidOnTimeSeconds
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogAidTimeSec");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AidLastResetTimeHours
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogAidTimeOfResetHours");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AidLastResetTimeSeconds
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogAidTimeOfResetSec");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier BatteryChargeCycleCount
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogBatteryCount");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AverageBatteryLife
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogAvgBatteryTime");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier MemoryPresetUsagePercentage
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogMemoryUsePercent");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier BatteryChangeTimeStamp
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogBattChgTimeStamp");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier DetectedFallsCount
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogFallDetectCntr");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier FallDetectionCancelCount
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogFallDetectCancelCntr");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier ManualEmergencyAlertCount
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogEmergAlertCntr");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier ManualEmergencyAlertCancelCount
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogEmergAlertCancelCntr");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier EmergencyManagementFailedCommunicationCount
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogFallEmergFailedConnectCntr");

        /// <summary>
        /// When used with isPiccolo false, as the factory pairs them, StreamingDataLogService reads
        /// this value as a count of seconds and converts it to whole hours. For example, 7200 gives
        /// 2 hours.
        /// </summary>
        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier StreamTimeHours
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogStreamTimeHours");

        /// <summary>
        /// Its value is placed in the seconds position of AidStreamTime, next to the hours read
        /// from StreamTimeHours.
        /// </summary>
        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier StreamTimeSeconds
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogStreamTimeSec");

        /// <summary>
        /// The name here differs from the property name. This identifier is requested and read only
        /// when the service's accessory volume flag is set. The stored value must be a
        /// List&lt;int&gt; for the cast in LoadData to succeed.
        /// </summary>
        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AccesoryVolumePerInputType
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("StrmASBVolumeControlStartIndex");

        /// <summary>
        /// Unlike most identifiers here, this one and AirConductionThresholds use names without the
        /// DataLog prefix.
        /// </summary>
        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier DataLogClearedTime
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("MDA_DataLogClearedTime");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier DataLogEnable
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("DataLogEnable");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AirConductionThresholds
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("MDA_AirConductionThresholds");

        /// <summary>
        /// The three kneepoint gain identifiers share one naming pattern, differing only in the
        /// trailing number.
        /// </summary>
        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier MecoGainAtFirstKneepoint
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("GTK1");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier MecoGainAtSecondKneepoint
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("GTK2");

        public PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier MecoGainAtThirdKneepoint
            => new PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier("GTK3");
    }
}
