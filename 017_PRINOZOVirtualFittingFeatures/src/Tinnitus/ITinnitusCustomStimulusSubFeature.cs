using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The measurements of the tinnitus wizard from which a custom stimulus is made.
    /// </summary>
    public interface ITinnitusCustomStimulusSubFeature
    {
        event EventHandler MinimumDetectionLevelsChanged;

        event EventHandler MinimumMaskingLevelsChanged;

        event EventHandler TinnitusWizardHasBeenRunChanged;

        IReadOnlyList<int> MinimumDetectionLevels { get; set; }

        IReadOnlyList<int> MinimumMaskingLevels { get; set; }

        IReadOnlyList<bool> CouldNotTestMinimumMaskingLevels { get; set; }

        bool TinnitusWizardHasBeenRun { get; set; }

        bool ValuesAreValidForCustomStimulus();
    }
}
