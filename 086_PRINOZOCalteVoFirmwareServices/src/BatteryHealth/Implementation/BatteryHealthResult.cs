/*
 * Holds the outcome of one battery health evaluation and merges a result from the pre-DFU
 * (inactive firmware) log into one from the active log. Results come from two constructors, and
 * apart from FirmwarePlatform and the init-only version properties they are not changed
 * afterwards. MergeWithPreDfuLogResults changes neither input; it builds a new result whose
 * pre-DFU fields and figures depend on the pre-DFU diagnosis.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation
{
    /// <summary>
    /// BatteryHealthService produces only EnoughData, NotEnoughData and NotSupported; Healthy and
    /// NotHealthy are marked obsolete.
    /// </summary>
    public enum BatteryHealthDiagnosis
    {
        Unknown,
        [Obsolete("Use EnoughData instead.  PRINOZO will no longer determine if it is Healthy or NotHealthy.")]
        Healthy,
        [Obsolete("Use EnoughData instead.  PRINOZO will no longer determine if it is Healthy or NotHealthy.")]
        NotHealthy,
        EnoughData,
        NotSupported,
        NotEnoughData
    }

    public class BatteryHealthResult
    {
        /// <summary>
        /// Short form, used for NotSupported results: only platform and diagnosis are set, so
        /// BatteryLog and PreDfuBatteryLog stay null and every number stays zero.
        /// </summary>
        public BatteryHealthResult(FirmwarePlatform firmwarePlatform, BatteryHealthDiagnosis batteryHealthDiagnosis)
        {
            FirmwarePlatform = firmwarePlatform;
            BatteryHealthDiagnosis = batteryHealthDiagnosis;
        }

        /// <summary>
        /// Optional arguments default to no logs, no pre-DFU use, zero counts and percentage, and
        /// an Unknown platform; both versions may remain null.
        /// </summary>
        public BatteryHealthResult(
            BatteryHealthDiagnosis batteryHealthDiagnosis,
            string stateOfChargeTableUsed,
            double batteryCapacity,
            int lifetimeHoursForAid,
            Version batteryLogVersion = null,
            byte[] batteryLog = null,
            Version preDfuBatteryLogVersion = null,
            byte[] preDfuBatteryLog = null,
            bool usedPreDfuLogs = false,
            int daysFoundInLog = 0,
            int totalPeriodicLogCount = 0,
            double batteryHealthPercentage = 0,
            FirmwarePlatform firmwarePlatform = FirmwarePlatform.Unknown)
        {
            BatteryHealthDiagnosis = batteryHealthDiagnosis;
            StateOfChargeTableUsed = stateOfChargeTableUsed;
            BatteryCapacity = batteryCapacity;
            // A null log becomes an empty array, so BatteryLog and PreDfuBatteryLog are never null
            // after this constructor; a non-null array is stored by reference, not copied.
            BatteryLog = batteryLog ?? Array.Empty<byte>();
            PreDfuBatteryLog = preDfuBatteryLog ?? Array.Empty<byte>();
            UsedPreDfuLogs = usedPreDfuLogs;
            DaysFoundInLog = daysFoundInLog;
            LifetimeHoursForAid = lifetimeHoursForAid;
            TotalPeriodicLogCount = totalPeriodicLogCount;
            BatteryHealthPercentage = batteryHealthPercentage;
            BatteryLogVersion = batteryLogVersion;
            PreDfuBatteryLogVersion = preDfuBatteryLogVersion;
            FirmwarePlatform = firmwarePlatform;
        }

        [Obsolete("Use BatteryLogVersion and PreDfuBatteryLogVersion instead.  The Battery log version will be more accurate than the platform enums.")]
        public FirmwarePlatform FirmwarePlatform { get; set; }

        public Version BatteryLogVersion { get; init; }

        /// <summary>
        /// Null when no pre-DFU result was merged in, or when the merged one had no version.
        /// </summary>
        public Version PreDfuBatteryLogVersion { get; init; }

        public BatteryHealthDiagnosis BatteryHealthDiagnosis { get; }

        public string StateOfChargeTableUsed { get; }

        public double BatteryCapacity { get; }

        [Obsolete("Use BatteryLog instead.  The log is no longer sorted.")]
        public byte[] SortedBatteryLog { get; }

        public byte[] BatteryLog { get; }

        public byte[] PreDfuBatteryLog { get; }

        public bool UsedPreDfuLogs { get; }

        public int DaysFoundInLog { get; }

        public int LifetimeHoursForAid { get; }

        public int TotalPeriodicLogCount { get; }

        /// <summary>
        /// Rounded to two decimals by the evaluator; 0 for NotEnoughData and NotSupported results.
        /// </summary>
        public double BatteryHealthPercentage { get; }

        /// <summary>
        /// Feeds the service's "Battery Health Results" log line and shows only three fields, e.g.
        /// "Diagnosis=EnoughData, DaysFoundInLog=12, Percentage=87.5".
        /// </summary>
        public override string ToString()
        {
            return "Diagnosis=" +
                   BatteryHealthDiagnosis + ", " +
                   "DaysFoundInLog=" + DaysFoundInLog + ", " +
                   "Percentage=" + BatteryHealthPercentage;
        }
    }

    public static class BatteryHealthResultExtensions
    {
        /// <summary>
        /// Has three cases. In every case the diagnosis, state-of-charge table, capacity, lifetime
        /// hours, active log, its version and the platform come from originalResults, even when the
        /// pre-DFU figures are used.
        /// </summary>
        public static BatteryHealthResult MergeWithPreDfuLogResults(this BatteryHealthResult originalResults, BatteryHealthResult preDfuResults)
        {
            // A null or NotSupported pre-DFU result gives a copy of the original with a null
            // pre-DFU version, an empty pre-DFU log and UsedPreDfuLogs false.
            if (preDfuResults == null || preDfuResults.BatteryHealthDiagnosis == BatteryHealthDiagnosis.NotSupported)
            {
                // There are no Pre DFU results.  Just return original
                return new BatteryHealthResult(
                    originalResults.BatteryHealthDiagnosis,
                    originalResults.StateOfChargeTableUsed,
                    originalResults.BatteryCapacity,
                    originalResults.LifetimeHoursForAid,
                    originalResults.BatteryLogVersion,
                    originalResults.BatteryLog,
                    null,
                    Array.Empty<byte>(),
                    false,
                    originalResults.DaysFoundInLog,
                    originalResults.TotalPeriodicLogCount,
                    originalResults.BatteryHealthPercentage,
                    originalResults.FirmwarePlatform);
            }

            if (preDfuResults.BatteryHealthDiagnosis == BatteryHealthDiagnosis.NotEnoughData)
            {
                // There actually are Pre DFU logs, but this one still got NotEnoughData.  Let's still return those with the Recovery Logs filled in
                return new BatteryHealthResult(
                    originalResults.BatteryHealthDiagnosis,
                    originalResults.StateOfChargeTableUsed,
                    originalResults.BatteryCapacity,
                    originalResults.LifetimeHoursForAid,
                    originalResults.BatteryLogVersion,
                    originalResults.BatteryLog,
                    preDfuResults.BatteryLogVersion,
                    preDfuResults.BatteryLog,
                    false,
                    originalResults.DaysFoundInLog,
                    originalResults.TotalPeriodicLogCount,
                    originalResults.BatteryHealthPercentage,
                    originalResults.FirmwarePlatform);
            }

            // Any other pre-DFU diagnosis, such as EnoughData, takes the days, periodic log count
            // and percentage from the pre-DFU result and sets UsedPreDfuLogs. The diagnosis stays
            // the original one, for example NotEnoughData from the active log.
            return new BatteryHealthResult(
                originalResults.BatteryHealthDiagnosis,
                originalResults.StateOfChargeTableUsed,
                originalResults.BatteryCapacity,
                originalResults.LifetimeHoursForAid,
                originalResults.BatteryLogVersion,
                originalResults.BatteryLog,
                preDfuResults.BatteryLogVersion,
                preDfuResults.BatteryLog,
                true,
                preDfuResults.DaysFoundInLog,
                preDfuResults.TotalPeriodicLogCount,
                preDfuResults.BatteryHealthPercentage,
                originalResults.FirmwarePlatform);
        }
    }
}
