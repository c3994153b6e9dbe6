/*
 * Menu command that opens the user preferences dialog for a tab chosen at construction. That tab
 * drives the caption through a switch over nine tab values and is passed to the view model.
 * Execute keeps the UI-blocking cursor set while the modal dialog is built and while it is open.
 */
using System;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using Zenrovio.Shared.Controls.WPF;
    using Resources.GlobalResources;
    using Framework.Preferences.UserPreferencesLogicCore;
    using Dialogs.UserPreferences.Wpf;

    internal class OpenPreferencesCommand : ButtonCommandBase
    {
        public OpenPreferencesCommand(UIActionCategory uiActionCategory, UserPreferenceTab tab) : base(uiActionCategory)
        {
            PreferenceTab = tab;
        }

        /// <summary>
        /// Read-only after construction, so every caption and dialog this instance produces uses
        /// the same tab.
        /// </summary>
        public UserPreferenceTab PreferenceTab { get; }

        public override string Caption
        {
            get
            {
                switch (PreferenceTab)
                {
                    case UserPreferenceTab.AudioFileManagement:
                        return UITranslator.GetString(ProFitStringKeys.AudioFileManagement) + "...";
                    case UserPreferenceTab.AutoRealEar:
                        return UITranslator.GetString(ProFitStringKeys.AutoRealear) + "...";
                    case UserPreferenceTab.Configuration:
                        return UITranslator.GetString(ProFitStringKeys.Configuration) + "...";
                    case UserPreferenceTab.Connect:
                        return UITranslator.GetString(ProFitStringKeys.Connect) + "...";
                    case UserPreferenceTab.DeviceGuideTips:
                        return UITranslator.GetString(ProFitStringKeys.DeviceGuideTips) + "...";
                    case UserPreferenceTab.General:
                        return UITranslator.GetString(ProFitStringKeys.General) + "...";
                    case UserPreferenceTab.Reports:
                        return UITranslator.GetString(ProFitStringKeys.Reports) + "...";
                    case UserPreferenceTab.Shipping:
                        return UITranslator.GetString(ProFitStringKeys.Shipping) + "...";
                    case UserPreferenceTab.Target:
                        return UITranslator.GetString(ProFitStringKeys.TargetPrescriptions) + "...";
                    // Any tab value outside the nine cases makes reading Caption throw
                    // NotImplementedException. A new tab therefore needs its own case here before
                    // the command is created with it.
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        
        public override void Execute(object param)
        {
            // The cursor scope ends only when the using block exits, which is after ShowDialog
            // returns. It therefore covers the time the dialog is open as well as its
            // construction.
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.UiBlocking))
            {
                WPFDialog dialog = new WPFDialog();
                UserPreferencesView view = new UserPreferencesView();
                UserPreferencesViewModel viewModel = new UserPreferencesViewModel(dialog, PreferenceTab);

                view.DataContext = viewModel;
                dialog.Title = UITranslator.GetString(ProFitStringKeys.UserPreferences);
                // The dialog gets a fixed identifier string that does not depend on the chosen
                // tab.
                dialog.Uid = "UserPreferencesDialog";
                dialog.ShowSystemMenu = false;

                dialog.Content = view;
                dialog.ShowDialog();
            }
        }
    }
}
