/*
 * Exposes the tinnitus feature's custom-stimulus levels in acoustic units, while the feature
 * stores them as digital values. Getters convert each band's digital value through the modeling
 * service, and setters convert back before writing. A list's position is used as the band index.
 * The coupler-mode getters return the acoustic levels as they are for coupler-mounted mode, and
 * run them through real-ear conversion for any other mode. OnDependenciesResolved subscribes to
 * the sub-feature's change events and re-raises them with this service as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Services.Tinnitus.Implementation
{
    /// <summary>
    /// Adds a thin interface to get the data from the feature using acoustic rather than digital level
    /// </summary>
    public class TinnitusCustomAcousticStimulusService : ITinnitusCustomAcousticStimulusService
    {
        #region Injected objects

#pragma warning disable 649 // 649 - The compiler is not able to see that objects are injected.
        /// <summary>
        /// Filled in through reflection by the component framework. Every member below dereferences
        /// it, so no member can be used before injection.
        /// </summary>
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;

        [NeedsDependency]
        private readonly ITinnitusModelingServiceInternal _tinnitusModelingService;
#pragma warning restore 649

        #endregion

        /// <inheritdoc/>
        public IReadOnlyList<int> MinimumDetectionLevels
        {
            // Each read converts the whole stored list again, so callers get a fresh array rather
            // than the feature's own list.
            get => ConvertToAcoustic(_tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels);
            set => _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels = ConvertToDigital(value);
        }

        /// <inheritdoc/>
        public IReadOnlyList<int> MinimumMaskingLevels
        {
            get => ConvertToAcoustic(_tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels);
            set => _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels = ConvertToDigital(value);
        }

        /// <inheritdoc/>
        public IReadOnlyList<double> GetMinimumDetectionLevelsForCouplerMode(CouplerMode couplerMode, int presetIndex)
        {
            IReadOnlyList<double> values;
            // The coupler-mounted branch widens the acoustic integers to double and does not use
            // presetIndex. Other modes, such as TwoCc, are converted for the given preset.
            if (couplerMode == CouplerMode.CouplerMounted)
                values = MinimumDetectionLevels.SelectToArray(x => (double)x);
            else
                values = _tinnitusModelingService.GetAcousticLevelsInRealEarMode(
                    MinimumDetectionLevels.SelectToArray(x => (double)x), presetIndex);
            return values;
        }

        /// <inheritdoc />
        public void ResetMinimumDetectionLevels()
        {
            // Resets to zeros in digital units and keeps the current count: 16 stored bands give
            // 16 zeros. Read back through the acoustic getter, each zero is converted per band, so
            // the acoustic values need not be zero.
            _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels =
                Enumerable.Repeat(0, _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels.Count).ToList();
        }

        /// <inheritdoc />
        public IReadOnlyList<double> GetMinimumMaskingLevelsForCouplerMode(CouplerMode couplerMode, int presetIndex)
        {
            IReadOnlyList<double> values;
            // Same branching as the detection-level method above, applied to the masking levels.
            if (couplerMode == CouplerMode.CouplerMounted)
                values = MinimumMaskingLevels.SelectToArray(x => (double)x);
            else
                values = _tinnitusModelingService.GetAcousticLevelsInRealEarMode(
                    MinimumMaskingLevels.SelectToArray(x => (double)x), presetIndex);
            return values;
        }

        /// <inheritdoc />
        public void ResetMinimumMaskingLevels()
        {
            _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels =
                Enumerable.Repeat(0, _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels.Count).ToList();
        }

        /// <summary>
        /// Element i is converted as band i, so the input order must match the band order. An empty
        /// input yields an empty array.
        /// </summary>
        private IReadOnlyList<int> ConvertToDigital(IReadOnlyList<int> acousticValues)
        {
            int[] ret = new int[acousticValues.Count];
            for (int i = 0; i < acousticValues.Count; i++)
                ret[i] = _tinnitusModelingService.GetDigitalStimulusLevel(acousticValues[i], i);
            return ret;
        }

        private IReadOnlyList<int> ConvertToAcoustic(IReadOnlyList<int> digitalValues)
        {
            int[] ret = new int[digitalValues.Count];
            for (int i = 0; i < digitalValues.Count; i++)
                ret[i] = Convert.ToInt32(_tinnitusModelingService.GetAcousticStimulusLevel(digitalValues[i], i));
            return ret;
        }

        /// <inheritdoc />
        public bool TinnitusWizardHasBeenRun
        {
            get => _tinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRun;
            set => _tinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRun = value;
        }

        /// <inheritdoc />
        public IReadOnlyList<bool> CouldNotTestMinimumMaskingLevels
        {
            // Booleans pass straight through with no unit conversion, unlike the level lists.
            get => _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels;
            set => _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels = value;
        }

        #region Event forwarding stuff

        /// <inheritdoc />
        public event EventHandler MinimumDetectionLevelsChanged;

        /// <inheritdoc />
        public event EventHandler MinimumMaskingLevelsChanged;

        /// <inheritdoc />
        public event EventHandler TinnitusWizardHasBeenRunChanged;

        /// <inheritdoc />
        public void OnDependenciesResolved()
        {
            // Each call adds another handler, so calling this twice would forward every event
            // twice.
            _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevelsChanged +=
                CustomStimulusSubFeature_MinimumDetectionLevelsChanged;
            _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevelsChanged +=
                CustomStimulusSubFeature_MinimumMaskingLevelsChanged;
            _tinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRunChanged +=
                CustomStimulusSubFeature_TinnitusWizardHasBeenRunChanged;
        }

        private void CustomStimulusSubFeature_TinnitusWizardHasBeenRunChanged(object sender, EventArgs e)
        {
            // The original sender and arguments are replaced. The null-conditional call skips
            // raising the event when nothing is subscribed.
            TinnitusWizardHasBeenRunChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CustomStimulusSubFeature_MinimumMaskingLevelsChanged(object sender, EventArgs e)
        {
            MinimumMaskingLevelsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CustomStimulusSubFeature_MinimumDetectionLevelsChanged(object sender, EventArgs e)
        {
            MinimumDetectionLevelsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Event forwarding stuff

        public bool ValuesAreValidForCustomStimulus()
        {
            // Validation is done by the sub-feature on its stored digital values.
            return _tinnitusFeature.CustomStimulusSubFeature.ValuesAreValidForCustomStimulus();
        }
    }
}
