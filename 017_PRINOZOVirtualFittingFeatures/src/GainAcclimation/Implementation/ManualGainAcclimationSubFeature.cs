/*
 * Holds the manual gain acclimation experience level and an optional initial fit experience level,
 * and writes the experience level's current parameter values for target matching. When an
 * automatic sub-feature is supplied, the experience level is tied to the automatic IsEnabled
 * adjustment through a dependency rule.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    public class ManualGainAcclimationSubFeature : IManualGainAcclimationSubFeature, IManualGainAcclimationServiceAccess, IGainAcclimationSerialization
    {
        private readonly IReadOnlyList<ParameterIdentifier> _experienceLevelAdjustmentParameterIds;

        public ManualGainAcclimationSubFeature(IPositionMap<GainExperience> experienceLevelPositionMap,
                                               IPositionMap<GainExperience> initialFitExperienceLevelPositionMap,
                                               IAdjustmentFactory adjustmentFactory,
                                               IAutomaticGainAcclimationSubFeature automaticGainAcclimationSubFeature,
                                               Logger logger)
        {
            if (experienceLevelPositionMap == null)
            {
                throw new ArgumentNullException("experienceLevelPositionMap");
            }

            if (adjustmentFactory == null)
            {
                throw new ArgumentNullException("adjustmentFactory");
            }

            const string categoryName = "ManualGainAcclimationSubFeature";
            ICategorizedLogger categorizedLogger = logger.BindCategory(categoryName);
            
            ExperienceLevel = adjustmentFactory.CreateAdjustment(experienceLevelPositionMap, "IManualGainAcclimationSubFeature", "ExperienceLevel", categorizedLogger);
            // Captured once here to drive the pairing in SerializeForTargetMatch.
            _experienceLevelAdjustmentParameterIds = experienceLevelPositionMap.ParameterIdentifiers;

            // InitialFitExperienceLevel stays null when no map is supplied.
            if (initialFitExperienceLevelPositionMap != null)
            {
                InitialFitExperienceLevel = adjustmentFactory.CreateAdjustment(initialFitExperienceLevelPositionMap, "IManualGainAcclimationSubFeature", "InitialFitExperienceLevel", categorizedLogger);
            }

            // Without an automatic sub-feature the experience level gets no dependency.
            if (automaticGainAcclimationSubFeature != null)
            {              
                ExperienceLevel.DependsOn(automaticGainAcclimationSubFeature.IsEnabled, ExperienceLevelDependsOnAutomaticIsEnabledRule.Common);
            }
        }

        public IAdjustment<GainExperience> ExperienceLevel { get; }
        public IAdjustment<GainExperience> InitialFitExperienceLevel { get; }

        public ReadOnlyModeledInstrumentValues SerializeForTargetMatch()
        {
            var instrumentValues = new ReadOnlyModeledInstrumentValues();
            InstrumentValues writableInstrumentValues = instrumentValues;

            // Identifier i is paired with value i of the current position; only ExperienceLevel is
            // written, and InitialFitExperienceLevel is not included.
            IReadOnlyList<object> values = ExperienceLevel.PositionMap[ExperienceLevel.Position].ParameterValues;

            for (var index = 0; index < _experienceLevelAdjustmentParameterIds.Count; index++)
            {
                ParameterIdentifier parameterIdentifier = _experienceLevelAdjustmentParameterIds[index];
                writableInstrumentValues.Add( parameterIdentifier, values[index]);
            }

            return instrumentValues;
        }
    }
}
