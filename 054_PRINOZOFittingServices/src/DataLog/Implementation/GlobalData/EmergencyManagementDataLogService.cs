/*
 * Exposes emergency management counters from the device data log on top of the streaming data log
 * service. These include detected falls, manual emergency alerts, their cancellations, and
 * communication failures during alerts. Refreshes follow the base cycle: the identifier list adds
 * these counters to the base list. After the base class has loaded its own data, the loaded or
 * fixed simulated values are copied into the count properties. Two clear operations reset a group
 * of counters on the device to their default values and commit the write, each only when clearing
 * is allowed and device access exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.Fitting.Services.DataLog.Implementation.PresetData;

using ISerializable = PRINOZO.VirtualFitting.ComponentFramework.Data.ISerializable;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    /// <summary>
    /// Handles presentation of global data log parameters related to local emergency management.
    /// </summary>
    public class EmergencyManagementDataLogService : StreamingDataLogService, IEmergencyManagementDataLogService
    {
        #region Private Fields

        /// <summary>
        /// Fixed counts reported when the service runs on sample data instead of device values.
        /// </summary>
        private const int SimulatedDetectedFallsCount                       = 5;
        private const int SimulatedCancelledFallDetectionAlertCount         = 2;
        private const int SimulatedManualEmergencyAlertsCount               = 10;
        private const int SimulatedCancelledManualAlertsCount               = 4;
        private const int SimulatedCommunicationFailureDuringEmergencyAlertCount = 3;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public EmergencyManagementDataLogService(
            IEnumerable<int>                                                   basePresetIndexes,
            IEnumerable<int>                                                   hiddenPresetIndexes,
            bool                                                               useSampleLogData,
            Func<int, IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createPresetDataFunc,
            Func<IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createAllPresetAveragePresetDataFunc,
            bool                                                               supportsSpeechUsedAsNormal,
            bool                                                               supportsDerivedNormal,
            bool                                                               supportsSpeechInNoiseAndNoiseCombined,
            int                                                                simulatedBatteryLifeInHours,
            ICurrentTimeAccess                                                 currentTimeAccess,
            bool                                                               supportsAccesoryVolumePerInputTypeParameter,
            bool                                                               isPiccolo,
            IDataLogParameterIdProvider                                        parameterIdProvider,
            IEnumerable<Type>?                                                 serializableTypesOverride = null,
            Func<IBasicDataLogService, IEnumerable<IDataLogGlobalDataSubService>>? createSubServicesFunc = null) :
            base(basePresetIndexes, hiddenPresetIndexes, useSampleLogData,
                createPresetDataFunc, createAllPresetAveragePresetDataFunc, supportsSpeechUsedAsNormal, supportsDerivedNormal,
                supportsSpeechInNoiseAndNoiseCombined, simulatedBatteryLifeInHours, currentTimeAccess, supportsAccesoryVolumePerInputTypeParameter, isPiccolo, parameterIdProvider, serializableTypesOverride, createSubServicesFunc)
        {
        }

        #region IEmergencyManagementDataLogService Members

        /// <summary>
        /// Gets the from the user detected fall counts.
        /// </summary>
        public int DetectedFallsCount { get; private set; }

        /// <summary>
        /// Gets the canceled by the user fall detection alerts count.
        /// </summary>
        public int CancelledFallDetectionAlertCount { get; private set; }

        /// <summary>
        /// Gets the manually (pressed the button) requested local emergency status alerts.
        /// </summary>
        public int ManualEmergencyAlertsCount { get; private set; }

        /// <summary>
        /// Gets the canceled by the user manual local emergency status alerts.
        /// </summary>
        public int CancelledManualAlertsCount { get; private set; }

        /// <summary>
        /// Gets the communication failure during emergency alert count.
        /// </summary>
        public int CommunicationFailureDuringEmergencyAlertCount { get; private set; }

        /// <summary>
        /// Loads simulated parameter values for the data log.
        /// </summary>
        protected override void LoadSampleData()
        {
            // The base sample data is loaded first, so the base class state is set before these
            // counters.
            base.LoadSampleData();

            // The simulated counts overwrite whatever a previous device load left in these
            // properties.
            DetectedFallsCount = SimulatedDetectedFallsCount;
            CancelledFallDetectionAlertCount = SimulatedCancelledFallDetectionAlertCount;
            ManualEmergencyAlertsCount = SimulatedManualEmergencyAlertsCount;
            CancelledManualAlertsCount = SimulatedCancelledManualAlertsCount;
            CommunicationFailureDuringEmergencyAlertCount = SimulatedCommunicationFailureDuringEmergencyAlertCount;
        }

        /// <summary>
        /// Loads parameter values for the data log.
        /// </summary>
        protected override void LoadData()
        {
            // The base values are loaded first, from the same _parameterValues map that the
            // refresh filled.
            base.LoadData();

            // Each counter falls back to zero when the read map lacks its identifier, for example
            // when the device did not return it. A value that is present is cast straight to int.
            DetectedFallsCount = _parameterValues.ContainsKey(_parameterIdProvider.DetectedFallsCount)
                ? (int)_parameterValues[_parameterIdProvider.DetectedFallsCount]
                : 0;

            CancelledFallDetectionAlertCount = _parameterValues.ContainsKey(_parameterIdProvider.FallDetectionCancelCount)
                ? (int)_parameterValues[_parameterIdProvider.FallDetectionCancelCount]
                : 0;

            ManualEmergencyAlertsCount = _parameterValues.ContainsKey(_parameterIdProvider.ManualEmergencyAlertCount)
                ? (int)_parameterValues[_parameterIdProvider.ManualEmergencyAlertCount]
                : 0;

            CancelledManualAlertsCount = _parameterValues.ContainsKey(_parameterIdProvider.ManualEmergencyAlertCancelCount)
                ? (int)_parameterValues[_parameterIdProvider.ManualEmergencyAlertCancelCount]
                : 0;

            CommunicationFailureDuringEmergencyAlertCount = _parameterValues.ContainsKey(_parameterIdProvider.EmergencyManagementFailedCommunicationCount)
                ? (int)_parameterValues[_parameterIdProvider.EmergencyManagementFailedCommunicationCount]
                : 0;
        }

        /// <summary>
        /// Clears the parameters associated with the detection fall data log.
        /// </summary>
        public async Task ClearFallDetectionDataLogAsync()
        {
            // Does nothing when clearing is not allowed or no device access is available, so the
            // returned task completes without writing to the device.
            if (CanClearDataLog && _digitalParameterAccess != null)
            {
                // The failed communication count also belongs to the manual alert clear, so
                // clearing either group resets it.
                var parameterIdentifiers = new[]
                {
                    _parameterIdProvider.DetectedFallsCount,
                    _parameterIdProvider.FallDetectionCancelCount,
                    _parameterIdProvider.EmergencyManagementFailedCommunicationCount
                };

                // Default values come from the parameter access layer, so clearing writes those
                // defaults rather than an explicit zero.
                var values = _digitalParameterAccess.GetDefaultValuesFor(parameterIdentifiers);

                // Only clear the volatile memory on the aid. This allows the data to persist through a power fail operation.
                _digitalParameterAccess.WriteValues(values, MirroredParameterOption.WriteMirroredParameters, true);
                // The writes above are only queued, and this commit is what sends them to the
                // device.
                await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clears the parameters associated with the manual emergency alert data log.
        /// </summary>
        public async Task ClearManualEmergencyMangementDataLogAsync()
        {
            if (CanClearDataLog && _digitalParameterAccess != null)
            {
                List<ParameterIdentifier> parameterIdentifiersList = new List<ParameterIdentifier>
                {
                    _parameterIdProvider.ManualEmergencyAlertCount,
                    _parameterIdProvider.EmergencyManagementFailedCommunicationCount
                };

                // The cancel counter is reset only if the device exposes it. The other two
                // parameters are always included.
                if (_digitalParameterAccess.AvailableSimpleParameterNames.Contains(_parameterIdProvider.ManualEmergencyAlertCancelCount))
                {
                    parameterIdentifiersList.Add(_parameterIdProvider.ManualEmergencyAlertCancelCount);
                }

                var parameterIdentifiers = parameterIdentifiersList.ToArray();

                var values = _digitalParameterAccess.GetDefaultValuesFor(parameterIdentifiers);

                // Only clear the volatile memory on the aid. This allows the data to persist through a power fail operation.
                _digitalParameterAccess.WriteValues(values, MirroredParameterOption.WriteMirroredParameters, true);
                await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
            }
        }

        #endregion

        /// <summary>
        /// Builds the full list of identifiers requested from the device on a refresh. The base
        /// refresh calls it only after checking that device access is not null, and the unchecked
        /// use of AvailableSimpleParameterNames here relies on that check.
        /// </summary>
        protected override IReadOnlyCollection<ParameterIdentifier> GetParameterIdentifiers()
        {
            var identifiers = new List<ParameterIdentifier>
            {
                _parameterIdProvider.DetectedFallsCount,
                _parameterIdProvider.FallDetectionCancelCount,
                _parameterIdProvider.ManualEmergencyAlertCount,
                _parameterIdProvider.EmergencyManagementFailedCommunicationCount
            };

            // The manual alert cancel count is requested only on devices that expose it, matching
            // the optional handling in the clear method. When it is absent, LoadData reports it as
            // zero.
            if (_digitalParameterAccess.AvailableSimpleParameterNames.Contains(_parameterIdProvider.ManualEmergencyAlertCancelCount))
            {
                identifiers.Add(_parameterIdProvider.ManualEmergencyAlertCancelCount);
            }

            // The base identifiers are appended so that one device read serves both this class and
            // the streaming base.
            identifiers.AddRange(base.GetParameterIdentifiers());

            return identifiers;
        }
    }
}
