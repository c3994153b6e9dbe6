using ProFit.Application.MVC;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.Main.Directors.Wpf;


namespace ProFit.Application.Main.Printing
{
    /// <summary>Sets up the environment before creating and printing a report.</summary>
    public abstract class ReportInitializer
    {
        /// <summary>Gets the Controller used by the ReportInitializer.</summary>
        protected ProFitFittingController Controller { get; }

        /// <summary>Sets up the Controller to call PrintReport.</summary>
        protected ReportInitializer(ProFitFittingController controller)
        {
            Controller = controller;
        }

        /// <summary>Sets up the environment to call PrintReport and then resets the environment after.</summary>
        public bool Print(IPrintEngine printEngine)
        {
            // The finally always clears SuspendEffectUpdate on the counseling tools model, whether
            // validation fails, printing fails, or it succeeds.
            try
            {
                // Engine validation runs before report validation, so a report warning is never
                // shown when printing is unavailable.
                if (!printEngine.DoPrintingValidationActions())
                    return false;
                if (!PassesReportValidation())
                    return false;

                return PrintReport(printEngine);
            }
            finally
            {
                if (AppController.Instance.CounselingToolsController != null)
                    AppController.Instance.CounselingToolsController.Model.SuspendEffectUpdate = false;
            }
        }

        public virtual bool PassesReportValidation()
        {
            return true;
        }

        /// <summary>Sets up the environment for creating and printing the report.</summary>
        protected abstract bool PrintReport(IPrintEngine printEngine);
    }

    /// <summary>
    /// The verification report is printed with a standard graph view: speech input, frequency
    /// output, and 2cc slope coupler.
    /// </summary>
    public class VerificationReportInitializer : ReportInitializer
    {
        /// <summary>Sets up the Controller to call PrintReport and set the environment.</summary>
        public VerificationReportInitializer(ProFitFittingController controller) : base(controller)
        {

        }

        /// <summary>Sets up the environment for creating and printing the report.</summary>
        protected override bool PrintReport(IPrintEngine printEngine)
        {
            // The current display state is captured before any change so the finally block can
            // restore it exactly.
            var displayType = Controller.GraphDisplayModeMediator.CurrentGraphDisplayType;
            var inputStimulus = Controller.FittingModel.FittingDataManager.InputStimulus;
            var couplerMode = Controller.FittingModel.FittingDataManager.Coupler;
            var showingMultiCurve = Controller.GraphDisplayModeMediator.ShowingMultiCurve;
            var showingInputStimulus = Controller.GraphDisplayModeMediator.ShowingInputStimulus;

            // If the controller is currently in Real-Time display mode, then no changing of the display mode for the print is needed.
            // Otherwise, if the settings are just right (speech, input stim curve, & 2cc), then also no changing of the display mode for the print is needed.
            // Either way, the settings were just right.
            bool justRight = Controller.RealTimePresentationMediator.IsRealTimeViewPresented ||
                ((inputStimulus == PRINOZO.VirtualFitting.ComponentFramework.Data.InputStimulusType.Speech) &&
                 (displayType == GraphDisplayType.FrequencyOutput) &&
                 (couplerMode == PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.TwoCCSlope));
            // No switch is needed in real-time view or when speech, frequency output and 2cc slope are
            // already set.
            try
            {
                if (!justRight)
                {
                    // Switches to the standard view for the print; the original settings are
                    // restored in the finally even if printing throws.
                    Controller.GraphDisplayModeMediator.SetDefaultDisplayMode(
                        new GraphDisplayModeChange(InputStimulusType.Speech, GraphDisplayType.FrequencyOutput, false,
                            CouplerMode.TwoCCSlope));
                }

                // The director is disposed before the finally restores the display.
                using (var verificationReportDirector = new VerificationReportDirector(Controller))
                    return verificationReportDirector.PrintReport(printEngine);
            }
            finally
            {
                // Restore graph display to how it was, if needed.
                if (!justRight)
                {
                    Controller.GraphDisplayModeMediator.SetDefaultDisplayMode(
                        new GraphDisplayModeChange(
                            inputStimulus, displayType, showingMultiCurve, couplerMode, showingInputStimulus));
                }
            }
        }

        public override bool PassesReportValidation()
        {
            // Over seven visible real-time captures cause print problems, so the user may cancel;
            // only the cancel choice stops printing.
            if (Controller != null && Controller.FittingModel.FittingDataManager.RealTimeCaptureManager.AreThereMoreThanSevenVisibleCaptures)
            {
                var printTitle = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PrintReport);
                var message = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MsgRealtimeMaxCapturesCausesPrintIssues);
                var continueButtonCaption = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Continue);
                var cancelButtonCaption = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Cancel);

                var choice = ProFit.Controls.CustomMessageCore.SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    printTitle, message, continueButtonCaption, true, cancelButtonCaption, false, ProFit.Controls.CustomMessageCore.CustomMessageBoxIcon.Warning);
                if (choice == cancelButtonCaption)
                    return false;
            }
            return true;
        }
    }
}
