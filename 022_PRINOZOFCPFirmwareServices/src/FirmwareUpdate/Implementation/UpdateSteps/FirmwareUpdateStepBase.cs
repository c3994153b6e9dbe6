/*
 * Common base for update steps: each step supplies its recovery-skip flag and its work, Progress
 * defaults to null, and ToString returns the runtime class name for logs.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps {
    public abstract class FirmwareUpdateStepBase : IFirmwareUpdateStep {
        public abstract bool CanBeSkippedOnRecovery { get; }

        public abstract Task ExecuteStepAsync(IFirmwareUpdateState updateState);

        public virtual FirmwareUpdateProgress? Progress { get; }

        public override string ToString() {
            return GetType().Name;
        }
    }
}
