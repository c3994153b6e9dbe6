using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Definition of the tinnitus stimulus of one hearing aid: its level controls shared by all presets and the
    /// custom stimulus measured for the wearer.
    /// </summary>
    public interface ITinnitusFeature : IHasFeaturePresets<ITinnitusFeaturePreset>, IFeature, IModelInputTinnitusStimulus
    {
        /// <summary>
        /// Raised when a change of reserve output, attenuation limit or step size is complete.
        /// </summary>
        event EventHandler<AdjustmentChangedEventArgs> TinnitusAdjustmentChangeComplete;

        IAdjustment<int> ReserveOutput { get; }

        IAdjustment<int> AttenuationLimit { get; }

        IAdjustment<int> StepSize { get; }

        bool ShouldFollowDigitalRotaryRules { get; }

        ITinnitusCustomStimulusSubFeature CustomStimulusSubFeature { get; }

        /// <summary>
        /// The highest reserve output position that leaves the stimulus level of every preset as it is.
        /// </summary>
        int? GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel();

        IReadOnlyList<int> GetPresetsWhereResponseWouldBeAffectedIfReserveOutputWereSetToASpecificPosition(int position);

        int GetDefaultReserveOutputPosition();
    }
}
