/*
 * Sets the digital volume control range to a fixed position during best fit, but only for the
 * preset that the environments feature reports as its star normal preset. The constructor takes
 * the volume control feature, the hearing aid configuration and the user controls feature. The
 * environments feature field carries a NeedsDependency attribute and is not set by the
 * constructor. ApplyBestFitSingle reads that field first, so it must hold a value before any call.
 */
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Best Fit service used to preview Volume control during the best fit operation
    /// </summary>
    public class VolumeControlBestFitSubService : BestFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentFeature;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly IUserControlsFeature _userControlsFeature;
        /// <summary>
        /// Fixed position written to the digital volume control range for the star normal preset
        /// during best fit.
        /// </summary>
        private const int DefaultRange = 20;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeControlBestFitSubService"/> class.
        /// </summary>
        /// <param name="volumeControlFeature">The volume control feature.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="userControlsFeature">The user controls feature.</param>
        public VolumeControlBestFitSubService(
            IVolumeControlFeature volumeControlFeature,
            IHearingAidConfiguration hearingAidConfiguration,
            IUserControlsFeature userControlsFeature)
        {
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _userControlsFeature = userControlsFeature.ThrowIfNull(nameof(userControlsFeature));
        }

        /// <inheritdoc />
        public override void ApplyBestFitSingle(int presetIndex, 
            ITarget target, 
            PatientAgeGroup patientAgeGroup, 
            BestFitSideContext bestFitSideContext, 
            BestFitPreferences preferences)
        {
            var expectedPresetIndex = _environmentFeature.GetStarNormalPresetIndex();

            // Any other preset index returns without changes. For example, if the star normal
            // preset is 0, a call for preset 2 does nothing.
            if (presetIndex != expectedPresetIndex)
            {
                return;
            }

            var digitalVolumeControlRange = _volumeControlFeature.DigitalVolumeControlRange;
            // Leaves the range untouched when reserve gain adjustment is allowed or when there is
            // no digital volume control range. The null test also keeps the Position write below
            // from running on a null range.
            if (_volumeControlFeature.AllowsReserveGainAdjustment || digitalVolumeControlRange == null)
            {
                // applies to bary only
                return;
            }

            var isTouchToneRemoteControlAvailable = _userControlsFeature.IsTouchToneRemoteControlEnabled?.Position == true;
            digitalVolumeControlRange.Position = DefaultRange;
        }
    }
}
