/*
 * Builds the custom preset upgrade service from logical firmware metadata, which a local provider
 * loads for the context's logical parameter interface version. For platform 20 firmware at or
 * above a set configuration version, it also builds an activity-based adaptation preset upgrade
 * from the feedback cancellation mode adjustment data and passes it to the service. Otherwise the
 * service gets none. The fitting configuration feature must already exist in the context. Each
 * constructed piece comes from a protected virtual method, so a subclass can replace any of them
 * without changing the order of steps.
 */
using System;
using System.Linq;
using PRINOZO.Common;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Factory
{
	public class CustomPresetUpgradeServiceFactory : VirtualFittingServiceFactory
	{
        public override Type ComponentType => typeof(ICustomPresetUpgradeService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Fails early with a descriptive message instead of letting First() throw a generic
            // exception on the next step.
            if (context.Features.OfType<IFittingConfigurationFeature>().Count() == 0)
                throw new InvalidOperationException("IFittingConfigurationFeature has not been instantiated. Ensure that this feature exists prior to creating this component.");

            // If several fitting configuration features are present, only the first is used.
            var sourceDeviceFittingConfigurationFeature = context.Features.OfType<IFittingConfigurationFeature>().First();
            var targetTier = context.HearingAidConfiguration.Tier;
            var logger = context.Logger.BindCategory(nameof(ICustomPresetUpgradeService));
            // Feature data is fetched for every platform, but only the platform 20 branch reads
            // it.
            var fbcFeatureData = context.RepositoryContainer
                                        .GetRepository<IHearingAidFeatureDataProvider>()
                                        .GetFeatureData(context.HearingAidConfiguration.HearingAidConfigurationId, context.FirmwareConfigurationVersion);

            var localMetadataProvider = CreateLocalLogicalFirmwareMetadataProvider(context);
            // Depends on LogicalParameterInterfaceVersion, which IsComponentSupportedFor requires
            // to be non-null.
            var firmwareMetadata = CreateLogicalFirmwareMetadata(localMetadataProvider, context.LogicalParameterInterfaceVersion);

            // Both conditions must hold: a platform 20 device at exactly version (20, 1, 4, 3, 0)
            // qualifies, while a platform 21 device never does, whatever its version.
            if (context.FirmwareConfigurationVersion.PlatformID == 20 && context.FirmwareConfigurationVersion >= preZurichFwConfigVersion)
            {
                // Looks up the feature by name, then the adjustment by name, so both entries must
                // be present in the fetched data.
                var fbcAdjustment = fbcFeatureData["Feedback Cancellation"].AdjustmentDataDictionary["FeedbackCancellationMode"];

                var zurichActivityBasedAdaptationPresetUpgrade = CreateZurichActivityBasedAdaptationPresetUpgrade(sourceDeviceFittingConfigurationFeature, fbcAdjustment, firmwareMetadata, targetTier, logger);

                // A fresh category-bound logger is created here rather than reusing the one given
                // to the activity-based upgrade.
                return CreateCustomPresetUpgradeService(firmwareMetadata, context.Logger.BindCategory(nameof(ICustomPresetUpgradeService)), context.RepositoryContainer, zurichActivityBasedAdaptationPresetUpgrade);
            }

            // Every other platform and version gets a service whose upgrade argument stays at its
            // null default.
            return CreateCustomPresetUpgradeService(firmwareMetadata, context.Logger.BindCategory(nameof(ICustomPresetUpgradeService)), context.RepositoryContainer);
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
			// Can't construct a target config at factory time
            return context.LogicalParameterInterfaceVersion != null;
        }


		/// <summary>
		/// The provider logs through the common logger bound to this factory's type, not through
		/// the context logger, and is given the context's common data path and application cache.
		/// </summary>
		protected virtual ILocalLogicalFirmwareMetadataProvider CreateLocalLogicalFirmwareMetadataProvider(VirtualFittingServiceFactoryContext context)
		{
            return new LocalLogicalFirmwareMetadataProvider(context.CommonDataPath,
                                                            Logger.Common().BindCategory(GetType())
                                                            , context.ApplicationCache);
		}

#pragma warning disable S1172 // Unused method parameters should be removed
        protected virtual ZurichActivityBasedAdaptationPresetUpgrade CreateZurichActivityBasedAdaptationPresetUpgrade(IFittingConfigurationFeature sourceDeviceFittingConfigurationFeature, AdjustmentData fbcFeatureData, ILogicalFirmwareMetadata firmwareMetadata, Tier targetTier, ICategorizedLogger logger)
        {
            return new ZurichActivityBasedAdaptationPresetUpgrade(sourceDeviceFittingConfigurationFeature, fbcFeatureData, firmwareMetadata, targetTier, logger);
        }

        protected virtual ILogicalFirmwareMetadata CreateLogicalFirmwareMetadata(ILocalLogicalFirmwareMetadataProvider localMetadataProvider, ILogicalParameterInterfaceVersion lpiv)
        {
            return localMetadataProvider.GetFirmwareMetadata(lpiv);
        }

        /// <summary>
        /// A null preZurichUpgradeService means the created service runs without the activity-based
        /// adaptation upgrade.
        /// </summary>
        protected virtual ICustomPresetUpgradeService CreateCustomPresetUpgradeService(ILogicalFirmwareMetadata firmwareMetadata, ICategorizedLogger logger, RepositoryContainer repo, ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null)
        {
            return new CustomPresetUpgradeService(firmwareMetadata, logger, repo, preZurichUpgradeService);
        }

        /// <summary>
        /// Threshold version for the platform 20 check; the comparison uses
        /// FirmwareConfigurationVersion's &gt;= operator.
        /// </summary>
        private readonly FirmwareConfigurationVersion preZurichFwConfigVersion = new FirmwareConfigurationVersion(20, 1, 4, 3, 0);
    }
}
