using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using System;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    /// <summary>
    /// Indicator level estimation that checks if the level adjustments are enabled first. 
    /// </summary>
    public class EstimateIndicatorLevelIfEnabled : IEstimateIndicatorLevelIfEnabled
    {
        /// <summary>
        /// Contains the indicators information for the device that needs the indicator levels estimated. 
        /// </summary>
        private readonly IIndicatorsFeature _targetIndicatorsFeature;

        /// <summary>
        /// Instantiates the object;
        /// </summary>
        public EstimateIndicatorLevelIfEnabled(IIndicatorsFeature indicatorsFeature)
        {
            _targetIndicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
        }

        /// <summary>
        /// Sets the level for a particular indicator if the level is allowed to be set at the provided position. 
        /// </summary>
        /// <param name="indicatorTypeToSetLevelsFor">The indicator to set levels for.</param>
        /// <param name="indicatorTypeToCopyLevelsFrom">If levels are to be copied from another. Null if not to be copied.</param>
        /// <remarks>
        /// We assume that indicator levels cannot be changed unless indicators are enabled. 
        /// </remarks>
        public void SetIndicatorLevelsIfEnabled(IndicatorEvent indicatorTypeToSetLevelsFor, IndicatorEvent indicatorTypeToCopyLevelsFrom = null)
        {
            indicatorTypeToSetLevelsFor.ThrowIfNull(nameof(indicatorTypeToSetLevelsFor));

            // Stays null when no copy source is given, which later selects the default level rule
            // instead of copying.
            IIndicator indicatorToCopyLevelsFrom = null;
            // The target indicator must exist on the feature; an unknown indicator type is a
            // caller error rather than something to skip.
            if (!_targetIndicatorsFeature.Indicators.TryGetValue(indicatorTypeToSetLevelsFor, out var indicatorToSetLevelsFor))
            {
                throw new ArgumentException("The indicator doesn't exist on the target indicators feature.", nameof(indicatorTypeToSetLevelsFor));
            }

            // Both adjustments are dereferenced below without null checks, so a missing one fails
            // here with the indicator named in the message.
            if (indicatorToSetLevelsFor.Level == null || indicatorToSetLevelsFor.Enabled == null)
            {
                throw new InvalidOperationException($"The Level adjustment or Enabled on {indicatorTypeToSetLevelsFor} was null.");
            }

            // The copy source is looked up only when one was passed; an unknown source fails the
            // same way as an unknown target.
            if (indicatorTypeToCopyLevelsFrom != null && !_targetIndicatorsFeature.Indicators.TryGetValue(indicatorTypeToCopyLevelsFrom, out indicatorToCopyLevelsFrom))
            {
                throw new ArgumentException("The indicator doesn't exist on the target indicators feature.", nameof(indicatorTypeToCopyLevelsFrom));
            }

            if (indicatorToCopyLevelsFrom != null)
            {
                // Copying needs a readable source level, so the source's level and enable
                // adjustments must both be present and enabled, otherwise the call throws.
                if (indicatorToCopyLevelsFrom.Level?.Enabled != true || indicatorToCopyLevelsFrom.Enabled?.Enabled != true)
                {
                    throw new InvalidOperationException($"The Level adjustment on {indicatorTypeToCopyLevelsFrom} was not available (null or disabled).");
                }
            }

            // Levels are written only when the target indicator is switched on and its level
            // adjustment is enabled; otherwise the call returns without changing anything.
            if (indicatorToSetLevelsFor.Enabled.Position &&
                indicatorToSetLevelsFor.Level.Enabled)
            {
                if (indicatorToCopyLevelsFrom != null)
                {
                    indicatorToSetLevelsFor.Level.Position = indicatorToCopyLevelsFrom.Level.Position;
                }
                else
                {
                    // Without a copy source the level comes from the feature's default level rule
                    // for this indicator.
                    new PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules.SetDefaultLevelRule(indicatorToSetLevelsFor, _targetIndicatorsFeature).Apply();
                }
            }
        }

    }
}
