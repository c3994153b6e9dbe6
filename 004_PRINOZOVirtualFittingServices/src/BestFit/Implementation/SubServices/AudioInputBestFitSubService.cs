/*
 * Applies best-fit audio input defaults. It turns on GMRActiveE2E when it is enabled, sets the
 * telephone release time to five seconds, and, when the feature also implements IAudioInputAccess,
 * updates the giant magneto-resistance state with false.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class AudioInputBestFitSubService : BestFitSubServiceBase
    {
        [NeedsDependency] private readonly IAudioInputFeature _audioInputFeature;

        /// <summary>
        /// presetIndex is not used; every setting here belongs to the feature, so each preset pass
        /// writes the same values.
        /// </summary>
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // The property pattern matches only a non-null, enabled adjustment.
            if (_audioInputFeature?.GMRActiveE2E is { Enabled: true } giantMagnetoResistanceActiveIndicatorActive)
            {
                giantMagnetoResistanceActiveIndicatorActive.Position = true;
            }

            ApplyBestFitToTelephoneReleaseTimeAdjustment();
            if (_audioInputFeature is IAudioInputAccess audioInputAccess)
            {
                audioInputAccess.UpdateGiantMagnetoResistanceState(false);
            }
        }

        private void ApplyBestFitToTelephoneReleaseTimeAdjustment()
        {
            if (_audioInputFeature.TelephoneReleaseTime != null)
            {
                _audioInputFeature.TelephoneReleaseTime.Position = TelephoneReleaseTime.FiveSeconds;
            }
        }
    }
}
