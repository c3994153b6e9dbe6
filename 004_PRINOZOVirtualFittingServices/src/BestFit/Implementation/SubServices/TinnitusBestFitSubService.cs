/*
 * Turns tinnitus stimulation off during best fit for a preset whose environment is not the
 * tinnitus environment, but only while the stimulus mode adjustment is enabled. Per
 * NeedsToRunAfter, it runs after the tinnitus target-match sub-service.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class TinnitusBestFitSubService : BestFitSubServiceBase
    {
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            var tinnitusPreset = _tinnitusFeature?.FeaturePresets[presetIndex];
            var environmentPreset = _environmentsFeature?.FeaturePresets[presetIndex];
            
            // Requires an environments preset at this index whenever the tinnitus preset is
            // non-null, because its Environment is read without a null check.
            if (tinnitusPreset != null
                && tinnitusPreset.TinnitusStimulusMode.Enabled
                && environmentPreset.Environment.Position != EnvironmentName.Tinnitus)
            {
                // Modulation and microphone mute are cleared with SetPositionEvenIfDisabled before
                // the mode itself is switched off through the plain Position setter.
                tinnitusPreset.RateOfStimulusModulation.SetPositionEvenIfDisabled(TinnitusModulation.Off);
                tinnitusPreset.IsMicrophoneMuted.SetPositionEvenIfDisabled(false);
                tinnitusPreset.TinnitusStimulusMode.Position = TinnitusStimulusMode.Off;
            }
        }

        /// <summary>
        /// A new list is built on each read of this ordering constraint.
        /// </summary>
        public override IReadOnlyList<Type> NeedsToRunAfter => new List<Type> { typeof(TinnitusTargetMatchBestFitSubService) };
    }
}
