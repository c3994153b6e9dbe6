/*
 * Builds the digital parameter values an aid starts with for a marketed configuration. It takes
 * the shipping parameter set, converts it through the electro-acoustic model into digital values,
 * and then overlays the values serialized from the configuration itself. The work is synchronous
 * and the result is wrapped in a completed task.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The parameter values an aid is initialized with for a marketed configuration: the shipping
    /// parameter set of its product data, in the form of its electro-acoustic model, with the
    /// configuration itself serialized over it.
    /// </summary>
    public class ProductInitializationDataProvider
    {
        /// <summary>
        /// Backing field for Common, filled through ThreadSafe.LazyInit.
        /// </summary>
        private static ProductInitializationDataProvider _common;

        public static ProductInitializationDataProvider Common => ThreadSafe.LazyInit(ref _common);

        public Task<DigitalInstrumentValues> GetProductInitializationDataAsync(FirmwareConfigurationVersion firmwareConfigurationVersion,
            IMarketedHearingAidConfiguration marketedHearingAidConfiguration, IParameterSetProvider parameterSetProvider,
            IElectroAcousticModel eaModel, ParameterSerializerFactory parameterSerializerFactory)
        {
            // Only these three arguments are null-checked. The firmware version and serializer
            // factory are passed on unchecked.
            marketedHearingAidConfiguration.ThrowIfNull(nameof(marketedHearingAidConfiguration));
            parameterSetProvider.ThrowIfNull(nameof(parameterSetProvider));
            eaModel.ThrowIfNull(nameof(eaModel));

            // Uses the shipping set with the default package id 0, and converts it first to
            // modeled values and then to digital values.
            var values = parameterSetProvider.GetShippingParameterValues(marketedHearingAidConfiguration, firmwareConfigurationVersion)
                .AnchoredInstrumentValues.ToModeledValues(eaModel).ToDigitalValues();
            // Serialized configuration values overwrite any shipping value with the same key, so
            // the configuration wins.
            foreach (var configurationValue in MarketedHearingAidConfigurationSerializer.Common.SerializeHearingAidConfiguration(
                         parameterSerializerFactory, marketedHearingAidConfiguration, firmwareConfigurationVersion))
            {
                values[configurationValue.Key] = configurationValue.Value;
            }

            // The task is already complete, and exceptions above are thrown synchronously instead
            // of being carried in the task.
            return Task.FromResult(values);
        }
    }
}
