/*
 * Frequency translation feature built on the preset base class, adding a best-fit flag and
 * preset-movement state. BeginPresetMovementTransaction sets IsPresetMovementInProgress to true
 * and IsCopyFromExternal to its argument. The returned object restores the values seen at entry,
 * so nested transactions unwind back to the outer state when they are disposed in reverse order.
 */
using PRINOZO.VirtualFitting.Features.Framework;

using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
    public class FrequencyTranslationFeature : FeatureWithPresetsBase<IFrequencyTranslationFeaturePreset>, IFrequencyTranslationFeature, IPresetMovementListener
    {
        public FrequencyTranslationFeature(IEnumerable<IFrequencyTranslationFeaturePreset> featurePresets, Logger logger) : base(featurePresets)
        { }

        /// <summary>
        /// A plain settable flag that is false until set; the class itself attaches no behaviour to
        /// it.
        /// </summary>
        public bool ForceFrequencyTranslationOffDuringBestFit { get; set; }

        /// <inheritdoc />
        public IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            // The previous values are captured so that disposing restores them rather than forcing
            // false, which keeps an enclosing transaction's state intact.
            var originalIsPresetMovementInProgress = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;

            var originalIsCopyFromExternal = IsCopyFromExternal;
            IsCopyFromExternal = isExternal;

            // The restore action writes back both captured values together, so neither flag
            // outlives the transaction.
            return new DisposableTransaction(() =>
            {
                IsPresetMovementInProgress = originalIsPresetMovementInProgress;
                IsCopyFromExternal = originalIsCopyFromExternal;
            });
        }

        /// <inheritdoc />
        public bool IsPresetMovementInProgress { get; private set; }

        /// <inheritdoc />
        public bool IsCopyFromExternal { get; private set; }
    }
}
