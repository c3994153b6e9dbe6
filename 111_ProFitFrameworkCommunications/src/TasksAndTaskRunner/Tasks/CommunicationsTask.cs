/*
 * Supplies the execution wrapper for tasks run against one side's hearing aid, plus a set of
 * concrete tasks built on it. The non-generic and generic CommunicationsTask call a subclass's
 * ExecuteTaskImplAsync, move Status from Executing to SuccessfullyCompleted, Aborted,
 * CompletedWithException or CompletedWithDisconnectedException, record any exception and rethrow
 * it. Each concrete task reaches the device model, controller and Piccolo protocol of its Side
 * through the ICommunicationsTaskDataProvider it is given. Several tasks build Piccolo commands
 * and send them as one batch through the command processor, while others call a device service
 * directly. Some tasks also expose what they read as properties that are filled in during
 * execution.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Indicators;
using System.Collections.Generic;
using PRINOZO.App.HearingAid;
using System.Collections.Concurrent;
using PRINOZO.FCP.Parameters;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using PRINOZO.Common.Parameters;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Communications.Interfaces;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using Newtonsoft.Json;
using PRINOZO.Fitting.Services.DataLog;
using ProFit.DataTracking;
using Nito.AsyncEx;
using System.Runtime.InteropServices.ComTypes;
using PRINOZO.VirtualFitting.Services;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Programmers.BLE;
using PRINOZO.VirtualFitting.Services.Framework;
using System.Threading.Tasks.Dataflow;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.Fitting.Services.ResetToFactorySettings.Implementation;
using PRINOZO.Fitting.Services.AccessoryPairingManager;
using ProFit.Framework.Utils;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.Fitting.Services.SpeechLanguageLoading;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.ProgramType;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// Base for tasks that produce no result value; subclasses supply only the work and whether it
    /// writes to the device.
    /// </summary>
    public abstract class CommunicationsTask : CommunicationsTaskWithConnectionCheck, ICommunicationsTask
    {
        protected CommunicationsTask(Side side) : base(side)
        {
        }

        /// <summary>
        /// Explicit implementation, so the runner can start it only through ICommunicationsTask.
        /// Trace: on a normal return Status goes Executing to SuccessfullyCompleted; on an
        /// OperationCanceledException it goes to Aborted; on any other exception it goes to
        /// CompletedWithException, or to CompletedWithDisconnectedException for a write task whose
        /// aid is now live-disconnected.
        /// </summary>
        async Task ICommunicationsTask.ExecuteTaskAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            Status = CommunicationsTaskStatus.Executing;
            _log.Info($"Executing {GetType().Name}");
            // Read in the finally block to tell a normal return from an exception path that left
            // Status at Executing.
            var success = false;
            try
            {
                await ExecuteTaskImplAsync(taskDataProvider, cancellationToken).ConfigureAwait(false);
                success = true;
            }
            catch (Exception e)
            {
                _log.Error($"An exception occurred when executing {GetType().Name}", e);
                // Exception and Status must be set before CheckForDisconnection runs, because that
                // check reads both of them.
                Exception = e;
                Status = e is OperationCanceledException ? CommunicationsTaskStatus.Aborted : CommunicationsTaskStatus.CompletedWithException;
                // Can only replace Aborted or CompletedWithException with the disconnected status;
                // for an abort, CheckForDisconnection returns false.
                if (CheckForDisconnection(taskDataProvider))
                {
                    _log.Info($"The {GetType().Name} task did not complete as the aid was disconnected.");
                    Status = CommunicationsTaskStatus.CompletedWithDisconnectedException;
                }
                // The exception still reaches the caller after its status has been recorded.
                throw;
            }
            finally
            {
                // Only a Status still at Executing is replaced here, so statuses set in the catch
                // block or set to another value through UpdateStatus during the run are kept.
                var statusOnSuccess = success ? CommunicationsTaskStatus.SuccessfullyCompleted : CommunicationsTaskStatus.CompletedWithException;
                Status = Status == CommunicationsTaskStatus.Executing ? statusOnSuccess : Status;
            }
        }

        /// <summary>
        /// A subclass that returns early on cancellation, instead of throwing, is recorded as
        /// SuccessfullyCompleted.
        /// </summary>
        protected abstract Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Same wrapper and status rules as the non-generic task, but it also keeps the returned value
    /// for later reads through Result.
    /// </summary>
    public abstract class CommunicationsTask<T> : CommunicationsTaskWithConnectionCheck, ICommunicationsTask<T>
    {
        private T _result;

        protected CommunicationsTask(Side side) : base(side)
        {
        }

        async Task<T> ICommunicationsTask<T>.ExecuteTaskAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            Status = CommunicationsTaskStatus.Executing;
            _log.Info($"Executing {GetType().Name}");
            var success = false;
            try
            {
                var result = await ExecuteTaskImplAsync(taskDataProvider, cancellationToken).ConfigureAwait(false);
                success = true;
                // The value is stored only on a normal return, so a failed run leaves _result at
                // its default.
                _result = result;
                return result;
            }
            catch (Exception e)
            {
                _log.Error($"An exception occurred when executing {GetType().Name}", e);
                Exception = e;
                Status = e is OperationCanceledException ? CommunicationsTaskStatus.Aborted : CommunicationsTaskStatus.CompletedWithException;
                if (CheckForDisconnection(taskDataProvider))
                {
                    _log.Info($"The {GetType().Name} task did not complete as the aid was disconnected.");
                    Status = CommunicationsTaskStatus.CompletedWithDisconnectedException;
                }
                throw;
            }
            finally
            {
                var statusOnSuccess = success ? CommunicationsTaskStatus.SuccessfullyCompleted : CommunicationsTaskStatus.CompletedWithException;
                Status = Status == CommunicationsTaskStatus.Executing ? statusOnSuccess : Status;
            }
        }

        /// <summary>
        /// Subclass work whose returned value becomes the task result; the token defaults to none.
        /// </summary>
        protected abstract Task<T> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default);

        public T Result
        {
            get
            {
                // Throws before execution, while still executing, and after any abort or failure;
                // it throws the recorded exception when there is one and a generic one otherwise.
                if (Status != CommunicationsTaskStatus.SuccessfullyCompleted)
                {
                    throw Exception ?? new Exception("This task did not complete and has no result.");
                }
                return _result;
            }
        }
    }

    /// <summary>
    /// Switches the aid to a preset and, depending on the volume setting, forces its volume as
    /// well.
    /// </summary>
    public class TaskActivatePreset : CommunicationsTask
    {
        private readonly int _presetIndex;
        private readonly DefaultVolumeSetting _volumeForcingType;

        /// <summary>
        /// presetIndex is later cast to byte for the command, so it must fit in 0 to 255.
        /// </summary>
        public TaskActivatePreset(Side side, int presetIndex, DefaultVolumeSetting volumeForcingType = DefaultVolumeSetting.AllAudio) : base(side)
        {
            _presetIndex = presetIndex;
            _volumeForcingType = volumeForcingType;
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var piccoloProtocol = taskDataProvider.GetPiccoloProtocol(Side);
            var commandProcessor = piccoloProtocol.GetComponent<IPiccoloCommandProcessor>();
            // These flags are shared by the preset command and any volume command built below.
            var flags = UiExecFeatureV2Flags.Immediate | UiExecFeatureV2Flags.WriteToNv;
            IPiccoloCommand<IUiExecFeatureV2Response> volumeCommand = null;
            // AllAudio adds AbsoluteVolumeForceApply to the preset command. MicVolumeOnly adds a
            // separate microphone volume command, but only when a last-known default volume
            // exists. Any other setting adds neither.
            switch (_volumeForcingType)
            {
                case DefaultVolumeSetting.AllAudio: flags |= UiExecFeatureV2Flags.AbsoluteVolumeForceApply; break;
                case DefaultVolumeSetting.MicVolumeOnly:
                    var dm = taskDataProvider.GetDeviceModel(Side);
                    if (dm.LastKnownProtocolCommandStateProvider.DefaultVolumeLevel.HasValue)
                    {
                        volumeCommand = piccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(flags, FeatureIds.MicrophoneAbsoluteVolume, (byte)dm.LastKnownProtocolCommandStateProvider.DefaultVolumeLevel.Value);
                    }
                    break;
            }
            var presetCommand = piccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(flags, FeatureIds.CurrentProgramValue, (byte)_presetIndex);
            // volumeCommand is still null here unless the MicVolumeOnly branch found a stored
            // level.
            await commandProcessor.ExecuteOptionalCommandsAsync(presetCommand, volumeCommand, cancellationToken).ConfigureAwait(false);
        }

        public override bool IsWriteTask => true;
    }

    /// <summary>
    /// Checks whether the voice phrase data needs an update and reports the answer through
    /// DoVoiceIndicatorsRequireUpdate.
    /// </summary>
    public class TaskCheckForVoiceIndicatorMismatch : CommunicationsTask
    {
        private readonly IndicatorSpeechLanguage _speechLanguage;
        public bool DoVoiceIndicatorsRequireUpdate { get; private set; }

        public TaskCheckForVoiceIndicatorMismatch(Side side, IndicatorSpeechLanguage speechLanguage = null) : base(side)
        {
            _speechLanguage = speechLanguage;
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var hearingAidController = taskDataProvider.GetHearingAidController(Side);
            var speechLanguageLoadingService = hearingAidController?.GetComponent<ISpeechLanguageLoadingServiceWithPhraseValidation>();
            // A missing controller or a missing service both end here, and the result is reported
            // as no update needed.
            if (speechLanguageLoadingService == null)
            {
                DoVoiceIndicatorsRequireUpdate = false;
            }
            else
            {
                // With no language given it validates the data already on the device; otherwise it
                // validates against the given language. Either answer is negated, so invalid data
                // means an update is needed.
                var needsUpdate = _speechLanguage == null ?
                    !await speechLanguageLoadingService.IsVoicePhraseDataOnDeviceValidAsync().ConfigureAwait(false) :
                    !await speechLanguageLoadingService.IsVoicePhraseDataValidForSpeechLanguageAsync(_speechLanguage).ConfigureAwait(false);
                DoVoiceIndicatorsRequireUpdate = needsUpdate;
            }
        }
        public override bool IsWriteTask => false;
    }

    /// <summary>
    /// Removes BLE bonds and accessory associations on the device, refreshes the cached accessory
    /// parameters, then drops the programmer's stored bonds for the device.
    /// </summary>
    public class TaskClearBleBondsAndAccessoryAssociations : CommunicationsTask
    {
        public TaskClearBleBondsAndAccessoryAssociations(Side side) : base(side)
        { }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            // Throws only when the device is both disconnected and in live fitting; a model that
            // is not in live fitting continues even when disconnected.
            if (!deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected() &&
                deviceModel.IsInLiveFitting)
            {
                throw new Exception($"Cannot execute {nameof(TaskClearBleBondsAndAccessoryAssociations)} on a device that is not live and connected.");
            }

            //Clear device side
            await ResetToFactorySettingsService.Common.ClearBleBondKeysAndAccessoryAssociationsForAPiccoloDeviceAsync(
                deviceModel.FirmwareControl).ConfigureAwait(false);

            //Clear AP side
            var pairingService = deviceModel.MarketedHearingAidController.HearingAidController.GetComponent<IAccessoryPairingService>();
            // The accessory refresh is skipped when the controller has no pairing service.
            if (pairingService != null)
            {
                await pairingService.RefreshCachedAccessoryParametersAsync().ConfigureAwait(false);
            }

            // Stored bonds are deleted only when the connection is a BLE security-manager
            // connection and the programmer is wireless.
            if (deviceModel.DeviceConnectionManager.DeviceConnection.InnerConnection is IBleSecurityManagerDeviceConnection bleSecurityManagerDeviceConnection &&
                deviceModel.ProgrammerModel is IWirelessProgrammerModel noahLink)
            {
                await noahLink.DeleteAllStoredBondsForDeviceIdentityAsync(bleSecurityManagerDeviceConnection.DeviceIdentity).ConfigureAwait(false);
            }
        }
    }

    public class TaskClearBondKeys : CommunicationsTask
    {
        public TaskClearBondKeys(Side side) : base(side)
        { }

        public override bool IsWriteTask => true;

        /// <summary>
        /// Returns the service task directly, so the wrapper awaits the clear-bond-keys call
        /// itself.
        /// </summary>
        protected override Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            return taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.RF.ClearBondKeysV1.ClearBondKeysAsync();
        }
    }

    public class TaskClearBroadcastDeviceList : CommunicationsTask
    {
        public TaskClearBroadcastDeviceList(Side side) : base(side) { }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var programmingServices = taskDataProvider.GetPiccoloProtocolServices(Side);
            var hearingAidController = taskDataProvider.GetHearingAidController(Side);
            var deviceService = hearingAidController.GetComponent<ILEAudioDeviceService>();
            // The loop index doubles as the slot number sent to the device. For example, entries
            // [A, Empty, B] delete slots 0 and 2 and skip slot 1.
            for (var i = 0; i < deviceService.BroadcastDevices.Count; i++)
            {
                if (deviceService.BroadcastDevices[i].DeviceIdentifier != BroadcastDeviceIdentifier.Empty)
                {
                    await programmingServices.Programming.Device.RF.DeleteBroadcastDeviceV1.DeleteBroadcastDeviceAsync((byte)i).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Clears the aid's data log and, if requested, enables it again afterwards.
    /// </summary>
    public class TaskClearDataLog : CommunicationsTask
    {
        private readonly bool _enableDataLog;

        public TaskClearDataLog(Side side, bool enableDataLog) : base(side)
        {
            _enableDataLog = enableDataLog;
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var hearingAid = taskDataProvider.GetHearingAidController(Side);
            var dataLogService = hearingAid?.GetComponent<IBasicDataLogService>();
            await dataLogService.ClearDataLogAsync().ConfigureAwait(false);
            // Enabling comes after the clear, so a re-enabled log starts empty.
            if (_enableDataLog)
            {
                await dataLogService.EnableDataLogAsync().ConfigureAwait(false);
            }
        }

        public override bool IsWriteTask => true;
    }

    public class TaskClearFeedbackCanceller : CommunicationsTask
    {
        public TaskClearFeedbackCanceller(Side side) : base(side)
        {
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var hearingAid = taskDataProvider.GetHearingAidController(Side);
            var initService = hearingAid?.GetComponent<IFeedbackCancellationInitializationService>();
            // When the controller or the service is absent, the task completes without doing
            // anything.
            if (initService != null)
            {
                await initService.ClearFeedbackCancellationSettingsAsync().ConfigureAwait(false);
            }
        }

        public override bool IsWriteTask => true;
    }

    /// <summary>
    /// Reads the aid's mute, tinnitus-mute, volume and UI-capability state on entering fitting and
    /// exposes it through the Initial* properties.
    /// </summary>
    public class TaskConfigureAidForEnteringFitting : CommunicationsTask
    {
        public override bool IsWriteTask => true;
        public bool InitialMuteState { get; set; }
        public bool InitialTinnitusMuteState { get; set; }
        public int InitialDefaultVolumeLevel { get; private set; }
        public ISet<int> AidUiFeatureIdCapabilities { get; private set; }

        public TaskConfigureAidForEnteringFitting(Side side) : base(side)
        {
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IPiccoloCommand<IAudGetControlFlagsV1Response> getCmd = null;
            IPiccoloCommand<byte[]> miscParamsRead = null;
            IPiccoloCommand<ISet<int>> isSupportedCmd = null;
            IPiccoloCommand<IUiExecFeatureV2Response> getModeCmd = null;
            IPiccoloCommand<IUiExecFeatureV2Response> getVolCmd = null;
            var hearingAidController = taskDataProvider.GetHearingAidController(Side);
            var deviceService = hearingAidController.GetComponent<ILEAudioDeviceService>();
            // Addressable devices get four reads, including mode and volume states; others get
            // only control flags and capabilities, and the remaining slots in the batch stay null.
            if (deviceService.IsAddressableDevice)
            {
                getCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.Audio.GetControlFlagsV1.CreateCommand();
                isSupportedCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.UserInterface.GetFeatureIdCapabilitiesV1.CreateCommand();
                // The feature id is given as a raw number cast to FeatureIds.
                getModeCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(UiExecFeatureV2Flags.RetrieveCurrentState, (FeatureIds)1090, 0);
                getVolCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(UiExecFeatureV2Flags.RetrieveCurrentState, FeatureIds.MicrophoneRelativeVolume, 0);
            }
            else
            {
                getCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.Audio.GetControlFlagsV1.CreateCommand();
                // The misc-partition read of a later protocol has no command in this one (its reply is not read): miscParamsRead stays null.
                isSupportedCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.UserInterface.GetFeatureIdCapabilitiesV1.CreateCommand();
            }
            var responses = await taskDataProvider.GetPiccoloProtocol(Side).GetComponent<IPiccoloCommandProcessor>().ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { getCmd, miscParamsRead, isSupportedCmd, getModeCmd, getVolCmd }, cancellationToken).ConfigureAwait(false);
            // Returning here leaves every Initial* property and the capability set at its earlier
            // value.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            var getResponse = responses.GetCommandResponse(getCmd);
            if (deviceService.IsAddressableDevice)
            {
                var modeResponse = responses.GetCommandResponse(getModeCmd);
                // The mute state is true when the Mask01 bit is set in EntryData0 of the mode
                // reply.
                InitialMuteState = (MiscParameterMask.Mask01 & (MiscParameterMask)modeResponse.EntryData0) > 0;
                var volResponse = responses.GetCommandResponse(getVolCmd);
                // The tinnitus mute is true when EntryData1 of the volume reply has either
                // tinnitus program type bit set.
                InitialTinnitusMuteState = ((TinnitusMuteProgram | TinnitusWhiteNoiseProgram) & (ProgramType)volResponse.EntryData1) > 0;
            }
            else
            {
                // Non-addressable devices take both states from the control-flag mute bits
                // instead.
                InitialMuteState = getResponse.MuteBits.HasFlag(MuteBits.TotalAid);
                InitialTinnitusMuteState = getResponse.MuteBits.HasFlag(MuteBits.TinnitusMask);
            }
            AidUiFeatureIdCapabilities = responses.GetCommandResponse(isSupportedCmd);
            if (deviceService.IsAddressableDevice)
            {
                // An aid that lacks the relative-volume feature gets level 0; otherwise EntryData0
                // of the volume reply is used. For non-addressable devices this property is never
                // set here.
                if (!AidUiFeatureIdCapabilities.Contains((int)FeatureIds.MicrophoneRelativeVolume))
                {
                    InitialDefaultVolumeLevel = 0;
                }
                else
                {
                    var volumeAdjustmentResponse = responses.GetCommandResponse(getVolCmd);
                    InitialDefaultVolumeLevel = volumeAdjustmentResponse.EntryData0;
                }
            }
        }
    }

    /// <summary>
    /// Sends a control-flags read to the side on reconnection; both branches build the same
    /// command.
    /// </summary>
    public class TaskConfigureAidForReconnection : CommunicationsTask
    {
        public override bool IsWriteTask => true;

        public TaskConfigureAidForReconnection(Side side) : base(side)
        {
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IPiccoloCommand<IAudGetControlFlagsV1Response> getCmd = null;
            IPiccoloCommand<byte[]> miscParamsRead = null;
            var hearingAidController = taskDataProvider.GetHearingAidController(Side);
            var deviceService = hearingAidController.GetComponent<ILEAudioDeviceService>();
            if (deviceService.IsAddressableDevice)
            {
                getCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.Audio.GetControlFlagsV1.CreateCommand();
            }
            else
            {
                getCmd = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.Audio.GetControlFlagsV1.CreateCommand();
                // The misc-partition read of a later protocol has no command in this one (its reply is not read): miscParamsRead stays null.
            }
            // The reply is not stored on the task, so callers only learn whether the send
            // succeeded.
            var responses = await taskDataProvider.GetPiccoloProtocol(Side).GetComponent<IPiccoloCommandProcessor>().ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { getCmd, miscParamsRead }, cancellationToken).ConfigureAwait(false);
        }
    }
}
