/*
 * Declares the target-generation service contract with two small value types: event arguments that
 * carry an optional preset index, and an immutable options object. Options compare by value on
 * their single flag, so two separately built instances with the same setting are equal under ==,
 * != and Equals and hash alike.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration
{
    public class TargetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The preset index defaults to null, which the interface documents as meaning the targets
        /// changed for all presets.
        /// </summary>
        public TargetChangedEventArgs(int? presetIndex = null)
        {
            PresetIndex = presetIndex;
        }

        public int? PresetIndex { get; }
    }

    public class TargetGenerationOptions
    {
        public TargetGenerationOptions(bool skipApplicationOfMinimizeVentInteractionAlgorithmToTargets = false)
        {
            SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets =
                skipApplicationOfMinimizeVentInteractionAlgorithmToTargets;
        }

        public bool SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets { get; }

        /// <summary>
        /// Shared instance with the flag false; because equality is by value, new
        /// TargetGenerationOptions() compares equal to it.
        /// </summary>
        public static TargetGenerationOptions Default { get; } =
            new TargetGenerationOptions(skipApplicationOfMinimizeVentInteractionAlgorithmToTargets: false);

#region Equalities
        /// <summary>
        /// The same reference, including both null, gives true; a null left side gives false
        /// through the null-conditional, and a null right side reaches Equals, which returns false.
        /// </summary>
        public static bool operator == (TargetGenerationOptions p1, TargetGenerationOptions p2)
        {
            if (ReferenceEquals(p1, p2))
                return true;

            return (p1?.Equals(p2)).GetValueOrDefault();
        }

        public static bool operator != (TargetGenerationOptions p1, TargetGenerationOptions p2)
        {
            if (ReferenceEquals(p1, p2))
                return false;

            // When exactly one side is null the options are unequal, and this returns before
            // Equals is called.
            if(p1 is null || p2 is null)
                return true;
            
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            var target = obj as TargetGenerationOptions;

            // The 'is object' test makes a null or non-options argument unequal; otherwise only
            // the flag is compared.
            return target is object && 
                target.SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets == 
                    SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets;
        }

        /// <summary>
        /// The hash depends only on the flag, matching Equals; unchecked lets the constant product
        /// wrap instead of failing to compile.
        /// </summary>
        public override int GetHashCode() => 
            unchecked(-923884601 * -1521134295) + 
            SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets.GetHashCode();

#endregion
    }

    /// <summary>
    /// Generates the gain targets of the presets of a hearing aid from the audiogram and the chosen fitting formula.
    /// </summary>
    public interface ITargetGenerationService : IStatelessVirtualFittingService
    {
        /// <summary>
        /// Raised when the targets change, for one preset or (preset index null) for all.
        /// </summary>
        event EventHandler<TargetChangedEventArgs> Changed;

        PRINOZO.VirtualFitting.Features.Framework.EventSuppression.ITargetChangedEventSuppressor TargetChangedEventSuppressor { get; }

        ITarget GenerateTarget(int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit,
            InputStimulusType inputStimulusType, int? binauralCorrectionOverride = null, EnvironmentName environmentOverride = null);

        /// <summary>
        /// Takes the fitting formula explicitly; GenerateTarget has no formula parameter but takes
        /// the remaining arguments alike.
        /// </summary>
        ITarget GenerateTargetForFittingFormula(FittingFormulaName fittingFormula, int presetIndex, IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, int? binauralCorrectionOverride = null,
            EnvironmentName environmentOverride = null);

        /// <summary>
        /// The audiogram's thresholds in SPL for the given coupler; null where the formula gives none.
        /// </summary>
        Spectrum GetSplThresholds(CouplerMode couplerMode);
    }
}
