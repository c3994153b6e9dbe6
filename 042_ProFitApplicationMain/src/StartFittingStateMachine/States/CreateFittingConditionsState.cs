/*
 * Builds the fitting conditions for a start-fitting run and picks the next state. Per-side
 * conditions are combined into a binaural condition that begins a live fitting, and out-of-range
 * parameters cancel the run. Each active device then leaves test mode, and in the wireless
 * single-side case it is re-initialized under a silent reconnection plan. The
 * _stopFittingBecauseDeviceWasDisconnected field is state shared across these steps: condition
 * creation and re-initialization both set it when a device is in live-disconnected mode.
 * EnterAsync checks it twice, once to skip the live fitting and once to cancel.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using ProFit.Application.MVC;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class CreateFittingConditionsState : StartFittingStateBase
{
    private bool _stopFittingBecauseDeviceWasDisconnected;

    public CreateFittingConditionsState(IStartFittingStateMachine stateMachine) : base(stateMachine)
    {            
    }

    public override async Task<StartFittingStateBase?> EnterAsync()
    {
        Pair<IFittingCondition?> sideFittingConditions = new();

        // The transaction is disposed when the using block ends, so both sides' conditions are
        // composed inside one transaction.
        using (FittingConditionFactory.Instance.BeginSingleAudiogramComposerTransaction())
        {
            foreach (var side in StateMachine.FittingSide.GetSingleDormerex2SideIterator())
            {
                sideFittingConditions[side] = CreateFittingCondition(side);
            }
        }            

        // If either side was found disconnected, no binaural condition or live fitting is created.
        // The device loop below still runs before the run is cancelled.
        if (!_stopFittingBecauseDeviceWasDisconnected)
        {                
            var binauralCondition = (BinauralFittingCondition)FittingConditionFactory.Instance.CreateBinauralFittingCondition(sideFittingConditions.Right!, sideFittingConditions.Left!);                

            await PerformLongTermActionWithoutUiThreadLock(async () =>
            {
                // Cloud patient data is refreshed only when remote programming is supported and a
                // user is signed in, and always before the live fitting begins.
                if (AppController.Instance.CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported &&
                    (AppController.Instance.CloudServiceManager.AuthenticationService.CurrentUser is not null))
                {
                    await (AppController.Instance.CloudServiceManager.DataService.RefreshPatientDataAsync().ConfigureAwait(false));
                }

                binauralCondition.FittingType = StateMachine.FittingType;
                AppController.Instance.BeginNewLiveFitting(binauralCondition);

            }).ConfigureAwait(false);

            // A true result means out-of-range parameters were found. The argument tells the check
            // whether this is a live fitting.
            if (await CheckOutOfRangeParametersAndShowErrorMessageIfRequired(StateMachine.FittingType == FittingType.LiveFitting).ConfigureAwait(false))
            {
                return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
            }
        }


        foreach (var deviceModel in StateMachine.ActiveDeviceModels)
        {
            await CommUI.RefreshExitTestModeAsync(deviceModel.Side).ConfigureAwait(false);
            await PerformReInitAfterSessionConnectIfNecessary(deviceModel).ConfigureAwait(false);
        }

        // This check comes after the device loop because
        // PerformReInitAfterSessionConnectIfNecessary can also set the flag. The error message
        // names the sides that are still connected.
        if (_stopFittingBecauseDeviceWasDisconnected)
        {
            var connectedDevices = StateMachine.ActiveDeviceModels.GetTrueSide(dm => dm.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected());
            StartFittingStateUtilities.DisplayTerminatingFittingDueToIncompleteReadError(this, connectedDevices);
            return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
        }
        if (StateMachine.FittingType.IsDeviceUpdate())
        {
            return StateMachine.StateFactory.CreateStartFittingState<ClearHearingAidLockCodeState>();
        }
        if (StateMachine.FittingType == FittingType.RemoteFitting)
        {
            return StateMachine.StateFactory.CreateStartFittingState<CheckForAcousticOptionState>();
        }           
       
        return StateMachine.StateFactory.CreateStartFittingState<StartResistiveIDState>();                                             
    }

    /// <summary>
    /// Acts only for a wireless programmer, a non-binaural fitting side and a pairing address set
    /// during session connect. It swaps in a silent reconnection plan, re-initializes the device,
    /// and waits until the device reports Disconnected or until the plan's reconnect duration plus
    /// 5 s has passed.
    /// </summary>
    private async Task PerformReInitAfterSessionConnectIfNecessary(IDeviceModel deviceModel)
    {            
        if (StateMachine.ProgrammerModel.IsProgrammerWireless && (StateMachine.FittingSide != FittingSide.Binaural) && (AppController.Instance.PairingAddressWasSetDuringSessionConnect))
        {
            CommUI.ShowWaitDialog(WaitDialogType.ProgrammingDevice, false);                

            var silentReconnectCompleted = new AsyncManualResetEvent(false);
            var reconnectionPlanManager = deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
            var silentReconnectReconnectionPlan = new SilentReconnectionPlan(reconnectionPlanManager, 30, 60, null);

            // The handler is attached before the plan switch and the re-initialization, so a
            // Disconnected status raised during them still sets the event.
            deviceModel.FittingConnectionStatusProvider.FittingConnectionStatusChanged += (s, e) =>
            {
                if (e.NewStatus == FittingConnectionStatus.Disconnected)
                {
                    silentReconnectCompleted.Set();                        
                }
            };
            reconnectionPlanManager.UseAlternateReconnectionPlan(silentReconnectReconnectionPlan);

            try
            {
                await deviceModel.RunReinitializeDeviceTaskAsync(false).ConfigureAwait(false);                    
                // Timeout example: if ReconnectAttemptDuration were 20 s, the wait would be
                // limited to 25 s.
                await silentReconnectCompleted.WaitAsync().WithTimeout(silentReconnectReconnectionPlan.ReconnectAttemptDuration + TimeSpan.FromSeconds(5)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {                    
                // A failure is tolerated only when the device is in live-disconnected mode; the
                // flag then makes EnterAsync cancel the run. Any other failure is logged and
                // rethrown to the caller.
                if (deviceModel.CheckIsInLiveDisconnectedModeBasedOnConnectionStatus())
                {
                    _stopFittingBecauseDeviceWasDisconnected = true;
                }
                else
                {
                    Log.Error("Start fitting", "An exception occurred when re-initializing the device after pairing following session connect", ex);
                    throw;
                }
            }
            finally
            {
                // The wait dialog is hidden on success, on a tolerated failure and on a rethrow
                // alike.
                CommUI.HideWaitDialog(WaitDialogType.ProgrammingDevice);
            }
        }
    }

    /// <summary>
    /// Returns null when the side has no device model or no marketed hearing-aid controller. In
    /// that case it also marks the run for cancellation if the device is in live-disconnected mode.
    /// </summary>
    private IFittingCondition? CreateFittingCondition(Side side)
    {
        var deviceModel = StateMachine.ActiveDeviceModels[side];
            
        if (deviceModel?.MarketedHearingAidController is not null)
        {
            return GetFittingCondition(side, deviceModel.MarketedHearingAidController);
        }

        if (deviceModel.CheckIsInLiveDisconnectedModeBasedOnConnectionStatus())
        {
            _stopFittingBecauseDeviceWasDisconnected = true;
        }
        return null;
    }

    /// <summary>
    /// Picks the factory method by fitting type. A LiveFitting side uses the saved session only if
    /// SessionCompatibleSide includes it; otherwise it falls through to the default. Example: in a
    /// live binaural fitting where only Left is compatible, Left gets a saved-session condition and
    /// Right gets a new live fitting condition.
    /// </summary>
    private IFittingCondition? GetFittingCondition(Side side, IMarketedHearingAidController marketedHearingAidController)
    {
        var factory = FittingConditionFactory.Instance;

        switch (StateMachine.FittingType)
        {
            case (FittingType.LiveFitting) when (StateMachine.SessionCompatibleSide.IsSideIncluded(side)):
            case (FittingType.ContinueSession):
                return factory.CreateWithSavedSessionFittingCondition(StateMachine.FittingType, marketedHearingAidController, side, StateMachine.StartFittingAids[side].OtherSideSerialNumber!, StateMachine.SourceSessionData![side]);

            case (FittingType.ChargerVerify):
            case (FittingType.CustomVoice):
                return factory.CreateUpdateFittingCondition(StateMachine.FittingType, marketedHearingAidController, side);

            case (FittingType.RemoteFitting):
                return factory.CreateRemoteFittingCondition(StateMachine.FittingType, marketedHearingAidController, side, StateMachine.InitialSessionSaveModel);

            default:
                return factory.CreateNewLiveFittingCondition(FittingType.DeviceUpdate, marketedHearingAidController, side, StateMachine.StartFittingAids[side].OtherSideSerialNumber!, StateMachine.InitialSessionSaveModel, StateMachine.ContinuationFromFittingType == FittingType.ContinueSession);
        }
    }   
}
