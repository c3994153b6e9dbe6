/*
 * Commits pending feature changes from one side's hearing aid controller to the device. The
 * tinnitus stimulus mute state chooses mic-only or all-audio volume forcing, and the commit is
 * told whether all audio applies. In the mic-only case a follow-up UI feature command sends the
 * default volume level with the subject-volume mute flag. Nothing is written when no controller is
 * available or the fitting is a firmware update.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskWriteChanges : CommunicationsTask
    {
        #region Constructor

        public TaskWriteChanges(Side side, bool refreshContexts)
            : base(side)
        {
            _refreshContexts = refreshContexts;
        }

        #endregion

        #region Overrides

        public override bool IsWriteTask
        {
            get { return true; }
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var protocol = taskDataProvider.GetPiccoloProtocol(Side);
            var commandProcessor = protocol.GetComponent<IPiccoloCommandProcessor>();
            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            
            //On initial write we set the subject volume to the TInT muted volume setting,  
            //subsequently when we change any parameters, we set the volume to TInT unmuted volume setting.
            var volumeForcingType = deviceModel.LastKnownProtocolCommandStateProvider.IsTinnitusStimulusMuted
                ? DefaultVolumeSetting.MicVolumeOnly
                : DefaultVolumeSetting.AllAudio;

            var hearingAidController = taskDataProvider.GetHearingAidController(Side);
            // A firmware update fitting skips the feature commit and the volume command.
            if (hearingAidController != null && taskDataProvider.FittingType != FittingType.UpdateFirmware)
            {
                //Write piccolo changes to device
                await hearingAidController.CommitFeatureChangesAsync(_refreshContexts, volumeForcingType == DefaultVolumeSetting.AllAudio).ConfigureAwait(false);
                //Restore MicVolumeOnly
                if (volumeForcingType == DefaultVolumeSetting.MicVolumeOnly)
                {
                    // With no known default volume level the follow-up command is skipped, leaving
                    // the state the commit produced.
                    if (deviceModel.LastKnownProtocolCommandStateProvider.DefaultVolumeLevel is not null)
                    {
                        var command = protocol.Services.Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(
                            (UiExecFeatureV2Flags.CommitChanges
                            | UiExecFeatureV2Flags.IsSoundSubjectVolumeMute),
                            FeatureIds.NoMuteToggleTaskMap,
                            (byte)deviceModel.LastKnownProtocolCommandStateProvider.DefaultVolumeLevel.Value);
                        // Runs through the command processor taken from the same protocol, with
                        // the task's cancellation token.
                        await commandProcessor.ExecuteCommandAsync(command, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Passed straight to CommitFeatureChangesAsync.
        /// </summary>
        private readonly bool _refreshContexts;

        #endregion
    }
}
