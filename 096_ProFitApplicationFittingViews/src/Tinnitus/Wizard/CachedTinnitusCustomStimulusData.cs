/*
 * Holds the four custom-stimulus wizard values apart from the sub-feature. The constructor loads
 * them, and UpdateFromSource reloads them, dropping any local assignments. WriteBackToSource
 * assigns all four back, so setting a property here reaches the source only when that is called.
 */
using System.Collections.Generic;

using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace ProFit.Application.FittingViews.Tinnitus.Wizard
{
    public class CachedTinnitusCustomStimulusData
    {
        #region Public class properties

        public IReadOnlyList<int> MinimumDetectionLevels { get; set; }

        public IReadOnlyList<int> MinimumMaskingLevels { get; set; }

        public bool TinnitusWizardHasBeenRun { get; set; }

        /// <summary>
        /// Maps to the source's CouldNotTestMinimumMaskingLevels despite the different spelling.
        /// </summary>
        public IReadOnlyList<bool> CouldNotTestMinnimumMaskingLevels { get; set; }

        #endregion

        #region Private xtor and private members

        private readonly ITinnitusCustomStimulusSubFeature _sourceFeature;

        #endregion

        public CachedTinnitusCustomStimulusData(ITinnitusCustomStimulusSubFeature sourceFeature)
        {
            this._sourceFeature = sourceFeature;
            // Called here so every property starts with the source values.
            UpdateFromSource();
        }

        public void UpdateFromSource()
        {
            MinimumDetectionLevels = _sourceFeature.MinimumDetectionLevels;
            MinimumMaskingLevels = _sourceFeature.MinimumMaskingLevels;
            TinnitusWizardHasBeenRun = _sourceFeature.TinnitusWizardHasBeenRun;
            CouldNotTestMinnimumMaskingLevels = _sourceFeature.CouldNotTestMinimumMaskingLevels;
        }

        public void WriteBackToSource()
        {
            _sourceFeature.MinimumDetectionLevels = MinimumDetectionLevels;
            _sourceFeature.MinimumMaskingLevels = MinimumMaskingLevels;
            _sourceFeature.TinnitusWizardHasBeenRun = TinnitusWizardHasBeenRun;
            _sourceFeature.CouldNotTestMinimumMaskingLevels = CouldNotTestMinnimumMaskingLevels;
        }
    }
}
