/*
 * Connects the communications controller to the WPF user interface and to the fitting session.
 * Most calls marshal dialogs through the shared IBeginInvoke: InvokeNow blocks the caller until
 * the UI-thread work returns a result, and BeginInvoke queues the work and returns at once.
 * Starting a fitting goes from StartNewFitting on the UI thread into StartNewFittingPrivate. That
 * path stops discovery, stamps each device model with its live aid identity, and builds a
 * StartFittingStateMachine through a property that disposes the previous machine. Reconnection
 * retries block the calling thread on a wait handle until the user answers the recovery dialog or
 * the token is cancelled. Connect-timeout pausing is reference-counted across scopes under one
 * lock.
 */
#region Standard Usings
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

using PRINOZO.VirtualFitting.Features.PatientInfo;

using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.GlobalViews.Toast;

using ProFit.Application.Main.StartFittingStateMachine;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.BleDeviceDiscovery;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerModels;
using ProFit.Framework.Communications.RemoteDeviceConnection;

using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Shared.Framework.Components;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
 #endregion

namespace ProFit.Application.Main
{
    /// <summary>
    /// Besides the view interfaces, the class implements IDefaultReconnectionPlanRetryHandler, so
    /// reconnection logic can ask this view whether to retry through ShouldRetryReconnection.
    /// </summary>
    public class CommunicationsView :
        AbstractView<CommunicationsModel, CommunicationsController,
        CommunicationsViewType>,
        ICommunicationsView,
        ICommunicationsUI,
        IDefaultReconnectionPlanRetryHandler
    {

        
        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(CommunicationsView));
        #region Constructors


        /// <summary>
        /// Communications view constructor.
        /// </summary>
        public CommunicationsView(CommunicationsController communicationsController, IBeginInvoke beginInvoke)
            : base(communicationsController, CommunicationsViewType.CommunicationsTemp)
        {
            // The dispatcher is stored before the view model is built because the view model
            // receives the same instance.
            _beginInvoke = beginInvoke.ThrowIfNull("beginInvoke");
            // The view model is handed this view, the controller, a new fitting proxy and the
            // dispatcher, so both sides marshal UI work through one IBeginInvoke.
            this.CommunicationsViewModel = new CommunicationsViewModel(this, communicationsController,
                new CommunicationsFittingProxy(), _beginInvoke);
            // The recovery manager owns the retry, success and cancel dialogs that the recovery
            // methods below drive.
            _communicationsRecoveryManager = new CommunicationsRecoveryManager(communicationsController);
            this.MessageProvider = new SimpleCustomMessageProvider();
            // Three outside sources feed this view: patient switches, patient edits on the office
            // system singleton, and the static ProgrammerMessageEvent raised by any programmer
            // model. Dispose does not detach these handlers.
            OfficeSystemRoot.Instance.PatientChanged += OnPatientChanged;
            OfficeSystemRoot.Instance.PatientUpdated += OnPatientUpdated;
            ProgrammerModel.ProgrammerMessageEvent += ProgrammerModelOnProgrammerMessageEvent;
        }

        #endregion Constructors

        #region IDefaultReconnectionPlanRetryHandler Implementation

        /// <summary>
        /// Blocks the calling thread until the user answers the recovery dialog or the token is
        /// cancelled. It returns true only when the retry state reports that the user approved.
        /// Cancellation and any exception both return false after queueing the recovery dialogs to
        /// close.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Be as resilient as possible, don't let an exception reaching here cause an app crash.")]
        public bool ShouldRetryReconnection(
            bool isInitialAttempt, FittingSide side, CancellationToken cancellationToken)
        {
            try
            {
                // The using declaration disposes the event when the try block exits. The retry
                // state holds the event so that the dialog code can signal it once the user has
                // answered.
                using var userAnsweredRetryQuestionEvent = new AutoResetEvent(false);
                CommunicationsRecoveryManagerRetryState retryState =
                    new CommunicationsRecoveryManagerRetryState(
                        userAnsweredRetryQuestionEvent, cancellationToken);

                // When dialogs are suppressed, this call passes false straight to the retry state
                // instead of showing anything. Otherwise it hides the standard disconnected
                // message synchronously and queues the recovery dialog.
                DisplayRecoveryPopup(side, isInitialAttempt, retryState);

                // WaitAny returns the index of the signalled handle: 0 means the user answered and
                // 1 means the token was cancelled. If both are already signalled, WaitAny returns
                // the lowest index, so an answer takes precedence over a cancellation.
                if (WaitHandle.WaitAny(new WaitHandle[] { userAnsweredRetryQuestionEvent, cancellationToken.WaitHandle }) == 1)
                {
                    // The connection was cancelled. So cancel wireless recovery.
                    CancelWirelessRecovery();
                    return false;
                }

                // This is read only after the event fired, so it reflects the choice the dialog
                // recorded.
                return retryState.UserApprovedRetry;
            }
            catch (Exception err)
            {
                // Any failure, including one raised while building or showing the dialog, ends as
                // a refusal to retry instead of propagating to the reconnection logic.
                _log.Error("Closing Reconnect dialogs after an exception occurred.", err);

                CancelWirelessRecovery(); // Make sure the dialogs are closed.

                return false;
            }
        }

        #endregion

        private readonly IBeginInvoke _beginInvoke;

        private readonly CommunicationsRecoveryManager _communicationsRecoveryManager;

        public CommunicationsViewModel CommunicationsViewModel { get; }

        public IMessageUIProvider MessageProvider { get; }

        /// <summary>
        /// Access to the command line arguments provided to the application on start up.
        /// </summary>
        public System.Collections.Specialized.StringDictionary CommandLineArguments
        {
            // Reads through the controller's parent each time; nothing is cached here.
            get { return Controller.Parent.CommandLineArguments; }
        }

        /************************************************************************************************/

        #region Communications View Implementation

        /// <summary>
        /// The current session's programmer model, if one has been selected by the
        /// communications workflow process.
        /// Only valid between OnLiveFittingStarted and FittingEnded events.
        /// </summary>
        private IProgrammerModel _currentProgrammer;

        /// <summary>
        /// Backing field for the StartFittingStateMachine property. Assign through the property so
        /// the previous machine gets disposed.
        /// </summary>
        private StartFittingStateMachine.StartFittingStateMachine _startFittingStateMachine;

        /// <summary>
        /// The targeted discovery session and its completion handler are kept as a pair, so the
        /// exact delegate can be removed from the session's event before both are cleared.
        /// </summary>
        private IDiscoverPairOfAidsBySerialNumber _targetedDiscoverySession;
        private EventHandler<IReadOnlyPair<IWirelessAidDiscoveryData>> _targetedDiscoveryCompleteHandler;

