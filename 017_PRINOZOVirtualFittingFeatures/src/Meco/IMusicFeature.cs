using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Definition of the music feature: the dedicated music presets, modeled on a clone of the hearing aid.
    /// </summary>
    public interface IMusicFeature : IHasFeaturePresets<IMusicFeaturePreset>, IFeature, IPresetMovementListener, IMatrixChangeListener
    {
        /// <summary>
        /// Raised when <see cref="ClonedVHA"/> is replaced.
        /// </summary>
        event EventHandler ClonedVhaChanged;

        bool SupportsFineTuning { get; }

        IVirtualHearingAid ClonedVHA { get; }
    }
}
