/*
 * Declares one preset's equalizer: a settable list of positions together with the minimum and
 * maximum position and the product channel count. Committing positions to RAM is a separate
 * asynchronous step, and the values for non-volatile storage come through
 * NonVolatileParameterValues.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.Equalizer
{
    public interface IPresetEqualizer
    {
        IList<int> EqualizerPositions { get; set; }
        int ProductChannelCount { get; }
        int MinimumPosition { get; }
        int MaximumPosition { get; }
        Task CommitPositionsToRamAsync();
        DigitalInstrumentValues NonVolatileParameterValues { get; }
    }
}
