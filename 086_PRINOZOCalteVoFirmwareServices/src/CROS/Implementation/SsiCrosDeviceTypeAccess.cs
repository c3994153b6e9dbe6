/*
 * Reads and changes a device's CROS role (none, receiver or transmitter) through digital parameter
 * values. Setting the role builds one DigitalInstrumentValues batch and commits it. The batch
 * holds the type in both the firmware parameter and its MDA copy, the role-specific defaults from
 * the overridden base hooks, and, when leaving a CROS system, a reset of the pairing and
 * ear-to-ear settings. Reading the role compares the two copies and rewrites the MDA copy from the
 * firmware value when they differ. The hooks start from base-class results or an empty set, remap
 * feature and button IDs read from the current parameter state, and pass the result through
 * GetValidDigitalInstrumentValues.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.CalteVo.FirmwareServices.CROS.Implementation
{
    public class SsiCrosDeviceTypeAccess : CrosDeviceTypeAccessBase
    {
        /// <summary>
        /// Firmware parameter holding the device type as an int. GetCrosDeviceType casts it to
        /// CrosDeviceType and keeps "MDA_CROS/BiCROSDeviceType" equal to it.
        /// </summary>
        private const string CrosDeviceTypeParameter = "StrmE2EXStreamingMode";
        private readonly Logger _logger;

        public SsiCrosDeviceTypeAccess(Logger logger):base(false)
        {
            // The logger is stored after the ThrowIfNull check because GetCrosDeviceType reports a
            // mismatch through it.
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <summary>
        /// Returns true once the commit finishes. Problems arrive as exceptions, not as false. For
        /// example, an undefined enum value throws ArgumentOutOfRangeException before anything is
        /// written.
        /// </summary>
        public override async Task<bool> TrySetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType)
        {
            await setCrosDeviceTypeAsync(desiredCrosDeviceType).ConfigureAwait(false);
            return true;
        }


        /// <summary>
        /// Every call returns the firmware value, never the MDA copy, and the cast does no range
        /// check.
        /// </summary>
        public override CrosDeviceType GetCrosDeviceType()
        {
            int fwCrosDeviceType = _digitalParameterAccess.ReadValue<int>(CrosDeviceTypeParameter);
            int mdaCrosDeviceType = _digitalParameterAccess.ReadValue<int>("MDA_CROS/BiCROSDeviceType");
            if (fwCrosDeviceType != mdaCrosDeviceType)
            {
                _logger.Error("CROS", FormattableString.Invariant($"Inconsistent CROS device type. FW value={fwCrosDeviceType} MDA value={mdaCrosDeviceType}. Automatically overwriting MDA value with FW value."));
                var crosDeviceTypeValues = new DigitalInstrumentValues { ["MDA_CROS/BiCROSDeviceType"] = fwCrosDeviceType };
                // A getter can therefore write to the device. When the copies differ, for example
                // FW=2 and MDA=0, the error is logged, 2 is written to the MDA parameter and
                // committed synchronously, and 2 is returned.
                _digitalParameterAccess.WriteValues(crosDeviceTypeValues, MirroredParameterOption.NoWriteback);
                _digitalParameterAccess.CommitWrites(true);
            }


            return (CrosDeviceType)fwCrosDeviceType;
        }

        /// <summary>
        /// The hooks run before the write, so they read the parameter state the device has before
        /// the change.
        /// </summary>
        private async Task setCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType)
        {
            // Both copies go into the same batch so that GetCrosDeviceType finds them equal
            // afterwards and does not log a mismatch.
            var values = new DigitalInstrumentValues
            {
                [CrosDeviceTypeParameter] = desiredCrosDeviceType,
                ["MDA_CROS/BiCROSDeviceType"] = desiredCrosDeviceType,
            };

            // Each hook receives these indices and writes its per-preset values for every index in
            // the list.
            IReadOnlyList<int> availablePresetIndices = _digitalParameterAccess.AvailablePresetIndices;
            switch (desiredCrosDeviceType)
            {
                case CrosDeviceType.None:
                    values.AddRange(GetDefaultHearingAidOnlyValues(availablePresetIndices));
                    break;
                case CrosDeviceType.Receiver:
                    values.AddRange(GetDefaultCrosReceiverValues(availablePresetIndices));
                    break;
                case CrosDeviceType.Transmitter:
                    values.AddRange(GetDefaultCrosTransmitterValues(availablePresetIndices));
                    break;
                default:
                    // This throws before WriteValues, so an unexpected value leaves the device
                    // unchanged.
                    throw new ArgumentOutOfRangeException(nameof(desiredCrosDeviceType), desiredCrosDeviceType,
                        "Unexpected CROS/BiCROS device type.");
            }

            // GetCrosDeviceType is read before the batch is written, so this compares the old role
            // with the new one, and that call may first commit its own MDA correction. Only a
            // change from a role where IsPartOfCrosSystem holds to None resets the pairing: the
            // paired address becomes "0", four ear-to-ear features are switched off and the NFMI
            // id becomes "1".
            if (GetCrosDeviceType().IsPartOfCrosSystem() && desiredCrosDeviceType == CrosDeviceType.None)
            {
                values["MDA_PairedAidAddress"] = "0";
                values[_parameterIdentifiersProvider.EarToEarMemoryEnabledParameterIdentifier] = false;
                values[_parameterIdentifiersProvider.EarToEarMuteEnabledParameterIdentifier] = false;
                values[_parameterIdentifiersProvider.EarToEarVolumeControlEnabledParameterIdentifier] = false;
                values[_parameterIdentifiersProvider.EarToEarTinnitusEnabledParameterIdentifier] = false;
                values[_parameterIdentifiersProvider.PairedDeviceNFMIIdParameterIdentifier] = "1";
            }
            // The role values, the defaults and any pairing reset are staged together and sent in
            // a single CommitWritesAsync.
            _digitalParameterAccess.WriteValues(values, MirroredParameterOption.NoWriteback);
            await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the same path as TrySetCrosDeviceTypeAsync and differs only in not returning a
        /// result.
        /// </summary>
        [Obsolete("Use TrySetCrosDeviceTypeAsync instead to avoid GetNFMIStatus call to aid.")]
        public override async Task SetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType)
        {
            await setCrosDeviceTypeAsync(desiredCrosDeviceType).ConfigureAwait(false);
        }

        /// <summary>
        /// Always reports hardware support, without asking the device.
        /// </summary>
        public override Task<bool> HasHardwareSupportAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Per preset, the mic mode is set back to local, music adaptation is switched off, and
        /// directionality plus machine-noise and wind-noise adaptation are switched on.
        /// </summary>
        protected override DigitalInstrumentValues GetDefaultHearingAidOnlyValues(IReadOnlyList<int> availablePresetIndices)
        {
            DigitalInstrumentValues values = base.GetDefaultHearingAidOnlyValues(availablePresetIndices);

            foreach (int presetIndex in availablePresetIndices)
            {
                values[_parameterIdentifiersProvider.StrmEarToEarMicModeParameterIdentifier(presetIndex)] = 0; //0 == LocalMic, 1 = CROS receiver/transmitter mic
                values[new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", presetIndex)] = false;
                values[_parameterIdentifiersProvider.EarToEarDirectionalityEnablePerPresetParameterIdentifier(presetIndex)] = true;
                values[_parameterIdentifiersProvider.EarToEarMachineNoiseAdaptionEnableParameterIdentifier(presetIndex)] = true;
                values[_parameterIdentifiersProvider.EarToEarWindNoiseAdaptionEnableParameterIdentifier(presetIndex)] = true;
            }

            // This undoes the receiver mapping: 57 becomes 15 and 58 becomes 16. The receiver set
            // 57/58 from 31, so leaving the receiver role yields 15/16, not 31. Any other current
            // value is left untouched.
            if (_digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier) == 57)
            {
                values[_parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier] = 15;
            }

            if (_digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier) == 58)
            {
                values[_parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier] = 16;
            }
            return GetValidDigitalInstrumentValues(values);
        }

        /// <summary>
        /// Starts from an empty set, not the base result, so only the IDs that need remapping are
        /// written.
        /// </summary>
        protected override DigitalInstrumentValues GetDefaultHearingAidOnlyUserControlValues()
        {
            DigitalInstrumentValues values = new DigitalInstrumentValues();


            // Rotary switch values 22 and 23 become 6 and 7. Any other value adds no entry, so the
            // device keeps its setting.
            var pb1FeatureId = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.DigitalRotarySwitch1FeatureIdParameterIdentifier);
            switch (pb1FeatureId)
            {
                case 22:
                    values[_parameterIdentifiersProvider.DigitalRotarySwitch1FeatureIdParameterIdentifier] = 6; //PresetSelectAdvance => Volume steplock control
                    break;
                case 23:
                    values[_parameterIdentifiersProvider.DigitalRotarySwitch1FeatureIdParameterIdentifier] = 7; //PresetSelectRetard => Volume steplock control
                    break;
            }
            // The second switch uses the same 22→6 and 23→7 mapping.
            var pb2FeatureId = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.DigitalRotarySwitch2FeatureIdParameterIdentifier);
            switch (pb2FeatureId)
            {
                case 22:
                    values[_parameterIdentifiersProvider.DigitalRotarySwitch2FeatureIdParameterIdentifier] = 6; //PresetSelectAdvance => Volume steplock control
                    break;
                case 23:
                    values[_parameterIdentifiersProvider.DigitalRotarySwitch2FeatureIdParameterIdentifier] = 7; //PresetSelectRetard => Volume steplock control
                    break;
            }
            var pb1ShortPressFeatureActionId = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.PushButton1FeatureIdShortPressReleaseParameterIdentifier);
            int pb1ExtendedPressActionId = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressParameterIdentifier);
            var pb1ExtendedPressReleaseActionId = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressReleaseParameterIdentifier);

            // Values not listed below pass through unchanged.
            var physicalAction = pb1ShortPressFeatureActionId; //Starting with default mapping
            switch (pb1ShortPressFeatureActionId)
            {
                case 22: //PresetSelectAdvance => Volume steplock control
                    physicalAction = 6;
                    break;
                case 23: //PresetSelectRetard => Volume steplock control
                    physicalAction = 7;
                    break;
                case 24: //PresetSelectAdvanceRetard => TogglePreset
                    physicalAction = 8;
                    break;
                case 25: //PresetSelectAdvanceRetardToggle => CycleProgram
                    physicalAction = 9;
                    break;
                // Feature IDs 49 to 52 have no equivalent here, so they are cleared to 0.
                case 49:
                case 50:
                case 51:
                case 52:
                    physicalAction = 0; //Unmapped 
                    break;
                case 54: //Audio Input Switching = Select stream source when Auto Switch = OFF
                    // Should be mapped to AnalogInput1 (2) based on the hearing aid type
                    physicalAction = 2;
                    break;
            }
            // Worked example: if short press and extended release are both 22, both become 6. If
            // the extended release were 30 while the short press is 22, it becomes 0.
            values[_parameterIdentifiersProvider.PushButton1FeatureIdShortPressReleaseParameterIdentifier] = physicalAction;
            // Make sure short press and long press use the same mapping
            values[_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressReleaseParameterIdentifier] = pb1ShortPressFeatureActionId == pb1ExtendedPressReleaseActionId ? physicalAction : 0;
            // Quick fix to align UI with actual states
            if (pb1ExtendedPressActionId == 17)
                values[_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressParameterIdentifier] = 1;
            // When the stored extended-press ID is 17, which GetUserControlValuesForCrosDevice
            // writes, it is set back to 1.
            return GetValidDigitalInstrumentValues(values);
        }

        protected override DigitalInstrumentValues GetDefaultCrosReceiverValues(IReadOnlyList<int> availablePresetIndices)
        {
            DigitalInstrumentValues values = base.GetDefaultCrosReceiverValues(availablePresetIndices);

            // Only the value 31 is remapped, to 57 for the active ID and 58 for the inactive ID.
            // GetDefaultHearingAidOnlyValues looks for these numbers.
            if (_digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier) == 31)
            {
                values[_parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier] = 57;
            }

            if (_digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier) == 31)
            {
                values[_parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier] = 58;
            }

            // Per preset, phone streaming is set to Primary, music adaptation is switched on and
            // the mic mode is set to 2.
            foreach (int presetIndex in availablePresetIndices)
            {
                values[_parameterIdentifiersProvider.StrmEarToEarPhoneStreamingModeParameterIdentifier(presetIndex)] = 0; //0 == Primary, 1 == EarToEar 
                values[new ParameterIdentifier("E2E_AEC_MusicAdaptEnable", presetIndex)] = true;
                values[_parameterIdentifiersProvider.StrmEarToEarMicModeParameterIdentifier(presetIndex)] = 2;
                // The noise reduction mode is read only for presets that contain the parameter, so
                // presets without it are skipped. Only mode 1 is changed, to 3.
                if (_digitalParameterAccess.Contains(_parameterIdentifiersProvider.NoiseReductionModeParameterIdentifier(presetIndex)))
                {
                    if (_digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.NoiseReductionModeParameterIdentifier(presetIndex)) == 1) //NoiseReductionMode
                    {
                        values[_parameterIdentifiersProvider.NoiseReductionModeParameterIdentifier(presetIndex)] = 3; //NoiseReductionModeCrosReceiver
                    }
                }
            }
            return GetValidDigitalInstrumentValues(values);
        }

        protected override DigitalInstrumentValues GetDefaultCrosTransmitterValues(IReadOnlyList<int> availablePresetIndices)
        {
            DigitalInstrumentValues values = base.GetDefaultCrosTransmitterValues(availablePresetIndices);

            foreach (int presetIndex in availablePresetIndices)
            {
                // Per preset, public streaming is set to Primary, the feedback canceller is
                // switched off, its adaptation rate is set to 2, and the tinnitus stimulus is
                // switched off. The tinnitus parameter name is built with invariant formatting
                // from the preset index.
                values[new ParameterIdentifier("StrmPublicStreamingMode", presetIndex)] = 0; //0 == Primary, 1 == PublicStream
                values[_parameterIdentifiersProvider.FeedbackCancellerModeParameterIdentifier(presetIndex)] = false;
                values[_parameterIdentifiersProvider.FbcOpmAdaptationRateParameterIdentifier(presetIndex)] = 2;
                values[new ParameterIdentifier(FormattableString.Invariant($"MDA_TinnitusStimulusShape[{presetIndex}]"))] = 0; //OFF
            }
           
            // These lists always have six entries, with only the first memory enabled, whatever
            // availablePresetIndices contains.
            values[_parameterIdentifiersProvider.MemoryEnable] = new List<bool>() { true, false, false, false, false, false };
            values[_parameterIdentifiersProvider.WirelessMemoryEnable] = new List<bool>() { true, false, false, false, false, false };

            // Balance is switched on. Public streaming, automatic stream switching and accessory
            // in-field pairing are switched off.
            values["BalanceControl_GlobalBalanceEnable"] = true;
            values["StrmPublicStreamingEnable"] = false;
            values["StreamingAutoSwitchEnable"] = false;
            values["AccessoryInfieldPairingEnable"] = false;
            // The GMR feature IDs are cleared to 0. A later switch to hearing-aid-only therefore
            // finds neither 57 nor 58 and leaves them at 0.
            values[_parameterIdentifiersProvider.FeatureIdGmrActiveParameterIdentifier] = 0;
            values[_parameterIdentifiersProvider.FeatureIdGmrInactiveParameterIdentifier] = 0;
            return GetValidDigitalInstrumentValues(values);
        }

        /// <summary>
        /// Maps button actions in the opposite direction to
        /// GetDefaultHearingAidOnlyUserControlValues: 18 becomes 54 here and 54 becomes 2 there,
        /// and 17 written here becomes 1 there.
        /// </summary>
        protected override DigitalInstrumentValues GetUserControlValuesForCrosDevice()
        {
            DigitalInstrumentValues values = new DigitalInstrumentValues();

            var pb1PhysicalShortPressAction = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.PushButton1FeatureIdShortPressReleaseParameterIdentifier);
            int pb1PhysicalLongPressAction = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressParameterIdentifier);
            var pb1PhysicalLongPressReleaseAction = _digitalParameterAccess.ReadValue<int>(_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressReleaseParameterIdentifier);

            // The extended release is remapped too only when it matched the short press.
            if (pb1PhysicalShortPressAction == 18) //ToggleInput
                                                   //Map Short/Long press to 'Select stream source when Auto Switch = OFF'
            {
                values[_parameterIdentifiersProvider.PushButton1FeatureIdShortPressReleaseParameterIdentifier] = 54; // Audio Input Switching = Select stream source when Auto Switch = OFF

                if (pb1PhysicalShortPressAction == pb1PhysicalLongPressReleaseAction)
                {
                    values[_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressReleaseParameterIdentifier] = 54; // Audio Input Switching = Select stream source when Auto Switch = OFF
                }
            }

            // Worked example: short=18, long=1, release=33. The short press becomes 54, and the
            // release is left by the first block because 33≠18. Then this block sets the long
            // press to 17 and the release to 0.
            if (pb1PhysicalLongPressAction == 1 && pb1PhysicalLongPressReleaseAction == 33) //50% VC
            {
                values[_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressParameterIdentifier] = 17; //IncreaseVolumeSteplock Otherwise long press on receiver sends volume up/down continuously.
                values[_parameterIdentifiersProvider.PushButton1FeatureIdExtendedPressReleaseParameterIdentifier] = 0;
            }
            return GetValidDigitalInstrumentValues(values);
        }

        public enum CrosBiCrosMode
        {
            HearingAidOnly = 0,
            Cros = 1,
            BiCros = 2
        }
        
    }
}
