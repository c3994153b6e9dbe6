/*
 * Shows the initialization status of the feedback cancellation feature for each ear and decides
 * which status panels are visible: binaural, right or left. The constructor fixes the feature name
 * and whether the feature is supported. RefreshAFIStatus reads each side's
 * FeedbackCancellerInitializationState, turns it into translated text, and derives the visibility
 * flags from the current side, the supported side and the CROS transmitter side. While the view is
 * active, a refresh is triggered by memory index changes, connection status changes, fitting data
 * changes, CurrentSide changes and progress events from each side's initialization service.
 * SetActive subscribes to these sources and SetInactive removes the subscriptions.
 */
using System;
using System.ComponentModel.Composition;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    /// <summary>
    /// Exported as NonShared, so MEF creates a new instance for every import, and each instance
    /// keeps its own subscriptions and visibility state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AFIViewModel : AdjustmentFittingViewModel
    {
        #region private fields

        /// <summary>
        /// Holds only the last tooltip built by PushButtonToolTip; the getter replaces it on every
        /// read.
        /// </summary>
        BinauralToolTip _pushButtonToolTip;

        #endregion

        #region Construction

        /// <summary>
        /// If the current instrument has no virtual hearing aid, FeatureName stays null and
        /// IsSupported stays false, so GetFBCState reports Initialized for both sides. IsSupported
        /// needs both the BirthDateManager flag and the component support check. It is fixed here
        /// and is not re-evaluated on memory or connection changes.
        /// </summary>
        [ImportingConstructor]
        public AFIViewModel(IFittingViewModelContext context) : base(context)
        {
            IFittingInstrument instrument = GetACurrentFittingInstrument();
            if (instrument.VirtualHearingAid != null)
            {
                FeatureName = FittingDataManager.GetWinningTranslatedSynonym(Synonyms.FeedbackCancellerName, false);
                IsSupported = BirthDateManager.IsFBCInitializationSupported &&
                              instrument.VirtualHearingAid.IsComponentSupported<IFeedbackCancellationFeature>(false);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Import to morph component for memory change event notifications
        /// </summary>
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        public bool IsSupported { get; }

        public string FeatureName { get; }

        /// <summary>
        /// Computed on every read rather than cached: each read builds a new BinauralToolTip from
        /// the current state of both instruments, so the tooltip reflects changes without needing a
        /// property change notification.
        /// </summary>
        public BinauralToolTip PushButtonToolTip
        {
            get
            {
                Pair<string> status = new(string.Empty, string.Empty);
                FittingSide statusMask = FittingSide.None;
                // Only the sides yielded by GetSingleDormerex2SideIterator for CurrentSide get a
                // status; any other side keeps string.Empty and stays out of statusMask.
                foreach (Side side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    status.SetValue(side, ConvertFBCStateToStatus(GetFBCState(GetInstrument(side))));
                    // A side joins the mask only when its translated text is non-empty, so a
                    // translation that resolves to an empty string leaves that side unmarked.
                    if (status.GetValue(side) != string.Empty)
                    {
                        statusMask = statusMask.AddSide(side);
                    }
                }

                // Both texts are passed by side whether or not they were filled in; the mask tells
                // the tooltip which of them are valid.
                _pushButtonToolTip = new BinauralToolTip(statusMask,
                    FeatureName,
                    status.GetValue(FittingSide.Left),
                    status.GetValue(FittingSide.Right),
                    CrosTransmitterSide);

                return _pushButtonToolTip;
            }
        }

        #region StatusSidesAreDifferent

        bool _statusSidesAreDifferent;

        /// <summary>
        /// This and the following state properties are written only by RefreshAFIStatus; each
        /// setter goes through SetProperty so bindings are notified.
        /// </summary>
        public bool StatusSidesAreDifferent
        {
            get { return _statusSidesAreDifferent; }
            set { SetProperty(ref _statusSidesAreDifferent, value); }
        }

        #endregion

        #region ShowBinaural

        bool _showBinaural;

        public bool ShowBinaural
        {
            get { return _showBinaural; }
            set { SetProperty(ref _showBinaural, value); }
        }

        #endregion

        #region ShowRight

        bool _showRight;

        public bool ShowRight
        {
            get { return _showRight; }
            set { SetProperty(ref _showRight, value); }
        }

        #endregion

        #region ShowLeft

        bool _showLeft;

        public bool ShowLeft
        {
            get { return _showLeft; }
            set { SetProperty(ref _showLeft, value); }
        }

        #endregion

        #region RightState

        FeedbackCancellerInitializationState _rightState;

        /// <summary>
        /// The raw state is kept next to RightText, which RefreshAFIStatus always derives from this
        /// value.
        /// </summary>
        public FeedbackCancellerInitializationState RightState
        {
            get { return _rightState; }
            set { SetProperty(ref _rightState, value); }
        }

        #endregion

        #region RightText

        /// <summary>
        /// Starts as string.Empty so bindings show nothing before the first refresh.
        /// </summary>
        string _rightText = string.Empty;

        public string RightText
        {
            get { return _rightText; }
            set { SetProperty(ref _rightText, value); }
        }

        #endregion   

        #region LeftState

        FeedbackCancellerInitializationState _leftState;

        public FeedbackCancellerInitializationState LeftState
        {
            get { return _leftState; }
            set { SetProperty(ref _leftState, value); }
        }

        #endregion

        #region LeftText

        string _leftText = string.Empty;

        public string LeftText
        {
            get { return _leftText; }
            set { SetProperty(ref _leftText, value); }
        }

        #endregion

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Called when the view becomes active
        /// </summary>
        protected override void SetActive()
        {
            // Base activation runs first, then the subscriptions. RefreshAFIStatus runs last so
            // the panels show current values even if no event arrives.
            base.SetActive();
            BindToMemoryChangeEvents();
            BindToFittingConnectionChangeEvents();
            BindToAFIEvents();
            RefreshAFIStatus();
        }

        /// <summary>
        /// Called when the view is no longer active
        /// </summary>
        protected override void SetInactive()
        {
            // Removes everything SetActive attached before base deactivation; without this, an
            // inactive view would keep refreshing on every event.
            UnbindFromMemoryChangeEvents();
            UnbindFromFittingConnectionChangeEvents();
            UnbindFromAFIEvents();
            base.SetInactive();
        }

        /// <summary>
        /// Bind to memory change events
        /// </summary>
        public void BindToMemoryChangeEvents()
        {
            // CurrentMemoryIndexProvider comes from a property import, not the constructor, so it
            // may be null; in that case memory changes simply trigger no refresh.
            if (CurrentMemoryIndexProvider != null)
            {
                CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            }            
        }

        /// <summary>
        /// Unbind from memory change events
        /// </summary>
        public void UnbindFromMemoryChangeEvents()
        {
            if (CurrentMemoryIndexProvider != null)
            {
                CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            }            
        }

        /// <summary>
        /// Bind to communication change events
        /// </summary>
        public void BindToFittingConnectionChangeEvents()
        {
            // RightFI and LeftFI are used without null checks, so both must exist and expose
            // ISideConnectionStatusServices whenever the view is activated.
            RightFI.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged += OnFittingConnectionStatusChanged;
            LeftFI.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged += OnFittingConnectionStatusChanged;
        }
        /// <summary>
        /// A connection change is handled exactly like a memory change: the AFI subscriptions are
        /// rebuilt and the status refreshed.
        /// </summary>
        void OnFittingConnectionStatusChanged(object sender, Framework.Communications.Interfaces.FittingConnectionStatusEventArgs e)
        {
            // always get memory change status
            CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(sender, e);
        }
        /// <summary>
        /// Unbind from communication change events
        /// </summary>
        public void UnbindFromFittingConnectionChangeEvents()
        {
            RightFI.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged -= OnFittingConnectionStatusChanged;
            LeftFI.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged -= OnFittingConnectionStatusChanged;
        }



        /// <summary>
        /// Handles memory index change to rebind and update status
        /// </summary>
        void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // Unbinding before binding keeps the handler from being attached twice to the same
            // service, because BindToAFIEvents adds with +=. The controllers are looked up again,
            // so a service that became reachable after the change gets subscribed.
            UnbindFromAFIEvents();
            BindToAFIEvents();
            RefreshAFIStatus();
        }

        /// <summary>
        /// Handles PropertyChanged to update status
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Only a CurrentSide change triggers a refresh. The property changes raised by
            // RefreshAFIStatus come back through here under other names and stop, so no loop
            // results.
            if(propertyName == "CurrentSide")
            {
                RefreshAFIStatus();
            }
        }


        /// <summary>
        /// A change on either side re-reads both sides, because the visibility flags compare the
        /// two texts.
        /// </summary>
        protected override void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.LeftFI_FittingDataChanged(sender, e);
            RefreshAFIStatus();
        }
        protected override void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.RightFI_FittingDataChanged(sender, e);
            RefreshAFIStatus();
        }

        private void RefreshAFIStatus()
        {
            // States are read before texts because each text is derived from the state just
            // stored.
            RightState = GetFBCState(GetInstrument(Side.Right));
            LeftState = GetFBCState(GetInstrument(Side.Left));
            RightText = ConvertFBCStateToStatus(RightState);
            LeftText = ConvertFBCStateToStatus(LeftState);

            // Show binaural only if both sides are in the same state and there is no CROS transmitter
            ShowBinaural = (CurrentSide == FittingSide.Binaural) && (RightText == LeftText) && (CrosTransmitterSide == FittingSide.None);

            // Show right and hide left if transmitter is not on the right 
            // and (Right fitting side or left fitting side transmit); and
            // show left and hide right if transmitter is not on the left 
            // and (Left fitting side or right fitting side transmit);
            ShowRight = (CrosTransmitterSide != FittingSide.Right)
                        && SupportedSide.IsSideIncluded(FittingSide.Right)
                        && ((CurrentSide == FittingSide.Right) || (RightText != LeftText) || (CrosTransmitterSide == FittingSide.Left));

            // Examples: binaural view, equal texts and no transmitter give ShowBinaural true with
            // ShowRight and ShowLeft false. Differing texts hide binaural and show each side that
            // SupportedSide includes. A transmitter on the left gives ShowLeft false and ShowRight
            // true whenever Right is supported, even in binaural view.
            ShowLeft = (CrosTransmitterSide != FittingSide.Left)
                       && SupportedSide.IsSideIncluded(FittingSide.Left)
                       && ((CurrentSide == FittingSide.Left) || (RightText != LeftText) || (CrosTransmitterSide == FittingSide.Right));

            // Unlike ShowBinaural, this tests SupportedSide instead of CurrentSide, so it can be
            // true while a single side is viewed, provided both sides are fitted, their texts
            // differ and there is no transmitter.
            StatusSidesAreDifferent = (SupportedSide == FittingSide.Binaural) && (RightText != LeftText) && (CrosTransmitterSide == FittingSide.None);
        }

        /// <summary>
        /// Falls back to Initialized when the feature is unsupported or the instrument lacks a
        /// virtual hearing aid or its IFeedbackCancellationFeature; such a side then gets the text
        /// from the last branch of ConvertFBCStateToStatus. fi itself is dereferenced, so it must
        /// not be null.
        /// </summary>
        private FeedbackCancellerInitializationState GetFBCState(IFittingInstrument fi)
        {
            var fbcState = FeedbackCancellerInitializationState.Initialized;
            if (IsSupported)
            {
                var fcFeature = fi.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();
                if (fcFeature != null)
                {
                    fbcState = fcFeature.FeedbackCancellerInitializationState;
                }
            }
            return fbcState;
        }

        /// <summary>
        /// Any state other than NotInitialized and Capturing, including values added later, shows the
        /// processed text.
        /// </summary>
        private string ConvertFBCStateToStatus(FeedbackCancellerInitializationState fbcState)
        {

            // The visibility flags compare these translated texts, not the states, so two states
            // that translate to the same string count as the same status.
            if (fbcState == FeedbackCancellerInitializationState.NotInitialized)
            {
                return UITranslator.GetString(ProFitStringKeys.gui_PP);
            }
            
            if (fbcState == FeedbackCancellerInitializationState.Capturing)
            {
                return UITranslator.GetString(ProFitStringKeys.gui_I);
            }

            return UITranslator.GetString(ProFitStringKeys.gui_P);
        }

        private void BindToAFIEvents()
        {
            // Each side is bound independently; a missing MarketedHearingAidController, controller
            // or service just skips that side.
            IHearingAidController leftController = LeftFI.MarketedHearingAidController?.HearingAidController;
            IHearingAidController rightController = RightFI.MarketedHearingAidController?.HearingAidController;
            IFeedbackCancellationInitializationService leftService = leftController?.GetComponent<IFeedbackCancellationInitializationService>();
            if (leftService != null)
            {
                leftService.ProgressChanged += FeedbackCancellationStateChanged;
            }
            IFeedbackCancellationInitializationService rightService = rightController?.GetComponent<IFeedbackCancellationInitializationService>();
            if (rightService != null)
            {
                rightService.ProgressChanged += FeedbackCancellationStateChanged;
            }
        }

        private void UnbindFromAFIEvents()
        {
            // Looks the services up again through the same chain as BindToAFIEvents and detaches
            // from whichever services are reachable now.
            IHearingAidController leftController = LeftFI.MarketedHearingAidController?.HearingAidController;
            IHearingAidController rightController = RightFI.MarketedHearingAidController?.HearingAidController;
            IFeedbackCancellationInitializationService leftService = leftController?.GetComponent<IFeedbackCancellationInitializationService>();
            if (leftService != null)
            {
                leftService.ProgressChanged -= FeedbackCancellationStateChanged;
            }
            IFeedbackCancellationInitializationService rightService = rightController?.GetComponent<IFeedbackCancellationInitializationService>();
            if (rightService != null)
            {
                rightService.ProgressChanged -= FeedbackCancellationStateChanged;
            }
        }

        /// <summary>
        /// The event arguments are ignored; any progress report re-reads both sides.
        /// </summary>
        private void FeedbackCancellationStateChanged(object sender, EventArgs e)
        {
            RefreshAFIStatus();            
        }

        #endregion

    }
}
