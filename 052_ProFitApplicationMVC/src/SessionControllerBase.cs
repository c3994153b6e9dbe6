/*
 * Runs one fitting session's lifecycle on top of an office-system fitting session: it sets the
 * session type, starts and ends fitting tracking, saves, and exports or copies session notes.
 * OnFittingControllerInitialized must set FittingSessionType before StartFitting, because session
 * notes and real-ear data are initialized with that type. Saves go from AttemptSave through
 * PerformSave to PerformOfficeSystemSave, then try to save custom programs to the cloud. When a
 * retrieved session gets its first feature change or an accepted audiogram change, it is promoted
 * to an active draft: the original is saved, a new session is started and the adjusted instrument
 * state is reapplied. The dispatcher and an async lock serialize promotion and audiogram handling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Win32;

using Nito.AsyncEx;

using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;

using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Undo;

namespace ProFit.Application.MVC
{
    public abstract class SessionControllerBase : Controller<SessionModel, ISessionView, SessionViewType, AppController>
    {
        /// <summary>
        /// Guards _fittingSessionType so the property can be read and written from different
        /// threads.
        /// </summary>
        private object _lockFittingSessionType = new object();
        private FittingSessionType _fittingSessionType;
        /// <summary>
        /// Together with _isPromotingToActiveDraft, this keeps at most one promotion request queued
        /// on the dispatcher at a time.
        /// </summary>
        private object _lockPromotingToActiveDraft = new object();
        /// <summary>
        /// Shared by the queued promotion work (LockAsync) and the audiogram handler (Lock), so a
        /// promotion and an audiogram apply never run at the same time.
        /// </summary>
        private AsyncLock _lockPromotionCriticalSection = new AsyncLock();
        private HiddenUserPreferencesFacade _hiddenUserPrefs = new HiddenUserPreferencesFacade();
        private readonly string _defaultExportPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        private IOfficeSystemFittingSession _officeSystemFittingSession;
        /// <summary>
        /// Lazily created timestamp for a new session that has not been saved yet. It is cleared
        /// when the session is replaced or a new session is started, so the next save gets a fresh
        /// time.
        /// </summary>
        private DateTime? _officeSystemFittingSessionDateTimeUtc;
        /// <summary>
        /// Session-notes JSON that TrackEndFitting passes along, or null when the notes have not
        /// changed since the last hash reset.
        /// </summary>
        private string _cachedSessionNotesForDataTracking;
        /// <summary>
        /// Hash of the notes JSON as loaded or as reset. CacheSessionNotesForDataTracking compares
        /// against it to find changed notes.
        /// </summary>
        private int? _sessionNotesDataTrackingHash;
        private bool _isPromotingToActiveDraft;
        private DelegateCommand _exportSessionNotesCommand;
        private DelegateCommand _copySessionNotesToClipboardCommand;

        public SessionControllerBase(AppController parent) : base(parent) { }

        /// <summary>
        /// Detaches the dirty-changed handler so the office session no longer holds a reference
        /// back to this controller.
        /// </summary>
        public override void Dispose()
        {
            if (_officeSystemFittingSession != null)
                _officeSystemFittingSession.IsDirtyChanged -= OnOfficeSystemFittingSessionIsDirtyChanged;

            base.Dispose();
        }

        public abstract bool IsModelInitialized { get; }

        public abstract FittingController FittingController { get; }
        
        /// <summary>
        /// The viewType argument is ignored; the view factory always builds the session view for
        /// this controller.
        /// </summary>
        protected override ISessionView CreateView(SessionViewType viewType)
        {
            return AppController.Instance.ViewFactory.CreateSessionView(this);
        }

        #region Session Type

        public FittingSessionType FittingSessionType
        {
            get
            {
                lock (_lockFittingSessionType)
                    return _fittingSessionType;
            }
            // Setting the current value is a no-op. Otherwise the change is logged and
            // FittingSessionTypeChanged fires while the lock is still held. Handlers on this
            // thread can read the getter because the lock is reentrant, but handlers on other
            // threads block until the setter returns.
            private set
            {
                lock (_lockFittingSessionType)
                {
                    if (value == _fittingSessionType)
                        return;

                    BasicLogManager.GetLogger(this.GetType()).Info($"{nameof(FittingSessionType)} set to {value}.");
                    _fittingSessionType = value;
                    FittingSessionTypeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler FittingSessionTypeChanged;

        #endregion Session Type

        #region Implicit Save

        /// <summary>
        /// Derived controllers can override this to false, which makes AttemptSave ignore Implicit
        /// save requests.
        /// </summary>
        protected virtual bool IsImplicitSaveEnabled => true;

        /// <summary>
        /// Copies the fitting model into the office session first. For sessions that were not
        /// retrieved, it then adds a hearing-aid item for each single side that has neither a
        /// hearing-aid nor a not-fit item. For example, if the left side has no fitting item but
        /// has a marketed product name, the left side gets an NG1Serial item.
        /// </summary>
        protected virtual void SynchronizeOfficeSystemSession(bool isSnapshot)
        {
            FittingController.Model.SynchronizeOfficeSystemFitting(
                OfficeSystemFittingSession,
                isSnapshot,
                FittingSessionType.IsRetrieved());

            if (!FittingSessionType.IsRetrieved())
            {
                var supportedFittingInstrumentSummaries = FittingController.Model.FittingInstruments
                    .Convert(fi => fi.DetailsDisplayAdapter);

                var marketedProductNames = supportedFittingInstrumentSummaries.GetAbbreviatedMarketedProductNames();
                var serialNumbers = supportedFittingInstrumentSummaries.GetSerialNumbers();
                
                foreach (var side in NGConvertUtils.GetDormerex2SingleSideIterator(FittingSide.Binaural))
                {
                    if (OfficeSystemFittingSession.HearingAids[side] == null &&
                        OfficeSystemFittingSession.HearingAidsNotFit[side] == null)
                    {
                        OfficeSystemHearingAidSubType state;
                        // A side with a fitting gets NG1VirtualSerial in simulation (current or
                        // past) and NotFit otherwise. A side without a fitting gets NG1Serial if
                        // it has a product name, and NotSelected if not.
                        if (OfficeSystemFittingSession.Fittings[side] != null)
                            state = FittingSessionType.IsOrWasSimulation()
                                ? OfficeSystemHearingAidSubType.NG1VirtualSerial
                                : OfficeSystemHearingAidSubType.NotFit;
                        else if (!string.IsNullOrWhiteSpace(marketedProductNames[side]))
                            state = OfficeSystemHearingAidSubType.NG1Serial;
                        else
                            state = OfficeSystemHearingAidSubType.NotSelected;

                        var instrumentItem = OfficeSystemLibrary.Instance.ItemFactory.CreateHearingAid(side, state);
                        // A null product name is replaced by the translated unknown-value text. A
                        // whitespace-only name is stored as it is.
                        instrumentItem.ProductName = marketedProductNames[side] ??
                                                     UITranslator.GetString(ProFitStringKeys.UNKNOWN_VALUE);
                        instrumentItem.SerialNumber = serialNumbers[side];
                        
                        OfficeSystemFittingSession.Add(instrumentItem);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs the whole save under a UI-blocking context with office-system host events
        /// suspended; the finally block resumes them even when a CancelException leaves. If the
        /// session has no items and no save model was passed, saveModel stays null: no prompt is
        /// shown and PerformSave does not save office data, but it still tries the cloud save.
        /// </summary>
        public void AttemptSave(SessionSaveReason reason,
            SessionSaveModel saveModel = null,
            SessionExitContext exitContext = null,
            Action preSaveAction = null)
        {
            if (reason == SessionSaveReason.Implicit && !IsImplicitSaveEnabled)
                return;

            using (AppController.Instance.AcquireFullUIBlockingContext())
            {
                try
                {
                    OfficeSystemRoot.Instance.SuspendHostEvents();
                    
                    SynchronizeOfficeSystemSession(saveModel?.IsSnapshot ?? false);

                    if (OfficeSystemFittingSession?.Items.Any() == true)
                    {
                        // A caller-supplied save model is kept. Otherwise one is built from the
                        // reason, session, session type and exit context.
                        saveModel = saveModel ?? new SessionSaveModel(reason, OfficeSystemFittingSession,
                            FittingSessionType, exitContext);
                    }

                    var promptRequired = saveModel?.PromptRequired ?? false;

                    // The exit prompt is shown here only when no save prompt will follow: saving
                    // is impossible, or no prompt is required. Choosing Cancel throws
                    // CancelException before PreSaveOrExitSession fires.
                    if (!OfficeSystemRoot.Instance.CanSave
                        || !promptRequired)
                    {
                        // Ensure exit prompt is shown before pre-exit and cancel check
                        if (exitContext?.ExitPrompt != null)
                        {
                            if (SimpleCustomWpfMessageBox.Show(exitContext.ExitPrompt.Message,
                                    exitContext.ExitPrompt.Caption,
                                    exitContext.AllowCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK,
                                    exitContext.ExitPrompt.Icon)
                                == DialogResult.Cancel.ToString())
                            {
                                throw new CancelException();
                            }
                        }
                    }

                    // The event argument is true for implicit saves. Listeners run even when
                    // saving is then skipped because CanSave is false.
                    PreSaveOrExitSession?.Invoke(this, reason == SessionSaveReason.Implicit);

                    if (!OfficeSystemRoot.Instance.CanSave)
                        return;

                    // We do not need to prompt for save when in an active draft session
                    if (!promptRequired ||
                        AppController.Instance.GeneralDialogService.PromptForSave(saveModel))
                    {
                        preSaveAction?.Invoke();
                        PerformSave(saveModel, reason);
                    }
                }
                finally
                {
                    OfficeSystemRoot.Instance.ResumeHostEvents();
                }
            }
        }

        /// <summary>
        /// Office data is written only when the model says a save is required. A snapshot save then
        /// starts a new office session, so later changes do not go into the snapshot. Non-snapshot
        /// saves, including a null model, also save custom programs to the cloud and run the save
        /// prompts for disconnected instruments.
        /// </summary>
        protected void PerformSave(SessionSaveModel saveModel, SessionSaveReason reason)
        {
            try
            {
                if (saveModel?.SaveRequired == true)
                {
                    PerformOfficeSystemSave(saveModel);

                    BasicLogManager.GetLogger(this.GetType()).Info("Save operation succeeded.");

                    if (saveModel.IsSnapshot)
                        StartNewOfficeSystemFittingSession();

                    Saved?.Invoke(this, EventArgs.Empty);
                }

                if (saveModel?.IsSnapshot != true)
                {
                    TrySaveCustomProgramsToCloud(reason == SessionSaveReason.Implicit);
                    AppController.Instance.SessionController.FittingController?.RunSavePromptsForDisconnectedInstruments();
                }
            }
            catch (CancelException)
            {
                BasicLogManager.GetLogger(this.GetType()).Info("Save operation cancelled.");

                throw;
            }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(this.GetType())
                    .Error("Save operation failed; unexpected exception eaten.", e);

                AppController.Instance.GeneralDialogService.AlertToUnableToSave(e);
                throw new CancelException("Canceled due to unexpected exception", e);
            }
        }
        
        /// <summary>
        /// Returns silently unless the fitting is active, cloud-connected and not remote, and there
        /// is cloud data to save. Failure dialogs let the user retry, cancel the cloud part only
        /// (the session save goes on), or choose the option that makes IsLoggedIn throw
        /// CancelException and stop the whole save.
        /// </summary>
        protected void TrySaveCustomProgramsToCloud(bool isDuringSessionExit = false)
        {
            if (FittingController == null ||
                !FittingController.IsInFitting ||
                !FittingController.Model.IsCloudConnectedFitting ||
                FittingController.Model.IsRemoteFitting)
            {
                return;
            }

            IReadOnlyList<CustomPresetUpdateInfo> cloudDataToSave =
                FittingController.Model.GetCloudDataToSave(includeCurrentPreset: true);
            if (cloudDataToSave == null || !cloudDataToSave.Any())
                return;

            AppController appController = AppController.Instance;
            ICloudServiceManager cloudServiceManager = appController.CloudServiceManager;
            ICloudDataService dataService = cloudServiceManager.DataService;

            // Events for a change of current cloud user are suppressed while this block runs; the
            // login prompts below may change the user.
            using (appController.AcquireEventSuppressionContext(SuppressibleEvent.CloudAuthenticationServiceCurrentUserChanged))
            {
                if (!IsLoggedIn())
                    return;

                AsyncHelper.RunSync(() => dataService.RefreshPatientDataAsync());

                // Keeps prompting while the refreshed data still has no enrolled patient id. Each
                // pass checks login again and refreshes, so enrollment done during the prompt is
                // seen.
                while (string.IsNullOrEmpty(dataService.EnrolledPatientId))
                {
                    BasicLogManager.GetLogger(this.GetType()).Info("Saving custom programs failed; patient not enrolled.");

                    // Dialogs are shown through Dispatcher.Invoke so they run on the UI thread and
                    // their result comes back to this method.
                    if (!System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        AppController.Instance.GeneralDialogService.PromptForCloudRequestUnauthorized()))
                    {
                        BasicLogManager.GetLogger(this.GetType()).Info("User canceled saving custom programs.");

                        return;
                    }

                    if (!IsLoggedIn())
                    {
                        BasicLogManager.GetLogger(this.GetType())
                            .Info(
                                "Saving custom programs failed; not logged in. User is continuing with the save.");

                        return;
                    }

                    // We must force a data refresh after login in which patient enrollment is checked.
                    AsyncHelper.RunSync(() => dataService.RefreshPatientDataAsync());
                }

                // Retries the upload until it reports success, the user declines the retry prompt,
                // or the user is found to be logged out.
                while (!AsyncHelper.RunSync(() => dataService.UpdateCustomPresetsAsync(cloudDataToSave)))
                {
                    BasicLogManager.GetLogger(this.GetType()).Info("Saving custom programs failed.");

                    if (!System.Windows.Application.Current.Dispatcher
                        .Invoke(() =>
                            AppController.Instance.GeneralDialogService.PromptForCloudSaveErrorRetry(
                                dialogTitle: UITranslator.GetString(ProFitStringKeys.CUSTOM_PROGRAMS), errorMessage: null))
                    )
                    {
                        BasicLogManager.GetLogger(this.GetType()).Info("User canceled saving custom programs.");

                        return;
                    }
                    
                    if (!IsLoggedIn())
                    {
                        BasicLogManager.GetLogger(this.GetType())
                            .Info(
                                "Saving custom programs failed; not logged in. User is continuing with the save.");

                        return;
                    }
                }
            }

            BasicLogManager.GetLogger(this.GetType()).Info("Saving custom programs succeeded.");

            // Returns true if a cloud user is signed in. If not, a retry dialog is shown; a true
            // answer queues navigation of the fitting controller to another view and throws
            // CancelException, and a false answer returns false so the caller skips the cloud
            // save.
            bool IsLoggedIn()
            {
                if (cloudServiceManager.AuthenticationService.CurrentUser == null)
                {
                    BasicLogManager.GetLogger(this.GetType()).Info("Saving custom programs failed; not logged in.");

                    if (System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        AppController.Instance.GeneralDialogService.PromptForCloudSaveErrorRetry(
                            null, null, isExitingSession: isDuringSessionExit)))
                    {
                        BasicLogManager.GetLogger(this.GetType())
                            .Info("Cancelling save attempt and navigating to the TeleHear screen.");

                        // BeginInvoke queues the navigation, so it runs after the CancelException
                        // has unwound the save.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            (Action) (() => FittingController.NavigateToView(FittingViewType.TeleHear)));

                        throw new CancelException();
                    }

                    BasicLogManager.GetLogger(this.GetType())
                        .Info("Continuing with the save attempt despite failure.");

                    return false;
                }

                BasicLogManager.GetLogger(this.GetType()).Info("Audiologist is logged in!");

                return true;
            }
        }

        /// <summary>
        /// The order matters. SaveNew starts a new session first, fast data is generated before
        /// writing, and notes are cached for tracking after the write. Saving notes only writes the
        /// journal; otherwise the whole session is written. Both use the timestamp from
        /// OfficeSystemFittingSessionDateTimeUtc.
        /// </summary>
        protected void PerformOfficeSystemSave(SessionSaveModel saveModel)
        {
            if(saveModel.SaveNew)
                StartNewOfficeSystemFittingSession();

            OfficeSystemUtil.GenerateFastData(OfficeSystemFittingSession);

            if(saveModel.SaveOnlySessionNotes)
                OfficeSystemFittingSession.SaveJournal(saveModel.CustomDescription, OfficeSystemFittingSessionDateTimeUtc);
            else
                OfficeSystemFittingSession.Save(saveModel.CustomDescription, OfficeSystemFittingSessionDateTimeUtc);
            // The client's cached sessions are read again, so File > Open lists the one just saved.
            OfficeSystemRoot.Instance.CurrentClient?.ResetSessionCache();

            CacheSessionNotesForDataTracking();
        }

        /// <summary>
        /// The bool argument is true for implicit saves.
        /// </summary>
        public event EventHandler<bool> PreSaveOrExitSession;
        public event EventHandler Saved;
        public IOfficeSystemFittingSession OfficeSystemFittingSession
        {
            get
            {
                return _officeSystemFittingSession;
            }

            // Assigning the same instance does nothing. A replaced session loses the dirty handler
            // and its generated timestamp. The handler is called at the end so the window title
            // matches the new session straight away.
            protected set
            {
                if(_officeSystemFittingSession == value)
                    return;

                if(_officeSystemFittingSession != null)
                {
                    _officeSystemFittingSession.IsDirtyChanged -= OnOfficeSystemFittingSessionIsDirtyChanged;
                    _officeSystemFittingSessionDateTimeUtc = null;
                }

                _officeSystemFittingSession = value;

                if(_officeSystemFittingSession != null)
                    _officeSystemFittingSession.IsDirtyChanged += OnOfficeSystemFittingSessionIsDirtyChanged;

                OnOfficeSystemFittingSessionIsDirtyChanged(null, null);
            }
        }

        /// <summary>
        /// A session that was already saved keeps its CreateDateUtc. A new or null session gets one
        /// UtcNow value, which is reused until cleared, so the export filename and the saved
        /// session share the same time.
        /// </summary>
        private DateTime OfficeSystemFittingSessionDateTimeUtc
        {
            get
            {
                if(OfficeSystemFittingSession?.IsNew == false)
                {
                    BasicLogManager.GetLogger(GetType()).Debug($"{nameof(OfficeSystemFittingSessionDateTimeUtc)} returning existing session timestamp: {_officeSystemFittingSession.CreateDateUtc:O}.");
                    return _officeSystemFittingSession.CreateDateUtc;
                }

                if(_officeSystemFittingSessionDateTimeUtc == null)
                {
                    _officeSystemFittingSessionDateTimeUtc = DateTime.UtcNow;
                    BasicLogManager.GetLogger(GetType()).Debug($"{nameof(OfficeSystemFittingSessionDateTimeUtc)} generating session timestamp: {_officeSystemFittingSessionDateTimeUtc:O}.");
                }

                BasicLogManager.GetLogger(GetType()).Debug($"{nameof(OfficeSystemFittingSessionDateTimeUtc)} returning cached session timestamp: {_officeSystemFittingSessionDateTimeUtc:O}.");

                return _officeSystemFittingSessionDateTimeUtc.Value;
            }
        }

        /// <summary>
        /// With resetFittingGuid, the fitting model also gets a new GUID. Clearing the cached
        /// timestamp gives the next new-session save its own creation time.
        /// </summary>
        private void StartNewOfficeSystemFittingSession(bool resetFittingGuid = false)
        {
            if(resetFittingGuid)
                FittingController.Model.FittingId = Guid.NewGuid();

            OfficeSystemFittingSession.Clone();
            _officeSystemFittingSessionDateTimeUtc = null;
            BasicLogManager.GetLogger(GetType()).Debug($"{nameof(OfficeSystemFittingSessionDateTimeUtc)} cleared.");
        }

        /// <summary>
        /// Both parameters are unused; the setter calls this with nulls.
        /// </summary>
        private void OnOfficeSystemFittingSessionIsDirtyChanged(object sender, EventArgs e)
        {
            AppController.Instance.UpdateMainWindowTitle();
        }

        #endregion Implicit Save

        public bool IsNavigating { get; private set; }

        /// <summary>
        /// IsNavigating is true only while the fitting controller navigates. The window title is
        /// refreshed only when navigation succeeds.
        /// </summary>
        internal virtual NavigationResult NavigateToFitting(FittingViewType type)
        {
            IsNavigating = true;
            var navigationResult = FittingController.NavigateToView(type);
            IsNavigating = false;

            if (navigationResult == NavigationResult.Succeeded)
                AppController.Instance.UpdateMainWindowTitle();

            return navigationResult;
        }

        internal abstract NavigationResult NavigateToSelection(SelectionViewType viewType);

        /// <summary>
        /// Must run before StartFitting. A retrieved (not new) session takes its type from its own
        /// simulation and draft flags. A new session takes its type from whether any supported
        /// instrument is virtual.
        /// </summary>
        protected void OnFittingControllerInitialized()
        {
            AudiogramManager.Instance.AudiogramAdded += AudiogramManager_AudiogramChanged;
            AudiogramManager.Instance.AudiogramRemoved += AudiogramManager_AudiogramChanged;
            AudiogramManager.Instance.AudiogramUpdated += AudiogramManager_AudiogramChanged;
            AudiogramManager.Instance.UseEstimatedData += AudiogramManager_AudiogramChanged;

            FittingSessionType = OfficeSystemFittingSession?.IsNew == false
                ? OfficeSystemFittingSession.IsSimulation.GetFittingSessionType(false, OfficeSystemFittingSession.IsDraft)
                : FittingController.Model.SupportedFittingInstruments.Any(i => i.Source == FittingInstrumentSource.Virtual)
                    .GetFittingSessionType(true, false);
        }

        /// <summary>
        /// Session notes are set up first, because later tracking and notes behavior depend on
        /// them. The adjustment engine is reset and the undo stacks are cleared before the engine
        /// is initialized, so no undo history survives from an earlier fitting.
        /// </summary>
        public void StartFitting()
        {
            InitializeSessionNotes();

            FittingController.Model.FittingDataManager.RealTimeCaptureManager.CompositeDataUpdated += SerializedSessionDataSource_Updated;

            foreach (var instrument in FittingController.Model.FittingDataManager.Instruments)
            {
                instrument.FeatureStateChanged += FittingInstrument_FeatureStateChanged;
                instrument.AutoRealEarMeasurementDataManager.Initialize(FittingSessionType);
            }

            FittingController.Model.FittingDataManager.AdjustmentEngine.Reset();
            GlobalFittingData.Instance.UndoMgr.ClearStacks();
            FittingController.Model.FittingDataManager.AdjustmentEngine.Initialize();

            FittingController.Model.FittingDataManager.TrackFittingSessionStart(FittingSessionType, FittingController.Model.FittingId);
        }

        /// <summary>
        /// Audiogram handlers are detached even when the model was never initialized. Ending
        /// tracking comes before the other unsubscriptions, and setting the type to None raises
        /// FittingSessionTypeChanged if it was set.
        /// </summary>
        protected virtual void DisposeFitting()
        {
            AudiogramManager.Instance?.Do(am =>
            {
                am.AudiogramAdded -= AudiogramManager_AudiogramChanged;
                am.AudiogramRemoved -= AudiogramManager_AudiogramChanged;
                am.AudiogramUpdated -= AudiogramManager_AudiogramChanged;
                am.UseEstimatedData -= AudiogramManager_AudiogramChanged;
            });

            if (IsModelInitialized)
            {
                TrackEndFitting();

                FittingController.Model.FittingDataManager.RealTimeCaptureManager.CompositeDataUpdated -= SerializedSessionDataSource_Updated;
                FittingController.Model.SessionNotes?.Do(sn => sn.Updated -= SessionNotes_Updated);

                foreach (var instrument in FittingController.Model.FittingDataManager.Instruments)
                    instrument.FeatureStateChanged -= FittingInstrument_FeatureStateChanged;
            }

            FittingSessionType = FittingSessionType.None;
        }

        /// <summary>
        /// Sends the session end with the cached notes JSON, then clears the cache and the hash so
        /// the next session starts from a fresh baseline.
        /// </summary>
        private void TrackEndFitting()
        {
            if (!IsModelInitialized)
                return;

            FittingController.Model.FittingDataManager.TrackFittingSessionEnd(
                FittingSessionType,
                FittingController.Model.FittingId,
                _cachedSessionNotesForDataTracking);

            _cachedSessionNotesForDataTracking = null;
            _sessionNotesDataTrackingHash = null;
        }

        /// <summary>
        /// Reuses the model's notes if present. Otherwise it creates notes that are read-only for
        /// legacy sessions and seeds them with non-blank fitting comments. The notes are wired to
        /// the model and the adjustment engine, and the data-tracking hash is reset last, so the
        /// loaded notes count as unchanged.
        /// </summary>
        private void InitializeSessionNotes()
        {
            var sessionNotes = FittingController.Model.SessionNotes;

            if (sessionNotes == null)
            {
                sessionNotes = new SessionNotesModel
                {
                    IsReadOnly = OfficeSystemFittingSession?.IsLegacy == true
                };

                if (!string.IsNullOrWhiteSpace(FittingController.Model.FittingComments))
                    sessionNotes.Notes = FittingController.Model.FittingComments;
            }

            sessionNotes.Initialize(FittingSessionType,
                FittingController.Model.FittingInstruments
                    .Convert(fi => fi.DetailsDisplayAdapter));
            sessionNotes.Updated += SessionNotes_Updated;
            FittingController.Model.SessionNotes = sessionNotes;
            FittingController.Model.FittingDataManager.AdjustmentEngine.SessionNotes = sessionNotes;

            sessionNotes.SessionTimestampUtc = OfficeSystemFittingSession?.IsNew == false
                ? OfficeSystemFittingSession.CreateDateUtc
                : DateTime.UtcNow;

            // True when this session's creation date differs from the first client session with
            // the same simulation flag.
            static bool IsLegacyOrIsAPriorNormalFittingSession(IOfficeSystemFittingSession session, FittingSessionType fst)
            {
                return session.CreateDateUtc != OfficeSystemRoot.Instance.CurrentClient.FittingSessions
                    .First(s => s.IsSimulation == fst.IsOrWasSimulation()).CreateDateUtc;
            }

            // The non-short-circuit OR keeps a read-only flag that was already set. Otherwise
            // retrieved notes become read-only when prior-day updates are not allowed and the
            // session was created on another local day, or when it is not the matching first
            // client session. Example: a session retrieved from yesterday, with prior-day updates
            // disallowed, is read-only.
            sessionNotes.IsReadOnly = sessionNotes.IsReadOnly
                                      | (FittingSessionType.IsRetrieved()
                                      && (!OfficeSystemRoot.Instance.AllowsPriorDaySessionUpdates
                                          && OfficeSystemFittingSession.CreateDateUtc.ToLocalTime().Date != DateTime.Today
                                          || IsLegacyOrIsAPriorNormalFittingSession(OfficeSystemFittingSession, FittingSessionType)));

            ResetSessionNotesDataTrackingHash();
        }

        /// <summary>
        /// Example: if the notes JSON hashes to the same value as after the last reset, the cache
        /// becomes null and the end-of-session tracking sends no notes. Any change stores the full
        /// JSON.
        /// </summary>
        private void CacheSessionNotesForDataTracking()
        {
            var sessionNotesJson =
                FittingController.Model.SessionNotes?.ToDataTrackingJson();

            _cachedSessionNotesForDataTracking = sessionNotesJson?.GetHashCode() != _sessionNotesDataTrackingHash
                ? sessionNotesJson
                : default;
        }
        
        private void ResetSessionNotesDataTrackingHash()
        {
            _sessionNotesDataTrackingHash = FittingController.Model.SessionNotes?.ToDataTrackingJson().GetHashCode();
        }

        /// <summary>
        /// Any change to captured real-time data marks every fitting dirty. The dirty-changed
        /// handler then refreshes the window title.
        /// </summary>
        private void SerializedSessionDataSource_Updated(object sender, EventArgs e)
        {
            OfficeSystemFittingSession?.Fittings
                .ForEach(fitting => fitting.SetDirty());
        }

        /// <summary>
        /// Adds a session-notes journal item the first time non-empty notes appear, marks the
        /// journal dirty, and refreshes both notes commands' CanExecute, which depends on note
        /// content.
        /// </summary>
        private void SessionNotes_Updated(object sender, EventArgs e)
        {
            if (OfficeSystemFittingSession != null && OfficeSystemFittingSession.Journal == null && !FittingController.Model.SessionNotes.IsModelEmpty)
                OfficeSystemFittingSession.Add(OfficeSystemLibrary.Instance.ItemFactory.CreateJournal(OfficeSystemJournalSubType.SessionNotes));

            OfficeSystemFittingSession?.Journal?.SetDirty();

            _copySessionNotesToClipboardCommand?.FireCanExecuteChanged();
            _exportSessionNotesCommand?.FireCanExecuteChanged();
        }

        #region Draft Session Management

        private bool ShouldPromoteToActiveDraft => FittingSessionType.IsRetrieved();

        /// <summary>
        /// In sessions that were not retrieved, a feature change only marks that side's fitting
        /// dirty. In retrieved sessions it queues a promotion to active draft on the dispatcher.
        /// Changes that arrive while a promotion is pending are dropped, because the flag is only
        /// cleared in the finally block of the queued work.
        /// </summary>
        private void FittingInstrument_FeatureStateChanged(object sender, EventArgs e)
        {
            if (!ShouldPromoteToActiveDraft)
            {
                OfficeSystemFittingSession?.Fittings[((IFittingInstrument)sender).Side]?.SetDirty();

                return;
            }

            lock (_lockPromotingToActiveDraft)
            {
                if (_isPromotingToActiveDraft)
                    return;

                _isPromotingToActiveDraft = true;
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke(async () =>
            {
                using (await _lockPromotionCriticalSection.LockAsync())
                    try
                    {
                        // Checked again inside the async lock, because an audiogram-triggered
                        // promotion may already have changed the session type.
                        if (ShouldPromoteToActiveDraft)
                        {
                            using (AppController.Instance.AcquireFullUIBlockingContext())
                                TryPromoteToActiveDraft(restoreOriginalStateOnCancel: true);
                        }
                    }
                    finally
                    {
                        lock (_lockPromotingToActiveDraft)
                            _isPromotingToActiveDraft = false;
                    }
            });
        }
        
        /// <summary>
        /// Saves the retrieved session as it was before the adjustments and starts a new
        /// active-draft session that carries the adjusted state. Returns false if the user cancels.
        /// With restoreOriginalStateOnCancel, the original instrument state is restored and the
        /// engine and undo history are reset.
        /// </summary>
        public bool TryPromoteToActiveDraft(bool restoreOriginalStateOnCancel)
        {
            Pair<IVirtualHearingAid> postAdjustmentSnapshot = null;

            using (var exitContext = AppController.Instance.InitializeSessionExitContext(false, allowCancel: true,
                exitPrompt: new SessionExitPrompt(
                    UITranslator.GetString(ProFitStringKeys.UNSAVED_CHANGES_WARNING_TITLE),
                    UITranslator.GetString(ProFitStringKeys.UNSAVED_CHANGES_WARNING_MESSAGE))))
            {
                try
                {
                    // Pause draft save and promote in case of cancellation.
                    AttemptSave(
                        SessionSaveReason.Implicit,
                        exitContext: exitContext,
                        preSaveAction: () =>
                        {
                            // The adjusted state is captured first and the original is restored
                            // second, so the implicit save writes the unmodified retrieved
                            // session. If the save returns early (for example when CanSave is
                            // false), this never runs, the snapshot stays null and no adjusted
                            // state is reapplied.
                            postAdjustmentSnapshot = SnapshotCurrentInstrumentState();
                            RestoreOriginalInstrumentState();
                        });
                }
                catch (CancelException)
                {
                    if (restoreOriginalStateOnCancel)
                    {
                        RestoreOriginalInstrumentState();

                        FittingController.Model.FittingDataManager.AdjustmentEngine.Reset();
                        GlobalFittingData.Instance.UndoMgr.ClearStacks();
                    }

                    return false;
                }
            }

            // Everything below runs only after a successful save. Tracking of the old session ends
            // before the fitting GUID is replaced, and a new tracking session starts at the end
            // with the promoted type.
            TrackEndFitting();
            
            if (postAdjustmentSnapshot != null)
                RestoreInstrumentState(postAdjustmentSnapshot.SupportedSide, side => postAdjustmentSnapshot[side]);

            StartNewOfficeSystemFittingSession(resetFittingGuid: true);

            foreach (var fitting in OfficeSystemFittingSession.Fittings)
                fitting.UpdateSubType(OfficeSystemFittingSubType.ActiveDraft);

            FittingSessionType = FittingSessionType.PromoteToActiveDraft();
            OfficeSystemRoot.Instance.CurrentClient?.ResetSessionCache();

            // The notes are reset for the new session type before the hash, so the reset notes
            // count as the unchanged baseline.
            FittingController.Model.SessionNotes.Reset(FittingSessionType);
            ResetSessionNotesDataTrackingHash();

            FittingController.Model.FittingDataManager.RealTimeCaptureManager.DeleteAllCaptureCurves();

            foreach (var instrument in FittingController.Model.FittingInstruments)
            {
                instrument.AutoRealEarMeasurementDataManager?.ClearCachedMeasurementData();
                instrument.AutoRealEarMeasurementDataManager?.Initialize(FittingSessionType);
            }
            
            FittingController.Model.FittingDataManager.AdjustmentEngine.Activate();

            FittingController.Model.FittingDataManager.TrackFittingSessionStart(FittingSessionType, FittingController.Model.FittingId);

            return true;
        }

        /// <summary>
        /// For each applicable side, builds an independent virtual hearing aid from the current
        /// one's serialized parameter values, configuration key, versions, patient data and target
        /// preferences. Each side's build runs on the thread pool and is awaited with a blocking
        /// wait. The snapshot therefore does not share state with instruments that are restored
        /// afterward.
        /// </summary>
        private Pair<IVirtualHearingAid> SnapshotCurrentInstrumentState()
        {
            Pair<IVirtualHearingAid> snapshot = new Pair<IVirtualHearingAid>();
            FittingController.Model.SupportedSide.DoForApplicableDORMEREX2Sides(side =>
            {
                Task.Run(() =>
                {
                    IFittingInstrument instrument = FittingController.Model.FittingDataManager.Instruments[side];
                    IVirtualHearingAid sourceVha = instrument.VirtualHearingAid;
                    VirtualHearingAidFactory factory = new VirtualHearingAidFactory(TeldeLiaDataPath.CommonInstance, NGDataUtils.RepositoryContainer, options: VhaUtils.CreateFactoryOptions());
                    TargetPreferences targetPreferences = new TargetPreferences(instrument.ModelAndTargetParameters.BinauralCorrection, instrument.ModelAndTargetParameters.AirBoneGapCorrectionPercentage);
                    SimulationSpecifiedValueInitialParameterValueProvider serializedParameterValuesProvider = new SimulationSpecifiedValueInitialParameterValueProvider(sourceVha.SerializationOrchestrator.Serialize());
                    snapshot[side] = factory.CreateVirtualHearingAid(sourceVha.HearingAidConfiguration.ToHearingAidConfigurationKey(), sourceVha.FirmwareConfigurationVersion,
                        sourceVha.LogicalParameterInterfaceVersion, serializedParameterValuesProvider, sourceVha.VirtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                        PatientDataProvider.Instance.GetPatientData(), targetPreferences);
                }).GetAwaiter().GetResult();
            });

            return snapshot;
        }

        /// <summary>
        /// Looks up each fitting's stored item by id in the office library and takes the virtual
        /// hearing aid deserialized from its data, which holds the state as last saved.
        /// </summary>
        private void RestoreOriginalInstrumentState()
        {
            var originalFittings = OfficeSystemFittingSession.Fittings
                .Convert(fitting => new OfficeSystemFitting(OfficeSystemLibrary.Instance.FindItem(fitting.Id)));

            RestoreInstrumentState(originalFittings.SupportedSide, side =>
                ((IFittingStateSerializer) ((OfficeSystemXmlItem) originalFittings[side]).Data).DeserializedMHAC.HearingAidController.VirtualHearingAid);
        }

        /// <summary>
        /// Runs inside a binaural event transaction. The feature-state handler is detached for each
        /// side during the restore, so restoring does not mark fittings dirty or start another
        /// promotion.
        /// </summary>
        private void RestoreInstrumentState(FittingSide side, Func<Side, IVirtualHearingAid> getVHA)
        {
            using (FittingController.Model.FittingDataManager.CreateBinauralEventTransaction())
            {
                foreach (var sideToRestore in side.GetSingleDormerex2SideIterator())
                {
                    var sourceVha = getVHA(sideToRestore);
                    
                    var instrument = FittingController.Model.FittingDataManager.Instruments[sideToRestore];
                    instrument.FeatureStateChanged -= FittingInstrument_FeatureStateChanged;

                    FittingController.Model.FittingDataManager.RestoreInitialInstrumentState(sideToRestore, sourceVha);

                    instrument.FeatureStateChanged += FittingInstrument_FeatureStateChanged;
                }
            }
        }

        #endregion Draft Session Management

        #region Audiogram to Adjustment

        /// <summary>
        /// The guard is checked before and again after taking the promotion lock, because disposal
        /// or a mode change can happen while waiting. Sides are then removed if they have in-situ
        /// audiograms, if the translated and untranslated data are both unchanged, or if the user
        /// rejects them. A retrieved session is promoted before anything is applied.
        /// </summary>
        private void AudiogramManager_AudiogramChanged(object sender, AudiogramEventArgs e)
        {
            if (IsDisposed || !IsModelInitialized || AppController.Instance.IsInSetToShipSettings || AppController.Instance.IsInSwapFit)
                return;

            var changedSide = e.Side.Intersect(FittingController.Model.SupportedSide);

            using (_lockPromotionCriticalSection.Lock())
            {
                if (IsDisposed || !IsModelInitialized || AppController.Instance.IsInSetToShipSettings || AppController.Instance.IsInSwapFit)
                    return;

                changedSide.GetSingleDormerex2SideIterator().ForEach(side =>
                {
                    // If in-situ measurement has already been done
                    // Do NOT apply the loaded audiograms
                    if (FittingController.Model.FittingDataManager.GetIsAudiogramInSitu(side))
                        changedSide = changedSide.RemoveSide(side);
                });

                if (changedSide == FittingSide.None)
                    return;

                var newAudiogram = new Pair<IAudiogram>(
                    changedSide.IsSideIncluded(Side.Left) ? e.NewLeftAudiogram : null,
                    changedSide.IsSideIncluded(Side.Right) ? e.NewRightAudiogram : null);
                // Estimated points for the current fitting formula are added before comparing, so
                // points that are only estimated do not count as a change.
                var comparisonAudiogram = newAudiogram.Convert((a, side) =>
                    a.AddEstimatedPoints(FittingController.Model.SideContexts[side].CurrentFittingFormula));

                // Only HUD changes
                FittingSide cosmeticOnlySide = FittingSide.None;
                // Example: left differs only in untranslated data and is marked cosmetic; right
                // differs in translated data. Only right is prompted for, and if the user
                // declines, only left is applied.
                changedSide.GetSingleDormerex2SideIterator().ForEach(side =>
                {
                    if (CommonFittingDataFunctions.IsEntireTranslatedAudiogramSideEqual(FittingController.Model.FittingInstruments[side]
                            .Audiogram, comparisonAudiogram[side]))
                    {
                        if (CommonFittingDataFunctions.IsEntireUntranslatedAudiogramSideEqual(
                                FittingController.Model.FittingInstruments[side].Audiogram, comparisonAudiogram[side]))
                            changedSide = changedSide.RemoveSide(side);
                        else
                            cosmeticOnlySide = cosmeticOnlySide.AddSide(side);
                    }
                });

                if (changedSide == FittingSide.None)
                    return;

                // We are only going to prompt if this fitting is NOT cosmetic only.
                var sideToCheck = changedSide.RemoveSide(cosmeticOnlySide);
                // When ShowAlertDialog is false, the changes are applied without asking.
                if (sideToCheck != FittingSide.None && e.ShowAlertDialog &&
                    !FittingController.CurrentView.PromptToAcceptAudiogramChange(sideToCheck, e.ChangeType))
                {
                    changedSide = changedSide.RemoveSide(sideToCheck);
                }

                if (changedSide == FittingSide.None)
                    return;

                // If the new audiogram is actually different from the existing one(s), we need to promote to active draft
                if (ShouldPromoteToActiveDraft && !TryPromoteToActiveDraft(restoreOriginalStateOnCancel: false))
                    return;

                bool isAudiogramInvalid = false;
                changedSide.GetSingleDormerex2SideIterator().ForEach(side =>
                {
                    SideContext sideContext = FittingController.Model.SideContexts[side];

                    var validationMode = sideContext.CurrentFittingFormula;
                    // An invalid audiogram is filled with estimated points for the formula and
                    // applied anyway. The alert is queued on the dispatcher after all sides have
                    // been set.
                    bool isValid = newAudiogram[side].IsValid(validationMode);
                    if (!isValid)
                        newAudiogram[side] = newAudiogram[side].AddEstimatedPoints(validationMode);

                    FittingController.Model.FittingDataManager.SetMainAudiogram(newAudiogram[side], side, AudiogramMode.Traditional, true);

                    // For a partial CROS configuration, the same audiogram is also set as the main
                    // audiogram of the other side.
                    if (sideContext.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.PartialCROS)
                    {
                        Side otherSide = side.OtherSide();

                        FittingController.Model.FittingDataManager.SetMainAudiogram(newAudiogram[side],
                            otherSide, AudiogramMode.Traditional, true);
                    }
                    isAudiogramInvalid |= !isValid;
                });

                if (isAudiogramInvalid)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                        AppController.Instance.GeneralDialogService.AlertToInvalidAudiogram());
                }
            }
        }

        #endregion Audiogram to Adjustment

        #region Commands

        /// <summary>
        /// Created once and cached, so SessionNotes_Updated can raise CanExecuteChanged on the same
        /// instance. It can run only when the notes have content. The client name is "Last First"
        /// when both parts exist, otherwise whichever exists, otherwise the translated
        /// unknown-patient text.
        /// </summary>
        public ICommand ExportSessionNotesCommand => _exportSessionNotesCommand ?? (_exportSessionNotesCommand = new DelegateCommand(_ =>
        {
            var rtfContent = FittingController.Model.SessionNotes.Markdown.MarkdownToRTF();

            var officeSystemClientFirstName = OfficeSystemManager.CurrentRoot.CurrentClient?.FirstName;
            var officeSystemClientLastName = OfficeSystemManager.CurrentRoot.CurrentClient?.LastName;
            var clientName = !string.IsNullOrWhiteSpace(officeSystemClientFirstName) && !string.IsNullOrWhiteSpace(officeSystemClientLastName)
                ? $"{officeSystemClientLastName} {officeSystemClientFirstName}"
                : !string.IsNullOrWhiteSpace(officeSystemClientFirstName)
                    ? officeSystemClientFirstName
                    : !string.IsNullOrWhiteSpace(officeSystemClientLastName)
                        ? officeSystemClientLastName
                        : UITranslator.GetString(ProFitStringKeys.UNKNOWN_PATIENT);
            List<string> filenameItems =
            [
                clientName,
                UITranslator.GetString(ProFitStringKeys.FITTING_SESSION_NOTES),
                OfficeSystemFittingSessionDateTimeUtc.ToLocalTime().ToString("yyyy-dd-MM_HH-mm-ss",
                    CultureInfo.InvariantCulture)
            ];

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = Directory.Exists(_hiddenUserPrefs.SessionNotesExportPath)
                    ? _hiddenUserPrefs.SessionNotesExportPath
                    : _defaultExportPath,
                DefaultExt = ".rtf",
                FileName = string.Join(" - ", filenameItems),
                Filter = "RTF|*.rtf",
                OverwritePrompt = true
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    File.WriteAllBytes(saveFileDialog.FileName, rtfContent);

                    var directory = Path.GetDirectoryName(saveFileDialog.FileName);
                    // The folder is remembered and committed only when it differs, ignoring case,
                    // from both the stored folder and Documents.
                    if (!_hiddenUserPrefs.SessionNotesExportPath.Equals(directory, StringComparison.OrdinalIgnoreCase) &&
                        !_defaultExportPath.Equals(directory, StringComparison.OrdinalIgnoreCase))
                    {
                        _hiddenUserPrefs.SessionNotesExportPath = directory;
                        UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                    }
                }
                catch (Exception e)
                {
                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.SESSION_NOTE_EXPORT_ERROR_MESSAGE),
                        UITranslator.GetString(ProFitStringKeys.SESSION_NOTE_EXPORT_ERROR_MESSAGE_CAPTION),
                        MessageBoxButtons.OK,
                        CustomMessageBoxIcon.Error);
                    BasicLogManager.GetLogger(GetType()).Error("Session notes export failed.", e);
                }
            }
        }, _ => FittingController.Model.SessionNotes?.IsContentEmpty == false));

        /// <summary>
        /// Puts the notes on the clipboard as RTF, decoded from the converted bytes as UTF-8, and
        /// as Unicode plain text. With copy: true the data stays on the clipboard after the
        /// application exits.
        /// </summary>
        public ICommand CopySessionNotesToClipboardCommand => _copySessionNotesToClipboardCommand ?? (_copySessionNotesToClipboardCommand = new DelegateCommand(_ =>
        {
            DataObject clipboardData = new DataObject();

            clipboardData.SetData(DataFormats.Rtf, Encoding.UTF8.GetString(FittingController.Model.SessionNotes.Markdown.MarkdownToRTF()));
            clipboardData.SetData(DataFormats.UnicodeText, FittingController.Model.SessionNotes.ToPlainText());

            Clipboard.SetDataObject(clipboardData, copy: true);
        }, _ => FittingController.Model.SessionNotes?.IsContentEmpty == false));

        #endregion
    }
}
