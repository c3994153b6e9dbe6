using System;
using System.Linq;
using System.Threading.Tasks;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.MVC
{
	/// <summary>
    /// A session controller that controls the flow of the selection-fitting
    /// parts of the MVC app.
    /// </summary>
    public class SelectProductsSessionController : SessionControllerBase
    {
        #region Private Fields
        private SelectionController _selectionController;
        private PediatricOptions _PediatricOptions;
        private WirelessOptions _WirelessOptions;

        /// <summary>
        /// The component that watches the audiogram to find when the patient (and audiogram) changes.
        /// </summary>
        private readonly AudiogramChangeWatcher _audiogramChangeWatcher = new AudiogramChangeWatcher();
        private string _SpecialInstructionsForPediatricOptionsAndWirelessOptions = String.Empty;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectProductsSessionController"/> class.
        /// </summary>
        /// <param name="parent">The System Root</param>
        public SelectProductsSessionController(AppController parent)
            : base(parent)
        {
            // These handlers stay attached to the singleton until Dispose, so the controller must
            // be disposed or it will stay reachable.
            OfficeSystemRoot.Instance.PatientChanged += OnPatientChangedOrUpdated;
            OfficeSystemRoot.Instance.PatientUpdated += OnPatientChangedOrUpdated;
            _audiogramChangeWatcher.AudiogramChanged += OnPatientChangedOrUpdated;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectProductsSessionController"/> class from a retrieved fitting
        /// </summary>
        public SelectProductsSessionController(AppController parent, IOfficeSystemFittingSession retrievedSession)
            : this(parent)
        {
            // A retrieved session is required here; use the other constructor to start from an
            // empty selection.
            retrievedSession.ThrowIfNull("retrievedSession");
            // The selection is restored before the session is assigned, so the hearing aids come
            // from the retrieved session.
            SelectionController.SetCurrentSelection(retrievedSession.HearingAids);
            OfficeSystemFittingSession = retrievedSession;
        }

        /// <summary>
        /// Disposes the session controller.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing first keeps patient or audiogram events from resetting a session that
            // is being torn down.
            OfficeSystemRoot.Instance.PatientChanged -= OnPatientChangedOrUpdated;
            OfficeSystemRoot.Instance.PatientUpdated -= OnPatientChangedOrUpdated;
            _audiogramChangeWatcher.AudiogramChanged -= OnPatientChangedOrUpdated;
            // The watcher is disposed only after the handler is removed.
            _audiogramChangeWatcher.Dispose();

            // Current fitting shouldn't be removed from the current choice list
            // because it lives OUTSIDE the fitting session
            DisposeFitting();
            // The selection controller is disposed after the fitting, because DisposeFitting
            // reaches it through _selectionController.
            DisposeSelectionController();
            // The image cache is cleared only after both controllers are gone, since both use
            // product images.
            ProductImageUtils.ClearImageCache(); // Both selection and fitting controllers use product images
            base.Dispose();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Implements <see cref="ISessionController.IsModelInitialized"/>.
        /// </summary>
        public override bool IsModelInitialized { get { return _selectionController?.IsFittingControllerInitialized ?? false; } }

        /// <summary>
        /// Gets the fitting controller for this session.
        /// </summary>
        public override FittingController FittingController
        {
            // Reading this creates the selection controller if none exists.
            get { return SelectionController.FittingController; }
        }
        #endregion

        #region Public Methods

        protected override void DisposeFitting()
        {
            base.DisposeFitting();
            // The base class releases its own fitting state first. Then the selection controller
            // drops its fitting controller so the fitting can be collected.
            _selectionController?.DisposeFittingController(); // Must dispose of selection here or it will hold onto the fitting controller 
        }

        /// <summary>
        /// Gets the selection controller for this session.
        /// </summary>
        public SelectionController SelectionController
        {
            // The selection controller is created lazily. After DisposeSelectionController, the
            // next access builds a new one.
            get { return _selectionController ?? (_selectionController = new SelectionController(this)); }
        }

        private void DisposeSelectionController()
        {
            _selectionController?.Dispose();
            _selectionController = null;
        }

        /// <summary>
        /// Overload of <see cref="ISessionController.NavigateToSelection"/> that adds other commands
        /// based on the current <see cref="SelectionViewType"/>.
        /// </summary>
        /// <param name="viewType"></param>
        /// <returns></returns>
        internal override NavigationResult NavigateToSelection(SelectionViewType viewType)
        {
            return SelectionController.NavigateToView(viewType);
        }

        /// <summary>
        /// Overload of <see cref="ISessionController.NavigateToFitting"/> that adds other commands
        /// based on the current <see cref="FittingViewType"/>.
        /// </summary>
        /// <param name="viewType"></param>
        /// <returns></returns>
        internal override NavigationResult NavigateToFitting(FittingViewType viewType)
        {
            if (!IsModelInitialized)
            {
                // A fitting can start only from a retrieved session or from at least one side with
                // a product chosen. Otherwise the user is alerted and the navigation is cancelled
                // by throwing.
                if (OfficeSystemFittingSession == null && !SelectionController.Model.SelectionManager.Selections.Any(s => s.HasSelection))
                {
                    CurrentView.AlertToCannotStartFittingWithoutSelection();
                    throw new CancelException();
                }

                // Piggyback .net connection setup with fitting setup.
                AppController.Instance.CommunicationsController.ProgrammerManager.SetCurrentProgrammer(null);
                // Programmer cleanup runs in the background and is not awaited, so fitting setup
                // goes on while non-fitting programmers are released.
                Task.Run(() => AppController.Instance.CommunicationsController.CleanupAllNonFittingProgrammers());

                // We haven't created a model to fit with, so need to do this flow

                // Undo is turned off while initializing the fitting.
                using (GlobalFittingData.Instance.UndoMgr.AcquireIgnoreTransactionsScope())
                {
                    // The fitting condition is built asynchronously but awaited here, so the
                    // fitting is initialized before the view is entered. Undo transactions are
                    // ignored for this whole block, so initialization cannot be undone step by
                    // step.
                    FittingController.InitializeFitting(SelectionController.CreateFittingConditionAsync(OfficeSystemFittingSession).AwaitSynchronously());
                    OnFittingControllerInitialized();
                    // Best-fit runs after the fitting-initialized notification, so listeners see
                    // the initialized model before any simulated best fit changes it.
                    FittingController.Model.RunBestFitInitializeIfSimulation(FittingController.Model.PediatricGroup);
                }
                // StartFitting runs only on the first entry. Later navigations skip this block
                // because IsModelInitialized is then true.
                StartFitting();
            }

            return base.NavigateToFitting(viewType);
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Return whether or not the automatic save to Office System should be made this time.
        /// This one must wait until we are no logner in selection before the system is ready to save.
        /// </summary>
        protected override bool IsImplicitSaveEnabled
        {
        	// Implicit saves happen only while a fitting view is active, never during selection.
        	get { return Parent.ActiveView is IFittingView; }
        }
        /// <summary>
        /// Event handler for the Selection Controller's SelectionChanged Event
        /// </summary>
        /// <param name="sender">Selection Model that experienced the Selection Changed Event</param>
        /// <param name="side">Side that was changed</param>
        protected void OnSelectionChanged(object sender, Side side)
        {
            // reset the Session
            ResetSession();
        }

        /// <summary>
        /// Event handler for any demographic updates that would invalidate the current fitting session
        /// </summary>
        /// <param name="sender">PatientId that experienced the Demographic update</param>
        /// <param name="e">Any Arguments</param>
        protected void OnPatientChangedOrUpdated(object sender, EventArgs e)
        {
            // Reset the fitting session here when the patient is cleared.
            // For shoppping modes, clear the fitting session when the patient is changed. To clear the 
            // 'settings' use the button from the 'Your Selections' view.
            if (!IsModelInitialized)
            {
                // Nothing has been built yet, so there is no fitting to reset.
                return;
            }

            // Do not reset the session when in a fitting mode, as the session would be lost if
            // the patient changed during an autofit. The session gets reset when entering the
            // selection view.
            if (Parent.ActiveView is IFittingView)
            {
                return;
            }

            // Reset the session for a shopping mode, as recalling a shopping session needs the
            // patient's demographics for the customer orders.
            ResetSession();
        }

        public void ResetSession()
        {
            // The session is cleared before the fitting is disposed, so the next fitting starts
            // without a linked office-system session.
            OfficeSystemFittingSession = null;
            DisposeFitting();
        }

        protected override void SynchronizeOfficeSystemSession(bool isSnapshot)
        {
            if (OfficeSystemFittingSession == null)
            {
                // An empty session is created on first sync so the base class and the hearing-aid
                // sync always have a target.
                OfficeSystemFittingSession = new ProFit.OfficeSystem.OfficeSystem.Items.OfficeSystemFittingSession(Array.Empty<IOfficeSystemItem>());
            }
            base.SynchronizeOfficeSystemSession(isSnapshot);
            // Retrieved sessions keep their stored hearing aids. Only new sessions copy them from
            // the current selection.
            if (!FittingSessionType.IsRetrieved())
            {
                SelectionController.Model.SynchronizeOfficeSystemHearingAids(OfficeSystemFittingSession);
            }
        }
        #endregion

        #region Pediatric Options 
        public PediatricOptions PediatricOptions
        {
            get
            {
                if (_PediatricOptions == null)
                {
                    _PediatricOptions = new PediatricOptions();
                }
                return _PediatricOptions;
            }
        }
        #endregion

        #region Wireless Options 
        public WirelessOptions WirelessOptions
        {
            get
            {
                if (_WirelessOptions == null)
                {
                    // The options hold the selection manager from the first access. If the
                    // selection controller is later recreated, ClearWirelessOptions must be called
                    // to pick up the new manager.
                    _WirelessOptions = new WirelessOptions(SelectionController.Model.SelectionManager);
                }
                return _WirelessOptions;
            }
        }
        #endregion

        #region Pediatric and Wireless Options 
        /// <summary>
        /// The options are rebuilt with their defaults on next access. For pediatric options this
        /// also reads the current patient age group again.
        /// </summary>
        public void ClearPediatricOptions()
        {
            _PediatricOptions = null;
        }

        public void ClearWirelessOptions()
        {
            _WirelessOptions = null;
        }

        public string SpecialInstructionsForPediatricOptionsAndWirelessOptions
        {
            get
            {
                return _SpecialInstructionsForPediatricOptionsAndWirelessOptions;
            }
            set
            {
                _SpecialInstructionsForPediatricOptionsAndWirelessOptions = value;
            }
        }
        #endregion

    }

    public class PediatricOptions
    {
        #region Fields

        public enum PediatricCareKit
        {
            /// <summary>
            /// The values start at 1, so a default(PediatricCareKit) of 0 matches no named member.
            /// </summary>
            None = 1,
            Manufacturer = 2
        }

        public readonly string GROUP_NAME = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PEDIATRIC_OPTIONS);
        public readonly string PEDIATRIC_CARE_KIT_NAME = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PEDIATRIC_CARE_KIT);
        public readonly string PEDIATRIC_CARE_KIT_TYPE_NONE = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NONE);

        private const int CATALOG_ID__ZENROVIO_USA = 1;
        private const int CATALOG_ID__ZENROVIO_CANADA = 11;
        private const int CATALOG_ID__ZENROVIO_VA = 102;
        private const int CATALOG_ID__AUDIO_SYNCH_GENERAL_USA = 667;
        
        #endregion

        #region Constructor/Destructor

        public PediatricOptions()
        {
            // Set the default option if required
            SelectedPediatricCareKit = PediatricCareKit.None;

            // Determine if the patient is pediatric (in which case we will display the widget)
            PatientAgeGroup patientAgeGroup = BirthDateManager.OfficeSystemPediatricGroup;
            
            // Any age group other than Adult counts as pediatric.
            Pediatric = (patientAgeGroup != PatientAgeGroup.Adult);

            // Set the ManufacturerName
            int catalogId = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetCatalogID(TranslationContext.CurrentTargetAudience);           
            // For any other catalog ID, ManufacturerName stays null. In that case ToString returns
            // empty even when the Manufacturer kit is chosen.
            switch (catalogId)
            {
                case CATALOG_ID__ZENROVIO_USA:
                case CATALOG_ID__ZENROVIO_CANADA:
                case CATALOG_ID__ZENROVIO_VA:
                    ManufacturerName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ZENROVIO);
                    break;
                case CATALOG_ID__AUDIO_SYNCH_GENERAL_USA:
                    ManufacturerName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AUDIO_SYNC);
                    break;
            }
        }

        #endregion

        #region Static Methods

        public static bool SupportsPediatricCareKit()
        {
            Manufacturer manufacturer = ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer;
            String targetAudience = new GeneralAccessUserPreferencesFacade().TargetAudience;
            String locale = new GeneralAccessUserPreferencesFacade().Locale;
            // Only the Audio_Sync manufacturer qualifies, and only for the Default, Zenrovio Canada
            // or VA target audience, matched without regard to case. The locale is read but does
            // not affect the result.
            if (manufacturer == Manufacturer.Audio_Sync &&
                targetAudience.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (manufacturer == Manufacturer.Audio_Sync &&
                    targetAudience.Equals("Zenrovio Canada", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else if (manufacturer == Manufacturer.Audio_Sync &&
                    targetAudience.Equals("VA", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Public Properties

        public PediatricCareKit SelectedPediatricCareKit { get; set; }

        public Boolean Pediatric { get; set; }

        public String ManufacturerName { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The result is order text. It is empty unless the patient is pediatric, the Manufacturer
        /// kit is chosen and a manufacturer name is known. For example, the result reads "&lt;care
        /// kit name&gt; - &lt;manufacturer name&gt;".
        /// </summary>
        public override String ToString()
        {
            if (Pediatric)
            {
                String type = String.Empty;
                if (SelectedPediatricCareKit == PediatricCareKit.Manufacturer)
                {
                    type = ManufacturerName;
                }

                if (!String.IsNullOrEmpty(type))
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                        "{0} - {1}", PEDIATRIC_CARE_KIT_NAME, type);
                }
            }
            return String.Empty;
        }

        #endregion
    }

    public class WirelessOptions
    {
        #region Fields

        /// <summary>
        /// The values start at 1 to match PediatricCareKit. None is the default set by the
        /// constructor.
        /// </summary>
        public enum RemoteControl
        {
            None = 1,
            Basic = 2,
            Intermediate = 3,
            Advanced = 4
        }

        private ProductSelectionManager _productSelectionManager;

        public readonly string GROUP_NAME = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.WIRELESS_OPTIONS_TITLE);
        public readonly string REMOTE_CONTROL_NAME = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.REMOTE_CONTROL);
        public readonly string REMOTE_CONTROL_TYPE_NONE = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NONE_REMOTE);
        public readonly string REMOTE_CONTROL_TYPE_BASIC = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.BASIC_REMOTE); 
        public readonly string REMOTE_CONTROL_TYPE_INTERMEDIATE = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.INTERMEDIATE_REMOTE); 
        public readonly string REMOTE_CONTROL_TYPE_ADVANCED = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ADVANCED_REMOTE); 
        public readonly string AUDIO_STREAMER_NAME = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.STREAMER);

        #endregion

        #region Constructor/Destructor

        public WirelessOptions(ProductSelectionManager productSelectionManager)
        {
            SelectedRemoteControl = RemoteControl.None;
            AudioStreamer = false;

            _productSelectionManager = productSelectionManager;
        }
        #endregion

        #region Public Properties

        public RemoteControl SelectedRemoteControl { get; set; }

        public Boolean AudioStreamer { get; set; }

        /// <summary>
        /// Wireless options are shown only when the manager has at least one selection entry,
        /// whether or not a product is chosen in it.
        /// </summary>
        public Boolean IsVisible
        {
            get
            {
                var manager = _productSelectionManager;
                return manager != null && manager.Selections.Any();
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The result is order text. RemoteControl.None gives no remote part. With a remote and the
        /// streamer, the result reads "&lt;streamer&gt;, &lt;remote&gt; - &lt;type&gt;". With only
        /// one of them, just that part is shown. With neither, or when not visible, the result is
        /// empty.
        /// </summary>
        public override String ToString()
        {
            if (IsVisible)
            {
                String type = String.Empty;
                if (SelectedRemoteControl == RemoteControl.Basic)
                {
                    type = REMOTE_CONTROL_TYPE_BASIC;
                }
                else if (SelectedRemoteControl == RemoteControl.Intermediate)
                {
                    type = REMOTE_CONTROL_TYPE_INTERMEDIATE;
                }
                else if (SelectedRemoteControl == RemoteControl.Advanced)
                {
                    type = REMOTE_CONTROL_TYPE_ADVANCED;
                }

                if (!String.IsNullOrEmpty(type) && AudioStreamer)
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                        "{0}, {1} - {2}", AUDIO_STREAMER_NAME, REMOTE_CONTROL_NAME, type);
                }
                else if (!String.IsNullOrEmpty(type) && !AudioStreamer)
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                        "{0} - {1}", REMOTE_CONTROL_NAME, type);
                }
                else if (String.IsNullOrEmpty(type) && AudioStreamer)
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                        "{0}", AUDIO_STREAMER_NAME);
                }
            }
            return String.Empty;
        }

        #endregion
    }
}
