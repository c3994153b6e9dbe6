using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Sets default level for an indicator
    /// </summary>
    public class SetDefaultLevelRule
    {
        /// <summary>Indicator containing changed adjustment.</summary>
        private readonly IIndicator _indicator;

        /// <summary>Top-tier class for handling indicators in the app.</summary>
        private readonly IIndicatorsFeature _indicatorsFeature;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="indicator">Indicator containing changed adjustment.</param>
        /// <param name="indicatorsFeature">Top-tier class for handling indicators in the app.</param>
        public SetDefaultLevelRule(IIndicator indicator, IIndicatorsFeature indicatorsFeature)
        {
            indicator.ThrowIfNull("indicator");
            indicatorsFeature.ThrowIfNull("indicatorsFeature");
            _indicator = indicator;
            _indicatorsFeature = indicatorsFeature;
        }

        /// <summary>
        /// Applies the rule
        /// </summary>
        public void Apply()
        {
            // A level is set only for an indicator that is on and whose level is adjustable.
            if (!_indicator.Enabled.Position || !_indicator.Level.Enabled)
            {
                return;
            }

            double level;
            var similarIndicators = GetSimilarIndicators();
            if (similarIndicators.Count > 0)
            {
                // The level is the average of the similar indicators. For example, levels 3 and 6
                // give 4.5, which is then snapped to the nearest enabled step.
                level = similarIndicators.Average(x => x.Level.Position);
            }
            else
            {
                var defaultLevels = _indicatorsFeature.GetDefaultLevels(_indicator);
                // There are no peers, so the feature's default is used, chosen by whether the
                // style is Speech.
                level = _indicator.IndicatorStyle.Position == IndicatorStyle.Speech ? defaultLevels.SpeechLevel : defaultLevels.ToneLevel;
            }

            _indicator.Level.SetClosestEnabledPositionWithRounding(level);
        }

        /// <summary>
        /// Get similar indicators
        /// </summary>
        /// <returns>List of similar indicators</returns>
        private List<IIndicator> GetSimilarIndicators()
        {
            List<IIndicator> similarIndicators = new List<IIndicator>();

            // Peers come from the same indicator type. Accessory indicators have no branch here
            // and fall through to the cross-type fallback.
            if (_indicator.IndicatorType.IsVolumeControlIndicator)
            {
                similarIndicators.AddRange(_indicatorsFeature.AllIndicators.Where(x => x.IndicatorType.IsVolumeControlIndicator && IndicatorMatches(x)));
            }
            else if (_indicator.IndicatorType.IsTinnitusIndicator)
            {
                similarIndicators.AddRange(_indicatorsFeature.AllIndicators.Where(x => x.IndicatorType.IsTinnitusIndicator && IndicatorMatches(x)));
            }
            else if (_indicator.IndicatorType.IsBalanceIndicator)
            {
                similarIndicators.AddRange(_indicatorsFeature.AllIndicators.Where(x => x.IndicatorType.IsBalanceIndicator && IndicatorMatches(x)));
            }
            else if (IsMemoryIndicator(_indicator))
            {
                bool isTelephoneIndicator = IsTelephoneIndicator(_indicator);
                // Memory indicators are compared only within the same telephone and non-telephone
                // group.
                similarIndicators.AddRange(_indicatorsFeature.AllIndicators.Where(x => IsMemoryIndicator(x) && IndicatorMatches(x) && IsTelephoneIndicator(x) == isTelephoneIndicator));
            }

            // With no same-type peers, one representative per type is used instead, so that types
            // with many indicators do not outweigh the others in the average.
            return similarIndicators.Count > 0 ? similarIndicators : SingleIndicatorFromGroup();
        }

        /// <summary>
        /// Gets single indicator from a group, max one of each type where order of indicator types is from high priority to low priority
        /// </summary>
        /// <returns>Gets single indicator from a group</returns>
        private List<IIndicator> SingleIndicatorFromGroup()
        {
            var orderedIndicatorTypesToCheck = new List<Func<IIndicator, bool>>()
            {
                i => i.IndicatorType?.IsVolumeControlIndicator ?? false,
                i => i.IndicatorType?.IsTinnitusIndicator ?? false,
                i => i.IndicatorType?.IsBalanceIndicator ?? false,
                i => i.IndicatorType?.IsAccessoryStreamIndicator ?? false,
                i => i.IndicatorType == IndicatorEvent.MemoryChange,
            };

            // Unmatched indicators of other types stay in the list; only duplicates inside the
            // five listed types are removed.
            var result = _indicatorsFeature.AllIndicators.Where(IndicatorMatches).ToList();
            foreach (var criterion in orderedIndicatorTypesToCheck)
            {
                var firstOfType = result.FirstOrDefault(criterion);
                if (firstOfType != null)
                {
                    // The first indicator found of each type is kept and the later ones of that
                    // type are dropped. For example, three volume indicators and one tinnitus
                    // indicator become one of each.
                    result.RemoveAll(i => criterion(i) && firstOfType != i);
                }
            }

            return result;
        }

        /// <summary>
        /// True if a stated indicator matches this indicator reference criteria
        /// </summary>
        /// <param name="indicator">Indicator</param>
        /// <returns>True if matches, otherwise false</returns>
        private bool IndicatorMatches(IIndicator indicator)
        {
            // The indicator itself is excluded so that it never averages its own level, and only
            // peers in the same style category are compared.
            return !ReferenceEquals(indicator, _indicator) && 
                   indicator.IsUsedToSetDefaultLevel() &&
                   indicator.Enabled.Enabled &&
                   indicator.Enabled.Position &&
                   indicator.IndicatorStyle.Position.Category == _indicator.IndicatorStyle.Position.Category;
        }

        /// <summary>
        /// Check if the provided indicator is a memory indicator
        /// </summary>
        /// <param name="indicator">Indicator</param>
        /// <returns>True if indicator is memory indicator, otherwise false</returns>
        private static bool IsMemoryIndicator(IIndicator indicator)
        {
            return indicator.IndicatorType == IndicatorEvent.MemoryChange;
        }

        /// <summary>
        /// Check if provided indicator is telephone memory indicator
        /// </summary>
        /// <param name="indicator">Indicator</param>
        /// <returns>True if indicator is a telephone indicator, otherwise false</returns>
        private static bool IsTelephoneIndicator(IIndicator indicator)
        {
            // A missing phrase counts as non-telephone.
            return indicator.IndicatorPhrase?.Position.IsTelephone ?? false;
        }
    }
}
