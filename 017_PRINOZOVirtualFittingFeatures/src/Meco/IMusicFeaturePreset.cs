using System;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// The music settings of one preset: whether it is a dedicated music preset and how its modeled music gain
    /// stands to the target.
    /// </summary>
    public interface IMusicFeaturePreset : IFeaturePreset
    {
        /// <summary>
        /// Raised when the modeled music response of the preset changes.
        /// </summary>
        event EventHandler<ModelChangedEventArgs> MusicModelChanged;

        bool IsDedicatedMusicEnabled { get; }

        bool MusicRulesAreUnsupported { get; }

        bool SkipCompressionRatioConstraints { get; }

        double AverageGainForSoftMusic(int productChannelIndex);

        double AverageGainForLoudMusic(int productChannelIndex);

        double GainTargetForSoftMusic(int productChannelIndex);

        double GainTargetForLoudMusic(int productChannelIndex);
    }
}
