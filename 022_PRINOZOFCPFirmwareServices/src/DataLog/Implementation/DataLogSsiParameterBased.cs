using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.DataLog.Implementation
{
    /// <summary>
    /// This feature will attempt to read the data log using a parameter write to clear the log
    /// </summary>
    public class DataLogSsiParameterBased : IDataLog
    {
        /// <summary>
        /// These log and time parameters are kept as static fields because both ClearAsync and the
        /// reset-time calculation refer to them.
        /// </summary>
        private static readonly ParameterIdentifier dataLogAidTime = new ParameterIdentifier("DataLogAidTime");
        private static readonly ParameterIdentifier dataLogAidTimeHours = new ParameterIdentifier("DataLogAidTimeHours");
        private static readonly ParameterIdentifier dataLogAidTimeSec = new ParameterIdentifier("DataLogAidTimeSec");
        private static readonly ParameterIdentifier dataLogAidTimeOfReset = new ParameterIdentifier("DataLogAidTimeOfReset");
        private static readonly ParameterIdentifier dataLogBattChgTimeStamp = new ParameterIdentifier("DataLogBattChgTimeStamp");
        private static readonly ParameterIdentifier dataLogAidTimeOfResetHours = new ParameterIdentifier("DataLogAidTimeOfResetHours");
        private static readonly ParameterIdentifier dataLogAidTimeOfResetSec = new ParameterIdentifier("DataLogAidTimeOfResetSec");
        private static readonly ParameterIdentifier dataLogEnable = new ParameterIdentifier("DataLogEnable");
        private static readonly ParameterIdentifier doubleBufferControlWord = new ParameterIdentifier("DoubleBufferControlWord");
        
        /// <summary>
        /// Injected by the component framework; there is no constructor, so nothing can run before
        /// injection.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;
        public async Task ClearAsync()
        {
            // The Where makes this lazy and drops any names the current firmware does not expose,
            // so writing defaults never asks for an unknown parameter.
            IEnumerable<ParameterIdentifier> parameterIdentifiers = new[]
            {
                // Data Log is cleared by changing the RechargeBattUsedFlag. This only needs to be done for RIC products
                // but there are no harmful consequences to do it for all sensogram parameters.
                // This behavior is documented in section 5.4 "Clear Datalog" of the "Gen2 Sensogram Programming Guide"
                new ParameterIdentifier("SelfDiagNumRunsInspire"),
                new ParameterIdentifier("SelfDiagNumRunsUser"),
                new ParameterIdentifier("SelfDiagNumPassInspire"),
                new ParameterIdentifier("SelfDiagNumPassUser"),
                new ParameterIdentifier("RechargeBattUsedFlag"),
                new ParameterIdentifier("MDA_DataLogClearedTime")
            }.Where(x => _parameterAccess.AvailableSimpleParameterNames.Contains(x));

            // Find all parameters that have "DataLog" as a prefix
            IEnumerable<ParameterIdentifier> autoClearedParameters =
                from x in _parameterAccess.AvailableSimpleParameterNames
                where
                    x.Name.StartsWith("DataLog", StringComparison.Ordinal)
                select
                    x;

            //Add DoubleBufferControlWord to default values so that it is always cleared in firmware if available
            List<ParameterIdentifier> parametersToClear = new List<ParameterIdentifier>();
            // The control word is added to the defaults only when the firmware exposes it.
            if (_parameterAccess.AvailableSimpleParameterNames.Contains(doubleBufferControlWord))
            {
                parametersToClear.Add(doubleBufferControlWord);
            }

            // Empty data log by writing default values to parameters prefixed with "DataLog"
            ParameterIdentifier[] dataLogParamtersToIgnore =
                new[]
                {
                    dataLogEnable,
                    new ParameterIdentifier("DataLogOutputPowerThreshold"),
                    new ParameterIdentifier("DataLogDataVersion"),
                    dataLogAidTime,
                    dataLogAidTimeHours,
                    dataLogAidTimeSec,
                    dataLogAidTimeOfReset,
                    dataLogBattChgTimeStamp,
                    dataLogAidTimeOfResetHours,
                    dataLogAidTimeOfResetSec,
                };
            // Every DataLog-prefixed parameter is reset to its default, except for the enable
            // state, the thresholds, the version and the aid-time counters, which must survive a
            // clear. A name can appear in more than one source list, which GetDefaultValuesFor
            // receives unchanged.
            DigitalInstrumentValues valuesToWrite = _parameterAccess.GetDefaultValuesFor
                (
                    autoClearedParameters
                    .Where
                        (
                            x => !dataLogParamtersToIgnore.Contains(x)
                        )
                    .Concat
                        (
                            parametersToClear
                        )
                    .Concat
                        (
                            parameterIdentifiers
                        )
                );

            // Data log non default parameters are objects that we wish to be other than their default value after reset;
            // Data log non default parameters can't be adjusted by default values because they require more advanced calculations
            DigitalInstrumentValues nonDefaultParameters
                = await CreateNonDefaultParametersAsync(_parameterAccess).ConfigureAwait(false);

            // Include the autoclear plus the non defaults about to be returned
            valuesToWrite.AddRange(nonDefaultParameters);

            // The non-default values were added after the defaults, so the reset-time entries
            // travel in the same single commit as the cleared values.
            _parameterAccess.WriteValues(valuesToWrite, MirroredParameterOption.Recommended);
            await _parameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the current aid time into whichever reset-time parameters the firmware exposes,
        /// so a later reading can be measured from the moment of the clear. The result is empty
        /// when none of them exist.
        /// </summary>
        private static async Task<DigitalInstrumentValues> CreateNonDefaultParametersAsync(IDigitalParameterAccess access)
        {
            // Get the math used to calculate "DataLogAidTime" (or "DataLogAidTimeHours" && "DataLogAidTimeSec") depending
            // on what parameter names are available from metadata (see slot 2 doc PR-0043057 for more info)
            bool useAidTimeHours = false;
            bool useAidTimeSeconds = false;
            var parametersToRead = new List<ParameterIdentifier>();
            // The split Hours parameter is preferred; otherwise the combined DataLogAidTime array
            // is read as [hours, seconds].
            if (access.AvailableSimpleParameterNames.Contains(dataLogAidTimeHours))
            {
                useAidTimeHours = true;
                parametersToRead.Add(dataLogAidTimeHours);
            }
            else
            {
                parametersToRead.Add(dataLogAidTime);
            }

            if (access.AvailableSimpleParameterNames.Contains(dataLogAidTimeSec))
            {
                useAidTimeSeconds = true;
                parametersToRead.Add(dataLogAidTimeSec);
            }
            else if (!parametersToRead.Contains(dataLogAidTime))
            {
                parametersToRead.Add(dataLogAidTime);
            }

            // Forcing device access bypasses the cache, so the stored reset time matches the
            // instrument's live counter.
            DigitalInstrumentValues aidTimeValues = await access
                                                    .RefreshCachedValuesAsync(parametersToRead, verify: true)
                                                    .ConfigureAwait(false);

            // Get "DataLogAidTime" [hours or max, seconds of max]
            object? aidTimeHours =
                useAidTimeHours
                    ? aidTimeValues[dataLogAidTimeHours]
                    : ((IList)aidTimeValues[dataLogAidTime]!)[0];

            // When the combined parameter is used, index 1 holds seconds. For example, [12, 30]
            // gives 12 hours and 30 seconds.
            object? aidTimeSeconds =
                useAidTimeSeconds
                    ? aidTimeValues[dataLogAidTimeSec]
                    : ((IList)aidTimeValues[dataLogAidTime]!)[1];

            DigitalInstrumentValues values = new DigitalInstrumentValues();

            if (access.AvailableSimpleParameterNames.Contains(dataLogAidTimeOfReset))
            {
                // The combined reset parameter takes both parts as a two-element array, mirroring
                // the DataLogAidTime layout.
                values.Add(dataLogAidTimeOfReset, new[] { aidTimeHours, aidTimeSeconds });
            }
            else if (access.AvailableSimpleParameterNames.Contains(dataLogAidTimeOfResetHours))
            {
                values.Add(dataLogAidTimeOfResetHours, aidTimeHours);
            }

            if (access.AvailableSimpleParameterNames.Contains(dataLogAidTimeOfResetSec))
            {
                values.Add(dataLogAidTimeOfResetSec, aidTimeSeconds);
            }

            if (access.AvailableSimpleParameterNames.Contains(dataLogBattChgTimeStamp))
            {
                // The battery-charge timestamp is set only from the hours part.
                values.Add(dataLogBattChgTimeStamp, aidTimeHours);
            }

            return values;
        }

        public async Task EnableAsync()
        {
            // Only the enable flag is written here; the extra false argument is a WriteValues
            // option whose meaning is not given here.
            _parameterAccess.WriteValues(new DigitalInstrumentValues { [dataLogEnable] = true }, MirroredParameterOption.Recommended, false);
            await _parameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }

        public async Task DisableAsync()
        {
            _parameterAccess.WriteValues(new DigitalInstrumentValues { [dataLogEnable] = false }, MirroredParameterOption.Recommended, false);
            await _parameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }
    }
}
