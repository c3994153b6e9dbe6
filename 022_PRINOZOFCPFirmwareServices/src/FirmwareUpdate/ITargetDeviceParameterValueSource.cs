/*
 * Declares the parameter values a target device offers: which parameters it has, their defaults
 * through the Try pattern, and an asynchronous read of instrument values.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public interface ITargetDeviceParameterValueSource
    {
        IEnumerable<ParameterIdentifier> AvailableParameters { get; }
        bool Contains(ParameterIdentifier parameter);
        bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value);
        /// <summary>
        /// Both flags default to true, so ReadValuesAsync(ids) is the same as ReadValuesAsync(ids,
        /// true, true).
        /// </summary>
        Task<DigitalInstrumentValues> ReadValuesAsync( IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);
    }
}
