/*
 * Decides whether a fitting with saved session data can reconnect to that session or must become a
 * swap fit. The fitting side is intersected with the sides in the saved session. For each shared
 * side, SessionCompatibilityChecker compares the connected aid's configuration, firmware
 * configuration version, fit depth and SCIF permission with the saved ones. If all shared sides
 * pass, session connect proceeds. Otherwise the fitting side is narrowed to the shared sides and
 * the type becomes SwapFit. Either way the next state is CheckHearingAidLockCodeState.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class CheckIsSessionConnectOrSwapFitState : StartFittingStateBase
    {
        public CheckIsSessionConnectOrSwapFitState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override async Task<StartFittingStateBase> EnterAsync()
        {
            // For example, a binaural fitting with a session saved only for the left side gives
            // Left here.
            var sideWithSession = new SideHelper(this.StateMachine.FittingSide)
                .GetIntersection(this.StateMachine.SourceSessionData.SupportedSide);

            if (sideWithSession != this.StateMachine.FittingSide)
            {
                Log.Info("Start fitting", $"Session side does not match fitting side. FittingSide = {this.StateMachine.FittingSide} SessionSide = {sideWithSession}.");
            }

            // Both mismatch checks only log and do not change the flow.
            if (!this.StateMachine.SourceSessionData.SupportedSide.IsSideIncluded(sideWithSession))
            {
                Log.Info("Start fitting", $"Session side does not match source data side. FittingSide = {this.StateMachine.FittingSide} Source Data side = {this.StateMachine.SourceSessionData.SupportedSide}.");
            }

            // GetTrueSide combines the sides for which the predicate returns true. Sides outside
            // the shared set return false before any device data is read.
            this.StateMachine.SessionCompatibleSide = this.StateMachine.ActiveDeviceModels.GetTrueSide((deviceModel, s) =>
            {
                if (!sideWithSession.IsSideIncluded(s))
                {
                    return false;
                }

                var currentFittingConfigurationFeature = deviceModel.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
                var currentHearingAidConfiguration = deviceModel.MarketedHearingAidConfiguration;
                var currentFirmwareVersion = deviceModel.VirtualHearingAid.FirmwareConfigurationVersion;
                var currentFitDepth = deviceModel.VirtualHearingAid.GetComponent<IAcousticOptionsFeature>().FitDepth?.Position;

                var onlineChecker = new SessionCompatibilityChecker(
                    currentHearingAidConfiguration,
                    currentFirmwareVersion,
                    currentFitDepth,
                    currentFittingConfigurationFeature.IsScifAllowed.GetValueOrDefault(),
                    false,
                    false);

                var sessionContent = this.StateMachine.SourceSessionData[s];

                var savedHearingAidConfiguration = sessionContent.MarketedHearingAidController.HearingAidController.VirtualHearingAid.HearingAidConfiguration;
                var savedFirmwareConfigurationVersion = sessionContent.MarketedHearingAidController.HearingAidController.VirtualHearingAid.FirmwareConfigurationVersion;
                var savedFitDepth = sessionContent.MarketedHearingAidController.HearingAidController.GetComponent<IAcousticOptionsFeature>().FitDepth?.Position;

                var savedVhaCompatibilityData = new VirtualHearingAidCompatibilityData(
                    savedHearingAidConfiguration,
                    savedFirmwareConfigurationVersion,
                    savedFitDepth,
                    sessionContent.MarketedHearingAidController.HearingAidController.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed == true);

                return onlineChecker.IsSessionConnectCompatibleWith(savedVhaCompatibilityData);
            });

            // Session connect requires the compatible side to equal the whole shared side. If one
            // of two shared sides is incompatible, the whole fitting goes to swap fit.
            if (this.StateMachine.SessionCompatibleSide == sideWithSession)
            {
                Log.Info("Start fitting", FormattableString.Invariant($"Entering session connect for side {this.StateMachine.FittingSide}"));
            }
            else
            {
                // The fitting side is narrowed to the sides with session data before the type is
                // switched to SwapFit.
                await ((IFittingSideAccess)this.StateMachine).UpdateFittingSideAsync(sideWithSession, true).ConfigureAwait(false);
                ((IFittingTypeAccess)this.StateMachine).UpdateFittingType(FittingType.SwapFit);
                Log.Info("Start fitting", FormattableString.Invariant($"Entering swap fit for side {sideWithSession}"));
            }


            return this.StateMachine.StateFactory.CreateStartFittingState<CheckHearingAidLockCodeState>();
        }
    }
}
