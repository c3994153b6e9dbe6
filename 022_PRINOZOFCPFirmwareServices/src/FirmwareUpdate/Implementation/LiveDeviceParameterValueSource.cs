using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Class to abstract handling of parameter values for read operations from volatile or non-volatile memory.
    /// </summary>
    public class LiveDeviceParameterValueSource : ITargetDeviceParameterValueSource
    {
        private readonly IDigitalParameterAccess _parameterAccess;

        /// <summary>
        /// Initialize a new instance of the <see cref="LiveDeviceParameterValueSource"/> class.
        /// </summary>
        /// <param name="parameterAccess">The parameter access.</param>
        public LiveDeviceParameterValueSource(IDigitalParameterAccess parameterAccess)
        {
            // Fails at construction on a null access rather than on the first read.
            _parameterAccess = parameterAccess.ThrowIfNull(nameof(parameterAccess));
        }

        /// <inheritdoc/>
        public IEnumerable<ParameterIdentifier> AvailableParameters => _parameterAccess.AvailableSimpleParameterNames;

        /// <inheritdoc/>
        public bool Contains(ParameterIdentifier parameter) => _parameterAccess.Contains(parameter);

        /// <inheritdoc/>
        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value) 
            => _parameterAccess.TryGetDefaultValue(parameterName, out value);

        /// <inheritdoc/>
        public Task<DigitalInstrumentValues> ReadValuesAsync(
            IEnumerable<ParameterIdentifier> parameterIdentifiers,
            bool verify = true,
            bool preferVolatileWhenAvailable = true)
        {
            // Defaults read with verification and prefer volatile memory when the device offers
            // it; callers pass false to force the non-volatile copy.
            return _parameterAccess.ReadValuesAsync(parameterIdentifiers, verify, preferVolatileWhenAvailable);
        }
    }
}
