/*
 * Image verification step for the firmware load sequence. It reports the VerifyImage action, but
 * running it only writes an info log entry.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
    public class VerifyStep : IFirmwareLoadStep
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public VerifyStep(string description)
        {
            Description = description ?? string.Empty;
        }

        public FirmwareLoadAction Action => FirmwareLoadAction.VerifyImage;
        public string Description { get; private set; }

        /// <summary>
        /// Nothing is checked against the device or the shared data, and the returned task has
        /// already completed.
        /// </summary>
        public Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
        {
            _logger.Info("The Verify step is not yet implemented.");

            return Task.CompletedTask;
        }
    }
}
