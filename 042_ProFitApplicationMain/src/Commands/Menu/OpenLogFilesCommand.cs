/*
 * Menu command that opens a modal log-files dialog. Execute builds a translated comments text and
 * passes it, with two fixed log file names and a translated component name, to a log-files view
 * model. It hosts that view model in a resizable dialog and closes the dialog when the view model
 * raises Closed.
 */
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using ProFitStringEnums;
using System;
using System.Windows;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class OpenLogFilesCommand : ButtonCommandBase
    {
        public OpenLogFilesCommand(UIActionCategory uiActionCategory) :
            base(uiActionCategory)
        { }

        public override string Caption
        {
            get
            {
                // The caption is the translated menu label with an ellipsis appended, the usual
                // sign that choosing the item opens a dialog.
                return UITranslator.GetString(ProFitStringKeys.MainWindow_LogFiles_MenuButton) + "...";
            }
        }

        /// <summary>
        /// The comments text is joined in the order first instruction, label, second instruction,
        /// third instruction, with a blank line between each part and a trailing newline.
        /// </summary>
        public override void Execute(object param)
        {
            // Build log file comments.
            string comments = UITranslator.GetString(ProFitStringKeys.UnhandledException_LogFiles_CommentsInstruction1) +
                Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.UnhandledException_LogFiles_CommentsLabel) +
                Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.UnhandledException_LogFiles_CommentsInstruction2) +
                Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringKeys.UnhandledException_LogFiles_CommentsInstruction3) +
                Environment.NewLine;

            var logFilesViewModel = new ProFitLogFilesViewModel
                                        (
                                            "ProFit.log",
                                            "ProFitLogs.z_p",
                                            UITranslator.GetString(ProFitStringKeys.UnhandledException_ComponentName),
                                            comments
                                        );

            var inspireLogFilesDialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringKeys.UnhandledException_LogFiles_WindowTitle),
                Content = new ProFitLogFilesView(),
                DataContext = logFilesViewModel,
                ResizeMode = ResizeMode.CanResize,
                ShowSystemMenu = false,
                MinHeight = 450,
                MinWidth = 600
            };

            // The handler must be attached before ShowDialog, because ShowDialog blocks until the
            // dialog closes; it lets the view model close the dialog from its own commands, since
            // the system menu is hidden.
            logFilesViewModel.Closed += (s, e) => { inspireLogFilesDialog.Close(); };
            inspireLogFilesDialog.ShowDialog();
        }
    }
}
