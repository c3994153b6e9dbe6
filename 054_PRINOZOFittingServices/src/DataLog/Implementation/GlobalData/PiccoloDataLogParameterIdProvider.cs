/*
 * Supplies the device parameter identifiers that the data log services read and clear, as group
 * and name pairs, most of them in the data log global group. Each property builds a new identifier
 * on every access. A few come from the manufacturer data area instead, and the kneepoint gain
 * entries are converted from a null string.
 */
#region Usings

using PRINOZO.Common.ComponentFramework.Data;

using Mda = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda;

#endregion

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    public class PiccoloDataLogParameterIdProvider : IDataLogParameterIdProvider
    {
        /// <summary>
        /// Hours and seconds are separate identifiers here, so on-time and reset time are each read
        /// as a pair.
        /// </summary>
        public ParameterIdentifier AidOnTimeHours                              => new ParameterIdentifier("DataLogGlobal", "AidOnTimeHours");

        public ParameterIdentifier AidOnTimeSeconds                            => new ParameterIdentifier("DataLogGlobal", "AidOnTimeSeconds");

        public ParameterIdentifier AidLastResetTimeHours                       => new ParameterIdentifier("DataLogGlobal", "LastDataLogResetTimeHours");

        public ParameterIdentifier AidLastResetTimeSeconds                     => new ParameterIdentifier("DataLogGlobal", "LastDataLogResetTimeSeconds");

        public ParameterIdentifier BatteryChargeCycleCount                     => new ParameterIdentifier("DataLogGlobal", "BatteryChargeCycleCount");

        public ParameterIdentifier AverageBatteryLife                          => new ParameterIdentifier("DataLogGlobal", "AverageBatteryLife");

        /// <summary>
        /// Property names can differ from the device names they map to, as here, so match device
        /// logs against the right-hand string.
        /// </summary>
        public ParameterIdentifier MemoryPresetUsagePercentage                 => new ParameterIdentifier("DataLogGlobal", "MemoryInUseTime");

        /// <summary>
        /// Maps the battery change timestamp to the last battery charge time in hours.
        /// </summary>
        public ParameterIdentifier BatteryChangeTimeStamp                      => new ParameterIdentifier("DataLogGlobal", "LastBatteryChargeTimeHours");

        /// <summary>
        /// The fall, alert and cancel counters from here on are the ones the emergency management
        /// service loads and resets.
        /// </summary>
        public ParameterIdentifier DetectedFallsCount                          => new ParameterIdentifier("DataLogGlobal", "FallDetectCount");

        public ParameterIdentifier FallDetectionCancelCount                    => new ParameterIdentifier("DataLogGlobal", "FallDetectCancelCount");

        public ParameterIdentifier ManualEmergencyAlertCount                   => new ParameterIdentifier("DataLogGlobal", "ManualAlertCount");

        public ParameterIdentifier ManualEmergencyAlertCancelCount             => new ParameterIdentifier("DataLogGlobal", "ManualAlertCancelCount");

        /// <summary>
        /// Both emergency management clear operations reset this counter.
        /// </summary>
        public ParameterIdentifier EmergencyManagementFailedCommunicationCount => new ParameterIdentifier("DataLogGlobal", "EmergencyManagementMobileConnectFailureCount");

        public ParameterIdentifier StreamTimeHours                             => new ParameterIdentifier("DataLogGlobal", "StreamingTimeHours");

        public ParameterIdentifier StreamTimeSeconds                           => new ParameterIdentifier("DataLogGlobal", "StreamingTimeSeconds");

        /// <summary>
        /// Comes from the user interface group rather than the data log group.
        /// </summary>
        public ParameterIdentifier AccesoryVolumePerInputType                  => new ParameterIdentifier("UserInterface", "AccessoryStreamingVolumeIndex");

        /// <summary>
        /// Read from the system group rather than the data log group.
        /// </summary>
        public ParameterIdentifier DataLogEnable => new ParameterIdentifier("System", "DataLogEnable");

        /// <summary>
        /// Updated to the time the parameter was last cleared on the firmware
        /// </summary>
        public ParameterIdentifier DataLogClearedTime => Mda.DataLogClearedTime;

        /// <summary>
        /// Grouping of PTAC values
        /// </summary>
        public ParameterIdentifier AirConductionThresholds => Mda.AirConductionThresholds;

        /// <summary>
        /// MECO at first kneepoint
        /// </summary>
        public ParameterIdentifier MecoGainAtFirstKneepoint => (string)null!;

        /// <summary>
        /// MECO at second kneepoint
        /// </summary>
        public ParameterIdentifier MecoGainAtSecondKneepoint => (string)null!;

        /// <summary>
        /// MECO at third kneepoint
        /// </summary>
        public ParameterIdentifier MecoGainAtThirdKneepoint => (string)null!;
    }
}
