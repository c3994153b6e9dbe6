using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.ResetToFactorySettings;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.Main.Dialogs.SaveSession;
using ProFit.Application.Main.Dialogs.VoiceIndicatorsDownload;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Application.GlobalViews;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.Framework.UnhandledExceptions;
using System.Configuration;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using System.Text;
using HearingAidLockCodeEntryView = ProFit.Application.FittingViews.HearingAidLockCode.HearingAidLockCodeEntryView;
using HearingAidLockCodeEntryViewModel = ProFit.Application.FittingViews.HearingAidLockCode.HearingAidLockCodeEntryViewModel;

namespace ProFit.Application.Main.Dialogs
{
    /// <summary>
    /// This class is used to show WPF message boxes.
    /// </summary>
    public class WpfGeneralDialogService : IGeneralDialogService, IWaitDialogService
    {
        #region Member variables

        private readonly Dictionary<WaitDialogType, WPFDialog> _openWaitDialogs = new Dictionary<WaitDialogType, WPFDialog>();
        private readonly IBeginInvoke _beginInvoke;

        /// <summary>
        /// The open dialog service is used to track dialogs with open buttons and close them if a session is canceled while the dialog is open.
        /// </summary>
        private readonly OpenDialogService _openDialogService;

        private bool _isPromptToReconnectAidsDisplaying;
        private WPFDialog _resolveAudiogramConflictPrompt;
        private bool _shouldNotifyThatSaveSucceededAfterReconnect;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfGeneralDialogService"/> class.
        /// </summary>
        /// <param name="beginInvoke">The begin invoke.</param>
        public WpfGeneralDialogService(IBeginInvoke beginInvoke)
        {
            _openDialogService = new OpenDialogService();
            _beginInvoke = beginInvoke;
            ExceptionDialogHandler = new ProFitExceptionDialogHandler(this);
        }

        /// <summary>
        /// Handles the display of all the dialogs registered to the UnhandledExceptionProcessor.
        /// </summary>
        public IExceptionHandler ExceptionDialogHandler { get; }

        /// <summary>
        /// Hides all wait dialogs.
        /// </summary>
        public void HideAllWaitDialogs()
        {
            // Closes every tracked wait dialog, then empties the map so that later ShowWaitDialog
            // calls for any type open a fresh dialog instead of returning early.
            foreach (var dialog in _openWaitDialogs.Values)
            {
                dialog.PerformClose();
            }
            _openWaitDialogs.Clear();
        }

        /// <summary>
        /// only close waiting dialog belong to type waitDialogType
        /// </summary>
        /// <param name="waitDialogType"></param>
        public void HideWaitDialog(WaitDialogType waitDialogType)
        {
            // Removing the entry after closing is what lets the same wait type be shown again; a
            // type that is not open is ignored.
            WPFDialog dialog;        
            if (_openWaitDialogs.TryGetValue(waitDialogType, out dialog))
            {
                dialog.PerformClose();
                _openWaitDialogs.Remove(waitDialogType);               
            }
        }

        /// <summary>
        /// Displays the wait dialog for the given type.
        /// This method will display the appropriate message for the given type.
        /// </summary>
        /// <param name="waitDialogType">Type of the wait dialog.</param>
        public void ShowWaitDialog(WaitDialogType waitDialogType)
        {
            // At most one wait dialog per type is open at a time, so a repeated request for a type
            // that is already showing does nothing.
            if (_openWaitDialogs.ContainsKey(waitDialogType))
            {
                return;
            }

            WPFDialog dialog = CreateWaitDialog(waitDialogType);
            // The dialog is registered before ShowDialog because ShowDialog blocks until the
            // dialog closes, and HideWaitDialog or HideAllWaitDialogs must be able to find it
            // while it is showing.
            _openWaitDialogs.Add(waitDialogType, dialog);
            dialog.ShowDialog();
        }

        private WPFDialog CreateWaitDialog(WaitDialogType waitDialogType)
        {
            string title;
            // WaitDialogType.None yields a null title, and any value not listed throws
            // ArgumentOutOfRangeException before a dialog is created or added to the map.
            string waitTitle = waitDialogType switch
            {
                WaitDialogType.Discovery => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WaitDialog_DiscoveringDevice),
                WaitDialogType.Download => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WaitDialog_DownloadingLanguages),
                WaitDialogType.None => null,
                _ => throw new ArgumentOutOfRangeException(nameof(waitDialogType))
            };
            title = waitTitle;

            // RequiresForceClose and the hidden system menu keep the user from dismissing the
            // spinner, so it closes only through the hide methods.
            WPFDialog waitDialog = new WPFDialog
            {
                Content = new ProFit.Application.GlobalViews.Toast.WaitControl(),
                DataContext = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Uid = "WaitDialog"
            };

