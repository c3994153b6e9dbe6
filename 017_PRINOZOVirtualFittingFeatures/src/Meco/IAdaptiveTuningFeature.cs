using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Definition of adaptive tuning: how the gain offsets of the adaptive environments follow the fitted gain.
    /// </summary>
    public interface IAdaptiveTuningFeature : IFeature, IDependencyResolutionListener, IBinauralDependencyResolutionListener,
        IStarNormalPresetIndexChangedListener
    {
        IAdjustment<AdaptiveTuningMode> AdaptiveTuningMode { get; }

        IAdjustment<bool> AlwaysOnAdaptiveTuning { get; }

        /// <summary>
        /// Holds back the recalculation of the adaptive tuning values until the returned object is disposed.
        /// </summary>
        IDisposable SuppressAdaptiveTuning();

        void UpdateAdaptiveTuningValues();

        void UpdateGetMaxStableGainWithMostFeedbackPotentialSpectrumFunc(Func<int, Spectrum> getGainLimitsFunc);
    }
}