        /// <summary>
        /// Reference to the instance of the RemoteSessionManager in ProFitController
        /// </summary>
        static ICloudRemoteSessionManager RemoteSessionManager
        {
            // Static, so it resolves the singleton controller's manager on every access instead of
            // holding a reference.
            get { return ProFitController.Instance.CloudRemoteSessionManager; }
        }

        /// <summary>
        /// Shows the message raised by a programmer model as an error message.
        /// </summary>
        private void ProgrammerModelOnProgrammerMessageEvent(object sender, ProgrammerMessageEventArgs e)
        {
            // ShowErrorMessage queues the box onto the UI thread, so this static event may be
            // raised from any thread.
            ShowErrorMessage(e.Message);
        }

        /// <summary>
        /// Because this handler is registered for the full duration of the app, we don't
        /// need to worry about unregistering it.
        /// </summary>
        private void OnPatientUpdated(object sender, EventArgs e)
        {
            // update patient info
            foreach (DetectedDevicesViewModelBase dvmb in this.CommunicationsViewModel.AllDetectedDevicesViewModels)
            {
                // Only wireless view models are updated. The `as` cast yields null for a
                // programmer model that is not wireless, and the null-conditional call then skips
                // it.
                if (dvmb is WirelessDetectedDevicesViewModel)
                {
                    var wPm = dvmb.CommService.CommunicationsManager.ProgrammerModel as IWirelessProgrammerModel;

                    wPm?.UpdatePatientInfo(PatientDataProvider.Instance);
                }
            }
        }

        /// <summary>
        /// Because this handler is registered for the full duration of the app, we don't
        /// need to unregistered it.
        /// </summary>
        private void OnPatientChanged(object sender, EventArgs e)
        {
            // For each wireless view model, discovery is stopped, the wireless programmer is
            // switched to the new patient, and discovery is then restarted. Wired view models are
            // left untouched.
            foreach (DetectedDevicesViewModelBase dvmb in this.CommunicationsViewModel.AllDetectedDevicesViewModels)
            {
                if (dvmb is WirelessDetectedDevicesViewModel wirelessDetectedDevicesViewModel)
                {
                    // Stop discovery while interrupting the patient.
                    wirelessDetectedDevicesViewModel.StopDiscovery();
                    
                    (dvmb.CommService.CommunicationsManager.ProgrammerModel as IWirelessProgrammerModel)?.SelectNewPatient(PatientDataProvider.Instance);
                    // Restarted through the base view model reference after the new patient has
                    // been selected, so discovery resumes under the new patient's data.
                    dvmb.StartDiscovery();
                }
            }
        }

        /// <summary>
        /// Creates the fitting services used to start up the current session.
        /// </summary>
        /// <param name="communicationsManager"></param>
        /// <returns>StateMachineFittingServices to start up the current session</returns>
        public IStateMachineFittingServices CreateWorkflowFittingServices(
            ICommunicationsManager communicationsManager)
        {
            // Each call returns a new provider, whatever communications manager is passed.
            return new StateMachineFittingServiceProvider();
        }

        /// <summary>
        /// Callback from the CommunicationsController.
        /// </summary>
        public override void Dispose()
        {
            // Only the view model is shut down here. The null-conditional guards against a view
            // model that was never assigned.
            CommunicationsViewModel?.OnShutdown();
        }

        /// <summary>
        /// Determine the type of view based on object type.
        /// </summary>
        public override bool IsViewType(object type)
        {
            // The check matches on the runtime type of the argument, so any CommunicationsViewType
            // value counts as this view's type.
            return type is CommunicationsViewType;
        }

        /// <summary>
        /// Runs when a targeted rediscovery of the session's aids finishes. It queues the wait
        /// dialog to hide, then queues the session restart on the UI thread. The restart either
        /// force-exits the session when the discovered side no longer matches, or restarts the
        /// fitting as a continuation from the previous fitting type.
        /// </summary>
        private void UpdateTargetedDiscoveryComplete(
            IReadOnlyPair<IWirelessAidDiscoveryData> discoveryData, FittingSide initialTargetSide,
            IReadOnlyPair<IStartFittingAid> targetedStartFittingAids,
            FittingType previousFittingType, FittingType newFittingType)
        {
            // Hide the communication dialogs.
            HideWaitDialog(WaitDialogType.AidRecovery);

            // The handler is removed before the fields are cleared. Clearing first would lose the
            // delegate reference that removal needs.
            _beginInvoke.BeginInvoke((Action)(() =>
            {
                // Unregister from event
                _targetedDiscoverySession.TargetedDiscoveryComplete -= _targetedDiscoveryCompleteHandler;

                // Clean up.
                _targetedDiscoverySession = null;
                _targetedDiscoveryCompleteHandler = null;

                // Example: a session that started binaural but whose discovery now reports only
                // Left cannot continue, so the whole session is exited without prompts.
                if (discoveryData.SupportedSide != initialTargetSide)
                {
                    // The session became inconsistent as an aid side was changed. The session needs
                    // to be ended because the aid used when this session started will no longer
                    // match our new fitting type.
                    AppController.Instance.ForceExitSessionWithoutPrompts(null);
                    return;
                }

                // The programmer information is read from the active programmer only for the
                // continuation log entry below.
                var progInfo = Controller.CommServices.CommunicationsManager.ProgrammerModel.ProgrammerInformation;

                // Each side's discovery data becomes a StartFittingAid paired with the targeted
                // aid that has the same serial number. FirstOrDefault passes null when no targeted
                // aid matches that serial.
                IReadOnlyPair<IStartFittingAid> fittingAids = discoveryData.Convert<IStartFittingAid>((data) =>
                {
                    return new StartFittingAid(
                        data.ProgrammableDevice,
                        data,
                        targetedStartFittingAids.FirstOrDefault((aid) =>
                            aid.SerialNumber == data.SerialNumber));
                });

                // Log to some kind of standard log before creating IOfficeSystem session
                fittingAids.LogContinuationFitting(previousFittingType, newFittingType, progInfo);

                // Start the new fitting session.
                StartNewFitting(newFittingType, fittingAids, null, previousFittingType);
            }));
        }

        /// <summary>
        /// Shows the waiting notice to the user that we are doing something,
        /// usually it is device connection.
        /// </summary>
        ///
        /// <param name="waitDialogType"></param>
        /// <param name="invokeNow"> Whether to invoke immediately or wait for the next invoke cycle. 
        ///  Exercise great caution in this decision as it may have subtle threading issues. 
        /// </param>
        public void ShowWaitDialog(WaitDialogType waitDialogType, bool invokeNow = false)
        {
            // With invokeNow the caller waits until the dialog call has run on the UI thread.
            // Otherwise the call only queues it and returns.
            if (invokeNow)
            {
                _beginInvoke.InvokeNow(() =>
                {
                    AppController.Instance.GeneralDialogService.ShowWaitDialog(waitDialogType);
                });
            }
            else
            {
                _beginInvoke.BeginInvoke(() =>
                {
                    AppController.Instance.GeneralDialogService.ShowWaitDialog(waitDialogType);
                });
            }
        }


