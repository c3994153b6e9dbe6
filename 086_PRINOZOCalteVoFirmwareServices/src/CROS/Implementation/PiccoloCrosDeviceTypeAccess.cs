/*
 * Reads and writes the instrument's CROS role (transmitter, receiver or hearing-aid-only), which
 * is stored as a string parameter, and assembles the parameter values that go with each role. A
 * role change maps the enum to its string and adds role defaults from the overridden builder
 * methods, each of which starts from the base class result. It clears ear-to-ear features when an
 * instrument leaves a CROS system and deletes broadcast accessories for a transmitter. It then
 * writes and commits everything as one batch. Leaving CROS afterwards undoes pairing, either
 * through the pairing service or, if that service is absent, by a second write. The
 * hearing-aid-only builder reads a cached volatile-sync flag, which the setter fills before
 * calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareServices.OppositeSidePairing;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.SSI;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.CalteVo.FirmwareServices.BroadcastAccessories;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;

namespace PRINOZO.CalteVo.FirmwareServices.CROS.Implementation
{
    public class PiccoloCrosDeviceTypeAccess : CrosDeviceTypeAccessBase
    {
        /// <summary>
        /// Optional. When null, leaving a CROS system writes the paired NFMI id parameter instead
        /// of removing the pairing through this service.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IOppositeSidePairingService _oppositeSidePairingService;

        /// <summary>
        /// Optional. SupportsVolatileStateSynchronizationAsync returns false when this or
        /// _instrumentProvider is null.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        [NeedsDependency(Required = false)] private readonly IInstrumentConfigurationProvider _instrumentProvider;

        /// <summary>
        /// Optional. Used only when the new role is Transmitter, and skipped when null.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IDeleteBroadcastAccessories _deleteBroadcastAccessories;

        /// <summary>
        /// The string values "WiCrosTx", "WiCrosRx" and "HearingAid" map to Transmitter, Receiver
        /// and HearingAidOnly, both when reading and when writing.
        /// </summary>
        public static readonly ParameterIdentifier CrosTypeParameterIdentifier =
            new ParameterIdentifier("System", "WiCrosDeviceType");

        /// <summary>
        /// Written only when the instrument lists it among its available simple parameter names.
        /// The receiver and hearing-aid-only defaults set it to true, and the transmitter defaults
        /// set it to false.
        /// </summary>
        private static readonly ParameterIdentifier LeAudioUnicastEnableIdentifier =
            new ParameterIdentifier("BleSystem", "BleFeatureLeAudioUnicastEnable");

        /// <summary>
        /// Its GetStatusAsync Ready flag is the sole hardware-support test in
        /// HasHardwareSupportAsync.
        /// </summary>
        protected INfmiGetStatusV1Command _getNfmiStatusV1Command;

        /// <summary>
        /// Null until SetCrosDeviceTypeAsyncInternal computes it for a HearingAidOnly change.
        /// GetDefaultHearingAidOnlyValues reads .Value, which throws InvalidOperationException
        /// while it is null, so that builder must run only after this is set.
        /// </summary>
        private bool? _supportsVolatileStateSynchronization;

        public PiccoloCrosDeviceTypeAccess(INfmiGetStatusV1Command getNfmiStatusV1Command) : base(true)
        {
            _getNfmiStatusV1Command = getNfmiStatusV1Command.ThrowIfNull(nameof(getNfmiStatusV1Command));
        }

        /// <summary>
        /// Any string other than the three known values throws InvalidOperationException, with the
        /// raw value in the message. For example, "WiCrosRx" yields Receiver.
        /// </summary>
        public override CrosDeviceType GetCrosDeviceType()
        {
            var value = _digitalParameterAccess.ReadValue<string>(CrosTypeParameterIdentifier);
            return value switch
            {
                "WiCrosTx" => CrosDeviceType.Transmitter,
                "WiCrosRx" => CrosDeviceType.Receiver,
                "HearingAid" => CrosDeviceType.HearingAidOnly,
                _ => throw new InvalidOperationException("Unexpected CROS/BiCROS device type: " + value)
            };
        }

        /// <summary>
        /// Returns false without reading defaults or writing anything when the NFMI status is not
        /// ready. Exceptions raised while writing still propagate to the caller.
        /// </summary>
        public override async Task<bool> TrySetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType)
        {
            if (!await HasHardwareSupportAsync().ConfigureAwait(false))
            {
                return false;
            }

            await SetCrosDeviceTypeAsyncInternal(desiredCrosDeviceType).ConfigureAwait(false);
            return true;
        }

        [Obsolete("Use TrySetCrosDeviceTypeAsync instead to avoid GetNFMIStatus call to aid.", false)]
        public override async Task SetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType)
        {
            await SetCrosDeviceTypeAsyncInternal(desiredCrosDeviceType).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds one batch holding the role string and that role's defaults. It applies the
        /// CROS-exit overrides and commits the batch, then undoes pairing when the instrument
        /// leaves CROS.
        /// </summary>
        private async Task SetCrosDeviceTypeAsyncInternal(CrosDeviceType desiredCrosDeviceType)
        {
            // An undefined enum value throws here, before any parameter is read or written.
            var text = desiredCrosDeviceType switch
            {
                CrosDeviceType.Receiver => "WiCrosRx",
                CrosDeviceType.Transmitter => "WiCrosTx",
                CrosDeviceType.HearingAidOnly => "HearingAid",
                _ => throw new ArgumentOutOfRangeException("desiredCrosDeviceType", desiredCrosDeviceType,
                    "Unexpected CROS/BiCROS device type.")
            };
            var newValues = new DigitalInstrumentValues
            {
                [CrosTypeParameterIdentifier] = text
            };
            // Each default builder uses these indices to address per-preset parameters.
            var availablePresetIndices = _digitalParameterAccess.AvailablePresetIndices;
            switch (desiredCrosDeviceType)
            {
                case CrosDeviceType.HearingAidOnly:
                {
                    // This must be computed before GetDefaultHearingAidOnlyValues runs on the next
                    // line, because that method dereferences the cached flag.
                    _supportsVolatileStateSynchronization = await SupportsVolatileStateSynchronizationAsync().ConfigureAwait(false);
                    newValues.AddRange(GetDefaultHearingAidOnlyValues(availablePresetIndices));
                    break;
                }
                case CrosDeviceType.Receiver:
                    newValues.AddRange(GetDefaultCrosReceiverValues(availablePresetIndices));
                    break;
                case CrosDeviceType.Transmitter:
                    newValues.AddRange(GetDefaultCrosTransmitterValues(availablePresetIndices));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("desiredCrosDeviceType", desiredCrosDeviceType,
                        "Unexpected CROS/BiCROS device type.");
            }

            // The current role is read before the new batch is written. Example: an instrument
            // that is currently Receiver and is being set to HearingAidOnly gives true. An
            // instrument that is already HearingAidOnly gives false, so the ear-to-ear flags and
            // the unpairing are left alone.
            var convertToHearingAidOnly = GetCrosDeviceType().IsPartOfCrosSystem() &&
                                          desiredCrosDeviceType == CrosDeviceType.HearingAidOnly;
            if (convertToHearingAidOnly)
            {
                // These four ear-to-ear flags are set on top of the role defaults, so they travel
                // in the same commit.
                newValues[_parameterIdentifiersProvider.EarToEarMemoryEnabledParameterIdentifier] = false;
                newValues[_parameterIdentifiersProvider.EarToEarMuteEnabledParameterIdentifier] = false;
                newValues[_parameterIdentifiersProvider.EarToEarVolumeControlEnabledParameterIdentifier] = false;
                newValues[_parameterIdentifiersProvider.EarToEarTinnitusEnabledParameterIdentifier] = false;
            }

            // Accessories are deleted before the new role is committed.
            if (desiredCrosDeviceType == CrosDeviceType.Transmitter &&
                _deleteBroadcastAccessories != null)
            {
                await _deleteBroadcastAccessories.DeleteBroadcastAccessoriesAsync().ConfigureAwait(false);
            }

            // The single commit that applies the role and all defaults together.
            _digitalParameterAccess.WriteValues(newValues);
            await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);

            // Unpairing runs only after the role commit has finished.
            if (convertToHearingAidOnly)
            {
                if (_oppositeSidePairingService != null)
                {
                    // RemoveAidPairingAsync is called only when the service reports an existing
                    // pairing.
                    if (await _oppositeSidePairingService.IsPairedAsync().ConfigureAwait(false))
                    {
                        await _oppositeSidePairingService.RemoveAidPairingAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    // The fallback used without the pairing service: the paired NFMI id parameter
                    // is set to 1 in a separate, second commit.
                    newValues = new DigitalInstrumentValues
                    {
                        [_parameterIdentifiersProvider.PairedDeviceNFMIIdParameterIdentifier] = 1
                    };
                    _digitalParameterAccess.WriteValues(newValues);
                    await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Issues a device status query on each call; nothing is cached.
        /// </summary>
        public override async Task<bool> HasHardwareSupportAsync()
        {
            return (await _getNfmiStatusV1Command.GetStatusAsync().ConfigureAwait(false)).Ready;
        }

        /// <summary>
        /// Hearing-aid-only defaults: the base values plus per-preset mic mode "HearingAid",
        /// ear-to-ear directionality and environment classification off, and reversed GMR indicator
        /// values. LeAudio unicast and the volatile-sync flags are added when available.
        /// </summary>
        protected override DigitalInstrumentValues
            GetDefaultHearingAidOnlyValues(IReadOnlyList<int> availablePresetIndices)
        {
            var defaultHearingAidOnlyValues = base.GetDefaultHearingAidOnlyValues(availablePresetIndices);
            foreach (var item in availablePresetIndices)
            {
                defaultHearingAidOnlyValues[_parameterIdentifiersProvider.StrmEarToEarMicModeParameterIdentifier(item)] =
                    "HearingAid";
            }

            defaultHearingAidOnlyValues[_parameterIdentifiersProvider
                    .EarToEarDirectionalityEnableParameterIdentifier] =
                false;
            defaultHearingAidOnlyValues[_parameterIdentifiersProvider
                    .EarToEarAdvancedEnvironmentClassificationEnableParameterIdentifier] =
                false;
            // Reverses the receiver mapping: "EnterAtrNoIndicator" becomes "EnterAtrNoE2e". Any
            // other current value is left out of the batch.
            if (_digitalParameterAccess.ReadValue<string>(
                    _parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier).Equals("EnterAtrNoIndicator",
                    StringComparison.Ordinal))
            {
                defaultHearingAidOnlyValues[_parameterIdentifiersProvider
                    .FeatureIdGmrActiveParameterIdentifier] = "EnterAtrNoE2e";
            }

            // Same reversal for the inactive feature: "LeaveAtrNoIndicator" becomes
            // "LeaveAtrNoE2e".
            if (_digitalParameterAccess.ReadValue<string>(
                    _parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier).Equals(
                    "LeaveAtrNoIndicator", StringComparison.Ordinal))
            {
                defaultHearingAidOnlyValues[_parameterIdentifiersProvider
                    .FeatureIdGmrInactiveParameterIdentifier] = "LeaveAtrNoE2e";
            }

            // The parameter access is cast to IParameterAvailabilityProvider so the code can check
            // whether the instrument exposes this parameter before writing it.
            if (((IParameterAvailabilityProvider)_digitalParameterAccess).AvailableSimpleParameterNames.Contains(
                    LeAudioUnicastEnableIdentifier))
            {
                defaultHearingAidOnlyValues[LeAudioUnicastEnableIdentifier] = true;
            }

            // The three volatile state sync flags are enabled only when the cached check returned
            // true.
            if (_supportsVolatileStateSynchronization.Value)
            {
                defaultHearingAidOnlyValues[_parameterIdentifiersProvider.E2eVolatileStateSyncMemoryEnable] = true;
                defaultHearingAidOnlyValues[_parameterIdentifiersProvider
                    .E2eVolatileStateSyncAdaptiveTuningEnable] = true;
                defaultHearingAidOnlyValues[_parameterIdentifiersProvider
                    .E2eVolatileStateSyncLeAudioStreamingVolumeEnable] = true;
            }

            return defaultHearingAidOnlyValues;
        }

        /// <summary>
        /// Builds push button 1 values for hearing-aid-only use from the current short press
        /// release, extended press and extended press release features.
        /// </summary>
        protected override DigitalInstrumentValues GetDefaultHearingAidOnlyUserControlValues()
        {
            var defaultHearingAidOnlyUserControlValues = new DigitalInstrumentValues();
            var shortPressRelease = _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider
                .PushButton1FeatureIdShortPressReleaseParameterIdentifier);
            var extendedPress = _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider
                .PushButton1FeatureIdExtendedPressParameterIdentifier);
            var extendedPressRelease = _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider
                .PushButton1FeatureIdExtendedPressReleaseParameterIdentifier);
            var value = shortPressRelease;
            // The short press release is written back with its current, unmapped value. The
            // mapping below feeds only the extended press release.
            defaultHearingAidOnlyUserControlValues[_parameterIdentifiersProvider
                .PushButton1FeatureIdShortPressReleaseParameterIdentifier] = value;
            // Maps the short press action to a variant without ear-to-ear behaviour, and balance
            // actions to "DoNothing". Unlisted actions pass through unchanged. For example,
            // "IncrementVolume" becomes "IncrementVolumeNoE2e".
            value = shortPressRelease switch
            {
                "IncrementMemoryNoE2e" => "IncrementMemoryNoE2e",
                "IncrementVolume" => "IncrementVolumeNoE2e",
                "DecrementVolume" => "DecrementVolumeNoE2e",
                "IncrementBalance" => "DoNothing",
                "DecrementBalance" => "DoNothing",
                "SprinklerUpVolume" => "SprinklerUpVolumeNoE2e",
                "SprinklerDownVolume" => "SprinklerDownVolumeNoE2e",
                "SprinklerUpBalance" => "DoNothing",
                "SprinklerDownBalance" => "DoNothing",
                _ => value
            };
            // Example: short and extended release are both "IncrementVolume", which gives
            // "IncrementVolumeNoE2e". If the two differ, the extended release becomes "DoNothing".
            defaultHearingAidOnlyUserControlValues[
                    _parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressReleaseParameterIdentifier] =
                shortPressRelease.Equals(extendedPressRelease, StringComparison.Ordinal) ? value : "DoNothing";
            // "ToggleMute" becomes "ToggleMuteNoE2e". Any other extended press value is not
            // written.
            if (extendedPress.Equals("ToggleMute", StringComparison.Ordinal))
            {
                defaultHearingAidOnlyUserControlValues[
                    _parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressParameterIdentifier] =
                    "ToggleMuteNoE2e";
            }

            return GetValidDigitalInstrumentValues(defaultHearingAidOnlyUserControlValues);
        }

        /// <summary>
        /// Receiver defaults: the base values plus GMR indicators without visible cues, ear-to-ear
        /// directionality on and environment classification off. Volatile sync is off, each preset
        /// gets BiCROS mic mode, and some memories are remapped or disabled.
        /// </summary>
        protected override DigitalInstrumentValues
            GetDefaultCrosReceiverValues(IReadOnlyList<int> availablePresetIndices)
        {
            var defaultCrosReceiverValues = base.GetDefaultCrosReceiverValues(availablePresetIndices);
            // "EnterAtr" becomes "EnterAtrNoIndicator", and "LeaveAtr" below becomes
            // "LeaveAtrNoIndicator". These are the values that the hearing-aid-only builder maps
            // on.
            if (_digitalParameterAccess.ReadValue<string>(
                    _parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier).Equals("EnterAtr",
                    StringComparison.Ordinal))
            {
                defaultCrosReceiverValues[_parameterIdentifiersProvider
                    .FeatureIdGmrActiveParameterIdentifier] = "EnterAtrNoIndicator";
            }

            if (_digitalParameterAccess.ReadValue<string>(
                    _parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier).Equals("LeaveAtr",
                    StringComparison.Ordinal))
            {
                defaultCrosReceiverValues[_parameterIdentifiersProvider
                    .FeatureIdGmrInactiveParameterIdentifier] = "LeaveAtrNoIndicator";
            }

            defaultCrosReceiverValues[_parameterIdentifiersProvider.EarToEarDirectionalityEnableParameterIdentifier] =
                true;
            defaultCrosReceiverValues[_parameterIdentifiersProvider
                    .EarToEarAdvancedEnvironmentClassificationEnableParameterIdentifier] =
                false;
            // Only the memory flag's presence is checked, but all three sync flags are then
            // written as false.
            if (_digitalParameterAccess.Contains(
                    _parameterIdentifiersProvider.E2eVolatileStateSyncMemoryEnable))
            {
                defaultCrosReceiverValues[_parameterIdentifiersProvider.E2eVolatileStateSyncMemoryEnable] = false;
                defaultCrosReceiverValues[_parameterIdentifiersProvider.E2eVolatileStateSyncAdaptiveTuningEnable] =
                    false;
                defaultCrosReceiverValues[
                    _parameterIdentifiersProvider.E2eVolatileStateSyncLeAudioStreamingVolumeEnable] = false;
            }

            // Both lists are read whole, indexed by preset index, edited in place, and written
            // back after the loop.
            var memoryEnable = _digitalParameterAccess.ReadValue<List<bool>>(_parameterIdentifiersProvider.MemoryEnable);
            var memoryEnvironments = _digitalParameterAccess.ReadValue<List<int>>(Mda.MemoryEnvironments);
            // Memory environment ids in this set are replaced for each available preset.
            var changedEnvironments = new int[13]
            {
                23, 24, 27, 45, 46, 47, 51, 52, 53, 57,
                58, 59, 60
            };
            foreach (var item in availablePresetIndices)
            {
                defaultCrosReceiverValues[_parameterIdentifiersProvider.StrmEarToEarPhoneStreamingModeParameterIdentifier(item)] = "Disabled";
                defaultCrosReceiverValues[_parameterIdentifiersProvider.StrmEarToEarMicModeParameterIdentifier(item)] = "BiCros";
                // The Contains check comes first, so instruments without this parameter skip the
                // read. A current value of "Auto" becomes "Monaural".
                if (_digitalParameterAccess.Contains(_parameterIdentifiersProvider.NoiseReductionModeParameterIdentifier(item)) && _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider.NoiseReductionModeParameterIdentifier(item)).Equals("Auto", StringComparison.Ordinal))
                {
                    defaultCrosReceiverValues[_parameterIdentifiersProvider.NoiseReductionModeParameterIdentifier(item)] = "Monaural";
                }

                if (_digitalParameterAccess.Contains(_parameterIdentifiersProvider.DnnBasedSpatialAwarenessEnabled(item)))
                {
                    defaultCrosReceiverValues[_parameterIdentifiersProvider.DnnBasedSpatialAwarenessEnabled(item)] = false;
                }

                // Example: preset 2 with environment 45 gets environment 11 and is disabled.
                // Preset 0 with environment 45 gets environment 1, and continue leaves it enabled.
                if (changedEnvironments.Contains(memoryEnvironments[item]))
                {
                    if (item == 0)
                    {
                        memoryEnvironments[item] = 1;
                        continue;
                    }

                    memoryEnable[item] = false;
                    memoryEnvironments[item] = 11;
                }
            }

            // The same edited list is assigned to both the memory enable and the wireless memory
            // enable parameters.
            defaultCrosReceiverValues[_parameterIdentifiersProvider.MemoryEnable] = memoryEnable;
            defaultCrosReceiverValues[_parameterIdentifiersProvider.WirelessMemoryEnable] = memoryEnable;
            defaultCrosReceiverValues[Mda.MemoryEnvironments] = memoryEnvironments;
            if (((IParameterAvailabilityProvider)_digitalParameterAccess).AvailableSimpleParameterNames.Contains(LeAudioUnicastEnableIdentifier))
            {
                defaultCrosReceiverValues[LeAudioUnicastEnableIdentifier] = true;
            }

            return GetValidDigitalInstrumentValues(defaultCrosReceiverValues);
        }

        /// <summary>
        /// Transmitter defaults: the base values plus per-preset static feedback cancelling and a
        /// fixed adaptation rate. Ear-to-ear directionality is on, environment classification and
        /// volatile sync are off, only memory 0 is enabled, GMR features do nothing, and tinnitus
        /// shaping is cleared.
        /// </summary>
        protected override DigitalInstrumentValues
            GetDefaultCrosTransmitterValues(IReadOnlyList<int> availablePresetIndices)
        {
            var defaultCrosTransmitterValues = base.GetDefaultCrosTransmitterValues(availablePresetIndices);
            foreach (var item in availablePresetIndices)
            {
                defaultCrosTransmitterValues[_parameterIdentifiersProvider.FeedbackCancellerModeParameterIdentifier(item)] = "Static";
                defaultCrosTransmitterValues[_parameterIdentifiersProvider.FbcOpmAdaptationRateParameterIdentifier(item)] = "2500DegreesPerSecond";
                // DNN spatial awareness is turned off only on presets whose instrument exposes the
                // parameter.
                if (_digitalParameterAccess.Contains(_parameterIdentifiersProvider.DnnBasedSpatialAwarenessEnabled(item)))
                {
                    defaultCrosTransmitterValues[_parameterIdentifiersProvider.DnnBasedSpatialAwarenessEnabled(item)] = false;
                }
            }

            defaultCrosTransmitterValues[_parameterIdentifiersProvider
                .EarToEarDirectionalityEnableParameterIdentifier] = true;
            defaultCrosTransmitterValues[_parameterIdentifiersProvider
                .EarToEarAdvancedEnvironmentClassificationEnableParameterIdentifier] = false;
            if (_digitalParameterAccess.Contains(_parameterIdentifiersProvider
                    .E2eVolatileStateSyncMemoryEnable))
            {
                defaultCrosTransmitterValues[_parameterIdentifiersProvider
                    .E2eVolatileStateSyncMemoryEnable] = false;
                defaultCrosTransmitterValues[_parameterIdentifiersProvider
                    .E2eVolatileStateSyncAdaptiveTuningEnable] = false;
                defaultCrosTransmitterValues[_parameterIdentifiersProvider
                    .E2eVolatileStateSyncLeAudioStreamingVolumeEnable] = false;
            }

            // A fixed five-entry list with only the first memory enabled. It does not depend on
            // how many preset indices are available.
            defaultCrosTransmitterValues[_parameterIdentifiersProvider.MemoryEnable] =
                new List<bool>
                {
                    true,
                    false,
                    false,
                    false,
                    false
                };
            defaultCrosTransmitterValues[_parameterIdentifiersProvider.WirelessMemoryEnable] =
                new List<bool>
                {
                    true,
                    false,
                    false,
                    false,
                    false
                };
            defaultCrosTransmitterValues[_parameterIdentifiersProvider
                .FeatureIdGmrActiveParameterIdentifier] = "DoNothing";
            defaultCrosTransmitterValues[_parameterIdentifiersProvider
                .FeatureIdGmrInactiveParameterIdentifier] = "DoNothing";
            // Eight zeros, one for each tinnitus stimulus shaping algorithm entry.
            defaultCrosTransmitterValues[Mda.TinnitusStimulusShapingAlgorithms] = Enumerable.Repeat(0, 8);
            if (((IParameterAvailabilityProvider)_digitalParameterAccess).AvailableSimpleParameterNames
                .Contains(LeAudioUnicastEnableIdentifier))
            {
                defaultCrosTransmitterValues[LeAudioUnicastEnableIdentifier] = false;
            }

            return GetValidDigitalInstrumentValues(defaultCrosTransmitterValues);
        }

        /// <summary>
        /// Push button values for a device in a CROS role. It reverses the hearing-aid-only mute
        /// mapping and sets every BLE power-off button map entry to power the radio on.
        /// </summary>
        protected override DigitalInstrumentValues GetUserControlValuesForCrosDevice()
        {
            var userControlValuesForCrosDevice = new DigitalInstrumentValues();
            var shortPressRelease = _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider
                .PushButton1FeatureIdShortPressReleaseParameterIdentifier);
            var extendedPress = _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider
                .PushButton1FeatureIdExtendedPressParameterIdentifier);
            var extendedPressRelease = _digitalParameterAccess.ReadValue<string>(_parameterIdentifiersProvider
                .PushButton1FeatureIdExtendedPressReleaseParameterIdentifier);
            // "IncrementMemory" becomes "IncrementMemoryNoIndicator". The extended press release
            // follows only when it held the same action.
            if (shortPressRelease.Equals("IncrementMemory", StringComparison.Ordinal))
            {
                userControlValuesForCrosDevice[_parameterIdentifiersProvider
                    .PushButton1FeatureIdShortPressReleaseParameterIdentifier] = "IncrementMemoryNoIndicator";
                if (shortPressRelease.Equals(extendedPressRelease, StringComparison.Ordinal))
                {
                    userControlValuesForCrosDevice[_parameterIdentifiersProvider
                        .PushButton1FeatureIdExtendedPressReleaseParameterIdentifier] = "IncrementMemoryNoIndicator";
                }
            }

            // Undoes the hearing-aid-only pairing of "ToggleMuteNoE2e" with "MuteStateSyncOnly",
            // restoring "ToggleMute" and clearing the release to "DoNothing".
            if (extendedPress.Equals("ToggleMuteNoE2e", StringComparison.Ordinal) && extendedPressRelease.Equals("MuteStateSyncOnly", StringComparison.Ordinal))
            {
                userControlValuesForCrosDevice[_parameterIdentifiersProvider
                    .PushButton1FeatureIdExtendedPressParameterIdentifier] = "ToggleMute";
                userControlValuesForCrosDevice[_parameterIdentifiersProvider
                    .PushButton1FeatureIdExtendedPressReleaseParameterIdentifier] = "DoNothing";
            }

            // These four entries are set unconditionally, covering both buttons in both BLE
            // power-off feature maps.
            userControlValuesForCrosDevice[new ParameterIdentifier("BlePowerOffLocalUiFeatureMap",
                    "PushButton1FeatureIdExtendedPress")] =
                "PowerOnRadioNoE2e";
            userControlValuesForCrosDevice[new ParameterIdentifier("BlePowerOffLocalUiFeatureMap",
                    "PushButton2FeatureIdExtendedPress")] =
                "PowerOnRadioNoE2e";
            userControlValuesForCrosDevice[new ParameterIdentifier("BlePowerOffWiCrosTxUiFeatureMap",
                    "PushButton1FeatureIdExtendedPress")] =
                "PowerOnRadioNoE2e";
            userControlValuesForCrosDevice[new ParameterIdentifier("BlePowerOffWiCrosTxUiFeatureMap",
                    "PushButton2FeatureIdExtendedPress")] =
                "PowerOnRadioNoE2e";
            return GetValidDigitalInstrumentValues(userControlValuesForCrosDevice);
        }

        /// <summary>
        /// True only when the memory sync parameter exists, both optional dependencies are present,
        /// and the marketed product profile starts with neither listed prefix. Otherwise it returns
        /// false without reading the configuration key.
        /// </summary>
        private async Task<bool> SupportsVolatileStateSynchronizationAsync()
        {
            if (_digitalParameterAccess.Contains(_parameterIdentifiersProvider.E2eVolatileStateSyncMemoryEnable) &&
                _hearingAidConfigurationAccess != null && _instrumentProvider != null)
            {
                var key = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync()
                    .ConfigureAwait(false);
                var marketedHearingAidConfiguration =
                    MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key,
                        _instrumentProvider, null);
                // Prefix matching is case-sensitive and uses invariant culture rules.
                if (!marketedHearingAidConfiguration.ProductProfile.StartsWith("Dreamsicle",
                        StringComparison.InvariantCulture) &&
                    !marketedHearingAidConfiguration.ProductProfile.StartsWith("Butterfinger",
                        StringComparison.InvariantCulture))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
