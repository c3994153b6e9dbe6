namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
    using System.Collections.Generic;
    using PRINOZO.Common.ComponentFramework;
    using ComponentFramework.Data;
    using Features.Framework;
    using Features.Framework.Adjustments;
    using Features.Framework.PositionMaps;
    using Features.Tinnitus;
	using TargetMatch;
	using Features.Tinnitus.Implementation;

    /// <summary>
    /// Implementation of the environments sub-service for tinnitus using the ITinnitusFeature
    /// </summary>
    public class TinnitusEnvironmentsSubService : EnvironmentsSubServiceBase
    {
        /// <summary>
        /// Both fields are filled by the component framework through NeedsDependency rather than by
        /// the factory, which only calls the parameterless constructor.
        /// </summary>
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;
		[NeedsDependency]
		private readonly ITinnitusTargetMatchService _tinnitusTargetMatch;

        #region IVirtualFittingService

        #region VirtualFittingServiceBase

        /// <inheritdoc />
        public override IReadOnlyList<System.Type> NeedsToRunAfter => new[] { typeof(PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation.PresetEnabledEnvironmentSubService) };

        #endregion

        #endregion

        /// <summary>
        /// Gets the default tinnitus stimulus mode.
        /// </summary>
        public static TinnitusStimulusMode GetDefaultTinnitusStimulusMode(EnvironmentName environment, IPositionMap<TinnitusStimulusMode> stimulusModePositionMap)
        {
            // The mapping is Tinnitus to a sound, MaskMode to no change, and every other
            // environment to Off, so leaving the Tinnitus environment switches the stimulus off.
            if (environment == EnvironmentName.Tinnitus)
            {
                // Make sure we still have a tinnitus target match. This is not guaranteed anymore, for example for BE2 with this particular update.
                if (!stimulusModePositionMap.ContainsPosition(TinnitusStimulusMode.AudiogramShaped))
                {
                    // White noise is the fallback when the position map has no audiogram-shaped
                    // position, so the returned mode is always one the map contains.
                    return TinnitusStimulusMode.WhiteNoise;
                }

                return TinnitusStimulusMode.AudiogramShaped;
            }

            if (environment == EnvironmentName.MaskMode)
            {
                // Null tells the caller to keep the current stimulus mode, so MaskMode keeps
                // whatever the user has selected.
                return null;
            }

            return TinnitusStimulusMode.Off;
        }

        /// <inheritdoc />
        public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
        {
            // Get Environment of the current preset
            var environment = GetEnvironmentAdjustment(targetPresetIndex, true);

            // Get Tinnitus Preset of the current preset
            var tinnitusPreset = GetTinnitusFeaturePreset(targetPresetIndex);

            // Get the specified Stimulus mode
            var stimulusMode = tinnitusPreset?.TinnitusStimulusMode;

            // A missing tinnitus feature or preset gives a null stimulus mode, and then nothing is
            // changed, not even the Enabled flag.
            if (stimulusMode != null)
            {
                // Update stimulus mode only if position changes are allowed.
                if (allowPositionChanges)
                {
                    // environment.Position is read without a null check, so an environment
                    // adjustment must exist for the target preset whenever a tinnitus stimulus
                    // mode exists.
                    TinnitusStimulusMode targetStimulusMode = GetDefaultTinnitusStimulusMode(environment.Position, stimulusMode.PositionMap);

                    // The MaskMode case lands here as null, so neither a position change nor a
                    // target match happens for it.
                    if (targetStimulusMode != null)
                    {
                        // When the position changes, no target match is called from this method,
                        // so the bands are matched here only when the mode is already the default.
                        if (targetStimulusMode != stimulusMode.Position)
                        {
                            // The change is routed through the helper rather than assigned
                            // directly, so any extra handling the helper applies to a position
                            // change also applies here.
                            EnvironmentChangeAdjustmentHelper.ExecutePositionChangeAction(stimulusMode, adj => adj.Position = targetStimulusMode);
                        }

                        // Check if we we should do target match again
                        else if (stimulusMode.Position != TinnitusStimulusMode.Off)
                        {
							// This runs only when the mode is already the non-Off default, so
							// staying in the Tinnitus environment re-matches the bands against the
							// audiogram.
							_tinnitusTargetMatch.MatchTinnitusBandsUsingAudiogram(targetPresetIndex);
                        }
                    }
                }

                // Enable tinnitus based on the environment.
                stimulusMode.Enabled = environment.IsTinnitusCompatible() && !tinnitusPreset.IsAutoStreamingPreset;
            }
        }

        #region private helper methods

        /// <summary>
        /// This returns null when the tinnitus feature is absent, but an out-of-range presetIndex
        /// is not checked here.
        /// </summary>
        private ITinnitusFeaturePreset GetTinnitusFeaturePreset(int presetIndex)
        {
            return _tinnitusFeature?.FeaturePresets[presetIndex];
        }

        #endregion
    }
}
