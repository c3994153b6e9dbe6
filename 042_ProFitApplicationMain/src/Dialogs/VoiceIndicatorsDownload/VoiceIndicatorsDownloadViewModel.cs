namespace ProFit.Application.Main.Dialogs.VoiceIndicatorsDownload
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using ProFit.Application.FittingLogicCore.Managers;
    using ProFit.Application.MVC;
    using ProFit.Framework.Components;
    using ProFitStringEnums;
    using Zenrovio.Shared.Framework.MVVM;

    /// <summary>
    /// ViewModel for VoiceIndicatorsDownload wizard
    /// </summary>
    public class VoiceIndicatorsDownloadViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Occurs when [close command executed].
        /// </summary>
        public event EventHandler CloseCommandExecuted;

        /// <summary>
        /// PresentationState
        /// </summary>
        public static bool DownloadDialogPresented = false;

        /// <summary>
        /// Data context initialized by caller.
        /// </summary>
        private FittingSide _side;

        /// <summary>
        /// Localized representation of the voice language.
        /// </summary>
        private readonly string _translatedLanguage;

        /// <summary>
        /// Provides indication if update is required or indiacator download is appropirate action
        /// </summary>
        private bool _isIndicatorUpdateRequired;

        /// <summary>
        /// The force recovery write
        /// </summary>
        private bool _forceRecoveryWrite;

        /// <summary>
        /// the manager
        /// </summary>
        private readonly VoiceIndicatorsDownloadManager _manager;

        /// <summary>
        /// The is in progress
        /// </summary>
        private bool _isInProgress;

        /// <summary>
        /// Requests the confirmation.
        /// </summary>
        public bool ConfirmationRequested { get; }

        /// <summary>
        /// Gets the ok command.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VoiceIndicatorsDownloadViewModel" /> class.
        /// </summary>
        /// <param name="side">Indicator's side</param>
        /// <param name="translatedLanguage">Indicators language</param>
        /// <param name="isIndicatorUpdateRequired">hearing aid does not have indicators and will require a firmware upgrade</param>
        /// <param name="forceRecoveryWrite">if set to <c>true</c> [force recovery write].</param>
        public VoiceIndicatorsDownloadViewModel(FittingSide side, string translatedLanguage, bool isIndicatorUpdateRequired,
            bool forceRecoveryWrite = false)
        {
            // Set before anything else so other code can see a download dialog is open; it is
            // cleared only in Close, so a dialog that never closes leaves it true.
            DownloadDialogPresented = true;
            this._side = side;
            this._translatedLanguage = translatedLanguage;
            this._isIndicatorUpdateRequired = isIndicatorUpdateRequired;
            this._forceRecoveryWrite = forceRecoveryWrite;
            // Only a forced recovery write asks the clinician to confirm; every other case starts
            // at once without OK or Cancel.
            this.ConfirmationRequested = _forceRecoveryWrite;
        
            this.OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOK);
            this.CancelCommand = new DelegateCommand(ExecuteCancel, CanExecuteCancel);

            // Subscribing here means the manager holds a reference to this view model until Close
            // removes both handlers.
            this._manager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager.VoiceIndicatorsDownloadManager;
            this._manager.VoiceLanguageChangeRequested += this.OnChangeRequested;
            this._manager.DownloadComplete += this.OnDownloadComplete;

            // Without confirmation, OK is run straight from the constructor, so the dialog opens
            // already in progress and closes only when the manager raises DownloadComplete.
            if (ConfirmationRequested == false)
            {
                ExecuteOk(null);
            }
        }

        /// <summary>
        /// Called when [change requested].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="VoiceIndicatorsDownloadManager.VoiceLanguageDownloadEventArgs"/> instance containing the event data.</param>
        private void OnChangeRequested(object sender, VoiceIndicatorsDownloadManager.VoiceLanguageDownloadEventArgs e)
        {
            // A request for another side widens the target instead of replacing it, for example
            // Left plus Right gives the combined side, and the message is refreshed to show it.
            _side = _side.AddSide(e.Side);
            this.OnPropertyChanged("Message");
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in progress.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsInProgress
        {
            get
            {
                return this._isInProgress;
            }

            set
            {
                // Both commands depend on IsInProgress, so they are re-queried only when the value
                // really changes.
                if (this.SetProperty(ref this._isInProgress, value, "IsInProgress"))
                {
                    this.OkCommand.FireCanExecuteChanged();
                    this.CancelCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Executes the ok command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private async void ExecuteOk(object parameter)
        {
            // Marking progress first disables OK and Cancel before the awaited write starts, so a
            // second click cannot start a second write.
            this.IsInProgress = true;
            // Without a forced recovery write, nothing is started here; the dialog only waits for
            // the manager to report completion.
            if (_forceRecoveryWrite)
            {
                try
                {
                    await this._manager.StartRecoveryWriteOfVoiceIndicatorsToDevice(this._side);
                }
                catch (Exception)
                {
                    this.IsInProgress = false;
                }
            }
        }

        /// <summary>
        /// Determines whether this instance can execute ok.
        /// </summary>
        /// <param name="arg">The argument.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute ok; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteOK(object arg)
        {
            // OK is available only in the confirmation case and only while nothing is running.
            return this.ConfirmationRequested && !this.IsInProgress;
        }

        /// <summary>
        /// Executes the cancel command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteCancel(object parameter)
        {
            this.Close();
        }

        /// <summary>
        /// Determines whether this instance can execute cancel.
        /// </summary>
        /// <param name="arg">The argument.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute cancel; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteCancel(object arg)
        {
            // Cancel follows the same rule as OK, so a running download cannot be cancelled from
            // this dialog.
            return this.ConfirmationRequested && !this.IsInProgress;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void Close()
        {
            // deregister event handlers
            this._manager.DownloadComplete -= this.OnDownloadComplete;
            // Both handlers are removed before the close event so a late manager event cannot
            // reach a dialog that has gone.
            this._manager.VoiceLanguageChangeRequested -= this.OnChangeRequested;

            DownloadDialogPresented = false;
            this.CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get
            {
                // A device that needs a firmware update gets only that message, naming a single
                // side; any side other than Left is shown as Right.
                if (_isIndicatorUpdateRequired)
                {
                    string side = _side == FittingSide.Left ? UITranslator.GetString(ProFitStringKeys.IDS_PRO_PREFERENCES_LEFT) :
                        UITranslator.GetString(ProFitStringKeys.IDS_PRO_PREFERENCES_RIGHT);
                    return string.Format(CultureInfo.InvariantCulture,
                        UITranslator.GetString(ProFitStringKeys.IDS_PRO_INDICATORS_DOWNLOAD_UPATE_FIRMWARE_UPDATE), side);
                }
                // The confirmation sentence is added only while OK is still usable, so it
                // disappears once the write is running.
                return this.BuildIndicatorDowloadDialogMessage(this._translatedLanguage, this._side, this.ConfirmationRequested && !this.IsInProgress);
            }
        }

        /// <summary>
        /// Builds the indicator dowload dialog message.
        /// </summary>
        /// <param name="positionString">The position string.</param>
        /// <param name="side">The side.</param>
        /// <param name="requestConfirmation">if set to <c>true</c> [request confirmation].</param>
        /// <returns>String</returns>
        private string BuildIndicatorDowloadDialogMessage(string positionString, FittingSide side, bool requestConfirmation)
        {
            StringBuilder msg = new StringBuilder(
                            string.Format(
                            CultureInfo.InvariantCulture,
                            UITranslator.GetString(ProFitStringKeys.IDS_PRO_INDICATORS_DOWNLOAD_INITIAL_CONTENT),
                            positionString));

            // The general wording is replaced by the side-specific one when just one ear is
            // affected; Both keeps the general text.
            if (side != FittingSide.Binaural)
            {
                var sideString = side == FittingSide.Left ? UITranslator.GetString(ProFitStringKeys.IDS_PRO_PREFERENCES_LEFT) :
                    UITranslator.GetString(ProFitStringKeys.IDS_PRO_PREFERENCES_RIGHT);
                msg = new StringBuilder(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        UITranslator.GetString(ProFitStringKeys.IDS_PRO_INDICATORS_DOWNLOAD_INITIAL_CONTENT_SIDE_ONLY), positionString, sideString));
            }

            if (requestConfirmation)
            {
                // Two spaces separate the confirmation sentence from the text before it.
                msg.Append("  " + UITranslator.GetString(ProFitStringKeys.IDS_PRO_INDICATORS_DOWNLOAD_CONTENT_CONFIRMATION));
            }
            return msg.ToString();
        }

        /// <summary>
        /// Called when [download complete].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="LanguageDownloadCompleteEventArgs"/> instance containing the event data.</param>
        private void OnDownloadComplete(object sender, LanguageDownloadCompleteEventArgs args)
        {
            // Progress is cleared before Close so the command states are correct if anything still
            // reads them.
            this.IsInProgress = false;
            this.Close();
        }
    }
}
