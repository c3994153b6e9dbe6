using System;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.Main.StartFittingStateMachine;
using ProFit.Application.Main.StartFittingStateMachine.States;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.Tests.OfficeSystem;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.LaunchFitting
{
    /// <summary>
    /// A live launch (042's launch commands and start-fitting states): the fitting that continues a start whose receiver
    /// change invalidated components, the UI the launch's full blocking blocks, and the pairing check's platform gate.
    /// </summary>
    [Collection("OfficeSystems")]
    public class LaunchFittingTests
    {
        private static FittingType ContinuationAfterReceiverChange(FittingType originType)
        {
            var method = typeof(CheckForAcousticOptionState).GetMethod("GetContinuationType", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                return (FittingType)method.Invoke(null, new object[] { originType });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        // Connecting aids: a receiver change during a live start (CheckForAcousticOptionState) continues a normal fitting and a session
        // connect (the types LaunchNormalFittingCommand and LaunchSessionConnectCommand give) as a normal fitting; a type
        // that supports no receiver change stays a fault.
        [Fact]
        public void AReceiverChangeContinuesALiveStartAsANormalFitting()
        {
            Assert.Equal(FittingType.Normal, ContinuationAfterReceiverChange(FittingType.Normal));
            Assert.Equal(FittingType.Normal, ContinuationAfterReceiverChange(FittingType.SessionConnect));
            Assert.Throws<InvalidOperationException>(() => ContinuationAfterReceiverChange(FittingType.DemoFitting));
        }

        // Connecting aids: the full UI blocking a launch takes (ProFitController.AcquireFullUIBlockingContext) blocks what ProFitView's
        // IsBlocked tests (HasFlag): the launch and help commands, the navigation panel, the menus and, unless the close is
        // left open, the application's close; the formula box and audiogram with it. The session load blocks navigation.
        [Fact]
        public void TheFullUIBlockingBlocksNavigationMenusAndClose()
        {
            var tested = new[]
            {
                UIActionCategory.GeneralNavigationCommands, UIActionCategory.LiveFitting, UIActionCategory.BlockNavigation,
                UIActionCategory.View_FILE_Menu, UIActionCategory.View_TOOLS_Menu, UIActionCategory.Window,
                UIActionCategory.CustomFittingFormula, UIActionCategory.NeedsAudiogram,
            };
            foreach (var category in tested)
            {
                Assert.True(UIActionCategory.RemoteProgrammingNonCloseableUIAction.HasFlag(category), category.ToString());
                Assert.True(UIActionCategory.RemoteProgrammingNoCancelUIAction.HasFlag(category), category.ToString());
            }

            Assert.True(UIActionCategory.RemoteProgrammingNonCloseableUIAction.HasFlag(UIActionCategory.CloseApplication));
            Assert.True(UIActionCategory.RemoteProgrammingNonCloseableUIAction.HasFlag(UIActionCategory.ShowMenu));
            Assert.True(UIActionCategory.RemoteProgrammingNonCloseableUIAction.HasFlag(UIActionCategory.NavigateAway));
            Assert.False(UIActionCategory.RemoteProgrammingNoCancelUIAction.HasFlag(UIActionCategory.CloseApplication));
            Assert.True(UIActionCategory.SessionLoadEvents.HasFlag(UIActionCategory.BlockNavigation));
            Assert.False(UIActionCategory.SessionLoadEvents.HasFlag(UIActionCategory.CloseApplication));
        }

        // Connecting aids: the binaural launch's pairing check (LaunchFittingCommandBase.CheckCanPerformInitialPairingIfNecessary) asks
        // for aids already paired only when both are older than OldPair: a Piccolo aid (platform 8, Lamarr; 9, Mozart) pairs
        // during the launch, an older wireless aid (platform 7, Hopper) does not.
        [Fact]
        public void OnlyAidsOlderThanPiccoloMustComePairedToABinauralLaunch()
        {
            bool OlderThanOldPair(string version) => FirmwareVersion.Parse(version).FirmwarePlatform < FirmwarePlatform.OldPair;

            Assert.False(OlderThanOldPair("8.0.0.1.0"));
            Assert.False(OlderThanOldPair("9.0.0.1.0"));
            Assert.True(OlderThanOldPair("7.0.0.1.0"));
        }

        // Connecting aids: applying a simulated session to a fitted aid, for a client whose sessions are all simulated, goes on to
        // prepare the live session (CheckFittingTimeState) instead of failing the start.
        [Fact]
        public async Task ApplyingASessionOfAClientWithOnlySimulatedSessionsGoesOn()
        {
            using var singletons = new OfficeSystemSingletons();
            var prepares = false;
            var factory = Answers.Create<IStartFittingStateFactory>(("CreateStartFittingState<PrepareForLiveSessionState>", _ => { prepares = true; return null; }));
            var simulated = Answers.Create<IOfficeSystemFittingSession>(("get_IsSimulation", _ => true), ("get_CreateDateUtc", _ => new DateTime(2024, 5, 1)));
            new Root(Answers.Create<IOfficeSystemClient>(("get_FittingSessions", _ => new[] { simulated })));
            var configuration = Answers.Create<IFittingConfigurationFeature>(("get_FittingProgress", _ => FittingProgress.Fit));
            var stateMachine = Answers.Create<IStartFittingStateMachine>(("get_FittingType", _ => FittingType.ApplySession),
                ("get_SelectedSession", _ => simulated), ("get_StateFactory", _ => factory),
                ("get_ActiveDeviceModels", _ => new Pair<IDeviceModel>(Answers.Create<IDeviceModel>(("get_FittingConfiguration", _ => configuration)), null)));

            await new CheckFittingTimeState(stateMachine).EnterAsync();

            Assert.True(prepares);
        }

        private sealed class Root : OfficeSystemRoot
        {
            public Root(IOfficeSystemClient client)
            {
                SetInitialized(true);
                SetCurrentClient(client);
            }

            public override OfficeSystemName OfficeSystemName => OfficeSystemName.Standalone;
            public override string OfficeSystemDisplayName => "launch";
            public override bool Initialize(object[] initializationCriteria, Func<Guid?> autoSelectPatientId) => true;
        }
    }
}
