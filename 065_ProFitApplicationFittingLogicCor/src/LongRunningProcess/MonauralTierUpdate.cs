/*
 * Runs a tier change for one hearing aid side as a long-running process that can be paused and
 * cancelled. It builds a simulated controller for the target configuration from the current
 * fitting, copies the current settings into it with the swap fit service, turns its state into
 * parameter values and writes them to the instrument. BeginAsync drives RunTierUpdateAsync through
 * these steps and calls CheckInterrupt between them, where PauseAsync, ResumeAsync and CancelAsync
 * take effect through shared reset events. The swap fit and write steps treat an instrument
 * disconnection as a pause and are retried once resumed, while other errors end the run as Failed.
 * Each Status assignment is logged and raised through StatusChanged, and a finished status
 * restores the default reconnection plan in place of the alternate one installed at the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.SwapFit;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using Nito.AsyncEx;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using PRINOZO.VirtualFitting.Features.AcousticOptions;


namespace ProFit.Application.FittingLogicCore.LongRunningProcess;

internal class MonauralTierUpdate: IMonauralLongRunningProcess
{
    private readonly IFittingInstrument _fittingInstrument;
    private readonly IReconnectHearingAidPlan _tierChangePlan;
    private readonly IMarketedHearingAidConfigurationKey _targetMhacKey;
    /// <summary>
    /// Starts set so the run proceeds; PauseAsync, or a disconnection in the swap fit or write
    /// step, resets it to request a pause, and ResumeAsync sets it again.
    /// </summary>
    private readonly AsyncManualResetEvent _resumeRequestedEvent = new(true);
    /// <summary>
    /// Once set it is never reset, so every later CheckInterrupt reports cancellation, and it also
    /// wakes a run that is waiting while paused.
    /// </summary>
    private readonly AsyncManualResetEvent _cancelRequestedEvent = new();
    /// <summary>
    /// Set only while CheckInterrupt is waiting in the paused state, which lets PauseAsync learn
    /// that the pause has actually been reached.
    /// </summary>
    private readonly AsyncManualResetEvent _pausedEvent = new();
    /// <summary>
    /// Set in the finally block of RunTierUpdateAsync, so callers waiting in CancelAsync or
    /// PauseAsync are released however the run ends.
    /// </summary>
    private readonly AsyncManualResetEvent _completedEvent = new();

    private int _progressPercent;

    private LongRunningProcessState _status;
    public MonauralTierUpdate(IFittingInstrument fittingInstrument, IMarketedHearingAidConfigurationKey targetMhacKey, IReconnectHearingAidPlan disconnectionPlan)
    {
        _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
        _tierChangePlan = disconnectionPlan.ThrowIfNull(nameof(disconnectionPlan));
        _targetMhacKey = targetMhacKey;
        Status = LongRunningProcessState.NotStarted;
    }

    public bool CanCancel => Status.InProgress();

    public bool CanPause => true;

    public event EventHandler<int> ProgressChanged;

    public int ProgressPercent
    {
        get => _progressPercent;
        // The setter raises ProgressChanged on every assignment, even when the value does not
        // change.
        private set
        {
            _progressPercent = value;
            ProgressChanged?.Invoke(this, _progressPercent);
        }
    }

    public event EventHandler<LongRunningProcessState> StatusChanged;

    public LongRunningProcessState Status
    {
        get => _status;
        private set
        {
            _status = value;
            
            // Because this check sits in the setter, any path that assigns Failed, Cancelled or
            // CompletedSuccessfully undoes the UseAlternateReconnectionPlan call made at the start
            // of the run.
            if (Status.HasFinished())
            {
                // Restore the default reconnect plan.
                _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(_fittingInstrument.Side)
                    .GetDeviceModelComponent<IReconnectionPlanManager>().RestoreDefaultReconnectionPlan();
            }

            LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(Status)} for side {_fittingInstrument.Side} updated to {Status}");

            StatusChanged?.Invoke(this, Status);
        }
    }

    public async Task BeginAsync()
    {
        LogMessage($"Entering {nameof(MonauralTierUpdate)}.{nameof(BeginAsync)} for side {_fittingInstrument.Side}");

        // The await completes only after the whole run has ended, including any time spent paused
        // or waiting for a disconnected instrument to return.
        await RunTierUpdateAsync();

        LogMessage($"Leaving {nameof(MonauralTierUpdate)}.{nameof(BeginAsync)} for side {_fittingInstrument.Side}");
    }

    private async Task RunTierUpdateAsync()
    {
        try
        {
            LogMessage($"Entering {nameof(MonauralTierUpdate)}.{nameof(RunTierUpdateAsync)} for side {_fittingInstrument.Side}");
            
            // Can't call Begin multiple times.
            if (Status != LongRunningProcessState.NotStarted)
            {
                throw new InvalidOperationException(
                    $"{nameof(MonauralTierUpdate)} has already completed for side {_fittingInstrument.Side} - Status: {Status}");
            }

            // Going to Running first makes CanCancel true for the rest of the run.
            Status = LongRunningProcessState.Running;

            var deviceModel = _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(_fittingInstrument.Side);
            // The alternate plan is installed before the first checkpoint, so even an immediate
            // cancel passes through the Status setter that restores the default plan.
            deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>().UseAlternateReconnectionPlan(_tierChangePlan);

            if (await CheckInterrupt())
            {
                return;
            }
            
            // Step 1: build the simulated controller in the target configuration; progress jumps
            // from 0 to 66 once it exists.
            var simulatedMhac = await CreateTargetMarketedHearingAidController(_targetMhacKey);

            ProgressPercent = 66;

            if (await CheckInterrupt())
            {
                return;
            }

            // SwapFitToSimulation returns false only after a disconnection followed by a resume,
            // so the loop repeats the whole settings copy until it succeeds or is cancelled.
            while (!await SwapFitToSimulation(deviceModel, simulatedMhac)) { }
            
            // A true result also comes back when the run was cancelled during a disconnection
            // pause, so the status has to be checked here.
            if (Status == LongRunningProcessState.Cancelled)
            {
                return;
            }

            ProgressPercent = 92;
                
            if (await CheckInterrupt())
            {
                return;
            }
            
            // Step 3: take the parameter values to be written from the simulated controller.
            var digitalInstrumentValues = GetTargetDigitalInstrumentValues(simulatedMhac);
            
            ProgressPercent = 94;

            if (await CheckInterrupt())
            {
                return;
            }

            // Same retry pattern as the swap fit: repeat the write after a disconnection pause
            // until WriteParameterChanges returns true, which also happens on completion, cancel
            // or failure.
            while (!await WriteParameterChanges(deviceModel, digitalInstrumentValues)) { }
        }
        catch (Exception ex)
        {
            Logger.Common().Error(TierUpdateFactory.TierUpdateLoggingCategory, $"Tier update for side {_fittingInstrument.Side} ended with an exception", ex);
            
            // Handle a disconnect error and avoid showing two exceptions after the process ends.
            _fittingInstrument.CommServices.CommunicationsManager.HandleExceptionIfNeeded(_fittingInstrument.Side, ex);
            
            // Any exception from a step, including the repeated-begin check above, ends here, and
            // the Status setter then restores the default reconnection plan.
            Status = LongRunningProcessState.Failed;
        }
        finally
        {
            LogMessage($"Leaving {nameof(MonauralTierUpdate)}.{nameof(RunTierUpdateAsync)} for side {_fittingInstrument.Side} - Status: {Status}");
            // Set on every exit, including the early returns taken after a cancel.
            _completedEvent.Set();
        }
    }

    private async Task<IMarketedHearingAidController> CreateTargetMarketedHearingAidController(IMarketedHearingAidConfigurationKey targetMhacKey)
    {
        var sessionSerializer = new FittingSessionSerializer(XmlSerializationStrategy.Common, null);
        // Serializing the current controller to a string and deserializing it gives a second
        // controller, so the configuration change below acts on that object and not on
        // _fittingInstrument's controller.
        var serializedMhac = sessionSerializer.SerializeToString(_fittingInstrument.MarketedHearingAidController);

        var incomingMhac = sessionSerializer.DeserializeFromString(serializedMhac,
            VhaUtils.CreateVhaFactory(TeldeLiaDataPath.CommonInstance, NGDataUtils.RepositoryContainer),
            _fittingInstrument.VirtualHearingAid.GetComponent<INotifyingPatientData>(),
            _fittingInstrument.VirtualHearingAid.GetComponent<INotifyingTargetPreferences>(),
            TeldeLiaDataPath.CommonInstance,
            fittingServiceDiscoveryMechanism: DiscoveryMechanism.GetFittingServiceDiscoveryMechanism());
        // The state service of the deserialized controller performs the configuration change.
        var hearingAidStateService = ((IComponentContainer)incomingMhac.HearingAidController)
            .GetComponent<IHearingAidStateService>();

        var configurationIndex = hearingAidStateService.IndexOfConfiguration(targetMhacKey);
        var compatibilityResult = hearingAidStateService.ProcessConfigurationChange(configurationIndex);

        // Any result other than NotCompatible lets the change go ahead; NotCompatible stops the
        // run with an exception that names both the source and target ids.
        if (compatibilityResult != CompatibilityResult.NotCompatible)
        {
            await hearingAidStateService.ContinueConfigurationChangeAsync();
        }

        else
        {
            throw new InvalidOperationException(
                $"Unable to change configuration from " +
                $"{incomingMhac.MarketedHearingAidConfigurationKey.MasterMarketingLineId}-" +
                $"{incomingMhac.MarketedHearingAidConfigurationKey.HearingAidConfigurationId}" +
                $" to " +
                $"{targetMhacKey.MasterMarketingLineId}-" +
                $"{targetMhacKey.HearingAidConfigurationId}");
        }

        return incomingMhac;
    }
    
    private DigitalInstrumentValues GetTargetDigitalInstrumentValues(IMarketedHearingAidController targetMhac)
    {
        var targetInstrumentValues = targetMhac.HearingAidController.VirtualHearingAid.SerializationOrchestrator.Serialize(false);

        // Every identifier in this list is removed from targetInstrumentValues below, so these
        // fixed entries are never written to the instrument.
        var parameterIdsToDeserialize = new List<ParameterIdentifier>
        {
            Mda.IsDemoUnit,
            Mda.FittingProgress,
            Mda.FittingTime,
            Mda.TinnitusMinimumDetectionLevels,
            Mda.TinnitusMinimumMaskingLevels,
            Mda.TinnitusCouldNotTestMinimumMaskingLevels,
            Mda.TinnitusCustomStimulusWizardHasRun
        };

        // Remove all parameters from deserialization that are not designed to be carried across between instruments
        // such as BTH and NFMI data.
        var otherContexts = new[] { "BleSystem", "DeviceManufacturing", "FittingConfiguration", "NfmiGlobal" };
        // The context match uses the invariant-culture comparer, which is case-sensitive, so a
        // context must match one of the four names exactly.
        foreach (var parameterIdentifier in targetInstrumentValues.Keys)
        {
            if (otherContexts.Contains(parameterIdentifier.Context, StringComparer.InvariantCulture))
            {
                parameterIdsToDeserialize.Add(parameterIdentifier);
            }
        }

        // Removal happens in a separate pass after the keys are collected, so the collection is
        // not changed while its keys are being enumerated.
        foreach (var parameterIdentifier in parameterIdsToDeserialize)
        {
            targetInstrumentValues.Remove(parameterIdentifier);
        }
        
        // Serialize targetMhac.
        var digitalInstrumentValues = new DigitalInstrumentValues();
        digitalInstrumentValues.AddRange(targetInstrumentValues.ToDigitalValues());
        
        // Set MMLID.
        digitalInstrumentValues[Mda.MasterMarketingLineId] = targetMhac.MarketedHearingAidConfigurationKey.MasterMarketingLineId;
        // These two identifiers are assigned after AddRange, so the target key's values replace
        // any values the serialized state held for them.
        digitalInstrumentValues[Mda.HearingAidConfigurationId] = targetMhac.MarketedHearingAidConfigurationKey.HearingAidConfigurationId;
        
        // Update BLE manufacturing parameters.
        var targetHearingAid = targetMhac.HearingAidController.VirtualHearingAid;
        var targetHACConfiguration = targetMhac.MarketedHearingAidConfigurationKey.GetMarketedConfiguration();
        // Brand and product name are written only when the target configuration has the BLE or
        // DACLE capability flag; otherwise the BLE manufacturing parameters are left out.
        if(targetHACConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BLE) || targetHACConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.DACLE))
            Common.UpdateBleManufacturerDetailsFromMarketedConfigInfo(digitalInstrumentValues, targetHACConfiguration.Brand.ToString(), targetHACConfiguration.GetMarketedProductName(targetHearingAid));

        return digitalInstrumentValues;
    }

    private async Task<bool> SwapFitToSimulation(IDeviceModel deviceModel, IMarketedHearingAidController simulatedMhac)
    {
        var swapFitService = ((IComponentContainer)simulatedMhac.HearingAidController).GetComponent<ISwapFitService>();
        // The handler is removed in the finally block, so a retry after a disconnection subscribes
        // once again rather than stacking handlers.
        swapFitService.ProgressChanged += SwapFitService_ProgressChanged;

        try
        {
            var acousticOptionsSelectionService = ((IComponentContainer)_fittingInstrument.VirtualHearingAid)
                .GetComponent<IAcousticOptionsSelectionService>();

            // The acoustic options are read from the current instrument's hearing aid each time
            // the method runs, so a retry uses the selection in place at that moment.
            var acousticOptionChoices =
                new AcousticOptionChoices(acousticOptionsSelectionService.RicReceiverTypeSelected,
                    acousticOptionsSelectionService.BteConnector?.Position, acousticOptionsSelectionService.TubeSize?.Position,
                    acousticOptionsSelectionService.Earpiece?.Position, acousticOptionsSelectionService.Earbud?.Position,
                    acousticOptionsSelectionService.ModelingVent?.Position);

            swapFitService.CaptureInitialState();
            // Settings flow from the current instrument's virtual hearing aid into the simulated
            // controller, after its initial state has been captured.
            await swapFitService.CopySettingsFromAsync(_fittingInstrument.VirtualHearingAid,
                null, null, acousticOptionChoices, false, null);
        }
        catch (Exception ex)
        {
            var status = await deviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync(true);

            // A failure while the instrument is still connected is treated as a real error and
            // rethrown, which ends the run as Failed.
            if (InstrumentConnectionStatus.Connected == status)
            {
                // NOT an instrument disconnect problem.
                throw ex;
            }

            LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(SwapFitToSimulation)} for side {_fittingInstrument.Side} pausing due to disconnection event");
                
            // Pause the process.
            _resumeRequestedEvent.Reset();
            // Resetting the resume event just before this call makes CheckInterrupt enter the
            // paused state and wait until ResumeAsync or CancelAsync is called.
            if (!await CheckInterrupt())
            {
                LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(SwapFitToSimulation)} for side {_fittingInstrument.Side} resuming after disconnection event");
                // Returning false makes the caller's loop repeat the whole swap fit after the
                // instrument is back.
                return false;
            }

            // Whoa buddy, we want to cancel now.
            LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(SwapFitToSimulation)} for side {_fittingInstrument.Side} canceling after disconnection event");
        }
        finally
        {
            swapFitService.ProgressChanged -= SwapFitService_ProgressChanged;
        }

        // True is returned both on success and after a cancel during the pause, when
        // CheckInterrupt has already set Status to Cancelled.
        return true;
    }

    private async Task<bool> WriteParameterChanges(IDeviceModel deviceModel, DigitalInstrumentValues digitalInstrumentValues)
    {
        var tierUpdateWriteParamsTask = new TaskWriteParameterChanges(deviceModel.Side, digitalInstrumentValues);

        // The write runs through the communications task runner; its outcome is read afterwards
        // from the task's Status and not from an exception.
        await _fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(tierUpdateWriteParamsTask);

        switch (tierUpdateWriteParamsTask.Status)
        {
            case CommunicationsTaskStatus.Completed:
                ProgressPercent = 100;
                Status = LongRunningProcessState.CompletedSuccessfully;
                break;
            case CommunicationsTaskStatus.Failed:
            case CommunicationsTaskStatus.UserCancelled:

                // UserCancelled skips the connection check and is always handled as a
                // disconnection pause; only Failed gets the connection check.
                var isConnectedFailure = CommunicationsTaskStatus.Failed == tierUpdateWriteParamsTask.Status;

                if (isConnectedFailure)
                {
                    // Make sure the instrument is still connected.
                    var instrumentConnectionStatus =
                        await deviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync(true);

                    isConnectedFailure = InstrumentConnectionStatus.Connected == instrumentConnectionStatus;
                }
                
                // Failed while still connected rethrows the task's exception, which ends the run
                // as Failed through the catch in RunTierUpdateAsync.
                if (isConnectedFailure)
                {
                    // NOT an instrument disconnect problem.
                    throw tierUpdateWriteParamsTask.Exception;
                }
                
                LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(WriteParameterChanges)} for side {_fittingInstrument.Side} pausing due to disconnection event");
                
                // Pause the process.
                _resumeRequestedEvent.Reset();
                if (!await CheckInterrupt())
                {
                    LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(WriteParameterChanges)} for side {_fittingInstrument.Side} resuming after disconnection event");
                    // False makes the caller send the whole set of parameter values again.
                    return false;
                }

                // Whoa buddy, we want to cancel now.
                LogMessage($"{nameof(MonauralTierUpdate)}.{nameof(WriteParameterChanges)} for side {_fittingInstrument.Side} canceling after disconnection event");
                // Reached after a cancel during the pause; Status is already Cancelled from
                // CheckInterrupt, and returning true ends the loop.
                break;
            default:
                // Any other task status ends the run as Failed without throwing.
                Status = LongRunningProcessState.Failed;
                break;
        }

        return true;
    }

    public async Task<bool> CancelAsync(CancellationReason reason = CancellationReason.CancelledByUser)
    {
        if (!CanCancel)
        {
            return false;
        }
        
        LogMessage($"Entering {nameof(MonauralTierUpdate)}.{nameof(CancelAsync)} for side {_fittingInstrument.Side} - Status: {Status}");

        // Cancellation takes effect only at the next CheckInterrupt, or at once if the run is
        // waiting there while paused, so this wait can last until the current step finishes.
        _cancelRequestedEvent.Set();
        await _completedEvent.WaitAsync();

        LogMessage($"Leaving {nameof(MonauralTierUpdate)}.{nameof(CancelAsync)} for side {_fittingInstrument.Side} - Status: {Status}");
        // The result can be false even after the request, for example when the run completes or
        // fails before it reaches a checkpoint.
        return Status == LongRunningProcessState.Cancelled;
    }

    public async Task<bool> PauseAsync()
    {
        if (!CanPause)
        {
            return false;
        }

        LogMessage($"Entering {nameof(MonauralTierUpdate)}.{nameof(PauseAsync)} for side {_fittingInstrument.Side}");

        // Like cancel, the pause is honoured only at the next CheckInterrupt; until then the
        // method waits.
        _resumeRequestedEvent.Reset();
        // Returns as soon as the run is paused, a resume is requested, or the run ends, so a
        // ResumeAsync arriving first lets this return false.
        await Task.WhenAny(_pausedEvent.WaitAsync(), _resumeRequestedEvent.WaitAsync(), _completedEvent.WaitAsync());

        LogMessage($"Leaving {nameof(MonauralTierUpdate)}.{nameof(PauseAsync)} for side {_fittingInstrument.Side} - Status: {Status}");
        return Status == LongRunningProcessState.Paused;
    }

    public Task<bool> ResumeAsync()
    {
        if (!CanPause)
        {
            return Task.FromResult(false);
        }

        LogMessage($"Entering {nameof(MonauralTierUpdate)}.{nameof(ResumeAsync)} for side {_fittingInstrument.Side}");

        // If the run is waiting in CheckInterrupt, this releases it; if no pause was pending,
        // setting the already-set event changes nothing.
        _resumeRequestedEvent.Set();
        
        LogMessage($"Leaving {nameof(MonauralTierUpdate)}.{nameof(ResumeAsync)} for side {_fittingInstrument.Side}");
        return Task.FromResult(true);
    }

    private async Task<bool> CheckInterrupt()
    {
        LogMessage($"Entering {nameof(MonauralTierUpdate)}.{nameof(CheckInterrupt)} for side {_fittingInstrument.Side} - Status: {Status}, Pause Requested: {!_resumeRequestedEvent.IsSet}, Cancel Requested: {_cancelRequestedEvent.IsSet}");

        // A reset resume event means a pause was requested, either by PauseAsync or by a
        // disconnection in one of the retrying steps.
        if (!_resumeRequestedEvent.IsSet)
        {
            Status = LongRunningProcessState.Paused;
            _pausedEvent.Set();
            await Task.WhenAny(_resumeRequestedEvent.WaitAsync(), _cancelRequestedEvent.WaitAsync());
            // Reset right after waking, so a later PauseAsync waits for the next real pause
            // instead of returning at once.
            _pausedEvent.Reset();
        }
        
        // Cancel wins when both events are set, so a cancel during a pause ends the run even if a
        // resume also arrived.
        Status = _cancelRequestedEvent.IsSet ? LongRunningProcessState.Cancelled : LongRunningProcessState.Running;

        LogMessage($"Leaving {nameof(MonauralTierUpdate)}.{nameof(CheckInterrupt)} for side {_fittingInstrument.Side} - Status: {Status}, Pause Requested: {!_resumeRequestedEvent.IsSet}, Cancel Requested: {_cancelRequestedEvent.IsSet}");
        return Status == LongRunningProcessState.Cancelled;
    }

    private void SwapFitService_ProgressChanged(object sender, SwapFitProgressEventArgs e)
    {
        // Maps the swap fit progress onto the range from 66% up to 92%, so that together
        // with the updates around the export the progress sequence stays contiguous.
        ProgressPercent = Math.Max(ProgressPercent, 66 + (int) (e.Progress / 92.0 * (92 - 66)));
    }

    private void LogMessage(FormattableString message, LogLevel logLevel = LogLevel.Verbose)
    {
        // FormattableString.Invariant formats the interpolated values with the invariant culture
        // before the message is logged under the tier update category.
        Logger.Common().LogMessage(TierUpdateFactory.TierUpdateLoggingCategory, logLevel, FormattableString.Invariant(message), null);
    }
}
