/*
 * Maintains both the position and the enabled flag of the audio input feature's GMRActiveE2E
 * adjustment. The position is recomputed only when Apply is called with updatePosition true. It
 * depends on the GMR response event, on whether any environment preset is automatic, and on how
 * the telephone sensor user control is set up. The enabled flag is recomputed on every call.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class UpdateGMRActiveE2ERule
    {
        private readonly IAudioInputFeature _audioInputFeature;
        private readonly IReadOnlyAdjustment<AutomaticTelephoneResponseEvent> _automaticTelephoneResponseEvent;
        private readonly IUserControlsFeature _userControlsFeature;
        /// <summary>
        /// Stored as given, without the null check the other dependencies get.
        /// </summary>
        private readonly CrosDeviceType _crosDeviceType;
        private readonly IEnvironmentsFeature _environmentsFeature;

        public UpdateGMRActiveE2ERule(IAudioInputFeature audioInputFeature, IReadOnlyAdjustment<AutomaticTelephoneResponseEvent> automaticTelephoneResponseEvent,
            IUserControlsFeature userControlsFeature, CrosDeviceType crosDeviceType, IEnvironmentsFeature environmentsFeature)
        {
            _audioInputFeature = audioInputFeature.ThrowIfNull(nameof(audioInputFeature));
            _automaticTelephoneResponseEvent = automaticTelephoneResponseEvent.ThrowIfNull(nameof(automaticTelephoneResponseEvent));
            _userControlsFeature = userControlsFeature.ThrowIfNull(nameof(userControlsFeature));
            _crosDeviceType = crosDeviceType;
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
        }

        public void Apply(bool updatePosition = true)
        {
            // Shared by the position calculation and the enabled flag below.
            var gmrDisabled = _automaticTelephoneResponseEvent.Position == AutomaticTelephoneResponseEvent.GiantMagnetoresistanceDisabled;

            if (updatePosition)
            {
                // One automatic environment among all presets is enough; an empty preset list
                // gives false.
                var hasAutomaticEnvironment = _environmentsFeature.FeaturePresets.Any(x => x.Environment.Position.IsAutomaticEnvironment);
                // Example: GMR not disabled, one automatic environment and the telephone sensor
                // control disabled gives true. If the sensor control is enabled, it must also be
                // set ear-to-ear for the result to be true.
                var activeE2E = !gmrDisabled && hasAutomaticEnvironment &&
                                (_userControlsFeature.IsUserControlTypeEnabled(UserControlFunctionType.TelephoneSensor) == false || _userControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.TelephoneSensor));
                // The position is written only when it differs, after first enabling the
                // adjustment. The enabled flag is reassigned below in every case.
                if (_audioInputFeature.GMRActiveE2E.Position != activeE2E)
                {
                    _audioInputFeature.GMRActiveE2E.Enabled = true;
                    _audioInputFeature.GMRActiveE2E.Position = activeE2E;
                }
            }
            var telephoneSensor = _userControlsFeature.IsUserControlTypeEnabled(UserControlFunctionType.TelephoneSensor);
            // ForcesMemoryE2EForPhoneStreaming disables the adjustment outright. Otherwise it is
            // enabled only when GMR is not disabled, the device is not part of a CROS system and
            // the telephone sensor control is not enabled.
            if (_userControlsFeature.ForcesMemoryE2EForPhoneStreaming)
                _audioInputFeature.GMRActiveE2E.Enabled = false;
            else
                _audioInputFeature.GMRActiveE2E.Enabled = !gmrDisabled && !_crosDeviceType.IsPartOfCrosSystem() && !telephoneSensor;
        }
    }
}
