namespace PRINOZO.FCP.Parameters.ParameterProjection
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BufferManagement;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using Common.Parameters.MemoryModel.Entity;
    using Common.Parameters.ParameterMapping;

    /// <inheritdoc />
    /// <remarks>
    /// This implementation is thread singleton and must be accessed in one of the protocol's read thread protContext's. Note that it is NOT thread safe.
    /// </remarks>
    public class ParameterProjectionProvider : IParameterProjectionProvider
    {
        private readonly IParameterMap _parameterMap;
        private readonly ICanGetParameterData _parameterDataGetter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterProjectionProvider"/> class.
        /// </summary>
        /// <param name="parameterDataGetter">he interface responsible for pulling the data florom the buffers and converting to engineering units.</param>
        /// <param name="parameterMap">The fully qualified mapping of parameter keys to parameter identifiers.</param>
        public ParameterProjectionProvider(ICanGetParameterData parameterDataGetter, IParameterMap parameterMap)
        {
            _parameterMap = parameterMap.ThrowIfNull(nameof(parameterMap));
            _parameterDataGetter = parameterDataGetter.ThrowIfNull(nameof(parameterDataGetter));
        }

        /// <inheritdoc />
        public DigitalInstrumentValues ProjectValues(IEnumerable<ParameterKey> parameters, bool verify = true, bool forceRead = false)
        {
            // Blocks on the async path, so it must not run on a context that the awaited read
            // needs to resume on.
            return ProjectValuesAsync(parameters, verify, forceRead).AwaitSynchronously();
        }

        /// <inheritdoc />
        public async Task<DigitalInstrumentValues> ProjectValuesAsync(IEnumerable<ParameterKey> parameters, bool verify, bool forceRead)
        {
            parameters.ThrowIfNull(nameof(parameters));

            var instrumentValues = new DigitalInstrumentValues();

            // One read per memory bank: parameters are grouped so each bank is fetched in a single
            // call. Keys that repeat within a bank are passed through as given.
            var groupParamsByMemoryBank = parameters.GroupBy(k => k.MemoryBank);

            foreach (var memoryBankParameters in groupParamsByMemoryBank)
            {
                var memoryBank = memoryBankParameters.Key;
                var memoryBankParametersRead = memoryBankParameters;
                // ConfigureAwait(false) keeps the continuation off the caller's context, which the
                // synchronous wrapper above relies on.
                foreach (var parameterKeyValueDictionary in await _parameterDataGetter.GetParameterValuesAsync(memoryBank, memoryBankParametersRead, verify, forceRead).ConfigureAwait(false))
                {
                    // The returned keys are mapped back to identifiers; a key absent from the map
                    // fails here. Two keys mapping to the same identifier leave the later value.
                    instrumentValues[_parameterMap[parameterKeyValueDictionary.Key]] = parameterKeyValueDictionary.Value;
                }
            }

            return instrumentValues;
        }
    }
}
