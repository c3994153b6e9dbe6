/*
 * Lists the current client's fitting sessions for selection, logs each selection and lets keyboard
 * shortcuts act on the selected one. Subclasses create the three commands, and every change of
 * SelectedSession refreshes their can-execute state. UpdateSessions rebuilds the list and
 * subscribes to each item's PropertyChanged, so an item whose IsSelected becomes true becomes the
 * selected session. Uninitialize detaches those handlers and clears the list. ProcessKeystroke
 * does nothing unless a session is selected; then Alt shortcuts open a debug window or delete the
 * session after confirmation.
 */
using System.Linq;
using System.Windows.Input;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using Shared.Framework.MVVM;
using ProFit.Application.FittingViews;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.CustomMessageCore;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.MVC;
using ProFit.Framework.Configuration;

namespace ProFit.Application.GlobalViews.Toast.ViewModels
{
    /// <summary>
    /// Abstract base: the command properties have protected setters, so derived classes assign
    /// them, and the null-conditional refreshes in SelectedSession tolerate commands that are still
    /// unassigned.
    /// </summary>
    public abstract class ShowSessionsViewModel : PropertyChangedViewModel
    {
        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ShowSessionsViewModel));
        protected ShowSessionsViewModel()
        {

        }
        /// <summary>
        /// Gets the ok command.
        /// </summary>
        /// <value>The ok command.</value>
        public ICommand OkCommand { get; protected set; }

        /// <summary>
        /// Gets the view session command.
        /// </summary>
        /// <value>The view session command.</value>
        public ICommand ViewSessionCommand { get; protected set; }

        /// <summary>
        /// Gets the connect and apply command.
        /// </summary>
        /// <value>The connect and apply command.</value>
        public ICommand ConnectAndApplyCommand { get; protected set; }

        /// <summary>
        /// Gets the sessions.
        /// </summary>
        /// <value>The sessions.</value>
        public ObservableCollectionEx<FittingSessionViewModel> Sessions { get; private set; }

        /// <summary>
        /// Backing field for SelectedSession, set only through SetProperty so bindings are
        /// notified.
        /// </summary>
        private FittingSessionViewModel _selectedSession;

        /// <summary>
        /// Gets or sets the selected session.
        /// </summary>
        /// <value>The selected session.</value>
        public FittingSessionViewModel SelectedSession
        {
            get { return _selectedSession; }

            set
            {
                // Setting the same session again is a no-op, so nothing is logged and no command
                // is refreshed.
                if (_selectedSession != value)
                {
                    if (_selectedSession != null)
                    {
                        // Clearing the old item's flag raises its IsSelected change, but the item
                        // handler acts only on true, so this does not re-enter the setter.
                        _selectedSession.IsSelected = false;
                    }
                    SetProperty(ref _selectedSession, value, "SelectedSession");
                    if (_selectedSession != null)
                    {
                        // Keeps only the first character of the side name, so the log line reads,
                        // for example, "(L)" followed by the session's UTC creation time in
                        // round-trip format.
                        string side = _selectedSession.Session.Side.ToString().Substring(0, 1);
                        _log.Info("Session Selected - (" + side + ") " + _selectedSession.Session.CreateDateUtc.ToString("O"));
                    }
                    ((DelegateCommand)OkCommand)?.FireCanExecuteChanged();
                    ((DelegateCommand)ViewSessionCommand)?.FireCanExecuteChanged();
                    ((DelegateCommand)ConnectAndApplyCommand)?.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Updates the sessions.
        /// </summary>
        public void UpdateSessions()
        {
            Sessions = new ObservableCollectionEx<FittingSessionViewModel>();
            // Wraps each of the current client's sessions in a new view model.
            Sessions.AddRange(OfficeSystemRoot.Instance.CurrentClient?.FittingSessions.Select(session => new FittingSessionViewModel(session)));
            // Each wrapper reports its IsSelected changes back here, which is how a selection made
            // on an item reaches SelectedSession.
            Sessions.ForEach(a => a.PropertyChanged += FittingSessionViewModel_PropertyChanged);
            RaisePropertyChanged("Sessions");
            // The rebuilt list holds new wrappers, so any earlier selection is dropped; the setter
            // also clears the old item's IsSelected flag.
            SelectedSession = null;
            ((DelegateCommand)OkCommand).FireCanExecuteChanged();
        }
        public void Uninitialize()
        {
            // Unsubscribes before releasing the list so the item view models no longer call back
            // into this one.
            Sessions?.ForEach(a => a.PropertyChanged -= FittingSessionViewModel_PropertyChanged);
            Sessions = null;
            RaisePropertyChanged("Sessions");
        }
        private void FittingSessionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only an item becoming selected changes SelectedSession; an item being deselected
            // leaves it unchanged.
            if (e.PropertyName == "IsSelected")
            {
                FittingSessionViewModel session = sender as FittingSessionViewModel;
                if (session != null && session.IsSelected)
                {
                    SelectedSession = session;
                }
            }
        }


        /// <summary>
        /// With Alt held, WPF reports the pressed key in SystemKey rather than Key, which is why
        /// SystemKey is compared here.
        /// </summary>
        public virtual void ProcessKeystroke(System.Windows.Input.KeyEventArgs e)
        {
            if (SelectedSession == null) return;

            if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                // Alt+F10 opens the debug window only when the ShowTechnicalToolbox setting is
                // true.
                if (e.SystemKey == Key.F10 && AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox") == true)
                {
                    new FittingSessionDebugWindow(SelectedSession).Show();
                }
                else if (e.SystemKey == Key.Delete && !AppController.Instance.IsInFittingSession)
                {
                    // Alt+Delete is ignored during an active fitting session; answering No to the
                    // confirmation leaves the session untouched.
                    if (CustomMessageBoxResult.No ==
                        SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.CmbMsg_ConfirmDeletingSelectedSession),
                            UITranslator.GetString(ProFitStringKeys.Common_ModalWindowTitle),
                            MessageBoxButtons.YesNo,
                            CustomMessageBoxIcon.Question))
                        return;

                    // Deletes the stored session first, then removes its wrapper from the list,
                    // then clears the selection so the commands re-evaluate.
                    SelectedSession.Session.Delete();
                    Sessions.Remove(SelectedSession);
                    SelectedSession = null;
                }
            }
        }
    }
}
