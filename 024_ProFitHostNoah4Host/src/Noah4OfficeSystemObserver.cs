/*
 * Implements the Noah 4 observer callbacks, which the office-system layer uses to reach the
 * application's WPF UI. Most methods send their work to the bootstrapper's primary interop
 * dispatcher with a synchronous Invoke, so the caller blocks until the UI thread finishes. When no
 * primary dispatcher exists yet, they run the same work directly on the calling thread. The class
 * also caches the host executable path, runs the standalone audiogram editor as a modal dialog,
 * and drives session exit through the application controller's exit context.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.AudiogramEditor;
using ProFit.Application.Main;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.Main.Managers;
using ProFit.Application.Main.Menu;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.Host.Common;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Noah4;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using ProFit.OfficeSystem.Interface;
using ProFit.Application.Main.Cloud;

namespace ProFit.Host.Noah4Host
{
    public class Noah4OfficeSystemObserver : INoah4Observer
    {
        private string _executablePath;

        private readonly IOfficeSystemDialogService _dialogService;
        #region "Properties"

        /// <summary>
        /// Looked up again on every access and null until the bootstrapper has a primary
        /// dispatcher. Some methods read it once into a local, while others read it on each use.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get
            {
                ProFitBootstrapper bootstrapper = ProFitBootstrapper.Instance;

                if (bootstrapper.HasPrimaryDispatcher)
                    return bootstrapper.PrimaryInteropDispatcher;
                return null;
            }                    
        }
        #endregion
        #region "Constructors"

        public Noah4OfficeSystemObserver(IOfficeSystemDialogService dialogService)
        {
            _dialogService = dialogService;
        }
        #endregion
        #region "Methods"

        /// <summary>
        /// Resolved once and cached. If the entry assembly is a .dll, the sibling .exe with the
        /// same base name is returned; for example, C:\App\ProFit.Host.dll gives
        /// C:\App\ProFit.Host.exe. Otherwise the entry assembly path is returned as is.
        /// </summary>
        public string ExecutablePath()
        {
            if (_executablePath == null)
            {
                string entryAssemblyLocation = Assembly.GetEntryAssembly().Location;
                // Path.GetExtension includes the dot, so a match here means the extension text
                // contains "dll" in any case.
                if (Path.GetExtension(entryAssemblyLocation).Contains("dll", StringComparison.InvariantCultureIgnoreCase))
                {
                    _executablePath = Path.Combine(Path.GetDirectoryName(entryAssemblyLocation), Path.GetFileNameWithoutExtension(entryAssemblyLocation) + ".exe");
                }
                else
                {
                    _executablePath = entryAssemblyLocation;
                }
            }
            return _executablePath;
        }

        public void ExecuteOnUIThread(Delegate method, params object[] args)
        {
            var dispatcher = Dispatcher;

            // Unlike the other methods, there is no direct-call fallback: with no dispatcher, the
            // delegate is not run at all.
            dispatcher?.Invoke(method, args);
        }

        public void InvokeShutdown()
        {
            if (Dispatcher != null)
            {
                // The controller is disposed synchronously on the UI thread before shutdown is
                // requested, while the dispatcher still processes work.
                Dispatcher.Invoke(new Action(() => ProFitController.Instance.Dispose()));
                Dispatcher.InvokeShutdown();
            }
        }

        public void NavigateToWelcome()
        {
            var dispatcher = Dispatcher;

            if (dispatcher != null)
            {
                // A CancelException is swallowed only on this dispatcher path. The direct call
                // below lets it propagate to the caller.
                dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try
                    {
                        AppController.Instance.NavigateToWelcome();
                    }
                    catch (CancelException)
                    {
                    }
                }));
            }
            else
                AppController.Instance.NavigateToWelcome();
        }

        public bool IsFittingSessionActive()
        {
            return AppController.Instance.IsInFittingSession;
        }

        public void RestoreCursor(CursorType cursorType)
        {
            if (Dispatcher != null)
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => ProFitController.Instance.View.RestoreCursor(cursorType)));
            else
                ProFitController.Instance.View.RestoreCursor(cursorType);
        }

        public void SetCursor(CursorType cursorType)
        {
            if (Dispatcher != null)
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => ProFitController.Instance.View.SetCursor(cursorType)));
            else
                ProFitController.Instance.View.SetCursor(cursorType);
        }

        public bool AttemptExitSession(bool isShuttingDown = false, string savePromptMessage = null, string exitPromptMessage = null, string exitPromptCaption = null, CustomMessageBoxIcon? exitPromptIcon = null)
        {
            Func<bool> exitFunction = () =>
            {
                // With no exit message there is no prompt at all; caption and icon are ignored. A
                // missing icon becomes None.
                SessionExitPrompt exitPrompt = exitPromptMessage == null ? null
                    : new SessionExitPrompt(exitPromptMessage, exitPromptCaption, exitPromptIcon == null ? CustomMessageBoxIcon.None : exitPromptIcon.Value);

                // The exit context lives only for the one AttemptExitSession call and is disposed
                // as soon as that call returns, even if it throws.
                using (AppController.Instance.InitializeSessionExitContext(isShuttingDown, true, true, exitPrompt, savePromptMessage, false))
                {
                    return AppController.Instance.AttemptExitSession();
                }
            };
            var dispatcher = Dispatcher;

            if (dispatcher != null)
            {
                // This Invoke overload returns the function's bool, so the caller gets the exit
                // outcome from the UI thread.
                return dispatcher.Invoke(exitFunction, DispatcherPriority.Normal);
            }
            else
            {
                return exitFunction.Invoke();
            }

        }

        public bool ShowUIMessageBox(string message, string caption, MessageBoxButtons buttons, CustomMessageBoxIcon icon)
        {
            // The splash screen is closed before any box is shown, on whichever thread calls this
            // method.
            Win32.CloseSplashScreen();

            string result = string.Empty;

            var dispatcher = Dispatcher;

            if (dispatcher != null)
            {
                dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => result = DisplayMessageBox(message, caption, buttons, icon)));
            }
            else
            {
                result = DisplayMessageBox(message, caption, buttons, icon);
            }

            // Only an OK or Yes result gives true. An empty result from a failed display, a null
            // result or any other button gives false.
            if (result != null)
            {
                if (result.Equals(CustomMessageBoxResult.OK) || result.Equals(CustomMessageBoxResult.Yes))
                {
                    return true;
                }
            }

            return false;
        }

        public OfficeSystem.OfficeSystem.OfflinePatient PromptForOfflinePatient(ProFit.Framework.Components.IReadOnlyPair<OfficeSystem.OfficeSystem.OfflinePatient> potentialOfflinePatients)
        {
            var dispatcher = Dispatcher;
            if (dispatcher != null)
            {
                // The chosen patient is passed back through the Invoke return value.
                return dispatcher.Invoke(() =>
                {
                    return _dialogService.PromptForOfflinePatient(potentialOfflinePatients);
                }, DispatcherPriority.Normal);
            }
            else
            {
                return _dialogService.PromptForOfflinePatient(potentialOfflinePatients);
            }
        }

        public void ShowRemoteProgrammingInitiationPatientSelectionError(ProFit.OfficeSystem.Interfaces.SelectPatientResult autoSelectResult)
        {
            var dispatcher = Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(() =>
                  {
                      CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationPatientSelectionError(autoSelectResult);
                  }, DispatcherPriority.Normal);
            }
            else
            {
                CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationPatientSelectionError(autoSelectResult);
            }
        }

        private string DisplayMessageBox(string message, string caption, MessageBoxButtons buttons, CustomMessageBoxIcon icon)
        {
            string result = string.Empty;
            try
            {
                // Any exception from the message box is swallowed, leaving the empty string, which
                // ShowUIMessageBox turns into false.
                result = SimpleCustomWpfMessageBox.Show(message, caption, buttons, icon, "", (ITopMostDialogOwner)null);                
            }
            catch { }

            return result;
        }

        public void CloseSplashScreen()
        {
            Win32.CloseSplashScreen();
        }

        /// <summary>
        /// Runs on the calling thread without the dispatcher and returns true in every case. The
        /// real outcome is reported through the out parameters.
        /// </summary>
        public bool LaunchStandaloneAudiogramModule(byte[] audiogramData, out byte[] updatedAudiogramData, out bool didUpdateAudiogramData, out OfficeSystemAudiogramFormat audiogramFormat, out bool printAudiogram)
        {
            // The data handed in is what this editor wrote before (GetAudiogramData writes format
            // 200, or null at first), and the edited data is reported in that format.
            audiogramFormat = OfficeSystemAudiogramFormat.Format200;
            var viewModel = new AudiogramEditorViewModel();
            viewModel.SetAudiogramData(audiogramData, audiogramFormat);

            var editor = new AudiogramEditor() { DataContext = viewModel };

            // The editor is owned by the top-level window so that ShowDialog is modal to it.
            ProFitBootstrapper.Instance.SetTopLevelWindowAsOwner(editor);
            var dialog = editor.ShowDialog();
            // Only an explicit true from ShowDialog counts as accepted. With false or null, the
            // input bytes are handed back unchanged and didUpdateAudiogramData is false.
            if (dialog.HasValue && dialog.Value)
            {
                updatedAudiogramData = viewModel.GetAudiogramData();
                didUpdateAudiogramData = true;
            }
            else
            {
                updatedAudiogramData = audiogramData;
                didUpdateAudiogramData = false;
            }
            // The print request is read whether or not the edit was accepted.
            printAudiogram = viewModel.ShouldPrintAfterClose;

            return true;
        }

        public void ShowThirdPartyWindowBegin()
        {
            CustomWindowModalStateManager.Instance.ShowThirdPartyWindowBegin();
        }

        public void ShowThirdPartyWindowEnd()
        {            
            CustomWindowModalStateManager.Instance.ShowThirdPartyWindowEnd();
        }

        public void PrintAudiogram()
        {
            // Reuses the Tools_PrintReport menu command with Report.Audiogram as its parameter, so
            // printing goes through the same path as the menu.
            MenuManager.Instance.GetCommand(MenuItemId.Tools_PrintReport).Execute(Report.Audiogram);
        }

        public byte[] SerializeFittingReport(bool autoIncludeSessionNotes)
        {
            using (var memoryStream = new PrintManager().PrintFittingReportToMemoryStream(autoIncludeSessionNotes))
            {
                // ToArray copies the stream's whole contents, whatever its current position. The
                // stream is disposed once the copy is made.
                return memoryStream.ToArray();
            }
        }

        #endregion
    }
}