            return waitDialog;
        }

        public void ShowAboutBox()
        {
            var parentDialog = new WPFDialog()
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.About_Title),
                ShowSystemMenu = false
            };

            ProFit.Application.GlobalViews.Dialogs.AboutView control = new ProFit.Application.GlobalViews.Dialogs.AboutView();

            ProFit.Application.GlobalViews.Dialogs.AboutViewModel viewModel = new ProFit.Application.GlobalViews.Dialogs.AboutViewModel();
            // The About view model only raises a close event, and the dialog is closed from here.
            viewModel.CloseCommandExecuted += (s, e) => parentDialog.PerformClose();
            control.DataContext = viewModel;

            parentDialog.Content = control;
            parentDialog.ShowDialog();
        }

        /// <summary>
        /// This method displays the an incompatible session error.
        /// </summary>
        public void DisplayIncompatibleSessionError(bool isBinaural, bool incompatibleDueToCros)
        {
            string incompatibilityReason;
            // The CROS mismatch message takes priority, and isBinaural only picks between the
            // binaural and monaural messages when the mismatch is not CROS-related.
            if (incompatibleDueToCros)
            {
                incompatibilityReason = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_IncompatibleSessionError_CROSAidMismatch);
            }
            else
            {
                incompatibilityReason = isBinaural
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_IncompatibleSessionError_BinauralSessionWithMonaural)
                    : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_IncompatibleSessionError_MonauralSessionWithBinaural);
            }

            SimpleCustomWpfMessageBox.Show(incompatibilityReason, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_UnableToConnectPediatricError_Title), MessageBoxButtons.OK, CustomMessageBoxIcon.Stop);
        }

        /// <summary>
        /// This method prompts the user to resolve a patient name conflict between the Targeted Aid and the Fitting or Session Discovery.
        /// </summary>
        /// <param name="officeClientName">The name of the patient on the Office System.</param>
        /// <param name="targetDeviceClientName">The name of the patient on the Receiving Aid.</param>
        /// <param name="deviceClientNames">A pair of names for the patient where one is the Fitting Aid and one is the Other Aid.</param>
        /// <param name="isAnyDeviceStandard">A value indicating whether either aid is a Standard Aid.</param>
        /// <returns>The side the user has selected to resolve the name on.</returns>
        public FittingSide PromptForPatientNameConflictAndGetSideToReset(string officeClientName, string targetDeviceClientName, IPair<string> deviceClientNames, bool isAnyDeviceStandard)
        {
            UserNameConflictDialogViewModel viewModel = new UserNameConflictDialogViewModel(officeClientName, targetDeviceClientName, deviceClientNames, isAnyDeviceStandard);
            // When the view model finds no conflicting side, the method returns FittingSide.None
            // without showing any dialog.
            if (viewModel.ConflictSide == FittingSide.None)
            {
                return viewModel.ConflictSide;
            }

            BasicLogManager.GetLogger(GetType()).Info($"Patient name conflict on side: {viewModel.ConflictSide} - ACL");

            WPFDialog userNameConflictPrompt = new WPFDialog
            {
                Name = "UserNameConflictDialog",
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ClientNameConflict_Title),
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                Content = new UserNameConflictDialog(viewModel),
                DataContext = viewModel,
                AllowsTransparency = true
            };

            viewModel.CloseCommandExecuted += (s, a) => userNameConflictPrompt.PerformClose();
            userNameConflictPrompt.ShowDialog();

            // Yes returns the conflicting side, No returns FittingSide.None, and Cancel returns
            // default(FittingSide), which callers must tell apart from None. Any other result,
            // such as a close that sets none of these, throws.
            switch (viewModel.Result)
            {
                case DialogResult.Yes:
                    return viewModel.ConflictSide;
                case DialogResult.No:
                    return FittingSide.None;
                case DialogResult.Cancel:
                    return default(FittingSide);
            }
            throw new InvalidOperationException("Unexpected patient name conflict dialog result.");
        }

        /// <summary>
        /// Gets a value indicating whether an audiogram conflict dialog is visible or not.
        /// </summary>
        public bool IsAudiogramConflictDialogVisible => _resolveAudiogramConflictPrompt != null && _resolveAudiogramConflictPrompt.IsVisible;

        /// <summary>
        /// Closes the currently visible audiogram conflict dialog.
        /// </summary>
        public void CancelAudiogramConflictDialog()
        {
            if (_resolveAudiogramConflictPrompt != null)
            {
                // ForceClose is used because the prompt sets RequiresForceClose; this is also
                // reached from CancelAllFittingDialogs when a session ends.
                _resolveAudiogramConflictPrompt.ForceClose();
            }
        }

        /// <summary>
        /// Prompts to resolve audiogram conflict
        /// </summary>
        /// <param name="hearingAidAudiogram">The audiogram currently in effect on the hearing instrument.</param>
        /// <param name="comparisonAudiogram">A pointer to the ReadableAudiogram that the audiogram conflict dialog should do its comparison.</param>
        /// <param name="haFittingFormula">The fitting formula of the hearing aid.</param>
        /// <param name="bIsHAAudiogramInSitu">Is the audiogram in the hearing instrument a 'in situ' or not.</param>
        /// <param name="side">The side to display in the dialog.</param>
        /// <returns>The AudiogramConflictResolution the user has selected.</returns>
        public AudiogramConflictResolution PromptToResolveAudiogramConflict(IAudiogram hearingAidAudiogram, IAudiogram comparisonAudiogram, string haFittingFormula, bool bIsHAAudiogramInSitu, Side side)
        {
            // The dialog must be built on the UI thread, so calls from other threads are run there
            // synchronously and pass the result back.
            if (_beginInvoke.InvokeRequired)
            {
                return _beginInvoke.InvokeNow(() => PromptToResolveAudiogramConflict(hearingAidAudiogram, comparisonAudiogram, haFittingFormula, bIsHAAudiogramInSitu, side));
            }

            BasicLogManager.GetLogger(GetType()).Info("Audiogram conflict detected - ACL");

            // A DefaultAudiogramConflict app setting skips the dialog. A missing, empty or "None"
            // value still shows the prompt.
            var defaultAudiogramConflict = ConfigurationManager.AppSettings["DefaultAudiogramConflict"];
            if (defaultAudiogramConflict == null || defaultAudiogramConflict == "None" || defaultAudiogramConflict == string.Empty)
            {
                var audiogramConflictViewModel = new ProFit.Application.GlobalViews.Dialogs.AudiogramConflictViewModel(side, hearingAidAudiogram, bIsHAAudiogramInSitu, haFittingFormula, comparisonAudiogram);

                _resolveAudiogramConflictPrompt = new WPFDialog
                {
                    Name = "AudiogramConflictDialog",
                    Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Title_AudiogramConflict) + " - " + (side == Side.Left ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Left) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Right)),
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    RequiresForceClose = true,
                    ShowSystemMenu = false,
                    Content = new ProFit.Application.GlobalViews.Dialogs.AudiogramConflictView(),
                    DataContext = audiogramConflictViewModel,
                    AllowsTransparency = true
                };

                audiogramConflictViewModel.CloseCommandExecuted += (s, a) => _resolveAudiogramConflictPrompt.PerformClose();
                _resolveAudiogramConflictPrompt.ShowDialog();

                // The result is read back from the dialog's DataContext, which is the view model
                // assigned above. Any result other than Yes or No, including a forced close, is
                // treated as not calling RodFS.
                DialogResult dialogResult = ((AudiogramConflictViewModel)_resolveAudiogramConflictPrompt.DataContext).Result;
                if (dialogResult == DialogResult.Yes)
                {
                    return AudiogramConflictResolution.CallRodFS_UseOnInstrument;
                }

                if (dialogResult == DialogResult.No)
                {
                    return AudiogramConflictResolution.CallRodFS_UseOffInstrument;
                }

                return AudiogramConflictResolution.DoNotCallRodFS;
            }

            // "Instrument" uses the audiogram on the aid and "OfficeSystem" uses the one from the
            // office system. The match is case-sensitive, so any other setting value falls back to
            // not calling RodFS.
            switch (defaultAudiogramConflict)
            {
                case "Instrument":
                    return AudiogramConflictResolution.CallRodFS_UseOnInstrument;
                case "OfficeSystem":
                    return AudiogramConflictResolution.CallRodFS_UseOffInstrument;
                default:
                    return AudiogramConflictResolution.DoNotCallRodFS;
            }
        }

        /// <summary>
        /// This method displays prompt to resolve new fitting time.
        /// </summary>
        /// <param name="deviceModels">The device models of the fitting.</param>
        /// <param name="allowSave">True if save is allowed.</param>
        /// <param name="initialSessionSaveModel">The save model used when the user chooses to save first.</param>
        /// <returns>True to continue, false if the user declines, null if the user cancels.</returns>
        public bool? PromptToResolveNewerFittingTime(IReadOnlyPair<IDeviceModel> deviceModels, bool allowSave, out SessionSaveModel initialSessionSaveModel)
        {
            // An out parameter cannot be captured by a lambda, so the call is made on the UI
            // thread into locals, and the locals are copied to the out parameter and the return
            // value afterwards.
            if (_beginInvoke.InvokeRequired)
            {
                bool? saveDetails = null;
                SessionSaveModel savedSaveModel = null;
                _beginInvoke.InvokeNow(() => { saveDetails = PromptToResolveNewerFittingTime(deviceModels, allowSave, out savedSaveModel); });
                initialSessionSaveModel = savedSaveModel;
                return saveDetails;
            }

            // The out value stays null on every path except the one where a save model is created
            // for the Yes answer.
            initialSessionSaveModel = null;
            bool isBinaural = deviceModels.SupportedSide == FittingSide.Binaural;
            if (!allowSave)
            {
                // When saving is not allowed, the No button returns null, so its result looks the
                // same as a cancel. The method therefore returns null for No and true for Yes, and
                // never returns false on this path.
                object promptResult = this.ShowPromptAsFittingDialog(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Warning), isBinaural ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_NewerFittingTimeWarningBinaural) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_NewerFittingTimeWarningMonaural), new List<WPFMessageBoxButton> { new WPFMessageBoxButton(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Yes), DialogResult.Yes, null,true), new WPFMessageBoxButton(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_No), null, null) }, MessageBoxImage.Warning, automationId: "NewerFittingTimeWarning");
                return promptResult == null ? null : (bool?)true;
            }
            object sessionLoadDialogResult = this.ShowPromptAsFittingDialog(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_NewerFittingTimeQuestion_Title), isBinaural ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_NewerFittingTimeQuestionBinaural) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_NewerFittingTimeQuestionMonaural), new List<WPFMessageBoxButton> { new WPFMessageBoxButton(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Yes), DialogResult.Yes, null, true), new WPFMessageBoxButton(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_No), DialogResult.No, null), new WPFMessageBoxButton(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Cancel), null, null) }, automationId: "NewerFittingTimeQuestion");
            if (sessionLoadDialogResult == null)
            {
                return null;
            }

            // The cast depends on every non-null button value in this prompt being a DialogResult.
            if (DialogResult.No == (DialogResult)sessionLoadDialogResult)
            {
                return false;
            }

            // PromptForSave throws CancelException when the user cancels or closes the save
            // dialog, and that is turned into the null "cancel" result here. If the user declines
            // to save, PromptForSave returns false, but the result is still true.
            try
            {
                initialSessionSaveModel = SessionSaveModel.CreateSaveModelForNewerFittingTime();
                this.PromptForSave(initialSessionSaveModel, true);
                return true;
            }
            catch (CancelException)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows the hearing aid lock code entry dialog, which allows the user to enter in a lock code for
        /// an instrument on the old fitting data model for the new office system fitting target.
        /// </summary>
        /// <param name="targetFittingType">The target office system fitting type, used to display an appropriate prompt.</param>
        /// <param name="lockCodes">The lock codes.</param>
        public FittingType? ShowHearingAidLockCodeEntry(ProFit.Framework.Communications.FittingType targetFittingType, IReadOnlyPair<string> lockCodes)
        {
            FittingType? resultFittingType = null;
            WPFDialog parentDialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LockCode_Validation_Title)
            };

            // The result stays null unless the view model raises its close event with a fitting
            // type, for example when the window is closed some other way.
            HearingAidLockCodeEntryView control = new HearingAidLockCodeEntryView { Width = 600 };

            HearingAidLockCodeEntryViewModel viewModel = new HearingAidLockCodeEntryViewModel(targetFittingType, lockCodes);
            viewModel.CloseCommandExecuted +=
                (s, e) =>
                {
                    resultFittingType = e;
                    parentDialog.Close();
                };

            control.DataContext = viewModel;
            parentDialog.Content = control;
            TrackData.TrackHearingAidLockCodeEntryDialogVisited();
            parentDialog.ShowDialog();
            return resultFittingType;
        }

        /// <summary>
        /// Alerts the user that an exception has occurred when saving to Office System.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public void AlertToUnableToSave(Exception ex)
        {
            // The shared exception handler gets the first chance to show an office-system message.
            // The generic "will not receive" message appears only when the handler declines.
            if (!ExceptionDialogHandler.TryHandleOfficeSystemException(ex))
            {
                string saveToOSErrorMessage = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Error_OfficeSystemWillNotReceive), OfficeSystemRoot.Instance.OfficeSystemName);
                SimpleCustomWpfMessageBox.Show(saveToOSErrorMessage, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Error));
            }
        }

        /// <summary>
        /// Notifies the user that they have successfully saved to the office system. This is used after the user is prompted to reconnect, which is triggered by
        /// a save failure due to connection loss. This when notification appears is not synchronous so we cannot use the typical save notification.
        /// </summary>
        public void NotifyThatSaveSucceededAfterReconnect()
        {
            // The flag is set before the visibility check so that a reconnect prompt that is
            // currently blocking will see it once it returns and show the notice there. Only when
            // no prompt is open is the notice shown right away.
            _shouldNotifyThatSaveSucceededAfterReconnect = true;
            if (!_isPromptToReconnectAidsDisplaying)
            {
                // If the user quickly reconnects before they can click cancel, we just want to notify that the save succeeded.
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Notification_FileSaved), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Error), MessageBoxButtons.OK, CustomMessageBoxIcon.None);
            }
        }

        /// <summary>
        /// Displays a message to the user if the Cloud request is unauthorized
        /// receives the user response to resume or cancel the cloud save cooldown.
        /// </summary>
        /// <returns>true if the user chooses to Resume and false if the user chooses to Cancel.</returns>
        public bool PromptForCloudRequestUnauthorized()
        {
            // Retry maps to true, and any other way of closing the box maps to false.
            return SimpleCustomWpfMessageBox
                .Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Cloud_SaveForbidden_AdditionalMessage),
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Error_SaveUnsuccessfulTitle), MessageBoxButtons.RetryCancel)
                .Equals(CustomMessageBoxResult.Retry);
        }

        /// <summary>
        /// Displays a message to the user if an error occurs with the backend request when trying to save data to cloud
        /// and receives the user response to retry the request or exit the session.
        /// </summary>
        /// <returns>true if the user chooses to retry and false if the user chooses to exit the session.</returns>
        public bool PromptForCloudSaveErrorRetry(string dialogTitle, string errorMessage, bool isExitingSession = false)
        {
            var title = string.IsNullOrEmpty(dialogTitle) ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Error_SaveUnsuccessfulTitle) : dialogTitle;
            // A caller-supplied message takes priority over the exit-session branch. With a
            // message, Retry returns true.
            if (!string.IsNullOrEmpty(errorMessage) )
            {
                return SimpleCustomWpfMessageBox.Show(errorMessage, title, MessageBoxButtons.RetryCancel).Equals(CustomMessageBoxResult.Retry);
            }
            if (isExitingSession)
            {
                // When leaving the session, the buttons are Exit and Cancel. Choosing Cancel
                // returns true, so the caller stays in the session, and Exit returns false. The
                // comparison ignores case and uses the translated button text.
                return SimpleCustomWpfMessageBox.ShowWithCustomButtons(string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SaveToCloud_Error_Additional_Message_Leaving), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_CloudStorage)), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Error_Unable_to_save_Title), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Exit), false, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Cancel), false).Equals(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Cancel), StringComparison.OrdinalIgnoreCase);
            }
            // Without a message and outside the exit flow, this is only an acknowledgement, and
            // the method always returns false.
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SaveToCloud_Error_Additional_Message), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Error_Unable_to_save_Title));
            return false;
        }   

        /// <summary>
        /// This method is used to prompt the user to save with a save dialog.
        /// </summary>
        /// <param name="saveModel">The save Model.</param>
        /// <param name="allowAutoClose">Whether or not the dialog should be auto-closed when the session ends.</param>
        /// <returns>True if the controller should continue attempting to close, false otherwise.</returns>
        public bool PromptForSave(SessionSaveModel saveModel, bool allowAutoClose = false)
        {
            // When the office system cannot save, the method returns false right away without a
            // dialog and without throwing CancelException.
            if (!ProFit.OfficeSystem.OfficeSystemRoot.Instance.CanSave)
            {
                return false;
            }

            WPFDialog dialog = new WPFDialog
            {
                RequiresForceClose = false,
                ShowSystemMenu = false,
                Uid = "Dialog_SaveSession"
            };

            SaveSessionView view = new SaveSessionView();
            // The close callback goes through the open-dialog service so the dialog is also
            // removed from the tracked fitting dialogs if it was registered.
            SaveSessionViewModel viewModel = new SaveSessionViewModel(saveModel, () => _openDialogService.CloseFittingDialog(dialog));
            if (allowAutoClose)
            {
                // The auto-closing behavior only resides in the MainViewModelBase, so this dialog will close the app if it is left open when a save occurs.
                _openDialogService.AddFittingDialog(dialog);
            }
            view.DataContext = viewModel;
            dialog.Content = view;
            dialog.Title = viewModel.Title;
            dialog.ShowSystemMenu = false;

            dialog.ShowDialog();

            // Cancel, or a close that leaves the result at None, is reported by throwing
            // CancelException rather than by the return value. Callers must catch it, as
            // PromptToResolveNewerFittingTime does.
            if (viewModel.DialogResult == DialogResult.Cancel || viewModel.DialogResult == DialogResult.None)
            {
                throw new CancelException();
            }
            // Any result other than No, such as Yes, counts as "continue closing".
            return viewModel.DialogResult != DialogResult.No;
        }

        /// <summary>
        /// Prompts to reconnect aids to save.
        /// </summary>
        public void PromptToReconnectAidsToSave()
        {
            // The loop shows the reconnect prompt again after each reconnect attempt that does not
            // lead to a save. It ends on Cancel, on a save that succeeded, or when a reconnect
            // triggers a save.
            _shouldNotifyThatSaveSucceededAfterReconnect = false;
            while (true)
            {
                // The displaying flag stays true only while the blocking prompt is open, so
                // NotifyThatSaveSucceededAfterReconnect waits to show its notice until the prompt
                // returns.
                _isPromptToReconnectAidsDisplaying = true;
                string messageBoxResultString = SimpleCustomWpfMessageBox.ShowWithCustomButtons(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Notification_Save_failed), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Error), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Reconnect), true, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_CancelButton), false, CustomMessageBoxIcon.None, "Dialog_SaveSessionForLiveDisconnectedMode");
                _isPromptToReconnectAidsDisplaying = false;

                // If the aids reconnect and save automatically (eg, after a short disconnect).
                if (_shouldNotifyThatSaveSucceededAfterReconnect)
                {
                    _shouldNotifyThatSaveSucceededAfterReconnect = false;
                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Save_Notification_FileSaved), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Error), MessageBoxButtons.OK, CustomMessageBoxIcon.None);
                    break;
                }

                // Buttons are identified by comparing the returned text with the translated
                // string, so both sides must use the same translation key.
                if (messageBoxResultString == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_CancelButton))
                {
                    break;
                }

                if (messageBoxResultString == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Reconnect))
                {
                    CommunicationsView communicationsView = (CommunicationsView)AppController.Instance.CommunicationsController.CurrentView;
                    communicationsView.AttemptWirelessRecovery();
                    // Pumping messages lets a save triggered by the reconnect run and set the flag
                    // before it is checked below.
                    ProFitController.Instance.View.PumpMessages();

                    if (_shouldNotifyThatSaveSucceededAfterReconnect)
                    {
                        // This will be handled by the controller when the save occurs, so just break.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Displays a notification that allows the user to continue with their current session or restore their session from the device.
        /// </summary>
        /// <returns>The DialogResult.</returns>
        public DialogResult PromptToLoadRetrievedSettings(DateTime dateTime)
        {
            WPFDialog dlg = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_PromptToRetrieveSettings_Title),
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                Content = new WPFMessageBoxView(),
            };
            // The automation id is set explicitly for UI automation; tests can rely on it.
            dlg.SetValue(AutomationProperties.AutomationIdProperty, "LoadSessionDialog");

            string messageText = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_PromptToRetrieveSettings_Message), dateTime.Date.ToShortDateString());
            WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
            {
                Result = DialogResult.None,
                MessageText = messageText,
                ButtonList = GetYesNoButtons(),
                WPFMessageBoxIcon = MessageBoxImage.None
            };
            viewModel.CloseCommandExecuted += (s, e) => dlg.PerformClose();
            dlg.DataContext = viewModel;
            dlg.ShowDialog();
            // The result is whatever the chosen button returned, here Yes or No. If the dialog is
            // closed without a button, it stays None.
            return (DialogResult)((WPFMessageBoxViewModel)dlg.DataContext).Result;
        }

        /// <summary>
        /// Displays the apply settings dialog view, showing the communications progress to enable the user to restore previously saved settings.
        /// </summary>
        /// <param name="session">The office system session to apply; the current session when null.</param>
        public bool ShowApplySettingsDialog(IOfficeSystemFittingSession session = null)
        {
            CommunicationsView communicationsView = (CommunicationsView)AppController.Instance.CommunicationsController.CurrentView;
            // When no session is passed, the session currently shown in the navigation view model
            // is used.
            IOfficeSystemFittingSession newSession = session ?? ProFitController.Instance.View.NavViewModel.OfficeSystemFittingViewModel.Session;
            var communicationsViewModel = communicationsView.CommunicationsViewModel;

            var builder = new ApplySettingsDialogFactory();
            var dialog = builder.Build(newSession, communicationsView.CommunicationsViewModel);

            // Discovery is reset before the dialog is shown so the apply-settings progress starts
            // from a clean state.
            communicationsViewModel.ResetDiscovery();
            dialog.ShowDialog();

            // The return value reports whether the dialog was force-closed, not whether the
            // settings were applied.
            return dialog.WasCloseForced;
        }

        /// <summary>
        /// Displays an error that is shown when the office system session itself is invalid.
        /// </summary>
        public void ShowInvalidSessionError()
        {
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_InvalidSession_Message), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_Exit_Title));
        }

        /// <summary>
        /// Displays the old session error.
        /// </summary>
        public void ShowOldSessionError()
        {
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_DataTooOldToSupport_Message), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_Exit_Title));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the prompt to launch AutoPath for a new pediatric group is visible.
        /// </summary>
        public bool IsPromptToLaunchAutoPathForNewPediatricGroupVisible { get; set; }

        /// <summary>
        /// Shows a voice indicators download dialog for each side whose indicator speech language needs an update.
        /// </summary>
        /// <param name="affectedSide">Side that needs voice indicators updated.</param>
        public void AlertToVoiceIndicatorUpdateNeeded(FittingSide affectedSide)
        {
            FittingModel fitting = AppController.Instance.SessionController.FittingController.Model;

            // Each affected side gets its own dialog, one after another. A binaural value produces
            // up to two dialogs.
            foreach (FittingSide fittingSide in affectedSide.GetSingleSideIterator())
            {
                IAdjustment<IndicatorSpeechLanguage>? indicatorLanguageAdjustment = fitting.FittingInstruments[fittingSide].VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.SpeechLanguageAdjustment;
                // A side without a virtual aid, without the indicators feature, or without a
                // speech-language adjustment is skipped without a message.
                if (indicatorLanguageAdjustment != null)
                {
                    VoiceIndicatorsDownloadView control = new VoiceIndicatorsDownloadView { Width = 500 };
                    string languageKey = indicatorLanguageAdjustment.GetCatLabelForCurrentPosition();
                    var viewModel = new VoiceIndicatorsDownloadViewModel(fittingSide, languageKey, true, true);

                    control.DataContext = viewModel;

                    var voiceIndicatorsDownloadDialog = new WPFDialog
                    {
                        Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessDownload_LanguageNotSupported_Title),
                        ShowSystemMenu = false,
                        Content = control
                    };
                    voiceIndicatorsDownloadDialog.SetValue(AutomationProperties.AutomationIdProperty, "IndicatorDownloadDialog");

                    viewModel.CloseCommandExecuted += (s, e) => voiceIndicatorsDownloadDialog.PerformClose();

                    voiceIndicatorsDownloadDialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Cancels all currently open dialogs that would need to be closed when the session ends.
        /// </summary>
        public void CancelAllFittingDialogs()
        {
            // This closes tracked fitting dialogs first, then all wait dialogs, then the audiogram
            // conflict prompt, covering every kind of dialog this service keeps track of.
            _openDialogService.CloseAllDialogs();
            HideAllWaitDialogs();
            CancelAudiogramConflictDialog();
        }

        /// <summary>
        /// Displays a message to the user that they should all unplug the test module and make sure the LEDs are off.
        /// </summary>
        public void DisplayAidInTestModeWarning(string bookmarkName)
        {
            WPFDialog DisplayAidInTestModeDialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Warning),
                Name = bookmarkName,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                Content = new WPFMessageBoxView(),
            };

            WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
            {
                Result = DialogResult.None,
                MessageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NAL_InfoDialog),
                ButtonList = new List<WPFMessageBoxButton>
                {
                    new WPFMessageBoxButton
                    {
                        ButtonAutomationId = "AidInTestModeOKButton",
                        ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_OK),
                        ButtonReturnValue = DialogResult.OK,
                        IsDefault = true
                    }
                },
                WPFMessageBoxIcon = MessageBoxImage.Warning
            };
            viewModel.CloseCommandExecuted += (s, e) => _openDialogService.CloseFittingDialog(DisplayAidInTestModeDialog);
            DisplayAidInTestModeDialog.DataContext = viewModel;
            // The dialog is registered as a fitting dialog so that CancelAllFittingDialogs can
            // close it when the session ends.
            _openDialogService.AddFittingDialog(DisplayAidInTestModeDialog);
            DisplayAidInTestModeDialog.ShowDialog();
        }

        /// <summary>
        /// Displays the programmer failure.
        /// </summary>
        /// <param name="programmerName">The programmer dll/display name.</param>
        /// <param name="isProgrammerInstalled">The flag to tell if the programmer is installed or not, used to display the correct message.</param>
        /// <param name="isLiveFitting">The flag to tell if we are live fitting or not, used to display the correct message.</param>
        /// <returns>The DialogResult.</returns>
        public DialogResult DisplayProgrammerFailure(string programmerName, bool isProgrammerInstalled, bool isLiveFitting)
        {
            BasicLogManager.GetLogger(GetType()).Info("ProFitController.DisplayProgrammerFailure: programmerName=" + programmerName);
            string messageHeader = string.Empty;
            string messageBody = string.Empty;

            List<WPFMessageBoxButton> buttons = new List<WPFMessageBoxButton>();
            if (isProgrammerInstalled)
            {
                // Installed programmer while not live fitting: no dialog is shown and No is
                // returned, meaning the settings were downloaded again.
                if (!isLiveFitting)
                {
                    // If the aid is not live when we send programmer settings the record, then we are redownloading the settings in order to recover from programming error and as such it is not an error.
                    // Just return DialogResult.No to tell the consumer that the settings were redownloaded.
                    return DialogResult.No;
                }

                messageHeader = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_UnableToConnect_Title);
                buttons = GetYesNoButtons();
                messageBody = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProgrammerNotSupported_Dialog_Text), programmerName);
            }
            else
            {
                messageHeader = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_UnableToConnect_Title);
                // A missing programmer only offers OK, so the result is OK or None. When the
                // programmer is installed, the user answers Yes or No.
                buttons = GetOkButton();
                messageBody = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProgrammerNotInstalled_Dialog_Text);
            }

            WPFDialog ProgrammerFailureDialog = new WPFDialog
            {
                Title = messageHeader,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                Content = new WPFMessageBoxView()
            };
            WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
            {
                Result = DialogResult.None,
                MessageText = messageBody,
                ButtonList = buttons,
                WPFMessageBoxIcon = MessageBoxImage.Error
            };
            viewModel.CloseCommandExecuted += (s, e) => ProgrammerFailureDialog.PerformClose();
            ProgrammerFailureDialog.DataContext = viewModel;
            ProgrammerFailureDialog.ShowDialog();
            return (DialogResult)((WPFMessageBoxViewModel)ProgrammerFailureDialog.DataContext).Result;
        }

        /// <summary>
        /// Displays the programmer failure.
        /// </summary>
        /// <returns>The DialogResult.</returns>
        public DialogResult DisplayProgrammerRecoveryFailed()
        {
            WPFDialog ProgrammerRecoveryFailedDialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_UnableToConnect_Title),
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                Content = new WPFMessageBoxView()
            };

            WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
            {
                Result = DialogResult.None,
                MessageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProgrammerRecoveryFailed_Dialog_Text),
                ButtonList = new List<WPFMessageBoxButton>
                {
                    new WPFMessageBoxButton
                    {
                        ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_OK),
                        ButtonReturnValue = DialogResult.OK,
                        IsDefault = true,
                        ButtonAutomationId = "OkButton"
                    }
                },
                WPFMessageBoxIcon = MessageBoxImage.Error
            };
            viewModel.CloseCommandExecuted += (s, e) => ProgrammerRecoveryFailedDialog.PerformClose();
            ProgrammerRecoveryFailedDialog.DataContext = viewModel;
            ProgrammerRecoveryFailedDialog.ShowDialog();
            return (DialogResult)((WPFMessageBoxViewModel)ProgrammerRecoveryFailedDialog.DataContext).Result;
        }

        /// <summary>
        /// Displays session sucessfully loaded message
        /// </summary>
        public void DisplaySessionConnectCompletionMsg(DateTime dateTime, bool feedbackCancellerHasRunOnAllDevices)
        {
            // The dialog is queued on the UI thread and then queued again at Loaded priority. This
            // way it appears after pending layout and loading work, and the caller is not blocked.
            _beginInvoke.BeginInvoke(() =>
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {

                    WPFDialog dlg = new WPFDialog
                    {
                        Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_SessionSuccessfullyLoaded_Title),
                        ResizeMode = ResizeMode.NoResize,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        RequiresForceClose = true,
                        ShowSystemMenu = false,
                        Content = new WPFMessageBoxView(),
                        Uid = "SessionSuccessfullyLoadedDialog"
                    };

                    // The flag name reads the other way around from the property: true means a
                    // pairing address was set during this connect, which picks the "pairing made"
                    // message.
                    bool pairingAddressNotPreviouslySet = AppController.Instance.PairingAddressWasSetDuringSessionConnect;
                    string messageText = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(pairingAddressNotPreviouslySet
                        ? ProFitStringEnums.ProFitStringKeys.SessionConnect_SessionSuccessfullyLoaded_MessageWirelessPairingMade
                        : ProFitStringEnums.ProFitStringKeys.SessionConnect_SessionSuccessfullyLoaded_Message), dateTime.Date.ToShortDateString());

                    // The feedback-canceller warning is appended after a blank line only when it
                    // has not run on every device.
                    if (!feedbackCancellerHasRunOnAllDevices)
                    {
                        messageText = $"{messageText}\n\n{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionConnect_SessionSuccessfullyLoaded_MessageFBCWarningMessage)}";
                    }

                    WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
                    {
                        Result = DialogResult.None,
                        MessageText = messageText,
                        ButtonList = GetOkButton(),
                        WPFMessageBoxIcon = MessageBoxImage.None
                    };
                    viewModel.CloseCommandExecuted += (s, e) => dlg.PerformClose();
                    dlg.DataContext = viewModel;
                    dlg.ShowDialog();
                })));
        }

        /// <summary>
        /// Displays the Pediatric mode dialog to prompt whether or not to Clear the Pediatric Data.
        /// </summary>
        /// <returns>
        ///   <c>true</c> to exit pediatric mode and clear the group; otherwise, <c>false</c>.
        /// </returns>
        public bool PromptToClearPediatricGroup(FittingSide currentPediatricSide)
        {
            // Only Left, Right and Binaural have messages here. Any other side throws
            // KeyNotFoundException at the lookup below.
            Dictionary<FittingSide, string> clearMessageDictionary = new Dictionary<FittingSide, string>
            {
                { FittingSide.Left, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricClearLeft) },
                { FittingSide.Right, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricClearRight) },
                { FittingSide.Binaural, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricClearBoth) }
            };

            // The Cancel and Exit button captions are also passed as format arguments so the
            // message can refer to the buttons by name.
            string clearPediatricResult = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricIsOnQuery), clearMessageDictionary[currentPediatricSide], UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Cancel), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Exit)),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricExitConfirm_Title),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Exit),
                true,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Cancel),
                false,
                CustomMessageBoxIcon.None);

            return clearPediatricResult == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Exit);
        }

        /// <summary>
        /// Shows dialog prompting the user that a new group of age was entered since data was downloaded from an office system and asks if they would like to launch AutoPath to
        /// measure ear with an earphone or use default values.
        /// </summary>
        /// <param name="officeSystemGroup">The patient age group from the office system.</param>
        /// <returns>
        ///   <c>true</c> if AutoPath should be launched; otherwise, <c>false</c>.
        /// </returns>
        public bool PromptToLaunchAutoPathForNewPediatricGroup(PatientAgeGroup officeSystemGroup)
        {
            string promptMeasureEarMessage;
            if (officeSystemGroup == PatientAgeGroup.Group1)
            {
                promptMeasureEarMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricPromptMeasureGroup1);
            }
            else
            {
                // The numeric value of the age group is put into the message. Group1 uses its own
                // text with no number.
                promptMeasureEarMessage = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricPromptMeasureAgeGroup), (int)officeSystemGroup);
            }

            // The visible flag is true only while the blocking prompt is open, so other code can
            // tell that the prompt is showing.
            IsPromptToLaunchAutoPathForNewPediatricGroupVisible = true;

            string dialogResult = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                promptMeasureEarMessage,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricExitConfirm_Title),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricPromptMeasureDefaultButtonText),
                false,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricMeasureEar_AutoPathButtonText),
                false,
                CustomMessageBoxIcon.Pediatric,
                "PediatricFittingDialog");

            IsPromptToLaunchAutoPathForNewPediatricGroupVisible = false;

            // Only the AutoPath button returns true. The default-values button and any other way
            // of closing return false.
            return dialogResult == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PediatricMeasureEar_AutoPathButtonText);
        }

        /// <summary>
        /// Returns true when the user chooses Sync or OK, and false for Continue or Cancel. Both
        /// dialogs are registered as fitting dialogs so they close when the session ends.
        /// </summary>
        public bool PromptToResolveWirelessPairingConflicts(E2EPairingResult pairingResult, bool addToFitting, FittingSide fittingSide, FittingType fittingType)
        {
            WPFDialog pairingConflictDialog;
            if (addToFitting)
            {
                // User already aware that they are adding aid to fitting, use 'Sync' and 'Continue' buttons.
                pairingConflictDialog = new WPFDialog
                {
                    Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingState_FailedTitle),
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    RequiresForceClose = true,
                    ShowSystemMenu = false,
                    Content = new WPFMessageBoxView(),
                    Uid = "WirelessDevicePairingDialog"
                };
                WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
                {
                    MessageText = GetPairingConflictMessage(pairingResult, addToFitting, fittingSide, fittingType),
                    Result = bool.FalseString,
                    ButtonList = new List<WPFMessageBoxButton>
                    {
                        new WPFMessageBoxButton
                        {
                            ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_SyncButton),
                            ButtonReturnValue = bool.TrueString,
                            ButtonAutomationId = "SyncButton"
                        },
                        new WPFMessageBoxButton
                        {
                            ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_ContinueButton),
                            ButtonReturnValue = bool.FalseString,
                            ButtonAutomationId = "ContinueButton"
                        }
                    }
                };
                // In this branch the close callback does not go through the open-dialog service,
                // so the dialog stays in the tracked list after it closes. In the other branch it
                // is removed.
                viewModel.CloseCommandExecuted += (s, e) => pairingConflictDialog.PerformClose();
                pairingConflictDialog.DataContext = viewModel;
            }
            else
            {
                // Add a second dialog to ensure that the user knows that they are adding a device to the fitting.
                pairingConflictDialog = new WPFDialog
                {
                    Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingState_FailedTitle),
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    RequiresForceClose = true,
                    ShowSystemMenu = false,
                    Content = new WPFMessageBoxView(),
                    Uid = "WirelessDevicePairingDialog"
                };
                WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
                {
                    MessageText = GetPairingConflictMessage(pairingResult, addToFitting, fittingSide, fittingType),
                    Result = bool.FalseString,
                    ButtonList = new List<WPFMessageBoxButton>
                    {
                        new WPFMessageBoxButton
                        {
                            ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_OK), ButtonReturnValue = bool.TrueString, IsDefault = true,
                            ButtonAutomationId = "OkContinueButton"
                        },
                        new WPFMessageBoxButton
                        {
                            ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Cancel),
                            ButtonReturnValue = bool.FalseString,
                            ButtonAutomationId = "CancelButton"
                        }
                    }
                };
                viewModel.CloseCommandExecuted += (s, e) => _openDialogService.CloseFittingDialog(pairingConflictDialog);
                pairingConflictDialog.DataContext = viewModel;
            }

            _openDialogService.AddFittingDialog(pairingConflictDialog);

            pairingConflictDialog.ShowDialog();
            // A null result is treated as true. Because both view models start at FalseString,
            // that can only happen if the result is cleared elsewhere.
            string ds = ((WPFMessageBoxViewModel)pairingConflictDialog.DataContext).Result == null ? bool.TrueString : ((WPFMessageBoxViewModel)pairingConflictDialog.DataContext).Result.ToString();
            pairingConflictDialog = null;
            return ds == bool.TrueString;
        }

        /// <summary>
        /// Shows the dialog that clears the settings and resets the device to factory settings.
        /// </summary>
        /// <param name="supportedResetSide">The supported reset side.</param>
        /// <param name="currentResetSide">The current reset side.</param>
        /// <param name="communicationsServices">The communications services to use for the view.</param>
        /// <returns>Whether or not the reset finished without failure.</returns>
        public bool ShowFactoryResetDialog(FittingSide supportedResetSide, FittingSide? currentResetSide, ICommunicationsServiceProvider communicationsServices)
        {
            // The whole dialog runs synchronously on the UI thread, so the method can be called
            // from any thread and still returns the result.
            return this._beginInvoke.InvokeNow(() =>
            {
                var parentDialog = new WPFDialog
                {
                    Title = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ClearSettingsAndReset_Dialog_Title)),
                    Uid = "ClearSettingsAndResetDeviceDialog",
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowSystemMenu = false,
                };

                var result = false;

                var communicationsServiceProvider = new ResetToFactorySettingsCommunicationsServicesProvider(communicationsServices);
                var control = new ResetToFactorySettingsView() { Width = 600 };
                var viewModel = new ResetToFactorySettingsViewModel(communicationsServiceProvider, supportedResetSide, currentResetSide);
                // The result is taken when the cancel command closes the dialog: true only if the
                // reset finished and did not fail. Any other close leaves it false.
                viewModel.CancelCommandExecuted += (s, e) =>
                {
                    parentDialog.PerformClose();
                    result = viewModel.Finished && !viewModel.Failed;
                    viewModel.SetInactive();
                };

                // The view model is activated before it is shown and deactivated in the close
                // handler, which keeps the two calls paired.
                viewModel.SetActive();
                control.DataContext = viewModel;
                parentDialog.Content = control;

                parentDialog.ShowDialog();

                return result;
            });
        }

        /// <summary>
        /// This method displays the programe receiver dialog
        /// </summary>
        public ProgramReceiverDialogResult ShowProgramReceiverDialog()
        {
            return this._beginInvoke.InvokeNow(() =>
            {
                var parentDialog = new WPFDialog
                {
                    Title = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GlobalProgramUnprogrammedReceiverDialog_Title)),
                    Uid = "UnprogrammedReceiverStatus",
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowSystemMenu = false,
                };

                var control = new ProFit.Application.GlobalViews.Dialogs.ProgramReceiverView();
                // The view model gets the dialog itself and closes it, so no close handler is
                // wired here.
                var viewModel = new ProFit.Application.GlobalViews.Dialogs.ProgramReceiverViewModel(parentDialog);
                control.DataContext = viewModel;
                parentDialog.Content = control;

                TrackData.TrackUnprogrammedReceiverDialogOpened();
                parentDialog.ShowDialog();

                // The result is built from the view model's state after the dialog closes,
                // including a cancel flag, so callers must check IsCanceled before using the
                // selections.
                return new ProgramReceiverDialogResult(viewModel.IsCanceled, viewModel.SelectedReceiverPowerLevel, viewModel.SelectedCustomCasedReceiverModel);
            });
        }

        public void ShowUnableToStartFittingDueToBadDevice()
        {
            // This requires some additional formatting so constructing the window manually to display it instead of using the view/viewmodel scheme.
            StackPanel displayPanel = new StackPanel
            {
                MaxWidth = 500,
                Margin = new Thickness(11, 0, 11, 0)
            };

            // The header, three bulleted possible solutions and a closing message are added in
            // this order, which is the order they appear.
            AddTextToPanel(displayPanel, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessPairingState_MessageBodyHeader));
            AddBulletTextToPanel(displayPanel, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessPairingState_WirelessErrorPossibleSolution1));
            AddBulletTextToPanel(displayPanel, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessPairingState_WirelessErrorPossibleSolution2));
            AddBulletTextToPanel(displayPanel, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessPairingState_WirelessErrorPossibleSolution3));
            AddTextToPanel(displayPanel, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessPairingState_WirelessErrorResolutionMessage));

            SimpleCustomWpfMessageBox.Show(displayPanel, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WirelessPairingState_WirelessErrorHeader), MessageBoxButtons.OK, CustomMessageBoxIcon.None);
        }

        /// <summary>
        /// Gets the pairing conflict message.
        /// </summary>
        /// <param name="pairingResult">The pairing result.</param>
        /// <param name="addToFitting">The add to fitting.</param>
        /// <param name="fittingSide">The fitting side.</param>
        /// <param name="fittingType">Type of the fitting.</param>
        /// <returns>The pairing conflict messages.</returns>
        private static string GetPairingConflictMessage(E2EPairingResult pairingResult, bool addToFitting, FittingSide fittingSide, FittingType fittingType)
        {
            string messageText;
            // The same pairing result can map to a different message depending on whether the aid
            // is being added to the fitting. Any result not listed produces a null message.
            if (addToFitting)
            {
                switch (pairingResult)
                {
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_PairedDeviceMatches:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_SingleMidOnMid);
                        break;
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_FittingMoreStable:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_MoreStableFitting);
                        break;
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_AidMoreStable:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_MoreStableAid);
                        break;
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_NoExistingFittingAids:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_NoExistingAid);
                        break;
                    case E2EPairingResult.Failed_SessionLoadOnExistingFitting_AidAlreadyPaired:
                        messageText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_AlreadyPaired), EnumToCatStringMapper.GetCommonSideString(fittingSide, true, SideStringPluralOption.IncludePluralSuffix));
                        break;
                    case E2EPairingResult.Failed_SessionLoadOnExistingFitting_FittingTypeMismatch:
                        // Binaural and BinauralCros fittings get a side-specific apply-settings
                        // message. Every other fitting type gets the single monaural mismatch
                        // text.
                        if (fittingType == FittingType.Binaural || fittingType == FittingType.BinauralCros)
                        {
                            messageText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_ApplySettingsMidBinaural), EnumToCatStringMapper.GetCommonSideString(fittingSide, true, SideStringPluralOption.IncludePluralSuffix));
                        }
                        else
                        {
                            messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_FittingMismatch_Monaural);
                        }

                        break;
                    default:
                        messageText = null;
                        break;
                }
            }
            else
            {
                switch (pairingResult)
                {
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_PairedDeviceMatches:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_SingleMidOnMidMessageNoAid);
                        break;
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_FittingMoreStable:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_MoreStableFittingMessageNoAid);
                        break;
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_AidMoreStable:
                        messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_MoreStableAidMessageNoAid);
                        break;
                    case E2EPairingResult.Failed_SingleMidBinAidConnection_NoExistingFittingAids:
                        if (fittingType == FittingType.Binaural || fittingType == FittingType.BinauralCros)
                        {
                            messageText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_ApplySettingsMidBinaural), EnumToCatStringMapper.GetCommonSideString(fittingSide, true, SideStringPluralOption.IncludePluralSuffix));
                        }
                        else
                        {
                            messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_FittingMismatch_Monaural);
                        }

                        break;
                    case E2EPairingResult.Failed_SessionLoadOnExistingFitting_AidAlreadyPaired:
                        messageText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_AlreadyPaired), EnumToCatStringMapper.GetCommonSideString(fittingSide, true, SideStringPluralOption.IncludePluralSuffix));
                        break;
                    case E2EPairingResult.Failed_SessionLoadOnExistingFitting_FittingTypeMismatch:
                        messageText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairingConflict_FittingTypeMismatchMessagePair), EnumToCatStringMapper.GetCommonSideString(fittingSide, true, SideStringPluralOption.IncludePluralSuffix));
                        break;
                    default:
                        messageText = null;
                        break;
                }
            }

            return messageText;
        }

        /// <summary>
        /// Shows the audiogram view as an alert for an invalid audiogram.
        /// </summary>
        public void AlertToInvalidAudiogram()
        {
            // If an audiogram dialog is already showing, return.
            if (AudiogramManager.Instance.IsShowingAudiogramDialog)
            {
                return;
            }

            // The "as" cast gives null when the current view is not a CommunicationsView, and the
            // member access then throws NullReferenceException.
            CommunicationsViewModel communicationsViewModel = (AppController.Instance.CommunicationsController.CurrentView as CommunicationsView).CommunicationsViewModel;

            ViewAudiogramView control = new ViewAudiogramView();
            IWPFDialog dialog = WPFDialog.CreateDialog(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BootCamp_Title), false, control, "ViewAudiogramDialog");
            // The view model is disposed when the modal dialog returns, so it must not be used
            // after this block.
            using (var viewModel = new ViewAudiogramViewModel(communicationsViewModel, dialog))
            {
                viewModel.RightGraph = control.RightGraphControl;
                viewModel.LeftGraph = control.LeftGraphControl;
                viewModel.IsAlertDialogDueToInvalidAudiogram = true;

                control.DataContext = viewModel;

                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Returns the ok button performing the ok button action of a WPFMessageBoxButton
        /// </summary>
        /// <returns>WPFMessageBoxButton that performs OK action, for use in WPFMessageBoxViewModel ButtonList</returns>
        private static List<WPFMessageBoxButton> GetOkButton()
        {
            return new List<WPFMessageBoxButton>() { new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_OK), ButtonReturnValue = DialogResult.OK, IsDefault = true, ButtonAutomationId = "OkButton" } };
        }

        /// <summary>
        /// Returns a list of buttons that perform the action of a standard yes no message box dialog
        /// </summary>
        /// <returns>Returns a list of buttons that perform the action of a standard yes no message box dialog, for use in WPFMessageBoxViewModel ButtonList</returns>
        private static List<WPFMessageBoxButton> GetYesNoButtons()
        {
            return new List<WPFMessageBoxButton>() { new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Yes), ButtonReturnValue = DialogResult.Yes, IsDefault = true, ButtonAutomationId = "YesButton" }, new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_No), ButtonReturnValue = DialogResult.No, ButtonAutomationId = "NoButton" } };
        }

        private void AddBulletTextToPanel(StackPanel panel, string text)
        {
            Ellipse bullet = new Ellipse
            {
                Height = 6,
                Width = 6,
                Fill = System.Windows.Application.Current.TryFindResource("defaultFontBrush") as Brush
            };

            panel.Children.Add(new BulletDecorator
            {
                Bullet = bullet,
                Margin = new Thickness(21, 0, 0, 4),
                Child = new TextBlock
                {
                    Text = text,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 13,
                    Margin = new Thickness(6, 0, 0, 0),
                    Foreground = System.Windows.Application.Current.TryFindResource("defaultFontBrush") as Brush
                },
            });
        }

        private void AddTextToPanel(StackPanel panel, string text)
        {
            panel.Children.Add(new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13,
                Margin = new Thickness(0, 17, 0, 21),
                Foreground = System.Windows.Application.Current.TryFindResource("defaultFontBrush") as Brush
            });
        }

        private object ShowPromptAsFittingDialog(string title, string message, List<WPFMessageBoxButton> buttons, MessageBoxImage icon = MessageBoxImage.None, string automationId = null)
        {
            WPFDialog messageDialog = new WPFDialog
            {
                Title = title,
                Name = automationId,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                RequiresForceClose = true,
                ShowSystemMenu = false,
                Content = new WPFMessageBoxView(),
            };

            WPFMessageBoxViewModel viewModel = new WPFMessageBoxViewModel
            {
                WPFMessageBoxIcon = icon,
                MessageText = message,
                ButtonList = buttons
            };
            messageDialog.DataContext = viewModel;
            // Closing goes through the open-dialog service so the dialog is also removed from the
            // tracked fitting dialogs.
            viewModel.CloseCommandExecuted += (s, e) => _openDialogService.CloseFittingDialog(messageDialog);

            _openDialogService.AddFittingDialog(messageDialog);
            messageDialog.ShowDialog();
            // The result is the chosen button's return value. It stays null when the dialog is
            // closed by CancelAllFittingDialogs or by a button whose return value is null, which
            // callers read as a cancel.
            return viewModel.Result;
        }
    }
}
