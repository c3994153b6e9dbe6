/*
 * Builds a tree node for one feature preset. Its children are the public instance properties that
 * CreateAdjustmentViewModel can turn into view models, followed by one indicator node per
 * indicator when the preset carries indicators. CreateFromCollection lets the base class's
 * property walk expand a property that holds a collection of presets into one node per preset.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Indicators;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public class FeaturePresetViewModel : FeatureViewModelBase
    {
        public FeaturePresetViewModel(IFeaturePreset featurePreset)
        {
            // PresetIndex is shown 1-based: index 0 on a preset of type X gives the name "1 - X".
            Name = $"{featurePreset.PresetIndex + 1} - {featurePreset.GetType().Name}";
            List<IFeatureViewModel> children = new List<IFeatureViewModel>();

            foreach (var propertyInfo in featurePreset.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var viewModel = CreateAdjustmentViewModel(propertyInfo.GetValue(featurePreset), propertyInfo.Name);
                // A null result means the property is named OrderedAdjustments or holds neither an
                // adjustment nor a collection of adjustments, so it gets no child.
                if (viewModel != null)
                    children.Add(viewModel);
            }

            if (featurePreset is IIndicatorsFeaturePreset { Indicators: var indicators })
                children.AddRange(indicators.Values.Select(indicator => new IndicatorViewModel(indicator, this)));

            Children = children;
        }

        /// <summary>
        /// As an iterator it runs only when enumerated, and input that is not enumerable yields an
        /// empty sequence.
        /// </summary>
        public static IEnumerable<FeaturePresetViewModel> CreateFromCollection(object nodeObject)
        {
            var nodeType = nodeObject.GetType();
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(nodeType))
            {
                var nodeCollection = ((System.Collections.IEnumerable)nodeObject).Cast<object>().ToList();

                // Only the first element is tested; an empty collection or one whose first element
                // is not a preset yields nothing, otherwise every element is cast to
                // IFeaturePreset.
                if (nodeCollection.FirstOrDefault() is IFeaturePreset)
                {
                    foreach (var node in nodeCollection)
                        yield return new FeaturePresetViewModel((IFeaturePreset)node);
                }
            }
        }
    }
}
