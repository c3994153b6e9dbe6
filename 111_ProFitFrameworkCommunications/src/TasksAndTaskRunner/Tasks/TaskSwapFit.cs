/*
 * Copies fitting settings from a source hearing aid controller into the firmware of the device for
 * Side, reporting progress through a callback supplied by the caller. The constructor packs the
 * six acoustic choices into one AcousticOptionChoices. ExecuteTaskImplAsync looks up the swap-fit
 * service and the firmware control, forwards the service's ProgressChanged events to the callback
 * while the copy runs, and detaches the handler afterwards. If either the service or the firmware
 * control is missing, nothing is copied and no error is raised.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.SwapFit;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    [Obfuscation(Exclude = true)]
    class TaskSwapFit : CommunicationsTask
    {
        private readonly IMarketedHearingAidController _mhacSource;
        private readonly AcousticOptionChoices _acousticOptionChoices;
        private readonly Matrix _newMatrix;
        private readonly Action<int> _updateProgress;
        private readonly Guid? _binauralSyncKey;


        /// <summary>
        /// ricReceiverType, connector, tubeSize, earpiece, earbud and vent are not kept as separate
        /// fields; they exist only inside the AcousticOptionChoices built here.
        /// </summary>
        public TaskSwapFit(Side side, IMarketedHearingAidController mhacSource, RicReceiverType ricReceiverType, Matrix newMatrix, BteConnector connector, TubeSize tubeSize,
                           Earpiece earpiece, Earbud earbud, ModelingVent vent, Guid? binauralSyncKey, Action<int> updateProgress) : base(side)
        {
            _mhacSource = mhacSource;
            _acousticOptionChoices = new AcousticOptionChoices(ricReceiverType, connector, tubeSize, earpiece, earbud, vent);
            _newMatrix = newMatrix;
            _updateProgress = updateProgress;
            _binauralSyncKey = binauralSyncKey;
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var swapFitService = taskDataProvider.GetHearingAidController(Side)?.GetComponent<ISwapFitService>();
            var firmwareControl = taskDataProvider.GetFirmwareControl(Side);
            if (swapFitService != null && firmwareControl != null)
            {
                swapFitService.ProgressChanged += SwapFitService_ProgressChanged;

                try
                {
                    // A null _mhacSource passes a null source virtual hearing aid, and
                    // isDuringReceiverChange is fixed to false in this call.
                    await swapFitService.CopySettingsFromAsync(_mhacSource?.HearingAidController.VirtualHearingAid, firmwareControl, _newMatrix, _acousticOptionChoices,
                                                               isDuringReceiverChange: false, binauralSyncKey: _binauralSyncKey).ConfigureAwait(false);
                }
                finally
                {
                    // Detaching in the finally block keeps the handler from staying on the service
                    // after a failed or cancelled copy, where it would forward later progress
                    // events to this task's callback.
                    swapFitService.ProgressChanged -= SwapFitService_ProgressChanged;
                }
            }
        }

        public override bool IsWriteTask => true;

        public override bool StartWorkInNewTask => true;

        private void SwapFitService_ProgressChanged(object sender, SwapFitProgressEventArgs e)
        {
            _updateProgress.Invoke(e.Progress);
        }
    }
}
