using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    /// <summary>
    /// Runs a whole firmware load and reports progress through the steps it gives back.
    /// </summary>
    public interface IFirmwareLoader
    {
        event EventHandler<FirmwareLoadProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Load firmware using the provided programmer connection and programmable device, with target values. What is actually occuring during firmware load
        /// is implementation specific and can be determined by calling <see cref="GetProgressStepsAsync"/>.
        /// </summary>
        Task LoadFirmwareAsync(IProgrammerConnection programmerConnection,
                               IProgrammableDevice programmableDevice,
                               DigitalInstrumentValues targetParameterValues);

        Task<IReadOnlyList<IFirmwareLoadStep>> GetProgressStepsAsync();
    }
}
