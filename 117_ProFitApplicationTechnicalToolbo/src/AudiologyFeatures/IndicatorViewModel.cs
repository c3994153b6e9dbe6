/*
 * Tree node for an indicator: its children come from the indicator's public properties, and its
 * name is "Indicator: " followed by the indicator type converted to a string through
 * StringEnumerationBase.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;

using System.Collections.Generic;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public class IndicatorViewModel : FeatureViewModelBase
    {
        public IndicatorViewModel(IIndicator indicator, IFeatureViewModel parent)
        {
            List<IFeatureViewModel> children = new List<IFeatureViewModel>();
            PopulateChildrenFromPublicProperties(indicator, children);
            Children = children;

            Name = "Indicator: " + (string)(StringEnumerationBase)indicator.IndicatorType;
        }
    }
}
