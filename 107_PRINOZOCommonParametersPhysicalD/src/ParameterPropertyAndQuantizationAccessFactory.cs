/*
 * Static factories that assemble two variants of parameter access. The SSI path obtains the list
 * of quantizable parameter names from a provider and wraps it in a
 * SpecifiedParameterDefinitionMapProvider, which feeds ParameterPropertyAndQuantizationAccess. The
 * Piccolo path builds a definition state factory, an element definition storage and a
 * non-compressed codec, then passes them to PiccoloParameterPropertyAndQuantizationAccess.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.Utilities;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class ParameterPropertyAndQuantizationAccessFactory
    {
        public static ParameterPropertyAndQuantizationAccess CreateForQuantizableParametersSsi(FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                                               IFirmwareMetadataProvider firmwareMetadataProvider,
                                                                                               ICommonDataPath commonDataPath,
                                                                                               IQuantizableParametersProvider quantizableParametersProvider = null,
                                                                                               IApplicationCache applicationCacheOverride = null,
                                                                                               IDirectoryService directoryService = null, Logger logger = null)
        {
            // A default names provider is built only when the caller supplies none; it shares the
            // cache override, directory service and logger.
            quantizableParametersProvider = quantizableParametersProvider ?? new QuantizableParametersProvider(commonDataPath, logger, directoryService, null, applicationCacheOverride);
            // No custom translator is passed, so the constructor accepts the null additional
            // parameter reader.
            return new ParameterPropertyAndQuantizationAccess(new SpecifiedParameterDefinitionMapProvider(firmwareMetadataProvider, quantizableParametersProvider.GetQuantizableParameterNames(), null, applicationCacheOverride, logger: logger), firmwareConfigurationVersion, null, "ParameterQuantizer", null, logger, firmwareMetadataProvider);
        }

        public static PiccoloParameterPropertyAndQuantizationAccess CreateForQuantizableParametersPiccolo(
            ILogicalFirmwareMetadataProvider logicalFirmwareMetadataProvider, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, Logger logger)
        {
            // Unlike the SSI path, which lets the constructor fall back to a common logger, this
            // path requires a logger.
            logger.ThrowIfNull(nameof (logger));
            // Uses the shared ApplicationCache.Common; this method has no cache override
            // parameter.
            FirmwareDefinitionStateFactory stateFactory = new FirmwareDefinitionStateFactory(logicalFirmwareMetadataProvider, new ElementDefinitionFactory(ListConverter.Common), 1, 0, ApplicationCache.Common);
            ElementDefinitionStorage definitionStorage = new(stateFactory, logicalParameterInterfaceVersion);
            NonCompressedLogicalParameterCodec parameterCodec = new NonCompressedLogicalParameterCodec(logger);
            return new PiccoloParameterPropertyAndQuantizationAccess(definitionStorage, parameterCodec, logger);
        }
    }
}
