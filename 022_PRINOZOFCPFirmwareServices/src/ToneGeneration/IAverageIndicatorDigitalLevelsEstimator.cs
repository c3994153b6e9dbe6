/*
 * Estimates digital levels for one indicator from other indicators that are similar and enabled.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.Parameters.LogicalAccess;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IAverageIndicatorDigitalLevelsEstimator
    {
        /// <summary>
        /// Returns the averaged digital values for the given indicator context. By default,
        /// indicators changed by a program are left out of the average; passing false includes
        /// them.
        /// </summary>
        Task<DigitalInstrumentValues> GetAverageDigitalValuesOfSimilarEnabledIndicatorsAsync(ILogicalParameterContext indicatorContextToEstimateLevelsFor, bool excludeProgramChangedIndicatorsFromAverage = true);
    }
}
