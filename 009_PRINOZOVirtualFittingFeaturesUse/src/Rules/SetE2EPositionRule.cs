using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Handles logic for enabling E2E if necessary, and determining the E2E position of the gesture
    /// </summary>
    public class SetE2EPositionRule
    {
        private readonly IGestureAdjustment _gesture;
        private readonly IDeserializationNotifier _deserializationNotifier;
        private readonly CrosDeviceType _crosDeviceType;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IAudioInputFeature _audioInputFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly bool _forcesMemoryE2EForPhoneStreaming;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly IReadOnlyCollection<UserControlFunctionType> _functionsWhereE2EShouldBeForcedOn;

        /// <summary>
        /// Constructs a rule for enabling or disabling E2E on a gesture.
        /// </summary>
        /// <param name="gesture"> Gesture adjustment to store E2E information in. </param>
        /// <param name="deserializationNotifier">Dependency required for knowing when deserialization is happening.</param>
        /// <param name="crosDeviceType">The type of the cros device.</param>
        /// <param name="fittingConfigurationFeature">The fitting configuration feature.</param>
        /// <param name="audioInputFeature">The current audio input feature.</param>
        /// <param name="forcesMemoryE2EForPhoneStreaming">Feature level setting that determines if the user can override the memory user control E2E, due to phone streaming</param>
        /// <param name="environmentsFeature">The current environment feature.</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration version.</param>
        /// <param name="functionsWhereE2EShouldBeForcedOn">Functions where E2E should be forced on.</param>
        public SetE2EPositionRule(IGestureAdjustment gesture, IDeserializationNotifier deserializationNotifier,
             CrosDeviceType crosDeviceType,
             IFittingConfigurationFeature fittingConfigurationFeature, IAudioInputFeature audioInputFeature,
             bool forcesMemoryE2EForPhoneStreaming, IEnvironmentsFeature environmentsFeature,
             FirmwareConfigurationVersion firmwareConfigurationVersion,
             IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
        {
            _gesture = gesture.ThrowIfNull(nameof(gesture));
            _deserializationNotifier = deserializationNotifier.ThrowIfNull(nameof(deserializationNotifier));
            _crosDeviceType = crosDeviceType;
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _audioInputFeature = audioInputFeature;
            _forcesMemoryE2EForPhoneStreaming = forcesMemoryE2EForPhoneStreaming;
            _environmentsFeature = environmentsFeature;
            _firmwareConfigurationVersion = firmwareConfigurationVersion;
            _functionsWhereE2EShouldBeForcedOn = functionsWhereE2EShouldBeForcedOn.ThrowIfNull(nameof(functionsWhereE2EShouldBeForcedOn));
        }

        /// <summary>
        /// Updates whether E2E is enabled or not.
        /// </summary>
        /// <param name="updateOnlyState">Indicates if only the enabled or disabled state should update.</param>
        public void Apply(bool updateOnlyState = false)
        {
            // An unpaired aid gets E2E disabled and nothing else, so the stored E2E position is
            // left as it was.
            if (!_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                _gesture.EarToEarAdjustment.Enabled = false;
                return;
            }

            var isReceiver = _crosDeviceType.IsCrosReceiver();
            // While loading or announcing a completed load, only the enabled state is recomputed,
            // so the deserialized E2E position is kept rather than overwritten with a default.
            if (_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted)
            {
                _gesture.EarToEarAdjustment.Enabled = EnableE2E(_gesture.Position, isReceiver, _firmwareConfigurationVersion, _functionsWhereE2EShouldBeForcedOn);
            }
            else
            {
                bool e2eEnabled = EnableE2E(_gesture.Position, isReceiver, _firmwareConfigurationVersion, _functionsWhereE2EShouldBeForcedOn);
                // The default position is on only for eligible functions on a non-receiver whose
                // patient BLE is not blocked; a null IsPatientBleBlocked counts as not blocked.
                bool desiredE2EPositionState = _gesture.Position.IsEligibleForE2E(_firmwareConfigurationVersion) && !isReceiver && _fittingConfigurationFeature.IsPatientBleBlocked?.Position != true;

                // With updateOnlyState the position is still changed when E2E ends up disabled, so
                // a control the user cannot change still carries the default.
                bool shouldUpdate = !updateOnlyState || !e2eEnabled;
                if ((_gesture.EarToEarAdjustment.Position != desiredE2EPositionState) && shouldUpdate)
                {
                    // The adjustment is enabled first so that the position write is taken; the
                    // final enabled state is set straight afterwards.
                    _gesture.EarToEarAdjustment.Enabled = true;
                    _gesture.EarToEarAdjustment.Position = desiredE2EPositionState;
                }

                _gesture.EarToEarAdjustment.Enabled = e2eEnabled;
            }
        }

        /// <summary>
        /// Gives whether the user may change E2E for this function. A receiver or a blocked patient
        /// BLE always gives false.
        /// </summary>
        private bool EnableE2E(UserControlFunction function, bool isReceiver, FirmwareConfigurationVersion fwConfigVersion, IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn)
        {
            if (isReceiver || (_fittingConfigurationFeature.IsPatientBleBlocked?.Position ?? false))
            {
                return false;
            }

            var e2eEnabled = function.CanE2EBeChangedByUser(fwConfigVersion, functionsWhereE2EShouldBeForcedOn);
            if (e2eEnabled && function.IsMemoryChange())
            {
                // A null audio input feature counts as no phone streaming. A preset with a null
                // streaming mode or with the mode Off does not count.
                var hasPhoneStreaming = _audioInputFeature?.FeaturePresets.Any(x => x.Ear2EarPhoneStreamingMode != null && x.Ear2EarPhoneStreamingMode.Position != PhoneStreamingMode.Off) ?? false;
                // Any automatic environment preset disables E2E for memory changes, whatever the
                // phone streaming setting.
                var disableE2E = (hasPhoneStreaming && _forcesMemoryE2EForPhoneStreaming) ||
                    _environmentsFeature.FeaturePresets.Any(x => x.Environment.Position.IsAutomaticEnvironment);
                if (disableE2E)
                {
                    // If we want to disable E2E for memory controls due to fitting-config feature settings or due to environments feature array size constraints
                    return false;
                }
            }

            return e2eEnabled;
        }
    }
}
