/*
 * Placeholder node for a property whose value is null or could not be read, always disabled and
 * with IsNull true. For a type named as a sub-feature it recurses over the declared public
 * properties of that type, so the tree still shows its structure with every leaf as a placeholder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public class NullAdjustmentViewModel : FeatureViewModelBase
    {
        public NullAdjustmentViewModel(string adjustmentPropertyName, Type type)
        {
            Name       = adjustmentPropertyName;
            Enabled    = false;

            if (IsSubFeatureType(type))
            {
                List<IFeatureViewModel> children = new List<IFeatureViewModel>();
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    children.Add(new NullAdjustmentViewModel(property.Name, property.PropertyType));
                }

                Children = children.AsReadOnly();
            }
            else
            {
                // For other types Children is null; Dispose and IsMatch both allow for this.
                Children = null;
            }
        }

        public override bool IsNull => true;
    }
}
