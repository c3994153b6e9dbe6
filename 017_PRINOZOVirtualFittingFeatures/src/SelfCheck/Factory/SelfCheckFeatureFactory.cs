/*
 * Offers the self-check feature only when three conditions hold. The feature data must have a
 * SelfCheck entry, that entry must contain the level holder adjustment, and the device must report
 * remote feature support. Creation turns the holder adjustment into a parameter carrier, not an
 * adjustment: its first parameter name is parsed to an identifier and wrapped in an acoustic value
 * provider, which is what SelfCheckFeature receives.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.SelfCheck.Implementation;

namespace PRINOZO.VirtualFitting.Features.SelfCheck.Factory
{
    /// <summary>
    /// Creates the self check feature instance.
    /// </summary>
    public class SelfCheckFeatureFactory : FeatureFactory
    {
        #region Constants
        private const string SelfCheckFeatureKey = "SelfCheck";
        /// <summary>
        /// Name of the adjustment entry whose position map data supplies the self-check level
        /// parameter name.
        /// </summary>
        private const string SelfCheckLevelHolderAdjustmentName = "PrivateSelfCheckLevelParameterHolder";
        #endregion

        #region FeatureFactory Implementation
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Checks run in the order that CreateComponent later relies on: the feature entry
            // first, then the holder adjustment inside it.
            if (!context.FeatureDataDictionary.TryGetValue(SelfCheckFeatureKey, out var featureData))
            {
                return false;
            }

            if (!featureData.AdjustmentDataDictionary.ContainsKey(SelfCheckLevelHolderAdjustmentName))
            {
                return false;
            }

            #region Quarantined Device Support
            // Bit test on the connectivity flags. Any configuration without the
            // RemoteFeatureSupport bit is rejected, whatever other bits are set.
            if ((context.HearingAidConfiguration.ConnectivityCapabilities & ConnectivityCapabilities.RemoteFeatureSupport) == 0)
            {
                return false; // cannot instantiate SelfCheck feature
            }
            #endregion

            return true;
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(ISelfCheckFeature);

        /// <inheritdoc />
        public override object CreateComponent(FeatureFactoryContext context)
        {
            // Indexes without checking, so it depends on IsComponentSupportedFor having returned
            // true for the same context.
            var featureData = context.FeatureDataDictionary[SelfCheckFeatureKey];
            var selfCheckLevelParameterIdentifier = GetSelfCheckLevelParameterIdentifierFromFeatureData(featureData);
            var selfCheckStimulusLevelValueProvider = context.ParameterValueProviderFactory.CreateAcousticParameterValueProvider<double>(selfCheckLevelParameterIdentifier);
            return new SelfCheckFeature(selfCheckStimulusLevelValueProvider);
        }
        #endregion

        #region Helpers
        private ParameterIdentifier GetSelfCheckLevelParameterIdentifierFromFeatureData(Framework.Data.FeatureData featureData)
        {
            var mapData = featureData.AdjustmentDataDictionary[SelfCheckLevelHolderAdjustmentName].PositionMapData;
            // Only the first parameter definition is read; any further definitions are ignored.
            var singlePositionMapDataParameter = mapData.ParameterDefinitions[0];
            return ParameterIdentifier.Parse(singlePositionMapDataParameter.ParameterName);
        }
        #endregion
    }
}
