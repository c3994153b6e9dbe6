using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    /// <summary>
    /// One stage of a firmware load, run in order with the shared data from the previous stages.
    /// </summary>
    public interface IFirmwareLoadStep
    {
        FirmwareLoadAction Action { get; }
        string Description { get; }

        /// <summary>
        /// This should not be called concurrently per instance.
        /// </summary>
        Task ExecuteAsync(IFirmwareLoadSharedData sharedData);
    }
}
