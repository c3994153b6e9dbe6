using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The tinnitus stimulus of one preset: its mode, modulation, band levels and whether the microphone is muted.
    /// </summary>
    public interface ITinnitusFeaturePreset : IFeaturePreset
    {
        IAdjustment<TinnitusModulation> RateOfStimulusModulation { get; }

        IAdjustment<TinnitusStimulusMode> TinnitusStimulusMode { get; }

        IReadOnlyList<IAdjustment<int>> Bands { get; }

        IAdjustment<bool> IsMicrophoneMuted { get; }

        IEnvironmentsFeaturePreset EnvironmentPreset { get; }

        bool IsAutoStreamingPreset { get; }

        IEnumerable<int> TinnitusTherapySubBandShaping { get; }

        /// <summary>
        /// The highest reserve output position that leaves the stimulus level of this preset as it is.
        /// </summary>
        int GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel();

        // the memory copy of the tinnitus panel (096) copies a preset's tinnitus settings through it
        /// <summary>
        /// Copies this preset's tinnitus settings to the target preset; false when nothing was copied.
        /// </summary>
        bool CopyTo(int targetPresetIndex);
    }
}