        /// <summary>
        /// Hide the waiting dialog
        /// </summary>
        public void HideWaitDialog(WaitDialogType waitDialogType)
        {
            // Hiding is always queued, so the dialog may still be visible briefly after this
            // method returns.
            _beginInvoke.BeginInvoke(() =>
            {
                AppController.Instance.GeneralDialogService.HideWaitDialog(waitDialogType);
            });
        }

        /// <summary>
        /// Display the CROS pair failure dialog
        /// </summary>
        public void ShowCrosPairFailedDialog()
        {
            // Unlike the other dialogs in this view, this box is shown on the calling thread
            // without going through _beginInvoke.
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.Desc_RemoteFirstFit_CrosPairFailed), // message
                UITranslator.GetString(ProFitStringKeys.Error),
                MessageBoxButtons.OK, // Button displayed
                CustomMessageBoxIcon.None, // image displayed in the message box
                ""
            );
        }

        /// <summary>
        /// Display a remote programming error dialog asynchronously in the UI thread
        /// </summary>
        /// <param name="remoteProgrammingErrorMessage">String to be displayed in the error dialog</param>
        public void ShowRemoteProgrammingError(string remoteProgrammingErrorMessage)
        {
            // Queued, so the caller continues without waiting for the user to close the error box.
            _beginInvoke.BeginInvoke(() =>
            {
                SimpleCustomWpfMessageBox.Show(remoteProgrammingErrorMessage, // message
                    UITranslator.GetString(ProFitStringKeys.Zenrovio_remote_error_title),
                    MessageBoxButtons.OK, // Button displayed
                    CustomMessageBoxIcon.Caution, // image displayed in the message box
                    ""
                );
            });
        }

        #region Programmer Failure And Recovery

        /// <summary>
        /// Method to display the connection or programer failure dialog
        /// </summary>
        ///
        /// <param name="programmerName">The name of the programmer as determined from the PortDiscoverInfo.</param>
        /// <param name="isProgrammerInstalled">Indicates whether the programmer is installed on this machine or not.</param>
        /// <returns>Yes/retry, no/abort, ok/ continue w/ other programmer.</returns>
        public DialogResult DisplayProgrammerFailure(string programmerName, bool isProgrammerInstalled = true)
        {
            
            // Live-fitting state is read on the calling thread before marshalling. The dialog
            // receives it as a plain flag, and InvokeNow hands back the user's choice.
            bool isLiveFitting = Controller.CommServices.CommunicationsManager.IsLiveFittingActiveForEitherSide();
            return
                _beginInvoke.InvokeNow(
                    () =>
                    {
                        return AppController.Instance.GeneralDialogService.DisplayProgrammerFailure(programmerName,
                            isProgrammerInstalled, isLiveFitting);
                    });
        }

        /// <summary>
        /// The dialog is invoked when there is a problem recovering programmer, programmer must call
        /// recovery
        /// </summary>
        ///
        /// <returns>DialogResult</returns>
        public DialogResult DisplayProgrammerRecoveryFailed()
        {
            // The dialog service method is passed as a method group, and InvokeNow returns its
            // DialogResult to the caller.
            return _beginInvoke.InvokeNow<DialogResult>(AppController.Instance.GeneralDialogService.DisplayProgrammerRecoveryFailed);
        }

        public void DisplayRecoverySucceeded(FittingSide side)
        {
            // Queued, so the success notice never blocks the reconnecting thread.
            _beginInvoke.BeginInvoke(() => { _communicationsRecoveryManager.DisplayRecoverySucceeded(side); });
        }

        /// <summary>
        /// When the disable popup check is enabled, we want the
        /// the retry dialog and think as is a retry timed out to not show.
        /// </summary>
        private void DisplayRecoveryPopup(FittingSide side, bool isInitialRecovery,
            CommunicationsRecoveryManagerRetryState retryState)
        {
            // With dialogs suppressed, the attempt is reported as not approved at once, and
            // ShouldRetryReconnection then returns false without waiting.
            if (AppController.Instance.SuppressRecoveryDialog)
            {
                retryState.HandleRecoveryAttempt(false);
                return;
            }

            // This runs synchronously, so the side's standard disconnected message is already
            // hidden before the recovery dialog is even queued.
            _beginInvoke.InvokeNow((Action)(() =>
            {
                CommunicationsViewModel.GetActiveCommService().CommunicationsManager.HideStandardDisconnectedMessage(side);
            }));

            _beginInvoke.BeginInvoke(() =>
            {
                _communicationsRecoveryManager.DisplayRecovery(side, isInitialRecovery, retryState);
            });
        }

        public void AttemptWirelessRecovery()
        {
            // Runs on the caller's thread, whereas CancelWirelessRecovery queues its work onto the
            // UI thread.
            _communicationsRecoveryManager.PerformRecovery();
        }

        public void CancelWirelessRecovery()
        {
            // Queued onto the UI thread, so it can be called from the blocked reconnection thread
            // or from the exception path.
            _beginInvoke.BeginInvoke(_communicationsRecoveryManager.CancelRecovery);
        }
        #endregion

        #region Fitting Session State

        /// <summary>
        /// Returns true if fitting session is started.
        /// </summary>
        public bool IsInFittingSession
        {
            get
            {
                // Mirrors the application controller's flag; no state of its own is kept here.
                return AppController.Instance.IsInFittingSession;
            }
        }

        public FittingType? StartFittingContinuationType
        {
            get
            {
                // Null when no start-fitting machine exists or the machine has no continuation
                // type.
                return this.StartFittingStateMachine?.ContinuationFromFittingType;
            }
        }
        #endregion


        ///<summary>
        /// Display an error message on the UI
        ///</summary>
        public void ShowErrorMessage(string messageText, string messageCaption = null)
        {
            // A null caption falls back to the translated generic error title. An empty caption is
            // used as given.
            _beginInvoke.BeginInvoke(() =>
            {
                SimpleCustomWpfMessageBox.Show(messageText,
                    messageCaption != null ? messageCaption : UITranslator.GetString(ProFitStringKeys.Error),
                    MessageBoxButtons.OK, // Button displayed
                    CustomMessageBoxIcon.Caution, // image displayed in the message box
                    ""
                );
            });
        }

        ///<summary>
        /// Fitting has ended.
        /// Communications don't change.
        ///</summary>
        public void OnFittingTerminated()
        {
            // Clearing the programmer ends the window in which _currentProgrammer is valid, before
            // the view model is told.
            _currentProgrammer = null;
            this.CommunicationsViewModel.OnFittingTerminated();
        }

        ///<summary>
        /// Live fitting has just started.
        /// </summary>
        public void OnLiveFittingStarted(FittingSide fittingSide)
        {
            // The active programmer is taken from the controller's programmer manager and is not
            // null-checked.
            IActiveProgrammer activeProgrammer = Controller.ProgrammerManager.CurrentProgrammer;

            // For the remote-fitting programmer, the cloud session status is set to loading before
            // the view model learns that the fitting started.
            if (activeProgrammer.IsZenrovioRemoteFittingProgrammer)
                RemoteSessionManager.SetLoadingSessionRemoteSessionStatus();

            _currentProgrammer = activeProgrammer.CommunicationsManager.ProgrammerModel;
            this.CommunicationsViewModel.OnLiveFittingStarted(fittingSide, _currentProgrammer);
        }

        ///<summary>
        /// Indicates which sides the aid(s) was/were programmed for supported which side fitting provides access to.
        /// In the case of variable aid configurations, for example, it is used to configure the side for the
        /// in office CROS/BiCROS fitting.
        ///</summary>
        public FittingSide SupportedSide => AppController.Instance.SessionController.FittingController.Model.SupportedSide;

        #region Wireless Method

        /// <summary>
        /// Blocks until the user resolves the pairing conflict. The fitting type comes from the
        /// current start-fitting machine, so a machine must exist when this is called.
        /// </summary>
        public bool PromptToResolveWirelessPairingConflicts(E2EPairingResult pairingResult, bool addingNewInstrument,
            FittingSide side)
        {
            return _beginInvoke.InvokeNow(() =>
            {
                return AppController.Instance.GeneralDialogService.PromptToResolveWirelessPairingConflicts(
                    pairingResult, addingNewInstrument, side, this.StartFittingStateMachine.CommunicationsManager.FittingType);
            });
        }

        #endregion

        #region Pediatric Support

        public bool IsUsingDefaultBirthdate => BirthDateManager.IsUsingDefaultBirthdate;

        public PatientAgeGroup OfficeSystemPediatricGroup => BirthDateManager.OfficeSystemPediatricGroup;

        /// <summary>
        /// Blocks the caller on the UI-thread prompt and returns the user's choice for that side.
        /// </summary>
        public bool PromptToClearPediatricGroup(FittingSide side)
        {
            return _beginInvoke.InvokeNow(() =>
            {
                return AppController.Instance.GeneralDialogService.PromptToClearPediatricGroup(side);
            });
        }

        /// <summary>
        /// Same blocking pattern: the caller gets the user's yes or no to launching the auto path
        /// for the new age group.
        /// </summary>
        public bool PromptToLaunchAutoPathForNewPediatricGroup(PatientAgeGroup officeSystemGroup)
        {
            return _beginInvoke.InvokeNow(() =>
            {
                return AppController.Instance.GeneralDialogService.PromptToLaunchAutoPathForNewPediatricGroup(officeSystemGroup);
            });
        }

        #endregion

        #region Remote First Fit Implementation

        /// <summary>
        /// The untruncated name is passed through ToValidPatientName before it is sent to the
        /// hearing aids.
        /// </summary>
        public string TargetPatientNameForHearingAids => TargetPatientNameForHearingAidsUntruncated.ToValidPatientName();

        public string TargetPatientNameForHearingAidsUntruncated
        {
            get
            {
                // A missing setting gives null, and GetValueOrDefault turns that into false, so
                // the patient's name is used. Only an explicit true setting replaces it with the
                // machine name.
                if (AppConfigSettings.GetAppSettingBool("OverrideWirelessPatientName").GetValueOrDefault())
                    return Environment.MachineName;
                else
                    return PatientDataProvider.Instance.PatientName;
            }
        }

        /// <summary>
        /// The two overloads forward to the fitting model for either a single Side or a FittingSide
        /// value.
        /// </summary>
        public IVirtualHearingAid GetHostVirtualHearingAid(Side side)
        {
            return AppController.Instance.SessionController.FittingController.Model.GetHostVirtualHearingAid(side);
        }

        public IVirtualHearingAid GetHostVirtualHearingAid(FittingSide side)
        {
            return AppController.Instance.SessionController.FittingController.Model.GetHostVirtualHearingAid(side);
        }
        /// <summary>
        /// Runs entirely on the UI thread and blocks the caller until the new state machine exists.
        /// Outside a fitting session it first navigates to the null view, and it always cleans up
        /// programmers not used for fitting before starting.
        /// </summary>
        public void StartNewFitting(
            FittingType fittingType, IReadOnlyPair<IStartFittingAid> startFittingAids, IOfficeSystemFittingSession selectedSession = null,
            FittingType? continuationFromFittingType = null)
        {
            _beginInvoke.InvokeNow(() =>
           {
               if (!AppController.Instance.IsInFittingSession)
               {
                   AppController.Instance.NavigateToNullView();
               }
               Controller.CleanupAllNonFittingProgrammers();
               StartNewFittingPrivate(fittingType, startFittingAids, selectedSession, continuationFromFittingType);
           });
        }
           /// <summary>
           /// Stops any discovery on the active communications manager and logs the fitting. It
           /// then gives each device model that has an aid its live identity, and finally replaces
           /// the state machine, which drives the rest of the start.
           /// </summary>
           private void StartNewFittingPrivate(
            FittingType fittingType, IReadOnlyPair<IStartFittingAid> startFittingAids, IOfficeSystemFittingSession selectedSession = null,
            FittingType? continuationFromFittingType = null)
        {
            ICommunicationsManager communicationsManager = Controller.CommServices.CommunicationsManager;
            IProgrammerModel programmerModel = communicationsManager.ProgrammerModel;
            // With the null programmer nothing is started: no discovery is stopped and no state
            // machine is created.
            if (programmerModel.IsNullProgrammer)
            {
                return;
            }

            // If discovery is in progress we need to stop it. Nullprogrammer may not have an empty DeviceModels set now but
            // it may at some point in the future.
            if (communicationsManager is IWirelessCommunicationsManager wirelessCommunicationsManager)
            {
                // Wireless managers decide for themselves whether discovery needs stopping.
                wirelessCommunicationsManager.StopWirelessDiscoveryIfNeeded();
            }
            else if (communicationsManager is IWiredCommunicationsManager wiredCommunicationsManager)
            {
                // For wired managers, each single side of binaural is visited. Example: aids
                // supporting only Left give StopWiredDiscovery(Left, true) and
                // StopWiredDiscovery(Right, false).
                foreach (FittingSide side in FittingSideExtensions.GetSingleSideIterator(FittingSide.Binaural))
                {
                    wiredCommunicationsManager.StopWiredDiscovery(
                        side, startFittingAids.SupportedSide.IsSideIncluded(side));
                }
            }

            IReadOnlyPair<IDeviceModel> DeviceModels = programmerModel.DeviceModels;
            // The log block is written as one entry when the using scope ends.
            using (var loggingBlock = _log.CreateBlock(LogLevel.Info, "Start Fitting"))
            {
                loggingBlock.AppendLine("****** New live fitting starting ******");
                loggingBlock.AppendLine(FormattableString.Invariant($"Fitting Type: {fittingType} Side: {startFittingAids.SupportedSide}"));
                // Only device models whose side has an aid are touched. In a right-only fitting,
                // for example, the left device model keeps its previous identity.
                DeviceModels
                    .Where(dm => startFittingAids[dm.Side] != null)
                    .ForEach(deviceModel =>
                    {
                        // The live identity must be in place before the state machine below is
                        // constructed, since the machine receives the same programmer model.
                        deviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>()
                            .SetLiveDeviceIdentity(startFittingAids[deviceModel.Side]);

                        var acousticConfiguration = startFittingAids[deviceModel.Side].MarketedHearingAidConfiguration;
                        loggingBlock.AppendLine(FormattableString.Invariant($"{deviceModel.Side} Aid Configuration: {acousticConfiguration}"));
                    });
            }

            // Assigning through the property disposes any machine left from an earlier start.
            StartFittingStateMachine = 
                new StartFittingStateMachine.StartFittingStateMachine(programmerModel, communicationsManager, this,
                    _beginInvoke, startFittingAids, fittingType, selectedSession, continuationFromFittingType);
        }

        /// <summary>
        /// The setter disposes the current machine before storing the new one, so at most one
        /// machine stays undisposed through this property.
        /// </summary>
        private StartFittingStateMachine.StartFittingStateMachine StartFittingStateMachine
        {
            get { return _startFittingStateMachine; }
            set
            {
                _startFittingStateMachine?.Dispose();
                _startFittingStateMachine = value;
            }
        }

        /// <summary>
        /// Because UI shutdown routines happens before application shutdown and onFittingEnded
        /// we need to tell the startStateMachine to cancel if it's going to start a live fitting.
        /// </summary>
        public CancelResult TryCancelStartFittingStateMachine()
        {
            // Returns Failed when no machine exists; otherwise it reports the machine's own cancel
            // result.
            return this.StartFittingStateMachine?.TryCancel() ?? CancelResult.Failed;
        }

        public void StartRemoteFitting(IRemoteDevicesInformationProvider remoteDevicesInformationProvider, IBeginInvoke beginInvoke)
        {
            ICommunicationsManager communicationsManager = Controller.CommServices.CommunicationsManager;
            // A remote fitting always starts binaural as ClientConnect and uses the dispatcher the
            // caller passed, not the view's own.
            this.StartFittingStateMachine =
                new StartFittingStateMachine.StartFittingStateMachine(communicationsManager.ProgrammerModel, 
                    communicationsManager, this, FittingSide.Binaural, remoteDevicesInformationProvider, 
                    FittingType.ClientConnect, beginInvoke);
        }

        /// <summary>
        /// Programmer information is captured on the calling thread, while the logging and the
        /// start are queued to the UI thread.
        /// </summary>
        public void StartContinuationFitting(FittingType previousFittingType, FittingType newFittingType,
            IReadOnlyPair<IStartFittingAid> startFittingAids)
        {
            ICommunicationsManager communicationsManager = Controller.CommServices.CommunicationsManager;
            var progInfo = communicationsManager.ProgrammerModel.ProgrammerInformation;

            _beginInvoke.BeginInvoke(() =>
            {
                startFittingAids.LogContinuationFitting(previousFittingType, newFittingType, progInfo);

                StartNewFitting(newFittingType, startFittingAids, null, previousFittingType);
            }); 
        }

        /// <summary>
        /// The view is changed first, then the retrieve session and the session are disposed, in
        /// that order.
        /// </summary>
        public void CloseSession(bool navigateToNullView)
        {
            if (navigateToNullView)
                AppController.Instance.NavigateToNullView();

            AppController.Instance.DisposeRetrieveSession();
            AppController.Instance.DisposeSession();
        }

        public void AbortFittingWithoutExitingSession()
        {
            // Ends the fitting through the controller with false and waits on the UI thread for it
            // to finish.
            _beginInvoke.InvokeNow(() => AppController.Instance.CommunicationsController.FittingEnded(false));
        }

        public void AbortFitting()
        {
            // Exits the whole session without prompts and blocks until that has run on the UI
            // thread.
            _beginInvoke.InvokeNow(() => AppController.Instance.ForceExitSessionWithoutPrompts(null));
        }

        public void UpdateCursor(bool setCursor, CursorType cursorType)
        {
            // True sets the given cursor. False restores from that same cursor type instead of
            // setting a new one.
            if (setCursor)
            {
                ApplicationCursorManager.SetCursor(cursorType);
            }
            else
            {
                ApplicationCursorManager.RestoreFromCursor(cursorType);
            }
        }

        public void ShowAidInTestModeWarning(string bookmarkName)
        {
            _beginInvoke.InvokeNow(() =>
            {
                AppController.Instance.GeneralDialogService.DisplayAidInTestModeWarning(bookmarkName);
            });
        }

        public Task RefreshExitTestModeAsync(Side side)
        {
            // The task comes straight from the fitting model and is not marshalled to the UI
            // thread.
            return AppController.Instance.SessionController.FittingController.Model.RefreshExitTestModeAsync(side);
        }

        public void CancelAllOpenFittingDialogs()
        {
            // Queued, so open fitting dialogs close only after the caller has continued.
            _beginInvoke.BeginInvoke(AppController.Instance.GeneralDialogService.CancelAllFittingDialogs);
        }

        public bool ShowFactoryResetDialog(FittingSide supportedResetSide, FittingSide? currentResetSide = null)
        {
            // The dialog gets the controller's comm services, and the caller blocks until the user
            // confirms or declines the reset.
            return _beginInvoke.InvokeNow(() =>
            {
                return AppController.Instance.GeneralDialogService.ShowFactoryResetDialog(supportedResetSide,
                    currentResetSide, Controller.CommServices);
            });
        }

        public void AlertToInvalidAudiogram()
        {
            _beginInvoke.InvokeNow(AppController.Instance.GeneralDialogService.AlertToInvalidAudiogram);
        }

        public void AlertToVoiceIndicatorUpdateNeeded(FittingSide affectedSide)
        {
            _beginInvoke.InvokeNow(() =>
            {
                AppController.Instance.GeneralDialogService.AlertToVoiceIndicatorUpdateNeeded(affectedSide);
            });
        }

        public void LogAndDataTrackSessionConnectValues(DateTime sessionDate)
        {
            // Runs only in a live fitting session. The text is the first letter of the supported
            // side in brackets followed by the round-trip UTC timestamp; a binaural session gives
            // "(B) " plus that timestamp.
            if (AppController.Instance.SessionController is LiveFittingSessionController sessionController)
            {
                string sessionDateString = "(" + sessionController.FittingController.Model.SupportedSide.ToString().Substring(0, 1) + ") " + sessionDate.ToUniversalTime().ToString("O");
                DataTracking.TrackData.SessionConnectSessionLoaded(sessionDateString);
                _log.Info("Session Connected - " + sessionDateString);
            }
        }

        public void DisplaySessionConnectCompletionMsg(DateTime sessionDate,
            bool feedbackCancellerHasRunOnAllDevices)
        {
            // Called directly on the caller's thread without the dispatcher.
            AppController.Instance.GeneralDialogService.DisplaySessionConnectCompletionMsg(
                sessionDate, feedbackCancellerHasRunOnAllDevices);
        }

        #endregion

        #region Fitting & Best Fit Implementation

        /// <summary>
        /// Null until the configuration has been read once; afterwards it caches the result for the
        /// life of this view.
        /// </summary>
        private bool? _skipFFConflict;

        /// <summary>
        /// Only an explicit true setting yields true. A missing setting, false, or an exception
        /// while reading all cache false.
        /// </summary>
        private bool SkipFFConflictDueToConfigEntry()
        {
            if (!_skipFFConflict.HasValue)
            {
                try
                {
                    var value = AppConfigSettings.GetAppSettingBool("DoNotPersonalizeAidWhenReading");
                    _skipFFConflict = value == true;
                }
                catch (Exception)
                {
                    _skipFFConflict = false;
                }
            }

            return _skipFFConflict.Value;
        }

        /// <summary>
        /// Returns the sides that still need a fitting formula conflict handled with the user. It
        /// returns None when configuration skips the check, or when an automatic reset to the
        /// default formula has started a best fit that will bring the flow back here.
        /// </summary>
        public FittingSide PreprocessFittingFormulaConflict(FittingSide fittingSide)
        {
            if (_beginInvoke.InvokeRequired)
            {
                // Called off the UI thread, the method re-enters itself through InvokeNow, so the
                // rest always runs on the UI thread.
                return _beginInvoke.InvokeNow(() => PreprocessFittingFormulaConflict(fittingSide));
            }

            if (SkipFFConflictDueToConfigEntry())
            {
                return FittingSide.None;
            }

            // Preferences are read once before the loop, so every side is judged against the same
            // default formula and flags.
            var rootPreferencesFacade = new ProFit.Framework.Preferences.UserPreferencesLogicCore.TargetAccessUserPreferencesFacade();

            bool ignoreFittingFormulaConflictFlag = rootPreferencesFacade.IgnoreFittingFormulaConflictFlag;
            bool useDefaultPosition =rootPreferencesFacade.IgnoreFittingFormulaConflictFlagUseDefault;
            FittingFormulaName globalDefaultFormula = rootPreferencesFacade.DefaultAdultFittingFormula;
            var fittingModel = AppController.Instance.SessionController.FittingController.Model;

            bool resolvedConflict = false;
            SideHelper conflictedSide = new SideHelper();
            SideHelper noConflictedSide = new SideHelper();
            var trackingData =  new ProFit.DataTracking.DataTrackingObjects.FittingFormulaConflictData{ResolutionWasManual = false};
            bool someConflictFound = false;

            foreach (var side in fittingSide.GetSingleDormerex2SideIterator())
            {
                var virtualAid = GetHostVirtualHearingAid(side);
                // Sides without a host virtual aid are skipped and appear in neither result set.
                if (virtualAid == null) continue;
                
                var config =  virtualAid.GetComponent<IFittingConfigurationFeature>();

                fittingModel.SideContexts[side].FittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(side);

                // Aids not flagged for a conflict check are skipped.
                if (config.CheckForFittingFormulaConflict == false)
                {
                    continue;
                }

                // With the ignore preference on, the flag is cleared before the comparison, so
                // this aid is never checked again even when its formula differs.
                if (ignoreFittingFormulaConflictFlag)
                {
                    // Capture that we are ignoring the flag so at least we don't check again on this aid.
                    config.CheckForFittingFormulaConflict = false;
                }

                // An aid already on the default formula needs nothing further and is never
                // prompted.
                if (config.FittingFormula.Position == globalDefaultFormula)
                {
                    // This aid has already been resolved, no need to check/update/ask the user.
                    config.CheckForFittingFormulaConflict = false;
                    continue;
                }

                // Example: ignore on and use-default on, with the left formula differing. Left is
                // tracked, set to the default, added to the conflicted sides and best fit below;
                // the method then returns None.
                if (ignoreFittingFormulaConflictFlag)
                {
                    someConflictFound = true;
                    if (side == Side.Left)
                    {
                        trackingData.LeftBefore = config.FittingFormula.GetCatLabelForCurrentPosition();
                    }
                    else
                    {
                        trackingData.RightBefore = config.FittingFormula.GetCatLabelForCurrentPosition();
                    }

                    // With use-default off, the conflict is only tracked and no formula is
                    // changed.
                    if (useDefaultPosition)
                    {
                        resolvedConflict = true;
                        conflictedSide.Add(side);
                        fittingModel.FittingDataManager.Instruments[side].ModelAndTargetParameters.FittingFormula = globalDefaultFormula;
                    }

                    if (side == Side.Left)
                    {
                        trackingData.LeftAfter = config.FittingFormula.GetCatLabelForCurrentPosition();
                    }
                    else
                    {
                        trackingData.RightAfter = config.FittingFormula.GetCatLabelForCurrentPosition();
                    }
                }
                else
                {
                    // With the ignore preference off, the side is handed back to the caller to
                    // resolve.
                    noConflictedSide.Add(side);
                }
            }

            if (someConflictFound)
            {
                // Tracking is sent once per call, covering every side that was handled through the
                // ignore preference.
                ProFit.DataTracking.TrackData.TrackFittingFormulaConflict(trackingData);
            }

            if (resolvedConflict)
            {
                // Need to write the data to the aid using one of our best fit modes by only programming the
                // one side that needs to be written.
                fittingModel.TryExecuteBestFit(
                    conflictedSide.Side, BestFitMode.DeviceReadData, BestFitPromptConditions.None);

                // Need to come back to this code after the best fit is complete.
                return FittingSide.None;
            }
            else
            {
                return noConflictedSide.Side;
            }
        }

        public void ApplyInitialBestFit(FittingSide side, bool setEnvironmentsToDefaults, Guid? binauralGuid = null)
        {
            ProFitController.Instance.ApplyInitialBestFit(side, setEnvironmentsToDefaults, binauralGuid);
        }

        public void ShowUnableToStartFittingDueToBadDevice(FittingSide side)
        {
            _beginInvoke.BeginInvoke(() =>
            {
                AppController.Instance.GeneralDialogService.ShowUnableToStartFittingDueToBadDevice();
            });
        }

        public ProgramReceiverDialogResult ShowProgramReceiverDialog()
        {
            return _beginInvoke.InvokeNow(
                () => AppController.Instance.GeneralDialogService.ShowProgramReceiverDialog());
        }

        /// <summary>
        /// Clears auto real-ear measurement data on the given sides and then warns that target
        /// matching is incomplete.
        /// </summary>
        public void ClearAutoRealEarMeasurement(FittingSide sidesToClear)
        {
            // None and Invalid leave the data untouched and show no message.
            if (sidesToClear == FittingSide.None || sidesToClear == FittingSide.Invalid)
            {
                return;
            }

            FittingModel fittingModel = ProFitController.Instance.SessionController.FittingController?.Model;
            // Without a fitting model there is nothing to clear and no message is shown.
            if (fittingModel == null)
            {
                return;
            }

            foreach (FittingSide side in sidesToClear.GetSingleSideIterator())
            {
                // If a side outside the supported side is reached, the method returns at once: no
                // message is shown, and sides cleared earlier stay cleared.
                if (!fittingModel.SupportedSide.IsSideIncluded(side))
                {
                    return;
                }

                fittingModel.FittingDataManager.Instruments[side].AutoRealEarMeasurementDataManager
                    ?.ClearAutoRealEarMeasurement();
            }

            string messageBody;

            // Example: a monaural fitting gets the monaural text. A binaural fitting with only
            // Left cleared gets the one-side text filled with the Left label. A binaural fitting
            // with both sides cleared gets the binaural text.
            if (fittingModel.SupportedSide.IsSingleSide())
            {
                messageBody = UITranslator.GetString(ProFitStringKeys.Desc_Provider_TargetMatchIncompleteMessageMonaural);
            }
            else if (sidesToClear.IsSingleSide())
            {
                messageBody = string.Format(CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringKeys.Desc_Provider_TargetMatchIncompleteMessageBinauralOnlyOneSideCleared),
                    sidesToClear == FittingSide.Left
                        ? UITranslator.GetString(ProFitStringKeys.InitialSide_Left)
                        : UITranslator.GetString(ProFitStringKeys.InitialSide_Right));
            }
            else
            {
                messageBody = UITranslator.GetString(ProFitStringKeys.Desc_Provider_TargetMatchIncompleteMessageBinaurual);
            }

            // The text is built on the calling thread and only the box is queued.
            _beginInvoke.BeginInvoke(() =>
            {
                SimpleCustomWpfMessageBox.Show(messageBody,
                    UITranslator.GetString(ProFitStringKeys.Caption_Provider_TargetMatchIncomplete), // Title
                    MessageBoxButtons.OK, // Button displayed
                    CustomMessageBoxIcon.Warning, // image displayed in the message box
                    "RemTargetMatchIncompleteDialog"
                );
            });

        }
        #endregion Fitting & Best Fit Implementation

        #region Receiver Messages

        /// <summary>
        /// Displays a monaural Receiver Message asking the caller to install the correct receivers
        /// </summary>
        /// <param name="side"></param>
        /// <returns>True, if they continue; false, if they return</returns>
        public bool ShowReceiverSideMessageMonarual(Side side)
        {
            // The box returns the text of the button clicked. Comparing it with the continue text
            // gives true only for Continue, so any other result counts as returning.
            string caption =
                UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeCaption); // Receiver Type
            
            // Any side other than Left gets the right-receiver message.
            string message = side ==
                             Side.Left                       // You've make sure the Left Receiver for __Left__ Aid. Continue?  OR  You've make sure the Right Receiver is installed for __Right__ Aid. Continue?
                ? UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeMessageLeft)
                : UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeMessageRight);
            
            string continueText = UITranslator.GetString(ProFitStringKeys.Caption_CommService_Continue);       // Continue
            string returnToConnectText = UITranslator.GetString(ProFitStringKeys.Caption_CommService_RtnFitting);       // Return

            return _beginInvoke.InvokeNow(() =>
            {
                return SimpleCustomWpfMessageBox.ShowWithCustomButtons(message, caption,
                                            continueText, true, returnToConnectText, false);
                                    
            }) == continueText;
        }

        /// <summary>
        /// Displays a binaural Receiver Message asking the caller to install the correct receivers
        /// </summary>
        /// <returns>True, if they continue; false, if they return</returns>
        public bool ShowReceiverSideMessageBinaural()
        {
            string caption =
                UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeCaption); // Receiver Type

            // You've make sure the Right Receiver is installed for __Right__ Aid. Continue?
            string message =
                                UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeMessageLeft) + "\n" +
                                UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeMessageRight);

            string continueText = UITranslator.GetString(ProFitStringKeys.Caption_CommService_Continue);       // Continue
            string returnToConnectText = UITranslator.GetString(ProFitStringKeys.Caption_CommService_RtnFitting);       // Return

            return _beginInvoke.InvokeNow(() =>
            {
                return SimpleCustomWpfMessageBox.ShowWithCustomButtons(message, caption,
                                                continueText, true, returnToConnectText, false);
            }) == continueText;
        }

        /// <summary>
        /// Displays a dialog message asking the caller to install the correct receivers depending on the side.
        /// </summary>
        /// <param name="side"></param>
        public void ShowReceiverSideMessageConflictingReceivers(FittingSide side)
        {
            string caption =
                UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeCaption); // Receiver Type

            // Any side other than Left, including Binaural, gets only the right-receiver message.
            string message = side ==
                             FittingSide.Left                       // You've make sure the Left Receiver for __Left__ Aid.  OR  You've make sure the Right Receiver is installed for __Right__ Aid.
                ? UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeMessageLeft)
                : UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeMessageRight);

            // Blocks the caller until the box is closed, but the box's result is discarded.
            _beginInvoke.InvokeNow(() =>
            {
                return SimpleCustomWpfMessageBox.Show(message, caption,
                    MessageBoxButtons.OK, CustomMessageBoxIcon.None, "");
            });
        }

        public void ShowInstallStandardReceiverMessage(FittingSide invalidSides)
        {
            // FormatPluralSideString picks the singular or plural text from invalidSides.
            string message = EnumToCatStringMapper.FormatPluralSideString(invalidSides, UITranslator.GetString(ProFitStringKeys.InstallStandardReceiverPlural), UITranslator.GetString(ProFitStringKeys.InstallStandardReceiverSingular),
                SideStringStyle.Description, SideStringPluralOption.Plural, new string[0]);

            string title = UITranslator.GetString(ProFitStringKeys.Caption_WirelessSetup);  // Wireless Setup

            _beginInvoke.InvokeNow(() =>
            {
                SimpleCustomWpfMessageBox.Show(message, title,
                    MessageBoxButtons.OK, CustomMessageBoxIcon.Caution, "AcousticOptions_InvalidReceiverType");
            });
        }

        #endregion

        #region Receiver Disconnected Messages

        /// <summary>
        /// Displays a dialog message indicating which AID is not connected or communicating.
        /// </summary>
        /// <param name="side"></param>
        public void ShowReceiverDisconnectedMessage(FittingSide side)
        {
            string rightMessage = string.Format(
                CultureInfo.CurrentCulture,
                UITranslator.GetString(ProFitStringKeys.WirelessReceiverDisconnectError),
                UITranslator.GetString(ProFitStringKeys.InitialSide_Right));
            string leftMessage = string.Format(CultureInfo.CurrentCulture,
                UITranslator.GetString(ProFitStringKeys.WirelessReceiverDisconnectError),
                UITranslator.GetString(ProFitStringKeys.InitialSide_Left));
            
            // Right and Left each get their own line. Any other value, for example Binaural or
            // None, gets the left line followed by the right line.
            string message =
            side == FittingSide.Right                               // Right AID receiver is disconnected...  OR  Left AID receiver is disconnected...  OR
                ? rightMessage
                : side == FittingSide.Left                           // Left AID receiver is disconnected...  OR
                    ? leftMessage
                    : leftMessage + Environment.NewLine + rightMessage;   // Left AID receiver is disconnected... AND Right AID receiver is disconnected...

            string caption = UITranslator.GetString(ProFitStringKeys.Desc_Fitting_ReceiverTypeCaption); // Receiver Type

            _beginInvoke.InvokeNow(() =>
            {
                return SimpleCustomWpfMessageBox.Show(message, caption, MessageBoxButtons.OK,
                    CustomMessageBoxIcon.None, "");
            });
        }

        /// <summary>
        /// Displays a dialog message indicating that there is a ear mic mis-match (inward fac
        /// with a outward-facing sclear RIC)
        /// </summary>
        public void ShowReceiverInwardFacingMicrophoneMismatchMessage()
        {
            string message =
                UITranslator.GetString(
                    ProFitStringKeys
                        .Incoming_Program_Microphone_Direction_Mismatch_Message);
            string caption = UITranslator.GetString(
                ProFitStringKeys.Incoming_Program_Microphone_Direction_Mismatch_MessageCaption);

            // Blocks until the user has closed the mismatch box.
            _beginInvoke.InvokeNow(() =>
            {
                return SimpleCustomWpfMessageBox.Show(message, caption, MessageBoxButtons.OK,
                    CustomMessageBoxIcon.HearingAidMicrophone, "");
            });
        }
        #endregion

        /// <summary>
        /// Guards the scope count and the pause flag together, so a count change and its flag
        /// change happen as one step.
        /// </summary>
        private readonly object _pauseConnectTimeoutScopeLock = new object();

        /// <summary>
        /// Number of pause scopes that have been acquired but not yet disposed.
        /// </summary>
        private int _pauseConnectTimeoutScopeCount;

        /// <summary>
        /// Subscriptions are stored in the WeakMulticastDelegate field named in the attribute
        /// rather than in a plain delegate field.
        /// </summary>
        [WeakEvent("_pauseConnectTimeoutChangedEvent")]
        public event EventHandler<bool> PauseConnectTimeoutChanged
        {
            add => WeakMulticastDelegate<EventHandler<bool>>.Add(ref _pauseConnectTimeoutChangedEvent, value);
            remove => WeakMulticastDelegate<EventHandler<bool>>.Remove(ref _pauseConnectTimeoutChangedEvent, value);
        }

        private WeakMulticastDelegate<EventHandler<bool>> _pauseConnectTimeoutChangedEvent;

        /// <summary>
        /// The getter locks, so readers see a value that is consistent with the scope count.
        /// </summary>
        public bool PauseConnectTimeout
        {
            get
            {
                lock (_pauseConnectTimeoutScopeLock)
                {
                    return _pauseConnectTimeout;
                }
            }
            // In the code shown, only PauseConnectTimeoutScope sets this, and it does so while
            // holding the scope lock. The change event is therefore raised inside that lock.
            private set
            {
                // Acquiring a second scope sets true again, and this check keeps it from raising a
                // second event.
                if (_pauseConnectTimeout == value)
                {
                    // No change no event.
                    return;
                }

                _pauseConnectTimeout = value;
                _pauseConnectTimeoutChangedEvent?.Invoke(this, value);
            }
        }

        private bool _pauseConnectTimeout;

        /// <summary>
        /// Every call returns a new scope that must be disposed. Example: acquire A and B, and the
        /// count becomes 2 with one true event. Dispose A and the count becomes 1, still paused.
        /// Dispose B and the count becomes 0, so the flag goes false and fires the event.
        /// </summary>
        public IDisposable AcquirePauseConnectTimeoutScope()
        {
            return new PauseConnectTimeoutScope(this);
        }

        /// <summary>
        /// Helper class to share the ability to pause the connect timeout between
        /// multiple callers.
        /// </summary>
        private class PauseConnectTimeoutScope : IDisposable
        {
            public PauseConnectTimeoutScope(CommunicationsView communicationsView)
            {
                _communicationsView = communicationsView.ThrowIfNull(nameof(communicationsView));

                lock (_communicationsView._pauseConnectTimeoutScopeLock)
                {
                    _communicationsView._pauseConnectTimeoutScopeCount++;
                    // The count is raised before the flag is set, all under the lock, so a
                    // concurrent Dispose cannot see zero in between.
                    _communicationsView.PauseConnectTimeout = true;
                }
            }

            public void Dispose()
            {
                // The field is cleared after the first Dispose, so further Dispose calls do
                // nothing and cannot decrement the count twice.
                if (_communicationsView != null)
                {
                    lock (_communicationsView._pauseConnectTimeoutScopeLock)
                    {
                        _communicationsView._pauseConnectTimeoutScopeCount--;
                        // Only the last outstanding scope unpauses the timeout.
                        if (_communicationsView._pauseConnectTimeoutScopeCount == 0)
                        {
                            _communicationsView.PauseConnectTimeout = false;
                        }

                        _communicationsView = null;
                    }
                }
            }

            private CommunicationsView _communicationsView;
        }
        #endregion
    }
}
