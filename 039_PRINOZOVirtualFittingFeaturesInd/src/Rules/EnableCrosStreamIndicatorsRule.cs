/*
 * Enables or disables every CROS stream indicator together, depending on whether any preset of the
 * CROS feature has its mode set to Cros or BiCros. Apply recomputes this from the current presets
 * on each call and stores no state of its own.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.Features.CROS;

    public class EnableCrosStreamIndicatorsRule
    {
        private readonly ICrosFeature _crosFeature;

        private readonly IEnumerable<IIndicator> _crosStreamIndicators;

        public EnableCrosStreamIndicatorsRule(ICrosFeature crosFeature, IEnumerable<IIndicator> crosStreamIndicators)
        {
            crosFeature.ThrowIfNull(nameof(crosFeature));
            crosStreamIndicators.ThrowIfNull(nameof(crosStreamIndicators));

            _crosFeature = crosFeature;
            _crosStreamIndicators = crosStreamIndicators;
        }

        public void Apply(bool isDeserializing = false)
        {
            // Any stops at the first matching preset. With no presets the result is false, so
            // every indicator is disabled.
            var crosModeActive = _crosFeature.FeaturePresets.Any(x
                => x.CrosBiCrosMode.Position == CrosBiCrosMode.Cros || x.CrosBiCrosMode.Position == CrosBiCrosMode.BiCros);

            foreach (var indicator in _crosStreamIndicators)
            {
                // The deserializing flag is passed to each indicator unchanged.
                indicator.SetEnabledAdjustmentPositionAndState(crosModeActive, isDeserializing);
            }
        }
    }
}
