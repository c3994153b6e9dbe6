/*
 * Restore step for the firmware load sequence. It reports the restore action and its description,
 * but running it only writes an info log entry.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
    public class RestoreStep : IFirmwareLoadStep
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public RestoreStep(string description)
        {
            Description = description ?? string.Empty;
        }

        public FirmwareLoadAction Action => FirmwareLoadAction.Restore;
        public string Description { get; private set; }

        /// <summary>
        /// The shared data is not read or changed. The task has already completed, so the sequence
        /// goes straight on to its next step.
        /// </summary>
        public Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
        {
            _logger.Info("The restore step function is yet to be defined for Piccolo.");

            return Task.CompletedTask;
        }
    }
}
