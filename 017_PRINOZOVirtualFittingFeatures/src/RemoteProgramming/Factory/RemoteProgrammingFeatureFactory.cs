using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.RemoteProgramming.Implementation;

namespace PRINOZO.VirtualFitting.Features.RemoteProgramming.Factory
{
    /// <summary>
    /// Creates the remote programming feature.
    /// </summary>
    public class RemoteProgrammingFeatureFactory : FeatureFactory
    {
        #region Constants
        private const string RemoteProgrammingFeatureDataKey = "RemoteProgramming";
        private const string CloudProgrammingEnabledAdjustmentName = "IsCloudProgrammingEnabled";
        #endregion

        #region FeatureFactory Override

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Support depends only on the feature entry; the adjustment itself is optional and
            // handled by a null map.
            return context.FeatureDataDictionary.ContainsKey(RemoteProgrammingFeatureDataKey);
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IRemoteProgrammingFeature);

        /// <inheritdoc />
        public override object CreateComponent(FeatureFactoryContext context)
        {
            IPresetConfiguration presetConfiguration = context.PresetConfiguration;
            IPositionMapFactory positionMapFactory = context.PositionMapFactory;
            var featureData = context.FeatureDataDictionary[RemoteProgrammingFeatureDataKey];

            // NOTE: The position map of the values false and true cannot be defined with names as they would be lost, so it is defined in the feature data:
            var cloudProgrammingEnabledPositionMap =
                positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, CloudProgrammingEnabledAdjustmentName, presetConfiguration);

            // A null map from the factory is allowed and yields a feature without the adjustment.
            return new RemoteProgrammingFeature(cloudProgrammingEnabledPositionMap, context.AdjustmentFactory, context.Logger);
        }
        #endregion
    }
}
