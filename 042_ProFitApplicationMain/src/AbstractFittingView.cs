/*
 * Gives every fitting view its shared user prompts: a download dialog for voice indicators, yes/no
 * and OK/Cancel message boxes whose choice becomes a bool, and a warning alert. The audiogram
 * prompt text comes from two levels of switch, first on the kind of change and then on the side.
 * Any side other than Right or Left gets the bilateral text. Subclasses still supply IsViewType
 * and SupportsFeature.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.Main.Dialogs.VoiceIndicatorsDownload;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Abstract base for WPF fitting views.
    /// </summary>
    public abstract class AbstractFittingView : AbstractView<FittingModel, FittingController, FittingViewType>, IFittingView
    {
        /// <summary>
        /// Shows a modal dialog offering to download the voice indicators for the language in the
        /// event. The dialog's own view model closes it through its close command.
        /// </summary>
        public void ShowVoiceIndicatorsDownloadDialog(VoiceIndicatorsDownloadManager.VoiceLanguageDownloadEventArgs e)
        {
            // Nothing is shown when the view model's static flag says a download dialog is already
            // up, or when no language was selected.
            if (VoiceIndicatorsDownloadViewModel.DownloadDialogPresented || e.SelectedLanguage == IndicatorSpeechLanguage.None)
            {
                return;
            }

            var content = new VoiceIndicatorsDownloadView
            {
                Width = 500
            };

            // The label comes from the first instrument that has a virtual hearing aid, by mapping
            // the selected language to its position label in that aid's speech language
            // adjustment. First throws if no instrument has a virtual hearing aid.
            var languageString = Model.FittingInstruments.First(x => x.VirtualHearingAid != null).VirtualHearingAid
                .GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment
                .GetCatLabelForPosition(e.SelectedLanguage);
            var viewModel = new VoiceIndicatorsDownloadViewModel(e.Side, languageString, false);

            // The view is bound to the view model before the view is wrapped in the dialog shell.
            content.DataContext = viewModel;
            var wpfDialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_VoiceIndicatorsDownload),
                ShowSystemMenu = false,
                Content = content
            };
            // A fixed automation id lets UI automation tools find this dialog.
            wpfDialog.SetValue(AutomationProperties.AutomationIdProperty, "IndicatorDownloadDialog");

            // The lambda captures wpfDialog, so the view model can close the dialog without
            // holding a reference to it.
            viewModel.CloseCommandExecuted += (s,e) =>
            {
                wpfDialog.PerformClose();
            };

            // Blocks until the dialog is closed, either by the user or through the view model's
            // close command.
            wpfDialog.ShowDialog();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="fittingController"></param>
        public AbstractFittingView(ProFitFittingController fittingController, FittingViewType viewType)
            : base(fittingController, viewType)
        {
        }

        /// <summary>
        /// Prompts the user to accept the new audiogram event.  This method returns the <see cref="CustomMessageBoxResult"/>
        /// that was selected by the user.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="actionChangedType"></param>
        /// <returns>
        /// CustomMessageBoxResult indicating whether the new audiogram was accepted
        /// </returns>
        public bool PromptToAcceptAudiogramChange(FittingSide side, ActionChangedType actionChangedType)
        {
            // Only a Yes answer returns true. No, or any other result from the message box, counts
            // as a refusal.
            bool responseAccepted =
                SimpleCustomWpfMessageBox.Show(GetAudiogramEventMessage(side, actionChangedType),
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_Question), MessageBoxButtons.YesNo)
                    .Equals(CustomMessageBoxResult.Yes);

            return responseAccepted;
        }

        public bool PromptToAllowExperienceLevelChange(string message)
        {
            // Only OK returns true; Cancel or closing the box any other way gives false.
            bool responseAccepted =
                SimpleCustomWpfMessageBox.Show(message,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Wizard_PresetTitle), MessageBoxButtons.OKCancel)
                    .Equals(CustomMessageBoxResult.OK);
            return responseAccepted;
        }

        // Used all string resources as keys here, because it make no sense to define
        // new strings if the resources are already there! NOVEMBER 2007!
        private static string GetAudiogramEventMessage(FittingSide side, ActionChangedType actionChangedType)
        {
            // Any change type other than added, removed or updated falls through and returns null,
            // so the message box gets no text.
            switch (actionChangedType)
            {
                case ActionChangedType.ActionAdded:
                    return GetAudiogramAddedMessage(side);
                case ActionChangedType.ActionRemoved:
                    return GetAudiogramRemovedMessage(side);
                case ActionChangedType.ActionUpdated:
                    return GetAudiogramUpdatedMessage(side);
            }

            return null;
        }

        /// <summary>
        /// Right and Left get their own strings; every other side value gets the bilateral string.
        /// </summary>
        private static string GetAudiogramAddedMessage(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewRightAudiogramAdded);
                case FittingSide.Left:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewLeftAudiogramAdded);
                default:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewBilateralAudiogramAdded);
            }
        }

        /// <summary>
        /// Uses the same side mapping as the added and removed messages, with the updated strings.
        /// </summary>
        private static string GetAudiogramUpdatedMessage(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewRightAudiogramUpdated);
                case FittingSide.Left:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewLeftAudiogramUpdated);
                default:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewBilateralAudiogramUpdated);
            }
        }

        /// <summary>
        /// Uses the same side mapping as the added and updated messages, with the removed strings.
        /// </summary>
        private static string GetAudiogramRemovedMessage(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewRightAudiogramRemoved);
                case FittingSide.Left:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewLeftAudiogramRemoved);
                default:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_OnNewBilateralAudiogramRemoved);
            }
        }

        /// <summary>
        /// Shows only an OK button with a warning icon and returns nothing, so the caller cannot
        /// tell how the box was closed.
        /// </summary>
        public void AlertToMemoryEnvironmentChangeFailure(string message)
        {
            SimpleCustomWpfMessageBox.Show(message, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_Warning),
                MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
        }

        #region IFittingView Members

        /// <summary>
        /// Each concrete view decides which fitting features it offers.
        /// </summary>
        public abstract bool SupportsFeature(FittingFeatures feature);
        #endregion
    }
}
