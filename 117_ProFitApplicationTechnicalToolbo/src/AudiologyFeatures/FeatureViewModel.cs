/*
 * Builds a tree node for an arbitrary feature object from its public properties through the base
 * class, then appends one node per indicator when the feature exposes indicators.
 */
using PRINOZO.VirtualFitting.Features.Indicators;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public class FeatureViewModel : FeatureViewModelBase
    {
        public FeatureViewModel(object feature)
        {
            List<IFeatureViewModel> children = new List<IFeatureViewModel>();
            PopulateChildrenFromPublicProperties(feature, children);

            if (feature is IIndicatorsFeature indicatorsFeature)
                children.AddRange(indicatorsFeature.Indicators.Values.Select(indicator => new IndicatorViewModel(indicator, this)));

            Children = children;

            // The name is the first implemented interface other than IFeature whose name ends in
            // "Feature", for example "IFooFeature"; if none exists, the runtime type name is used.
            Name = feature.GetType().GetInterfaces().FirstOrDefault(i => i.Name != "IFeature" && i.Name.EndsWith("Feature", StringComparison.Ordinal))?.Name ?? "";

            if (string.IsNullOrWhiteSpace(Name))
                Name = feature.GetType().Name;
        }
    }
}
