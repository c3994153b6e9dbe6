/*
 * Builds a DigitalParameterAccess and wires in its companions: an expression evaluator over the
 * parameter map, a range-reading buffer manager that reads through the protocol, and a projection
 * provider over both. The access object is built first with no translations. Custom translations
 * are then created from it, and a quantizer is attached whose default reads values back through
 * that same object. A lazily initialized shared factory is exposed as Common.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Parameters.ParameterExpressions;
using PRINOZO.FCP.Parameters.ParameterProjection;

namespace PRINOZO.FCP.Parameters
{
    public class DigitalParameterAccessFactory : IParameterAccessFactory
    {
        private static DigitalParameterAccessFactory _common;

        /// <summary>
        /// Exposes the instance held in _common through ThreadSafe.LazyInit instead of creating one
        /// per caller.
        /// </summary>
        public static IParameterAccessFactory Common => ThreadSafe.LazyInit(ref _common);

        public IDigitalParameterAccessAndConfiguration Create(
            IProtocol protocol, 
            IParameterMap parameterMap, 
            IParameterDefinitionStorage definitionStorage, 
            IDigitalParameterAccessConfiguration configuration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            IDigitalParameterValuesQuantizer quantizer = null,
            Logger logger = null)
        {
            // Validate arguments

            protocol.ThrowIfNull(nameof(protocol));
            // Only the four reference inputs are checked. firmwareConfigurationVersion, quantizer
            // and logger pass through as given, and a null quantizer or logger selects a default
            // below.
            parameterMap.ThrowIfNull(nameof(parameterMap));
            configuration.ThrowIfNull(nameof(configuration));
            definitionStorage.ThrowIfNull(nameof(definitionStorage));

            // Prepare parameters

            var actualLogger = logger ?? Logger.Common();
            // Every companion shares this logger, bound to the DigitalParameterAccess category,
            // and it falls back to Logger.Common() when none is supplied.
            var categorizedLogger =
                actualLogger.BindCategory("DigitalParameterAccess");
            
            var expressionEvaluator = new ParameterExpressionEvaluator(parameterMap);
            var bufferManager = new RangeReadingBufferManager(
                definitionStorage,
                protocol,
                categorizedLogger);
            var projectionProvider = new ParameterProjectionProvider(bufferManager, parameterMap);

            var parameterAccess = new DigitalParameterAccess(
                configuration,
                parameterMap,
                expressionEvaluator,
                bufferManager,
                projectionProvider,
                definitionStorage,
                categorizedLogger,
                null);

            // Companion objects may require a fully-initialized object (to read values, etc.)

            var customTranslations = DigitalParameterAccess.CreateCustomTranslations(
                protocol,
                categorizedLogger,
                parameterAccess,
                bufferManager,
                configuration.ValueTranslatorFactory,
                firmwareConfigurationVersion);
            // This is assigned after construction because CreateCustomTranslations takes the
            // access object itself, and it must come before the quantizer, which needs these
            // translations.
            parameterAccess.CustomTranslations = customTranslations;

            // A supplied quantizer is used as is. The default one reads current values through
            // parameterAccess.ReadValues, which is why it is created last, after the access object
            // has its translations.
            parameterAccess.Quantizer = quantizer ?? new DigitalParameterValuesQuantizer(
                parameterMap, 
                customTranslations, 
                definitionStorage, 
                parameterIds => parameterAccess.ReadValues(parameterIds, true, true));

            return parameterAccess;
        }
    }
}
