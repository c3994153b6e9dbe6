/*
 * Reads a single parameter from a target device value source by wrapping its identifier in a
 * one-element array, passing the verify and volatile flags through, and converting the returned
 * value to T.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public static class TargetDeviceParameterValueSourceExtensions
    {
        /// <summary>
        /// Both flags default to true, so a plain call verifies the value and prefers volatile
        /// values when they are available.
        /// </summary>
        public static async Task<T> ReadValueAsync<T>(
            this ITargetDeviceParameterValueSource access,
            ParameterIdentifier parameterIdentifier,
            bool verify = true,
            bool preferVolatileWhenAvailable = true)
        {
            InstrumentValues values = await access
                .ReadValuesAsync(new[] { parameterIdentifier }, verify, preferVolatileWhenAvailable)
                .ConfigureAwait(false);
            return values[parameterIdentifier].ConvertTo<T>();
        }
    }
}
