using System;
using System.Collections;
using System.Reflection;
using PRINOZO.App.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore.FeedbackCanceller;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.Main.StartFittingStateMachine;
using ProFit.Application.Main.StartFittingStateMachine.States;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Tests.SessionSerialization;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Tests.FittingStateNames
{
    /// <summary>
    /// States one part gives under one name and another tests under another, joined: the fitting condition the start-fitting
    /// state builds for the fitting types the launch commands give, the ends of a firmware update, the feedback canceller's
    /// states in the session notes' watcher, and the remote slots' empty slot.
    /// </summary>
    [Collection("TranslationContext")]
    public class FittingStateNamesTests
    {
        private static IFittingCondition ConditionOfTheStartFittingState(FittingType launchedType, IMarketedHearingAidController aid)
        {
            var aids = new Pair<IStartFittingAid>(Answers.Create<IStartFittingAid>(), Answers.Create<IStartFittingAid>());
            var stateMachine = Answers.Create<IStartFittingStateMachine>(("get_FittingType", _ => launchedType),
                ("get_SessionCompatibleSide", _ => FittingSide.None), ("get_StartFittingAids", _ => aids));
            var state = new CreateFittingConditionsState(stateMachine);
            var getFittingCondition = typeof(CreateFittingConditionsState).GetMethod("GetFittingCondition", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                return (IFittingCondition)getFittingCondition.Invoke(state, new object[] { Side.Left, aid });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        // Fitting: a normal live fitting (LaunchNormalFittingCommand), one a name conflict narrowed, the side of a session
        // connect outside its session and the fitting after a swap fit get the new live condition of the connected aid, and
        // the firmware and tier updates (LaunchUpdateFirmwareCommand, LaunchUpdateTierCommand) the update condition: each
        // type the commands give is one the factory takes.
        [Fact]
        public void EveryLaunchedFittingTypeGetsTheConditionOfItsLiveAid()
        {
            using var product = new PiccoloAidProduct();
            var virtualAid = product.CreateAid(product.CreateFactory(new PRINOZO.App.HearingAid.PC.PCVirtualFittingServiceDiscoveryMechanism()));
            var aid = Answers.Create<IMarketedHearingAidController>(
                ("get_HearingAidController", _ => Answers.Create<IHearingAidController>(("get_VirtualHearingAid", _ => virtualAid))));

            foreach (var launched in new[] { FittingType.Normal, FittingType.Monaural, FittingType.CA, FittingType.Interpretation, FittingType.FW, FittingType.FWT })
            {
                Assert.IsType<NewLiveFittingCondition>(ConditionOfTheStartFittingState(launched, aid));
            }
        }

        // Firmware update: the failed and cancelled ends a firmware update gives finish it (the runner detaches the side, the dialog
        // closes), as its completion does; running and the pause a disconnect gives stay in progress.
        [Fact]
        public void AFirmwareUpdateFinishesOnEveryEndAndIsInProgressWhilePaused()
        {
            foreach (var end in new[] { LongRunningProcessState.CompletedSuccessfully, LongRunningProcessState.Failed, LongRunningProcessState.Cancelled })
            {
                Assert.True(end.HasFinished(), end.ToString());
                Assert.False(end.InProgress(), end.ToString());
            }

            foreach (var going in new[] { LongRunningProcessState.Running, LongRunningProcessState.Paused })
            {
                Assert.True(going.InProgress(), going.ToString());
                Assert.False(going.HasFinished(), going.ToString());
            }

            Assert.False(LongRunningProcessState.NotStarted.HasFinished() || LongRunningProcessState.NotStarted.InProgress());
        }

        // Fitting: the states the initialization service (a failed run), the swap fit and the simulation (calculated, measured
        // feedback) set are the three the feature holds, and the session notes' watcher has a text for each and the table the
        // note it writes on every change.
        [Fact]
        public void TheSessionNotesWatcherNamesEveryStateTheInitializationsSet()
        {
            using var engine = new AdjustmentEngine();
            var manager = new FeedbackCancellerInitializationManager(Answers.Create<ProFit.Application.FittingLogicCore.EventTransactions.IBinauralEventTransactionManager>(), engine);
            using var watcher = new FeedbackCancellerStateWatcher(manager, Answers.Create<IFeedbackCancellationFeature>(), Side.Left, engine);
            var texts = (IDictionary)typeof(FeedbackCancellerStateWatcher).GetField("_stringKeyMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);

            foreach (var state in new[] { FeedbackCancellerInitializationState.Failed, FeedbackCancellerInitializationState.InitialMeasurements,
                FeedbackCancellerInitializationState.InitialCalculations, FeedbackCancellerInitializationState.Uninitialized })
            {
                Assert.True(texts.Contains(state), state.ToString());
            }

            Assert.NotNull(SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FeedbackCanceller));
        }

        // Fitting: a slot the wireless configuration makes empty for a supported side (None) is not paired; one side empty and
        // the other with a remote is a mixed slot.
        [Fact]
        public void AnEmptyRemoteSlotIsNotPaired()
        {
            var empty = new RemoteSlotViewModel(0, FittingSide.Binaural, null)
            {
                LeftPairedRemote = new RemotePairingModel(null, BluetoothRemoteAccessory.None),
                RightPairedRemote = new RemotePairingModel(null, BluetoothRemoteAccessory.None),
            };
            var mixed = new RemoteSlotViewModel(0, FittingSide.Binaural, null)
            {
                LeftPairedRemote = new RemotePairingModel(null, BluetoothRemoteAccessory.None),
                RightPairedRemote = new RemotePairingModel(0, BluetoothRemoteAccessory.RemoteControl),
            };

            Assert.True(empty.IsUnpairedSlot);
            Assert.False(empty.IsSlotCompletelyPaired);
            Assert.True(mixed.IsMixedSlot);
            Assert.Same(mixed.RightPairedRemote, mixed.PairedRemote);
        }
    }
}
