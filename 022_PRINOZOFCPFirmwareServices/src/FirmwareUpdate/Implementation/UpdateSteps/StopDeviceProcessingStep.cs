/*
 * Puts the device into a quiet state by switching off processing and features in a fixed order.
 * ExecuteStepAsync clears and disables the data log and waits out the power-on delay on platforms
 * older than pSoC2. It then disables DSP processing, and disables the radio only when no
 * non-volatile Bluetooth memory bank exists. Next it sets the fitting session flag, mutes, and
 * turns off the user interface, skipping any optional dependency that is absent. Finally it can
 * capture some settings into the update state before writing false to the feature enable
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.DataLog;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Common.ComponentFramework;

    public class StopDeviceProcessingStep : FirmwareUpdateStepBase
    {
        /// <summary>
        /// Any one of these banks being present in the memory bank properties keeps the radio on.
        /// </summary>
        private static readonly MemoryIdentifier[] NonVolatileBluetoothIdentifiers =
        {
            MemoryIdentifier.BluetoothEeprom,
            MemoryIdentifier.BluetoothLowEnergyNvm,
            MemoryIdentifier.BluetoothLowEnergyNvr,
        };

        private readonly IDelayService _delayService;
        private readonly ICurrentTimeAccess _currentTimeAccess;
        /// <summary>
        /// When true, the step stores the values of the acclimatization and indicator parameters in
        /// the update state before disabling them.
        /// </summary>
        private readonly bool _capturePreInitializationSettings;

        /// <summary>
        /// Expanded into one identifier per available preset index; the other feature identifiers
        /// below are used as single identifiers.
        /// </summary>
        private const string AutoAcclimatizationEnable = "AutoAcclimatizationEnable";

        private readonly ParameterIdentifier _dtmfEnableIdentifier = "DtmfEnableFlag";
        private readonly ParameterIdentifier _powerOnDelayIdentifier = "PowerOnDelay";
        private readonly ParameterIdentifier _indicatorGlobalIdentifier = "Indicator_Global";
        private readonly ParameterIdentifier _imuActivityTrackerOnIdentifier = "IMUActTrackerOn";

        /// <summary>
        /// Dependencies marked Required = false may be null and are null-checked before each use;
        /// the others are used directly.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IDataLog _dataLogFeature;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger = null;
        [NeedsDependency] private readonly IDeviceConnection _connection;
        [NeedsDependency(Required = false)] private readonly IMutedStatusToggle _muteStatusCommand;
        [NeedsDependency(Required = false)] private readonly IDspRunningStatusToggle _dspStatusCommand;
        [NeedsDependency(Required = false)] private readonly IRadioEnabledStatusToggle _radioEnableCommand;
        [NeedsDependency] private readonly IMemoryBankPropertyProvider _bankPropertyProvider;
        [NeedsDependency(Required = false)] private readonly ISetFittingSessionStatusCommand _fittingSessionStatusCommand;
        [NeedsDependency(Required = false)] private readonly IUserInterfaceEnabledStatusToggle _userInterfaceEnabledStatusToggle;
        [NeedsDependency] private readonly IMirroringParameterWriter _mirroringParameterWriter;

        /// <summary>
        /// Null delay or time services fall back to the shared Common instances; the progress
        /// argument is exposed unchanged through Progress.
        /// </summary>
        public StopDeviceProcessingStep(
            IDelayService delayService = null,
            ICurrentTimeAccess currentTimeAccess = null,
            FirmwareUpdateProgress? updateProgress = null,
            bool capturePreInitializationSettings = false)
        {
            Progress = updateProgress;
            _delayService = delayService ?? DelayService.Common;
            _currentTimeAccess = currentTimeAccess ?? CurrentTimeAccess.Common;
            _capturePreInitializationSettings = capturePreInitializationSettings;
        }

        /// <summary>
        /// Never assigned, so it always reports false.
        /// </summary>
        public override bool CanBeSkippedOnRecovery { get; }

        public override FirmwareUpdateProgress? Progress { get; }

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            if (_dataLogFeature != null)
            {
                _logger.Debug("Resetting and Disabling Datalog feature...");
                
                await _dataLogFeature.ClearAsync().ConfigureAwait(false);
                await _dataLogFeature.DisableAsync().ConfigureAwait(false);
            }

            // Every parameter read and write in this step goes through the source parameter
            // access.
            var parameterAccess = updateState.SourceParameterAccess;

            // Only platforms older than pSoC2 wait; the delay is measured from when the connection
            // started, not from now.
            if (!updateState.SourceVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.pSoC2))
            {
                _logger.Debug("Waiting for PowerOn delay to expire...");
                await WaitForPowerOnDelayAsync(parameterAccess, _connection)
                        .ConfigureAwait(false);
            }

            if (_dspStatusCommand != null)
            {
                _logger.Debug("Disabling DSP processing...");
                await _dspStatusCommand.DisableProcessingAsync().ConfigureAwait(false);
            }

            var memoryProperties = _bankPropertyProvider.MemoryBankProperties;

            // Only disable radio if Radio is volatile (i.e. NVM, NVR, and EEPROM banks not present)
            if (!NonVolatileBluetoothIdentifiers.Any(memoryProperties.ContainsKey) && _radioEnableCommand != null)
            {
                _logger.Debug("Disabling radio...");
                await _radioEnableCommand.SetRadioEnabledAsync(false).ConfigureAwait(false);
            }

            if (_fittingSessionStatusCommand != null)
            {
                _logger.Debug("Setting FittingSession flag...");
                await _fittingSessionStatusCommand.SetFittingSessionAsync(updateState.FittingSessionType)
                        .ConfigureAwait(false);
            }

            if (_muteStatusCommand != null)
            {
                _logger.Debug("Enabling mute...");
                await _muteStatusCommand.SetMuteStatusAsync(true).ConfigureAwait(false);
            }

            // The null-conditional covers a missing toggle, and the setter is only called when the
            // interface is currently enabled.
            if (_userInterfaceEnabledStatusToggle?.IsUserInterfaceEnabled ?? false)
            {
                _logger.Debug("Disabling user interface...");
                _userInterfaceEnabledStatusToggle.IsUserInterfaceEnabled = false;
            }

            // Capture must happen before DisableFeaturesAsync below, which writes false to the
            // same AutoAcclimatizationEnable and Indicator_Global parameters; reading afterwards
            // would only capture the disabled values.
            if (_capturePreInitializationSettings)
            {
                _logger.Debug("Reading PreInitialization Device Settings...");
                updateState.PreInitializationDeviceSettings =
                    await ReadPreInitializationSettingsAsync(parameterAccess).ConfigureAwait(false);
            }

            _logger.Debug("Disabling features...");
            await DisableFeaturesAsync(parameterAccess).ConfigureAwait(false);
        }

        private async Task WaitForPowerOnDelayAsync(IDigitalParameterAccess parameterAccess, IDeviceConnection deviceConnection)
        {
            // A source layout without PowerOnDelay means no wait at all.
            if (!parameterAccess.Contains(_powerOnDelayIdentifier))
            {
                return;
            }

            var powerOnDelayInS =
                await parameterAccess.ReadValueAsync<int>(_powerOnDelayIdentifier).ConfigureAwait(false);

            // Example: a connection started at 10:00:00 with PowerOnDelay 30 and a current time of
            // 10:00:12.4 gives an end time of 10:00:30. That leaves 17.6 s, rounded up to an 18 s
            // delay; if the end time has passed, nothing waits.
            var powerOnDelayEndTime = deviceConnection.ConnectionStartTime.AddSeconds(powerOnDelayInS);

            var currentTime = _currentTimeAccess.UtcNow;

            if (powerOnDelayEndTime > currentTime)
            {
                // Rounding up keeps the wait from ending before the delay, and whole seconds are
                // needed because the TimeSpan is built from seconds.
                var delayInS = Convert.ToInt32(Math.Ceiling((powerOnDelayEndTime - currentTime).TotalSeconds));

                _logger.Info("Waiting {0} seconds for power-on delay to expire", delayInS);
                await _delayService.DelayAsync(new TimeSpan(0, 0, delayInS)).ConfigureAwait(false);
            }
        }

        private Task<DigitalInstrumentValues> ReadPreInitializationSettingsAsync(
            IDigitalParameterAccess parameterAccess)
        {
            // Example: preset indices [0, 2] give AutoAcclimatizationEnable at presets 0 and 2
            // plus Indicator_Global. Identifiers the source layout lacks are dropped before
            // reading.
            var parameterIdentifiers =
                ExpandAutoAcclimatizationEnable(AutoAcclimatizationEnable, parameterAccess.AvailablePresetIndices)
                        .Concat(new []{_indicatorGlobalIdentifier});

            return parameterAccess.ReadValuesAsync(parameterIdentifiers.Where(parameterAccess.Contains));
        }

        private Task DisableFeaturesAsync(IDigitalParameterAccess parameterAccess)
        {
            var parameterIdentifiers =
                ExpandAutoAcclimatizationEnable(AutoAcclimatizationEnable, parameterAccess.AvailablePresetIndices)
                        .Concat(new[]
                        {
                            _dtmfEnableIdentifier,
                            _indicatorGlobalIdentifier,
                            _imuActivityTrackerOnIdentifier,
                        });

            // Created with the preset count and filled only with identifiers the source layout
            // contains, so features a device lacks are skipped.
            var featureDisablers = new DigitalInstrumentValues(parameterAccess.AvailablePresetIndices.Count);
            
            foreach (var parameterIdentifier in parameterIdentifiers.Where(parameterAccess.Contains))
            {
                featureDisablers[parameterIdentifier] = false;
            }

            // Every disabler goes out in one write-and-commit call through the mirroring writer.
            return _mirroringParameterWriter.WriteAndCommitValuesAsync(featureDisablers, parameterAccess);
        }

        /// <summary>
        /// Lazily yields one preset-qualified identifier per index; an empty preset list yields
        /// nothing, and the sequence is rebuilt each time it is enumerated.
        /// </summary>
        private static IEnumerable<ParameterIdentifier> ExpandAutoAcclimatizationEnable(string parameterName, IReadOnlyList<int> availablePresetIndices)
        {
            foreach (var presetIndex in availablePresetIndices)
            {
                yield return new ParameterIdentifier(parameterName, presetIndex);
            }
        }
    }
}
