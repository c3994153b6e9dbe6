/*
 * Runs a receiver change on one side as a write task. It gets the firmware control and the
 * receiver change service from the task data provider, and the service performs the change using
 * the stored matrix, acoustic option choices, sync key and mirror flag. The component state the
 * service returns is kept on the task. While the service call runs, its progress events are passed
 * on through this task's own ProgressChanged event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.ReceiverChange;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.Common.Logging;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskReceiverChange:CommunicationsTask
    {
        public TaskReceiverChange(Side side,  Matrix destinationMatrix, AcousticOptionChoices acousticOptionChoices,Guid? binauralSyncKey,bool suppressMirrorChanges)
            :base(side)
        {
            _destinationMatrix = destinationMatrix;
            _acousticOptionChoices = acousticOptionChoices;
            _binauralSyncKey = binauralSyncKey;
            _suppressMirrorChanges = suppressMirrorChanges;
            
        }

        private readonly Matrix _destinationMatrix;
        private readonly AcousticOptionChoices _acousticOptionChoices;
        private readonly Guid? _binauralSyncKey;
        private readonly bool _suppressMirrorChanges;

        public event EventHandler<ReceiverChangeProgressEventArgs> ProgressChanged;
        /// <summary>
        /// Stays null until ChangeReceiverAsync returns; if that call throws, the property is never
        /// set.
        /// </summary>
        public ComponentStateAfterReceiverChange? ComponentStateAfterReceiverChange { get; private set; }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider,
            CancellationToken cancellationToken)
        {
            var firmwareControl = taskDataProvider.GetFirmwareControl(Side);

            // This check runs before the service is looked up, so a missing firmware control fails
            // the task with a side-specific message before any handler is attached.
            if(firmwareControl==null)
                throw new InvalidOperationException($"Firmware control is not available for the {Side} side, cannot perform Receiver Change.");

            var receiverChangeService = taskDataProvider.GetHearingAidController(Side)?.GetComponent<IReceiverChangeFittingService>();
            receiverChangeService.ProgressChanged += ReceiverChangeServiceOnProgressChanged;

            // The finally block detaches the forwarding handler whether the change completes,
            // fails or is cancelled, so later work on the same service does not keep raising this
            // task's event.
            try
            {
                ComponentStateAfterReceiverChange = await receiverChangeService.ChangeReceiverAsync(
                    _destinationMatrix, firmwareControl, _acousticOptionChoices, binauralSyncKey: _binauralSyncKey,
                    suppressMirrorChangesForSwapFitStep: _suppressMirrorChanges).ConfigureAwait(false);
            }
            finally
            {
                receiverChangeService.ProgressChanged -= ReceiverChangeServiceOnProgressChanged;
            }
        }

        private void ReceiverChangeServiceOnProgressChanged(object sender, ReceiverChangeProgressEventArgs e)
        {
            // Passes on the service's sender rather than this task, so listeners see the original
            // source of the progress report.
            this.ProgressChanged?.Invoke(sender, e);
        }

        public override bool IsWriteTask => true;
    }
}
