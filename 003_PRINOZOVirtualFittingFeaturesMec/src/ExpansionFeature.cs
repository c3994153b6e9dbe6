/*
 * Adds no behaviour of its own: the expansion feature passes its presets unchanged to the generic
 * preset-based feature base class.
 */
using System.Collections.Generic;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class ExpansionFeature : FeatureWithPresetsBase<IExpansionFeaturePreset>, IExpansionFeature
    {
        public ExpansionFeature(IEnumerable<IExpansionFeaturePreset> featurePresets, Logger logger = null)
            : base(featurePresets)
        {
        }
    }
}
