/*
 * Opens a dialog for the serial number override view. Each Execute builds a fresh view model and
 * view, wires the view model's cancel event to close this dialog, and then calls ShowDialog.
 */
using ProFit.Application.GlobalViews.SerialNumberOverride;
using ProFit.Framework.Components;
using ProFit.Resources;
using ProFitStringEnums;
using System.Windows;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class OpenSerialNumberOverrideCommand : ButtonCommandBase
    {
        public OpenSerialNumberOverrideCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption
        {
            get { return $"{Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProFit_AnyChip_SerialNumbers)}..."; }
        }

        public override void Execute(object parameter)
        {
            SerialNumberOverrideViewModel serialNumberOverrideViewModel = new SerialNumberOverrideViewModel();

            // The title uses the same translated text as the caption but without the ellipsis. The
            // dialog has its own data tracking key and no system menu.
            WPFDialog serialNumberOverrideDialog = new WPFDialog
            {
                Title = Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProFit_AnyChip_SerialNumbers),
                Content = new SerialNumberOverrideView(),
                DataContext = serialNumberOverrideViewModel,
                DataTrackingKey = "SerialNumberOverride",
                ShowSystemMenu = false
            };

            // The handler is attached before ShowDialog is called, so that Cancel inside the
            // dialog closes it, and the closure captures this particular dialog instance.
            serialNumberOverrideViewModel.CancelCommandExecuted += (s, e) =>
            {
                serialNumberOverrideDialog.Close();
            };

            serialNumberOverrideDialog.ShowDialog();
        }
    }
}
