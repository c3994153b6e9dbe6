/*
 * Starts a reset-to-factory fitting, either from the welcome view with the detected aids or as a
 * continuation inside a live fitting. One pair of overrides covers the state outside a live
 * fitting and another pair covers the state inside it, and both constructor flags are passed to
 * the base unchanged. Outside a fitting the command records tracking data, logs the start and
 * begins a new RESET_TO_FACTORY_PROGRAM fitting. Inside a fitting it records tracking data and
 * continues the current fitting with the same fitting type.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using ProFit.Resources;
using System.Threading.Tasks;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class LaunchResetToFactoryCommand : LaunchFittingCommandBase
    {
        public LaunchResetToFactoryCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory, true, true)
        {
        }

        public override string Caption
        {
            get
            {
                // The translated text is fetched on every get, so the caption follows the current
                // UI language, with an ellipsis appended.
                return $"{Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_Reset_To_Factory)}...";
            }
        }

        protected override bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Always reported available outside a live fitting, and whether it may run is left to
            // CanExecuteOutsideLiveFitting.
            return true;
        }

        protected override bool CanExecuteOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // Outside a fitting this runs only from the welcome view, and never with a ZenvaTec
            // programmer.
            return base.CanExecuteOutsideLiveFitting(programmer, selectedAids, parameter) &&
                AppController.Instance.ActiveView is WelcomeView &&
                !(programmer is ZenvaTecProgrammerInformation);
        }

        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // Tracking runs before the fitting starts and records the source label and the side or
            // sides the selected aids cover.
            TrackData.ResetToFactorySource("From Get Started");
            TrackData.ResetToFactorySide(selectedAids.SupportedSide);

            selectedAids.LogStartFitting(FittingType.RESET_TO_FACTORY_PROGRAM, programmer);

            // Each detected aid is converted to its start-fitting form, side by side, and the null
            // third argument is passed through as given. The returned task is already complete
            // with true, because nothing here awaits.
            StartNewFitting(FittingType.RESET_TO_FACTORY_PROGRAM, selectedAids.Convert(x => x.ToStartFittingAid()), null);

            return Task.FromResult(true);
        }

        protected override bool CanExecuteInsideLiveFitting(IReadOnlyPair<FittingLogicCore.IFittingInstrument> supportedInstruments, object parameter)
        {
            // Inside a fitting the ZenvaTec programmer is excluded as well, checked against the
            // current programmer rather than a passed one.
            return base.CanExecuteInsideLiveFitting(supportedInstruments, parameter) &&
                !(AppController.Instance.CommunicationsController.ProgrammerManager.CurrentProgrammer.ProgrammerInformation is ZenvaTecProgrammerInformation);
        }

        protected override Task<bool> ExecuteInsideLiveFittingAsync(IReadOnlyPair<FittingLogicCore.IFittingInstrument> supportedInstruments, object parameter)
        {
            TrackData.ResetToFactorySource("From Within Fitting");
            TrackData.ResetToFactorySide(supportedInstruments.SupportedSide);

            // The current supported instruments are reused, with no new aid selection, and the
            // translated additional-programs text is passed as the third argument.
            StartContinuationFitting(supportedInstruments, FittingType.RESET_TO_FACTORY_PROGRAM, Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_Fit_Additional_Programs));

            return Task.FromResult(true);
        }
    }
}
