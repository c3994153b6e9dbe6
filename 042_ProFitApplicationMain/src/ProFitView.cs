/*
 * Connects the application's top-level WPF window and view to the rest of the program. CreateUI
 * stores both objects, and InitializeUI installs this class's dialog functions into static hooks,
 * builds the caption menu and creates the navigation view model. Dialogs created here start with
 * manual placement and are centred on the top-level view once their source initializes. Callers
 * can restrict the UI by acquiring disposable blocking contexts. The class keeps the union of
 * their blocked-action flags under a lock, and each acquire or release recomputes it, updates
 * navigation and main-content enablement, and raises UIBlockingContextChanged. Members that use
 * the view or NavViewModel without a null check need CreateUI to have run first.
 */
namespace ProFit.Application.Main
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.FittingFormula;
    using ProFit.Application.GlobalViews.Navigation;
    using ProFit.Application.GlobalViews.TopLevelView;
    using ProFit.Application.Main.Commands;
    using ProFit.Application.Main.Commands.Navigation;
    using ProFit.Application.Main.Menu;
    using ProFit.Application.Main.Toolbars;
    using ProFit.Application.MVC;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.Controls.General.WPF.BinauralConfirmationDialog;
    using ProFit.Framework.Components;
    using ProFit.Framework.UnhandledExceptions;
    using Shared.Framework.Components;
    using Zenrovio.Shared.Controls.WPF;
    using Zenrovio.Shared.Framework.MVVM;
    using CursorType = Zenrovio.Shared.Controls.WPF.CursorType;

    public class ProFitView : IDialogOwner, System.Windows.Forms.IWin32Window, ITopMostDialogOwner
    {
        #region Member Variables and Constants

        public const int HorizontalStatusPadding = 17;       // Horizontal padding between status indicator elements.
        public const int VerticalStatusPadding = 5;       // Vertical padding between status indicator elements.
        public const int IconSize = 26;       // Default size of all icons.
        public const int BottomButtonsMiddle = 18;       // Padding from bottom left and right buttons.
        public const int BetweenStatusWidth = 26;       // Padding between serial number indicator elements.

        private ITopLevelWindow _TopLevelWindow;
        private ProFit.Application.GlobalViews.TopLevelView.TopLevelView _TopLevelView;
        /// <summary>
        /// Exposed as the live list through OpenWindows, and closed in bulk by
        /// DeactivateCompletely.
        /// </summary>
        private readonly List<IWindowOperations> _openWindows = new List<IWindowOperations>();

        /// <summary>
        /// Bitwise union of BlockedActions over every context in _activeBlockingContexts. It is
        /// read and written only while _lockBlockingContexts is held.
        /// </summary>
        private UIActionCategory _blockedActions;
        /// <summary>
        /// Backing store for UIBlockingContextChanged. It stays null until the first handler is
        /// added, so raising the event is skipped until then.
        /// </summary>
        private WeakMulticastDelegate<EventHandler> _uiBlockingContextChangedEvent;
        /// <summary>
        /// Guards both _activeBlockingContexts and _blockedActions, so the flag union never
        /// disagrees with the list it was built from.
        /// </summary>
        private object _lockBlockingContexts = new object();
        private List<UIBlockingContext> _activeBlockingContexts = new List<UIBlockingContext>();

        #endregion


        /// <summary>
        /// Nothing is prepared here. CreateUI supplies the window and view, and members such as
        /// AddContent, SetWindowSize or PerformLongTermOperationAsync use them without a null
        /// check.
        /// </summary>
        public ProFitView()
        {
        }

        #region Dialog Handling functions

        internal void CloseParentWindow()
        {
            // Does nothing if CreateUI has not supplied a window yet.
            _TopLevelWindow?.ShutDown();
        }


        /// <summary>
        /// Determines if the form is disposing.
        /// </summary>
        internal bool IsDisposing
        {
            // Becomes true as soon as the window's dispatcher starts shutting down. It is false
            // when there is no window.
            get { return _TopLevelWindow?.Dispatcher.HasShutdownStarted ?? false; }
        }

        internal bool? ShowFormAsModal(WPFDialog window)
        {
            // Wraps the WPF dialog in WpfNativeWindow so it can go through the generic modal path,
            // then casts the boxed result back to bool?.
            return(bool?)ShowForm(new WpfNativeWindow(window));
        }

        private object ShowForm(INativeWindow window)
        {
            // ModalWrapper runs the modal display. DialogResult is read only after ShowFormAsModal
            // returns, so it reflects how the dialog was closed.
            var blah = new ModalWrapper(window);
            blah.ShowFormAsModal();
            return blah.DialogResult;
        }

        /// <summary>
        /// Gets the list of open dialogs.
        /// </summary>
        public List<IWindowOperations> OpenWindows
        {
            // Returns the same list instance, not a copy, so changes made by callers also change
            // what DeactivateCompletely closes.
            get { return _openWindows; }
        }

        /// <summary>
        /// Call this method to allow Windows messages to process.
        /// This is to be used where you may need to prevent the UI 
        /// from hanging. 
        /// </summary>
        public void PumpMessages()
        {
            // Runs the Windows Forms message loop once over pending messages.
            // PerformLongTermOperationAsync calls it after restoring the cursor.
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Gets the window handle of the Hi2 application.
        /// Windows forms does not have direct access to this
        /// property .. so we are providing this facility.
        /// </summary>
        public IntPtr Handle => _TopLevelWindow?.Handle ?? IntPtr.Zero;


        /// <summary>
        /// Places the dialog in the modal, top-most window above all other windows in this process space.
        /// </summary>
        /// <param name="dialog"></param>
        public bool SetAsOwner(TopMostDialog dialog)
        {
            if (_TopLevelWindow != null)
            {
                // The window must also implement ITopMostDialogOwner, because the explicit cast
                // would throw otherwise. The ?. only covers a null result of the cast.
                return ((ITopMostDialogOwner)_TopLevelWindow)?.SetAsOwner(dialog) ?? false;
            }

            // Too early, or in a unit test
            return false;
        }

        /// <summary>
        /// Forces the main window to focus on the top-most open dialog.
        /// </summary>
        internal void FocusOnTopMostWindow()
        {
            _TopLevelWindow?.FocusOnTopMostWindow();
        }

        /// <summary>
        /// Forces the main window to focus on the top-most open dialog.
        /// </summary>
        internal void ActivateTopWindow()
        {
            _TopLevelWindow?.ActivateTopWindow();
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Gets the Navigation view model.
        /// </summary>
        internal NavViewModel NavViewModel { get; private set; }

        /// <summary>
        /// Gets the top level window operations.
        /// </summary>
        public ITopLevelWindow TopLevelWindow => _TopLevelWindow;

        /// <summary>
        /// Gets the top level view.
        /// </summary>
        public TopLevelView TopLevelView => _TopLevelView;
        
        /// <summary>
        /// Gets the command that is invoked when the user begins to change the patient.
        /// </summary>
        public IButtonCommand OpenChangePatientCommand { get; set; }

        #endregion

        /// <summary>
        /// Creates the user interface.
        /// </summary>
        internal void CreateUI(TopLevelView topLevelView, ITopLevelWindow topLevelWindow)
        {
            // Both references are checked and stored before InitializeUI runs, since it relies on
            // them throughout.
            _TopLevelWindow = topLevelWindow.ThrowIfNull(nameof(topLevelWindow));
            _TopLevelView = topLevelView.ThrowIfNull(nameof(topLevelView));

            InitializeUI();
        }

        public void SetWindowSize(TopMostDialog dialog, double ratio, int minWidth)
        {
            // The larger of the view size times ratio and minWidth becomes the cap, with minWidth
            // serving as the floor for height too. For example, on a 1200x800 view with ratio 0.5
            // and minWidth 500, MaxWidth becomes 600 and MaxHeight becomes 500.
            dialog.MaxWidth = Math.Max(_TopLevelView.ActualWidth * ratio, minWidth);
            dialog.MaxHeight = Math.Max(_TopLevelView.ActualHeight * ratio, minWidth);
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Installed by InitializeUI as the display function for message boxes and binaural
        /// confirmations, so those dialogs are centred on the main view. It returns the boxed
        /// ShowDialog result.
        /// </summary>
        private object ShowSimpleCustomWpfDialog(string title, object content)
        {
            var dialog = new WPFDialog
            {
                Title = title,
                ShowSystemMenu = false,
                Content = content,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent)
            };
            // Manual startup location plus this handler means placement is done by centring on
            // _TopLevelView, not by WPF.
            dialog.SourceInitialized += Dialog_SourceInitialized;
            dialog.Uid = $"MsgDialog_{title}";
            // Content that can close itself is given the dialog's PerformClose, so a button inside
            // the content can end the modal display.
            if (content is ICloseableDialog closeableDialog)
            {
                closeableDialog.PerformClose = dialog.PerformClose;
            }

            return dialog.ShowDialog();
        }

        /// <summary>
        /// Shows the exception popup in a loop. The first pass is collapsed, and each pass flips
        /// the expanded state. If the view asks to toggle, it is shown again in the other state:
        /// collapsed, then expanded, then collapsed, until a pass closes without
        /// ToggleExpansionAndRedisplay set. The view model is reused across passes.
        /// </summary>
        private void ShowWpfExceptionDialog(Exception e)
        {
            var viewModel = new ProFitExceptionViewModel(e, MenuManager.Instance.GetCommand(MenuItemId.Help_ReportAProblem));
            bool redisplay = true;
            bool expanded = false;

            while (redisplay)
            {
                var view = DoExceptionPopup(viewModel, expanded);
                expanded = !expanded;
                redisplay = view.ToggleExpansionAndRedisplay;
            }
        }

        private Framework.UnhandledExceptions.ProFitExceptionView DoExceptionPopup(ProFitExceptionViewModel viewModel, bool expanded)
        {
            // A new view is built on every pass and carries the current expanded state.
            var view = new Framework.UnhandledExceptions.ProFitExceptionView{ DataContext = viewModel, IsViewExpanded = expanded };
#pragma warning disable CA1303 // Do not pass literals as localized parameters
            var dlg = new WPFDialog
            {
                MinWidth = 520,
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UnhandledException_Title),
                Content = view,
                WindowStartupLocation = WindowStartupLocation.Manual,
                ShowErrorIcon = true
            };
#pragma warning restore CA1303 // Do not pass literals as localized parameters
            dlg.SourceInitialized += Dialog_SourceInitialized;
            // Only the expanded form gets the system menu and resizing. The collapsed form stays
            // fixed-size.
            dlg.ShowSystemMenu = expanded;
            dlg.ResizeMode = expanded ? ResizeMode.CanResize : ResizeMode.NoResize;
            dlg.Uid = "UnexpectedInspireErrorDialog";

            // Both the view and the view model can close the hosting dialog.
            view.PerformClose += (() => dlg.PerformClose());
            viewModel.PerformClose += (() => dlg.PerformClose());

            if (expanded)
            {
                // The expanded form is also shown in the taskbar and opens at a fixed 1000x800
                // instead of sizing to its content.
                dlg.ShowInTaskbar = true;
                dlg.SizeToContent = SizeToContent.Manual;
                dlg.Width = 1000;
                dlg.Height = 800;
                dlg.MinHeight = 800;      // up the minimum height enough to accomodate the text box and the buttons at the bottom; this should prevent the window from getting TOO small
            }

            dlg.ShowDialog();
            // The view is returned so the caller can read ToggleExpansionAndRedisplay after the
            // dialog has closed.
            return view;
        }

        private void Dialog_SourceInitialized(object sender, EventArgs e)
        {
            // Occasionally on launch the top level window fails to render and has an Actual Width of 0, causing an error.
            try
            {
                if (sender is WPFDialog dialog)
                {
                    // Only WPFDialog senders are centred, and they are centred relative to the
                    // main view, not the screen.
                    WPFUtilities.CenterWindowOnElement(dialog, _TopLevelView);
                }
            }
            catch (Exception)
            {
                // If we can't center the window, doesn't matter, we shouldn't interupt the process flow of what should be happening.
            }
        }

        /// <summary>
        /// Initializes the user interface.
        /// </summary>
        private void InitializeUI()
        {
            var log = BasicLogManager.GetLogger(this.GetType());

            // NaN means Auto in WPF, so the view stretches to its parent instead of keeping a
            // fixed size.
            _TopLevelView.Width = double.NaN;
            _TopLevelView.Height = double.NaN;

            // These static hooks route dialogs from shared components and unhandled exceptions
            // through this instance, which gives them the same centring and styling.
            SimpleCustomWpfMessageBox.ShowWpfDialogFunction = ShowSimpleCustomWpfDialog;
            WPFMessageBoxView.ShowWpfDialogFunction = ShowSimpleCustomWpfDialog;
            BinauralConfirmationView.ShowWpfDialogInInspire = ShowSimpleCustomWpfDialog;
            UnhandledExceptionManager.ShowWpfExceptionDialog = ShowWpfExceptionDialog;

            // The cast requires the communications controller's current view to be a
            // CommunicationsView, otherwise it throws here.
            var communicationsView = (CommunicationsView)AppController.Instance.CommunicationsController.CurrentView;
            if (AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingSupported == true)
            {
                // The property is read and discarded. The read is the only effect wanted here, and
                // only when cloud remote programming is supported.
                _ = AppController.Instance.CloudServiceManager.UrlService;
            }

            // The view is parented to the window before the menus and navigation model are
            // attached to it.
            _TopLevelWindow.SetAsParentOfVisual(_TopLevelView);

            // The audiometer manager gets delegates instead of the view itself. Its handlers go on
            // PreviewKeyDown, the tunnelling event, so they see keys before child controls do.
            InSituAudiometerManager.SubscribeToKeyDownEvent = SubscribeToKeyDownEvent;
            InSituAudiometerManager.UnsubscribeFromKeyDownEvent = UnsubscribeFromKeyDownEvent;

            log.Info("Creating Menus", null);
            MenuManager.Instance.InitializeTopLevelMenu(_TopLevelWindow.Window.CaptionMenu);
            _TopLevelWindow.Window.CaptionMenuMargin = new Thickness(-8, -3, 0, -4);
            _TopLevelWindow.Window.TitleRegionWidth = new GridLength(100);
            log.Info("Done Creating Menus", null);

            // Runs before NavViewModel is built, which receives this view model and its
            // LaunchUpdateFirmwareCommand as arguments.
            communicationsView.CommunicationsViewModel.InitializeCommands(
                new LaunchNormalFittingCommand(),
                new LaunchSessionConnectCommand(),
                new LaunchUpdateFirmwareCommand(),
                new LaunchUpdateTierCommand());

            log.Info("Creating Nav View Model", null);
            NavViewModel = new NavViewModel(
                communicationsView.CommunicationsViewModel,
                new FittingFormulaToolbarViewModel(),
                new NavigateToConnectCommand(),
                new NavigateToRetrieveSessionCommand(),
                new NavigateToProductSimulatorCommand(),
                new NavigateToHearingLossSimulatorCommand(),
                new NavigateToLatestNewsCommand(),
                new NavigateToResourcesCommand(),
                new NavigateToOrderProductsCommand(),
                new NavigateToServiceRequestCommand(),
                new NavigateToTeleHearPortalCommand(),
                new List<IFittingViewNavigationButtonCommand>
            {
                new NavigateToQuickFitCommand(),
                new NavigateToFineTuningCommand(),
                new NavigateToAutoFitCommand(),
                new NavigateToFeedbackCancellerCommand(),
                new NavigateToUserControlsAssignUserControlsCommand(),
                new NavigateToCrosCommand(),
                new NavigateToExperienceManagerCommand(),
                new NavigateToMemoriesCommand(),
                new NavigateToIndicatorsCommand(),
                new NavigateToSoundManagerCommand(),
                new NavigateToDataLogCommand(),
                new NavigateToAudioStreamingCommand(),
                new NavigateToAccessoriesCommand(),
                new NavigateToFrequencyLoweringCommand(),
                new NavigateToTinnitusCommand(),
                new NavigateToSpeechMappingCommand(),
                new NavigateToSelfCheckCommand(),
                new NavigateToHearingAidTestCommand(),
                new NavigateToAudiometerCommand(),
                new NavigateToVerifyComfortCommand(),
                new NavigateToTeleHearCommand(),
                new NavigateToTroubleShootingCommand(),
                new NavigateToFittingSummaryCommand(),
                new NavigateToSessionNotesCommand()
            },
                new NavigateToUserControlsPowerOnDelayCommand(),
                new EditSimulationCommand(),
                new OpenApplySettingsCommand(),
                new OpenAudiogramCommand(),
                MenuManager.Instance.GetCommand(MenuItemId.File_Open),
                MenuManager.Instance.GetCommand(MenuItemId.Edit_Undo),
                MenuManager.Instance.GetCommand(MenuItemId.Tools_ScifMode),
                MenuManager.Instance.GetCommand(MenuItemId.Help_AudiologyOnDemand),
                MenuManager.Instance.GetCommand(MenuItemId.Help_ReportAProblem),
                MenuManager.Instance.GetCommand(MenuItemId.Tools_DeviceAccessSettings),
                communicationsView.CommunicationsViewModel.LaunchUpdateFirmwareCommand
            );

            OpenChangePatientCommand = new OpenChangePatientCommand();
            // Once this is set, ApplyUIBlocking can push navigation and fitting-formula flags.
            // Before that point its null check skips them.
            _TopLevelView.NavViewModel = NavViewModel;
            log.Info("Done Creating Nav View Model", null);
        }

        private void SubscribeToKeyDownEvent(KeyEventHandler handler)
        {
            // Handlers attach to the tunnelling PreviewKeyDown of the top-level view, so they
            // receive key presses anywhere inside it.
            _TopLevelView.PreviewKeyDown += handler;
        }

        private void UnsubscribeFromKeyDownEvent(KeyEventHandler handler)
        {
            _TopLevelView.PreviewKeyDown -= handler;
        }

        #region IDialogOwner Members

        /// <summary>
        /// Determines if this is the top level window.
        /// </summary>
        public bool IsTopLevelWindow => _TopLevelWindow?.IsTopLevelWindow ?? false;
        
        public void DeactivateCompletely()
        {
            // Iterates a copy, so windows that remove themselves from _openWindows while closing
            // cannot disturb the enumeration.
            _openWindows.ToList().ForEach(w => w.PerformClose());
        }

        public bool IsModalDialogOpen { get; set; }

        #endregion

        public void DoDisplayHelp()
        {
            // Passes this instance as the owner of the help display.
            ProFitHelp.DisplayHelp(this, HelpAccessMethod.TopLevelMenu);
        }

        public void AddMenuItem(System.Windows.Controls.MenuItem menuItem)
        {
            _TopLevelWindow?.Window.CaptionMenu.Items.Add(menuItem);
        }

        public void SetCursor(CursorType cursor, bool preventNesting)
        {
            // Thin pass-through to the shared cursor manager. A cursor set here is undone with
            // RestoreCursor, named by the same cursor type.
            ApplicationCursorManager.SetCursor(cursor, preventNesting);
        }

        public void SetCursor(CursorType cursor)
        {
            ApplicationCursorManager.SetCursor(cursor);
        }

        public void RestoreCursor(CursorType restoreFrom)
        {
            ApplicationCursorManager.RestoreFromCursor(restoreFrom);
        }

        public async System.Threading.Tasks.Task PerformLongTermOperationAsync(Func<System.Threading.Tasks.Task> toDo)
        {
            // The dispatcher and active window are captured before the await, because the
            // continuation after ConfigureAwait(false) may run on a thread-pool thread.
            var d = TopLevelWindow.Dispatcher;
            var w = TopLevelWindow.ActiveWindow;

            d.Invoke(() =>
            {
                ApplicationCursorManager.SetCursor(CursorType.Busy);
                w?.UpdateUserInputState(true);
            }, DispatcherPriority.Background);

            try
            {
                await toDo().ConfigureAwait(false);
            }
            finally
            {
                // Undoes the first Invoke in reverse order: input first, then the busy cursor is
                // restored, then pending messages are pumped so the UI repaints.
                d.Invoke(() =>
                {
                    w?.UpdateUserInputState(false);
                    ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
                    PumpMessages();
                }, DispatcherPriority.Background);
            }
        }

        public void AddContent(FrameworkElement content)
        {
            // Auto-sizes the content so it fills the main content area.
            content.Width = double.NaN;
            content.Height = double.NaN;
            _TopLevelView.AddMainContent(content);
        }

        public void RemoveContent(FrameworkElement content)
        {
            _TopLevelView.RemoveMainContent(content);
        }

        internal void UpdateWithViewTransition(IView oldView, IView newView)
        {
            // Only acts when the new view belongs to a fitting controller. If the new view is not
            // an IFittingView, the mediators receive null.
            if (newView.GetController() is ProFitFittingController controller)
            {
                // Both refreshes run inside one binaural event transaction, which is disposed only
                // after both have finished.
                using (controller.Model.FittingDataManager.CreateBinauralEventTransaction())
                {
                    controller.RealTimePresentationMediator.RefreshPresentationRules(newView as IFittingView);
                    controller.GraphDisplayModeMediator.RefreshGraphDisplayMode(newView as IFittingView);
                }
            }
        }

        #region Behavior Regulation With a Blocking Context

        /// <summary>
        /// Event is raised whenever a UI blocking context is acquired or released.
        /// </summary>
        [WeakEvent(nameof(_uiBlockingContextChangedEvent))]
        public event EventHandler UIBlockingContextChanged
        {
            // Add and Remove take the field by reference so they can create or replace the
            // WeakMulticastDelegate instance.
            add => WeakMulticastDelegate<EventHandler>.Add(ref _uiBlockingContextChangedEvent, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _uiBlockingContextChangedEvent, value);
        }

        /// <summary>
        /// Adds the setting to prevent or enable the user interface.
        /// </summary>
        public IDisposable AcquireUIBlockingContext(UIActionCategory blockedActions, bool disableMainContentArea = false, bool showBlockedCursor = false, IButtonViewModel releaseButtonViewModel = null)
        {
            // Disposing the returned context releases it through ReleaseUIBlockingContext. While a
            // release button is passed, NavViewModel must already exist, which requires CreateUI
            // to have run.
            try
            {
                lock (_lockBlockingContexts)
                {
                    if (releaseButtonViewModel != null)
                    {
                        // At most one active context may carry a release button. The check runs
                        // before the context is built, so a rejected request never sets the busy
                        // cursor.
                        if (_activeBlockingContexts.Any(context => context.ReleaseButtonViewModel != null))
                        {
                            throw new InvalidOperationException("A UIBlockingContext defining a ReleaseButtonViewModel is already active; only one may be active at a time.");
                        }
                    }

                    // If showBlockedCursor is true, the busy cursor is set right here, while the
                    // lock is held.
                    var context = new UIBlockingContext(blockedActions, disableMainContentArea, showBlockedCursor, releaseButtonViewModel, ReleaseUIBlockingContext);

                    _activeBlockingContexts.Add(context);
                    if (releaseButtonViewModel != null)
                    {
                        NavViewModel.ReleaseUIBlockingContextButton = releaseButtonViewModel;
                    }

                    // Flags are ORed in. For example, an active BlockNavigation context plus a new
                    // CustomFittingFormula context leaves both bits set.
                    _blockedActions |= context.BlockedActions;
                    ApplyUIBlocking();
                    return context;
                }
            }
            finally
            {
                // Invoking an empty action at Input priority waits until the dispatcher reaches
                // that priority. The main-content update queued at the default Normal priority has
                // therefore run before this returns, including when an exception is thrown above.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.Input);
            }
        }

        private void ReleaseUIBlockingContext(UIBlockingContext context)
        {
            try
            {
                lock (_lockBlockingContexts)
                {
                    // Remove returns false for a context that is no longer in the list, so a
                    // repeated release changes nothing.
                    if (_activeBlockingContexts.Remove(context))
                    {
                        // The release button is cleared only if it is still the one this context
                        // installed.
                        if (NavViewModel.ReleaseUIBlockingContextButton == context.ReleaseButtonViewModel)
                        {
                            NavViewModel.ReleaseUIBlockingContextButton = null;
                        }

                        // The union is rebuilt from the remaining contexts because an OR cannot be
                        // undone per context. If two contexts both block BlockNavigation,
                        // releasing one leaves the flag set.
                        _blockedActions = UIActionCategory.None;

                        foreach (var activeContext in _activeBlockingContexts)
                        {
                            _blockedActions |= activeContext.BlockedActions;
                        }
                        ApplyUIBlocking();
                    }
                }
            }
            finally
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Called while the blocking lock is held. The main-content update is queued to the
        /// application dispatcher, and the event and navigation flags are set on the calling
        /// thread.
        /// </summary>
        private void ApplyUIBlocking()
        {
            // The main content stays disabled while any active context asks for it.
            var enableMainContent = !_activeBlockingContexts.Any(c => c.DisableMainContentArea);
            // Queued asynchronously because callers may be on any thread, and only the dispatcher
            // thread may touch the view.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                _TopLevelView.EnableMainContent(enableMainContent);
            });

            _uiBlockingContextChangedEvent?.Invoke(this, EventArgs.Empty);

            if (NavViewModel != null)
            {
                // IsBlocked takes the same lock again. Monitor locks are re-entrant on the same
                // thread, so this does not deadlock.
                NavViewModel.FittingFormulaViewModel.FittingFormulaComboEnabled = !IsBlocked(UIActionCategory.CustomFittingFormula);
                NavViewModel.IsNavigationBlocked = IsBlocked(UIActionCategory.BlockNavigation);
            }
        }

        public bool IsBlocked(UIActionCategory actionCategory)
        {
            lock (_lockBlockingContexts)
            {
                // HasFlag is true only when every bit of actionCategory is set. Passing None
                // always returns true.
                return _blockedActions.HasFlag(actionCategory);
            }
        }

        /// <summary>
        /// Disposable token for one blocking request. Its lifetime decides how long its flags stay
        /// in _blockedActions.
        /// </summary>
        private class UIBlockingContext : IDisposable
        {
            private Action<UIBlockingContext> _disposeAction;
            private IDisposable _disposableCursor;

            public UIBlockingContext(UIActionCategory blockedActions, bool disableMainContentArea, bool showBlockedCursor, IButtonViewModel releaseButtonViewModel, Action<UIBlockingContext> disposeAction)
            {
                BlockedActions = blockedActions;
                DisableMainContentArea = disableMainContentArea;
                _disposableCursor = showBlockedCursor ? ApplicationCursorManager.SetDisposableCursor(CursorType.Busy) : null;
                ReleaseButtonViewModel = releaseButtonViewModel;

                _disposeAction = disposeAction;
            }

            public UIActionCategory BlockedActions { get; }

            public IButtonViewModel ReleaseButtonViewModel { get; }

            public bool DisableMainContentArea { get; }

            public void Dispose()
            {
                // The cursor is released before the owner callback, and both fields are nulled, so
                // a second Dispose does nothing.
                _disposableCursor?.Dispose();
                _disposableCursor = null;

                _disposeAction?.Invoke(this);
                _disposeAction = null;
            }

            public override string ToString()
            {
                // Formats the flags in brackets, and adds the release button's caption when one is
                // attached.
                return ReleaseButtonViewModel == null ? $"[{BlockedActions}]" : $"[{BlockedActions}] - [{ReleaseButtonViewModel.Caption}]";
            }
        }
        #endregion Behavior Regulation With a Blocking Context
    }
}
