/*
 * Common base for the patient-base dialog view models: it opens child dialogs, holds the window
 * each view model lives in, and shows standard warning boxes for account input. ShowModalDialog
 * either builds a TopMostDialog and chains it onto a process-wide stack, so each new dialog is
 * owned by the one below it, or opens a WPFDialog outside that stack. Both paths set the child
 * view model's Dialog and bind it as the view's DataContext. The validation helpers report
 * failures through message boxes owned by Dialog, so Dialog should be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.Main;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Host.Common;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using static ProFitStringEnums.ProFitPatientBaseStringKeys;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class PatientBaseViewModelBase : PropertyChangedViewModel
    {
        /// <summary>
        /// Passwords shorter than this fail IsValidPassword: "abcde" (5 characters) fails and
        /// "abcdef" (6) passes.
        /// </summary>
        protected const int MinPasswordLength = 6;

        /// <summary>
        /// Static, so every view model shares it. It holds the open TopMostDialog windows with the
        /// newest on top, and its top decides which window owns the next one.
        /// </summary>
        private static readonly Stack<TopMostDialog> Dialogs = new Stack<TopMostDialog>();

        /// <summary>
        /// The window hosting this view model, assigned by the parent's ShowModalDialog. It is used
        /// to close the dialog and as the owner for message boxes.
        /// </summary>
        public TopMostDialog Dialog { get; set; }

        /// <summary>
        /// Show a modal dialog.
        /// </summary>
        /// <param name="view">The dialog view.</param>
        /// <param name="viewModel">The dialog view model.</param>
        /// <param name="title">The value for the title bar.</param>
        /// <param name="useInspireModalProcessing">True to use Inspire modal processing.</param>
        /// <param name="showSystemMenu">True to show the system menu.</param>
        /// <returns>The result of the function.</returns>
        public bool? ShowModalDialog(
            UserControl view,
            PatientBaseViewModelBase viewModel,
            string title,
            bool useInspireModalProcessing = true,
            bool showSystemMenu = false,
            bool showIconInTitleRegion = true)
        {
            // False selects the TopMostDialog path, which joins the owner stack; true selects a
            // WPFDialog that never touches the stack.
            if (!useInspireModalProcessing)
            {
                // generic Window with the set icon to view the view model
                var window = new TopMostDialog
                {
                    Icon = showIconInTitleRegion ? IconLoader.IconImageSource : null,
                    Content = view,
                    Title = title,
                    ShowInTaskbar = true,
                    ShowSystemMenu = showSystemMenu,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SetTopmostOnActivated = false
                };

                // Wired before the push below, so the entry is removed from the stack when this
                // window closes.
                window.Closed += OnDialogClosed;

                viewModel.Dialog = window;
                view.DataContext = viewModel;

                // The first dialog is owned by the application's top-level window; later ones are
                // owned by the current top of the stack.
                if (Dialogs.Count == 0)
                {
                    ProFitBootstrapper.Instance.SetTopLevelWindowAsOwner(window);
                }
                else
                {
                    // This will make sure the new one is in front of everything shown
                    Dialogs.Peek().SetAsOwner(window);
                }

                Dialogs.Push(window);

                // Called before ShowDialog, which blocks until the window closes and returns its
                // DialogResult.
                window.SetModal(true);

                return window.ShowDialog();
            }

            // The Uid is "Dialog_" plus the title, so a title of "Import" gives "Dialog_Import".
            var wpfDialog = new WPFDialog
            {
                Title = title,
                ShowSystemMenu = false,
                ShowInTaskbar = true,
                Content = view,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Uid = "Dialog_" + title
            };

            viewModel.Dialog = wpfDialog;
            view.DataContext = viewModel;
            return (bool?)wpfDialog.ShowDialog();
        }

        private static void OnDialogClosed(object sender, EventArgs e)
        {
            var dialog = sender as TopMostDialog;
            if (dialog != null)
                dialog.Closed -= OnDialogClosed;

            // Pop removes the top entry without checking that it is the sender. Each window is
            // shown modally, so nested dialogs close in reverse order and the top is the one
            // closing.
            Dialogs.Pop();
        }

        /// <summary>
        /// Returns true only for Success. Each other listed result shows a message box owned by
        /// Dialog and returns false, and an unlisted value throws.
        /// </summary>
        public bool HandleUserManagerResult(UserManagerResult result, string userName)
        {
            switch (result)
            {
                case UserManagerResult.Success:
                    return true;
                case UserManagerResult.CouldNotConnect:
                    SimpleCustomWpfMessageBox.Show(
                        topMostDialogOwner: Dialog,
                        message: PatientBaseTranslator.GetString(PatientBase_UserInformationCouldNotConnect),
                        caption: UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MisMsgTitleUnavailable),
                        buttons: MessageBoxButtons.Ok,
                        icon: CustomMessageBoxIcon.Warning);
                    break;
                case UserManagerResult.ErrorSavingInformation:
                    SimpleCustomWpfMessageBox.Show(
                        topMostDialogOwner: Dialog,
                        message: PatientBaseTranslator.GetString(PatientBase_UserInformationCouldNotConnect),
                        caption: UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MisMsgTitleUnavailable),
                        buttons: MessageBoxButtons.Ok,
                        icon: CustomMessageBoxIcon.Warning);
                    break;
                case UserManagerResult.UsernameAlreadyInUse:
                    SimpleCustomWpfMessageBox.Show(
                        topMostDialogOwner: Dialog,
                        message: PatientBaseTranslator.GetString(PatientBase_UserInformationUsernameInUseMessage),
                        caption: UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MisMsgTitleUnavailable),
                        buttons: MessageBoxButtons.Ok,
                        icon: CustomMessageBoxIcon.Warning);
                    break;
                case UserManagerResult.UsernameDoesNotExist:
                    // The translated text is a format string whose placeholder receives userName,
                    // formatted with the current culture.
                    SimpleCustomWpfMessageBox.Show(
                        topMostDialogOwner: Dialog,
                        message: string.Format(
                            CultureInfo.CurrentCulture,
                            PatientBaseTranslator.GetString(PatientBase_UserManagerUserDoesNotExist),
                            userName),
                        caption: PatientBaseTranslator.GetString(PatientBase_TitleError),
                        buttons: MessageBoxButtons.Ok,
                        icon: CustomMessageBoxIcon.Error);
                    break;
                default:
                    throw new Exception("Unexpected response from UserManager.UpdateUserPasswordByUsername.");
            }

            return false;
        }

        protected bool IsValidUserName(string userName)
        {
            // Only null and "" are rejected; a name made only of spaces passes.
            return !string.IsNullOrEmpty(userName);
        }

        protected void ShowInvalidUserNameDialog()
        {
            SimpleCustomWpfMessageBox.Show(
                topMostDialogOwner: Dialog,
                message: PatientBaseTranslator.GetString(PatientBase_UserInformationInvalidUsernameMessage),
                caption: UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MisMsgTitleUnavailable),
                buttons: MessageBoxButtons.Ok,
                icon: CustomMessageBoxIcon.Warning);
        }

        protected bool IsValidPassword(string password)
        {
            // IsNullOrEmpty is checked first, so Length is never read on null.
            return !string.IsNullOrEmpty(password) &&
                   password.Length >= MinPasswordLength;
        }

        /// <summary>
        /// The caller picks which translated message explains the rejection, while the caption and
        /// icon are fixed.
        /// </summary>
        protected void ShowInvalidPasswordDialog(ProFitStringEnums.ProFitPatientBaseStringKeys passwordMessage)
        {
            SimpleCustomWpfMessageBox.Show(
                topMostDialogOwner: Dialog,
                message: PatientBaseTranslator.GetString(passwordMessage),
                caption: UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MisMsgTitleUnavailable),
                buttons: MessageBoxButtons.Ok,
                icon: CustomMessageBoxIcon.Warning);
        }

        protected bool ConfirmPasswordsMatch(string password, string confirmPassword)
        {
            // Both entries must pass the length rule and match exactly under ordinal comparison,
            // so "Secret1" against "secret1" fails. Any failure, including two identical but
            // too-short passwords, shows the mismatch box rather than the invalid-password box.
            if (IsValidPassword(password) &&
                IsValidPassword(confirmPassword) &&
                password.Equals(confirmPassword, StringComparison.Ordinal))
            {
                return true;
            }

            ShowPasswordMismatchDialog();

            return false;
        }

        protected void ShowPasswordMismatchDialog()
        {
            SimpleCustomWpfMessageBox.Show(
                topMostDialogOwner: Dialog,
                message: PatientBaseTranslator.GetString(PatientBase_UserInformationPasswordMismatchMessage),
                caption: UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MisMsgTitleUnavailable),
                buttons: MessageBoxButtons.Ok,
                icon: CustomMessageBoxIcon.Warning);
        }
    }
}
