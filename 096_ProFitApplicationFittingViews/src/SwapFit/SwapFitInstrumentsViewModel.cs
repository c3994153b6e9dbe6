/*
 * Builds the two instrument lists a swap fit screen shows side by side: the instruments connected
 * now and those stored in the saved session. Both lists are limited to the sides that the current
 * swap fit side includes. The constructor and ResetViewModelState fill both collections the same
 * way: they pass per-side instruments or saved data into AddInstruments or AddItems, which merge a
 * matching right/left pair into one binaural entry. Each list's header is then set to its singular
 * or plural title. ShowAllSides and ShowOnlySide change the side filter and rebuild the lists, and
 * while the view model is active any change to either collection re-raises the three power-off
 * properties.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.SwapFit;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Application.MVC;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using ProFitStringEnums;
using ProFit.OfficeSystem.Interface;
using ProFit.Framework.Communications.Interfaces;
using ProFitBase = ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SwapFitInstrumentsViewModel : BinauralFittingViewModel
    {
        private string _sessionInstrumentsHeader;
        private string _connectedInstrumentsHeader;
        private readonly SwapFitWizardData _wizardData;
        /// <summary>
        /// Side filter for both lists. It starts as the wizard's side, is narrowed by ShowOnlySide
        /// and is restored by ShowAllSides.
        /// </summary>
        private ProFitBase.FittingSide _swapFitSide;

        [ImportingConstructor]
        public SwapFitInstrumentsViewModel(SwapFitWizardData wizardData, IFittingViewModelContext context)
            : base(context)
        {
            _wizardData = wizardData;
            _swapFitSide = wizardData.SwapFitSide;
            ConnectedInstruments = new ObservableCollection<InstrumentInfoViewModel>();
            SessionInstruments = new ObservableCollection<InstrumentInfoViewModel>();
            // Both collections must exist before these calls. The headers are set after the lists
            // because they count the entries these calls produced.
            AddConnectedInstruments();
            AddSavedSessionHearingAidData();
            SetInstrumentHeaderText();
            // The initial state is captured only here, once per included side. Later rebuilds
            // through ShowAllSides or ShowOnlySide do not capture it again.
            SetSwapFitInitialState();
        }

        /// <summary>
        /// Restores the filter to the side stored in the wizard data, then clears and refills both
        /// lists and their headers.
        /// </summary>
        public void ShowAllSides()
        {
            _swapFitSide = _wizardData.SwapFitSide;
            ResetViewModelState();
        }

        /// <summary>
        /// Narrows both lists to the given side, for example only the left, then rebuilds them. The
        /// state captured in the constructor is left as it was.
        /// </summary>
        public void ShowOnlySide(ProFitBase.FittingSide side)
        {
            _swapFitSide = side;
            ResetViewModelState();
        }
        public ObservableCollection<InstrumentInfoViewModel> SessionInstruments { get; }
        public ObservableCollection<InstrumentInfoViewModel> ConnectedInstruments { get; }

        public string SessionInstrumentsHeader
        {
            get { return _sessionInstrumentsHeader; }
            private set { SetProperty(ref _sessionInstrumentsHeader, value); }
        }

        public string ConnectedInstrumentsHeader
        {
            get { return _connectedInstrumentsHeader; }
            private set { SetProperty(ref _connectedInstrumentsHeader, value); }
        }

        /// <summary>
        /// False for an empty list. A merged binaural entry is built from the right instrument, so
        /// for a matched pair the right instrument's flag decides.
        /// </summary>
        public bool EitherConnectedInstrumentSupportsPowerOff => ConnectedInstruments.Any(instrument => instrument.SupportsPowerOffUserControlFunction);
        public bool EitherSessionInstrumentSupportsPowerOff => SessionInstruments.Any(instrument => instrument.SupportsPowerOffUserControlFunction);

        /// <summary>
        /// For example, a connected entry that supports power off and no session entry that does
        /// gives true; any supporting session entry gives false.
        /// </summary>
        public bool ConnectedInstrumentsSupportPowerOffButSessionInstrumentsDoNot =>
        EitherConnectedInstrumentSupportsPowerOff && !EitherSessionInstrumentSupportsPowerOff;

        private void SetInstrumentHeaderText()
        {
            // Chooses the plural title when the list stands for more than one instrument, which
            // includes a single binaural entry.
            ConnectedInstrumentsHeader = IsThereMoreThanOneInstrumentRepresentedByCollection(ConnectedInstruments) ?
                ProFitBase.UITranslator.GetString(ProFitStringKeys.instrument_swap_fit_connected_instruments_title) : ProFitBase.UITranslator.GetString(ProFitStringKeys.instrument_swap_fit_connected_instrument_title);

            SessionInstrumentsHeader = IsThereMoreThanOneInstrumentRepresentedByCollection(SessionInstruments) ?
                ProFitBase.UITranslator.GetString(ProFitStringKeys.instrument_swap_fit_session_instruments_title) : ProFitBase.UITranslator.GetString(ProFitStringKeys.instrument_swap_fit_session_instrument_title);
        }
        private void ResetViewModelState()
        {
            SessionInstruments.Clear();
            ConnectedInstruments.Clear();
            AddConnectedInstruments();
            AddSavedSessionHearingAidData();
            SetInstrumentHeaderText();
        }
        /// <summary>
        /// Worked cases: an empty list gives false; one Right or Left entry gives false; one
        /// Binaural entry gives true; two entries give true.
        /// </summary>
        private static bool IsThereMoreThanOneInstrumentRepresentedByCollection(ObservableCollection<InstrumentInfoViewModel> collection)
        {
            return collection.Count != 0 && (collection.Count != 1 || collection[0].Side == ProFitBase.FittingSide.Binaural);
        }

        /// <summary>
        /// A side outside the filter is passed as null, so it gets no entry in the session list.
        /// </summary>
        private void AddSavedSessionHearingAidData()
        {
            AddItems(
            _swapFitSide.IsSideIncluded(Side.Right) ? _wizardData.SavedSessionData.Right : null,
            _swapFitSide.IsSideIncluded(Side.Left) ? _wizardData.SavedSessionData.Left : null,
            SessionInstruments);
        }

        /// <summary>
        /// The right and left fitting instruments are passed in, with an excluded side passed as
        /// null.
        /// </summary>
        private void AddConnectedInstruments()
        {
            AddInstruments(
            _swapFitSide.IsSideIncluded(Side.Right) ? RightFI : null,
            _swapFitSide.IsSideIncluded(Side.Left) ? LeftFI : null,
            ConnectedInstruments);
        }
        /// <summary>
        /// The hearing aid controller of each included side is cast to IComponentContainer to reach
        /// its swap fit service, which captures the starting state.
        /// </summary>
        private void SetSwapFitInitialState()
        {
            if (_swapFitSide.IsSideIncluded(Side.Right))
            {
                ((IComponentContainer)RightFI.MarketedHearingAidController.HearingAidController).GetComponent<ISwapFitService>().CaptureInitialState();
            }
            if (_swapFitSide.IsSideIncluded(Side.Left))
            {
                ((IComponentContainer)LeftFI.MarketedHearingAidController.HearingAidController).GetComponent<ISwapFitService>().CaptureInitialState();
            }
        }

        /// <summary>
        /// For example, right and left with the same display name give one Binaural entry;
        /// different names, or only one side present, give a separate entry per non-null side.
        /// </summary>
        private static void AddInstruments(IFittingInstrument rightInstrument, IFittingInstrument leftInstrument, ObservableCollection<InstrumentInfoViewModel> collection)
        {
            if (AreInstrumentProductLinesAndStylesEqualForOpposingSides(rightInstrument, leftInstrument))
            {
                collection.Add(InstrumentInfoViewModel.GetInstrumentInfo(rightInstrument, ProFitBase.FittingSide.Binaural));
            }
            else
            {
                AddDifferingInstruments(rightInstrument, leftInstrument, collection);
            }
        }

        private static void AddDifferingInstruments(IFittingInstrument rightInstrument, IFittingInstrument leftInstrument, ObservableCollection<InstrumentInfoViewModel> collection)
        {
            if (rightInstrument != null)
            {
                collection.Add(InstrumentInfoViewModel.GetInstrumentInfo(rightInstrument, ProFitBase.FittingSide.Right));
            }
            if (leftInstrument != null)
            {
                collection.Add(InstrumentInfoViewModel.GetInstrumentInfo(leftInstrument, ProFitBase.FittingSide.Left));
            }
        }

        /// <summary>
        /// True only when both sides exist. Product line and style are compared through the display
        /// names built for right and left.
        /// </summary>
        private static bool AreInstrumentProductLinesAndStylesEqualForOpposingSides(IFittingInstrument right, IFittingInstrument left)
        {
            return right != null && left != null &&
                    InstrumentInfoViewModel.GetInstrumentInfo(right, ProFitBase.FittingSide.Right).DisplayName ==
                    InstrumentInfoViewModel.GetInstrumentInfo(left, ProFitBase.FittingSide.Left).DisplayName;
        }

        /// <summary>
        /// Same merging rule as AddInstruments, applied to saved session data instead of connected
        /// instruments.
        /// </summary>
        private static void AddItems(ISavedSessionHearingAidData rightData, ISavedSessionHearingAidData leftData,
            ObservableCollection<InstrumentInfoViewModel> collection)
        {
            if (AreMhacProductLinesAndStylesEqualForOpposingSides(rightData, leftData))
            {
                collection.Add(InstrumentInfoViewModel.GetInstrumentInfo(rightData, ProFitBase.FittingSide.Binaural));
            }
            else
            {
                AddDifferingItems(rightData, leftData, collection);
            }
        }

        private static void AddDifferingItems(ISavedSessionHearingAidData rightData, ISavedSessionHearingAidData leftData, ObservableCollection<InstrumentInfoViewModel> collection)
        {
            if (rightData != null)
            {
                collection.Add(InstrumentInfoViewModel.GetInstrumentInfo(rightData, ProFitBase.FittingSide.Right));
            }
            if (leftData != null)
            {
                collection.Add(InstrumentInfoViewModel.GetInstrumentInfo(leftData, ProFitBase.FittingSide.Left));
            }
        }

        /// <summary>
        /// A null side, such as one excluded by the filter, makes this false, so the remaining side
        /// is listed on its own.
        /// </summary>
        private static bool AreMhacProductLinesAndStylesEqualForOpposingSides(ISavedSessionHearingAidData rightData,
            ISavedSessionHearingAidData leftData)
        {
            return rightData != null && leftData != null &&
                    InstrumentInfoViewModel.GetInstrumentInfo(rightData, ProFitBase.FittingSide.Right).DisplayName ==
                    InstrumentInfoViewModel.GetInstrumentInfo(leftData, ProFitBase.FittingSide.Left).DisplayName;
        }

        /// <summary>
        /// Collection changes can alter the result of any of the three computed power-off
        /// properties, so all three are re-raised.
        /// </summary>
        private void Instruments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(EitherConnectedInstrumentSupportsPowerOff));
            OnPropertyChanged(nameof(EitherSessionInstrumentSupportsPowerOff));
            OnPropertyChanged(nameof(ConnectedInstrumentsSupportPowerOffButSessionInstrumentsDoNot));
        }

        protected override void SetActive()
        {
            // These subscriptions pair with the removals in SetInactive, so power-off
            // notifications are raised only while the view model is active.
            ConnectedInstruments.CollectionChanged += Instruments_CollectionChanged;
            SessionInstruments.CollectionChanged += Instruments_CollectionChanged;
            base.SetActive();
        }

        protected override void SetInactive()
        {
            // The base is deactivated first and the handlers are detached after it, mirroring the
            // order in SetActive.
            base.SetInactive();
            ConnectedInstruments.CollectionChanged -= Instruments_CollectionChanged;
            SessionInstruments.CollectionChanged -= Instruments_CollectionChanged;
        }
    }
}
