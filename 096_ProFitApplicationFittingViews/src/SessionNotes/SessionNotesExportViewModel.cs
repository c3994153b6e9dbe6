/*
 * Backs the session notes export controls. Each command runs the session controller's export or
 * clipboard command and then records the operation under the tracking source given at
 * construction. A clipboard copy also sets CopySessionNotesToClipboardSucceeded for one second,
 * using a dispatcher timer created on the first copy.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public class SessionNotesExportViewModel : PropertyChangedViewModel
    {
        private string _dataTrackingSource;
        private bool _copySessionNotesToClipboardSucceeded;
        private DispatcherTimer _copySucceededTimer;

        public ICommand ExportSessionNotesCommand
        {
            get
            {
                // A new wrapper is built on every get, and the tracking call is tagged "File" and
                // made after Execute returns.
                return new WrappedCommand(AppController.Instance.SessionController.ExportSessionNotesCommand, param =>
                {
                    AppController.Instance.SessionController.ExportSessionNotesCommand.Execute(param);
                    TrackData.TrackSessionNotesExportOperation(_dataTrackingSource, "File");
                });
            }
        }

        public ICommand CopySessionNotesToClipboardCommand
        {
            get
            {
                return new WrappedCommand(AppController.Instance.SessionController.CopySessionNotesToClipboardCommand, param =>
                {
                    AppController.Instance.SessionController.CopySessionNotesToClipboardCommand.Execute(param);
                    TrackData.TrackSessionNotesExportOperation(_dataTrackingSource, "Clipboard");

                    CopySessionNotesToClipboardSucceeded = true;
                    // The timer is created once, on the current dispatcher. Stopping and then
                    // starting it restarts the one-second countdown, so a second copy at 0.7 s
                    // keeps the flag true until 1.7 s.
                    _copySucceededTimer ??= new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, OnHideCopySucceeded, Dispatcher.CurrentDispatcher);
                    _copySucceededTimer?.Stop();
                    _copySucceededTimer?.Start();
                });
            }
        }

        public bool CopySessionNotesToClipboardSucceeded
        {
            get { return _copySessionNotesToClipboardSucceeded; }
            set { SetProperty(ref _copySessionNotesToClipboardSucceeded, value); }
        }

        public SessionNotesExportViewModel(string dataTrackingSource)
        {
            dataTrackingSource.ThrowIfNull();
            _dataTrackingSource = dataTrackingSource;
        }

        /// <summary>
        /// Stopping the timer makes it fire only once per copy, and clearing the flag ends the
        /// success indication.
        /// </summary>
        public void OnHideCopySucceeded(object s, EventArgs e)
        {
            _copySucceededTimer?.Stop();
            CopySessionNotesToClipboardSucceeded = false;
        }
    }
}
