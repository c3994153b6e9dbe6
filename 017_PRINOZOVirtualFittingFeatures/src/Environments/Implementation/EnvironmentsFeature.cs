using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.Common.Logging;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation
{
    /// <summary>
    /// Feature representing environment-level functionality.
    /// </summary>
    public class EnvironmentsFeature :
        FeatureWithPresetsBase<IEnvironmentsFeaturePreset>,
        IEnvironmentsFeature
    {
        /// <inheritdoc />
        public EnvironmentsFeature(IEnumerable<IEnvironmentsFeaturePreset> featurePresets,
            Logger logger)
            : base(featurePresets)
        {
        }

        /// <inheritdoc />
        public bool MoveChannelGainsBelowMaxStableGainOnEnvironmentChange { get; set; }
    }
}
