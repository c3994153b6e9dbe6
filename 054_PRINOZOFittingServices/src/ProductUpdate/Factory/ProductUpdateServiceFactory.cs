/*
 * Builds the product update service for the fitting framework. It offers no service on Piccolo
 * firmware platforms or in simulated sessions. Otherwise it wires a device backup factory, a
 * post-processing step factory and an electro-acoustic model step factory into one
 * ProductUpdateService.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.ProductUpdate.Implementation;

namespace PRINOZO.Fitting.Services.ProductUpdate.Factory
{
    public class ProductUpdateServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return false;
            }

            // Platforms other than Piccolo get the service only when the session uses a real
            // device rather than a simulated one.
            return !context.IsSimulated;
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            var deviceBackupServiceFactory = new DeviceBackupServiceFactory((ISerializer<DeviceBackupEntity>)null, (IDirectoryService)null);

            var postProcessorDataProvider = new PostProcessorDataProvider((ISerializer<PostProcessorData>)null, (IDirectoryService)null);
            var postProcessingFactory = new FittingPostProcessingStepFactory(postProcessorDataProvider);

            // The same backup factory instance goes to this step factory and to the service below,
            // so both share it.
            var electroAcousticModelCreatingStepFactory = new ElectroAcousticModelCreatingStepFactory(deviceBackupServiceFactory);
            
            return new ProductUpdateService(deviceBackupServiceFactory, postProcessingFactory, electroAcousticModelCreatingStepFactory);
        }

        /// <summary>
        /// Tells the framework that this factory answers requests for IProductUpdateService.
        /// </summary>
        public override Type ComponentType { get; } = typeof(IProductUpdateService);
    }
}
