/*
 * Builds the acoustic-options launch area of the fitting screen: a status tooltip with per-side
 * receiver, connector and earbud or vent text, and a command that navigates to the acoustic
 * options view. The launch view model subscribes to side-manager, receiver-change and
 * feature-support events only while active, and rebuilds the tooltip text or re-queries the
 * command when they fire. A value converter maps a fitting side to a horizontal alignment so bound
 * controls can line up with the left, right or both ears. A fitting formula view model fills each
 * side's selected formula from its instrument at construction, swapping unknown formulas for a
 * computed default, and writes later selections back to one or both instruments.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingFormula;
using ProFit.Controls.General.WPF;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingViews.AcousticOptions
{
	/// <summary>
	/// Event handlers are attached in SetActive and detached in SetInactive, so the view model
	/// reacts to device changes only while its view is active; the two methods must stay paired or
	/// handlers will leak or fire twice.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
    public class LaunchAcousticOptionsViewModel : AdjustmentFittingViewModel
	{
		private BinauralToolTip _status;
		/// <summary>
		/// Per-side projections of the instruments, indexed by side when building status text, so
		/// left and right text always come from the matching instrument.
		/// </summary>
		private readonly IReadOnlyPair<AcousticOptionsSideManager> _acousticOptionsSideManagers;
		private readonly IReadOnlyPair<ReceiverChangeSideManager> _receiverChangeSideManagers;
		private readonly IFittingFeatureSupportService _fittingFeatureSupportService;
        /// <summary>
        /// Each adapter folds the left and right managers' events into one SidedEvent that reports
        /// which side raised it.
        /// </summary>
        private readonly SidedEventAdapter<AcousticOptionsSideManager> _measureAcousticOptionEventAdapter;
		private readonly SidedEventAdapter<AcousticOptionsSideManager, AcousticOptionChangedArgs> _acousticOptionsChangedEventAdapter;
		private readonly SidedEventAdapter<ReceiverChangeSideManager> _ridPollingOccurredEventAdapter;

		[ImportingConstructor]
		public LaunchAcousticOptionsViewModel(IFittingViewModelContext context, IFittingFeatureSupportService fittingFeatureSupportService) : base(context)
		{
			_acousticOptionsSideManagers = Instruments.Convert((fi) => fi.AcousticOptionSideManager);
			_receiverChangeSideManagers = Instruments.Convert((fi) => fi.ReceiverChangeSideManager);
			_fittingFeatureSupportService = fittingFeatureSupportService;
            // ManageEventPair gets the subscribe and unsubscribe lambdas so the adapter can attach
            // and detach the handler on both managers itself.
            _measureAcousticOptionEventAdapter = _acousticOptionsSideManagers.ManageEventPair((aosm, h) => aosm.MeasuredAcousticOptionApplied += h, (aosm, h) => aosm.MeasuredAcousticOptionApplied -= h);
            _acousticOptionsChangedEventAdapter = _acousticOptionsSideManagers.ManageEventPair<AcousticOptionsSideManager, AcousticOptionChangedArgs>((aosm, h) => aosm.SelectedAcousticOptionChanged += h, (aosm, h) => aosm.SelectedAcousticOptionChanged -= h);
			_ridPollingOccurredEventAdapter = _receiverChangeSideManagers.ManageEventPair((rcsm, h) => rcsm.RIDPollingHasOccurred += h, (rcsm, h) => rcsm.RIDPollingHasOccurred -= h);
        }

		[Import]
		public IReceiverChangeCompletedProvider ReceiverChangeCompletedProvider { get; set; }

		protected override void SetActive()
		{
			base.SetActive();
			_acousticOptionsChangedEventAdapter.SidedEvent += AcousticOptionsManager_SelectedAcousticOptionChanged;
			_ridPollingOccurredEventAdapter.SidedEvent += OnRIDPollingHasOccurred;
			ReceiverChangeCompletedProvider.ReceiverChangeCompleted += ReceiverChangeCompletedProvider_ReceiverChangeCompleted;
			// Runs after the change subscriptions are attached, so an acoustic option or receiver
			// change that arrives right after the status is built still updates it.
			InitializeStatus();
			_fittingFeatureSupportService.SupportedFittingFeaturesChanged += OnSupportedFittingFeaturesChanged;
            _measureAcousticOptionEventAdapter.SidedEvent += MeasureAcousticOptionHandler_SidedEvent;
		}

		protected override void SetInactive()
		{
			_acousticOptionsChangedEventAdapter.SidedEvent -= AcousticOptionsManager_SelectedAcousticOptionChanged;
			_ridPollingOccurredEventAdapter.SidedEvent -= OnRIDPollingHasOccurred;
			ReceiverChangeCompletedProvider.ReceiverChangeCompleted -= ReceiverChangeCompletedProvider_ReceiverChangeCompleted;
			_fittingFeatureSupportService.SupportedFittingFeaturesChanged -= OnSupportedFittingFeaturesChanged;
            _measureAcousticOptionEventAdapter.SidedEvent -= MeasureAcousticOptionHandler_SidedEvent;
			// Base deactivation runs last, mirroring SetActive where base activation runs first.
			base.SetInactive();
		}

		protected override void OnSideChanged(EventArgs e)
		{
			base.OnSideChanged(e);
			// Status stays null when the device does not support acoustic options, because
			// InitializeStatus only creates it in that case.
			if (Status != null)
			{
				Status.CurrentSide = CurrentSide;
			}
			// Lets bound controls re-query OpenAcousticOptions_CanExecute after the current side
			// changes.
			OpenAcousticOptionsCommand.FireCanExecuteChanged();
		}

		public BinauralToolTip Status
		{
			get { return _status; }
			set { SetProperty(ref _status, value, "Status"); }
		}

		/// <summary>
		/// Used to determine visibility based on device.
		/// </summary>
		public bool AcousticOptionsSupported
		{
			// Evaluated on every read and raises no change notification, so bindings only see a
			// new value when they re-read it.
			get { return UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.DacAttachments);}
		}

		private DelegateCommand _openAcousticOptionsCommand;		
		public DelegateCommand OpenAcousticOptionsCommand
		{
			get
			{
				// Created once and then reused, so FireCanExecuteChanged reaches the same instance
				// the view is bound to.
				if (_openAcousticOptionsCommand == null)
				{
					_openAcousticOptionsCommand = new DelegateCommand(OpenAcousticOptions_Execute, OpenAcousticOptions_CanExecute);
				}
				return _openAcousticOptionsCommand;
			}
		}		

		private void OpenAcousticOptions_Execute(object param)
		{
            // A cancelled navigation leaves the user on the current view.
            if (NavigationResult.Cancelled == AppController.Instance.NavigateToFitting(FittingViewType.AcousticOptions))
            {
				return;
			}
		}

		private bool OpenAcousticOptions_CanExecute(object param)
		{
			// The active view must support receiver change before any instrument state is checked.
			if (!_fittingFeatureSupportService.IsSupportedByActiveView(FittingFeatures.ReceiverChange))
				return false;
			// Only instruments that support receiver change must have begun RID polling; All over
			// an empty sequence is true, so if neither side supports receiver change the command
			// is enabled once the feature check passes.
			return Instruments.Where((i) => i.ReceiverChangeSideManager.SupportsReceiverChange).All((i) => i.ReceiverChangeSideManager.RIDPollingHasBegun);
		}

		private void InitializeStatus()
		{
			if (AcousticOptionsSupported)
			{
				// Go through every side, match the side visually bound in this control, and build the status text and tags.
                var statusText = GetSidedStatusText(FittingSide.Binaural);
				// The tag is the tooltip heading; the per-side texts built just above become its
				// left and right bodies.
				string statusTag = UITranslator.GetString(ProFitStringKeys.AcousticCOupler_455_Status);
				Status = new BinauralToolTip(CurrentSide, statusTag, statusText.Left, statusText.Right, CrosTransmitterSide);
			}
		}

		/// <summary>
		/// Picks one of three formats: a RIC gives power level name, the translated receiver word
		/// and the earbud or vent text; a thin-tube BTE connector adds the tube size before a
		/// colon; any other connector gives connector, colon and text; with no connector only the
		/// earbud or vent text is shown.
		/// </summary>
		private static string GetStatusText(AcousticOptionsSideManager sideManager, ReceiverChangeSideManager receiverSideManager)
		{
			string result;
			string earbudOrVentText = sideManager.GetEarbudOrVentOrMeasuredString();

			if (receiverSideManager.IsARic)
			{
				result = String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", receiverSideManager.DeviceMatrix.RicMatrixToPowerLevel().Name,
				                       UITranslator.GetString(ProFitStringKeys.ReceiverChange_490_Receiver), earbudOrVentText);
			}
			else if (sideManager.SelectedBTEConnector != null)
			{
				if (sideManager.SelectedBTEConnector == BteConnector.ThinTube)
					result = String.Format(CultureInfo.InvariantCulture, "{0} {1}: {2}", sideManager.GetBTEConnectorString(), sideManager.GetTubeSizeString(), earbudOrVentText);
				else
					result = String.Format(CultureInfo.InvariantCulture, "{0}: {1}", sideManager.GetBTEConnectorString(), earbudOrVentText);
					
			}
			else
			{
				result = earbudOrVentText;
			}
			return result;
		}

        private IReadOnlyPair<string> GetSidedStatusText(FittingSide pairSide)
        {
            // Sides whose instrument has a virtual hearing aid; only these can get status text.
            var availableSide = Instruments.GetTrueSide(fi => fi.VirtualHearingAid != null);
		    // Narrows the requested side to available ones, e.g. Binaural with only a right aid
		    // becomes Right, so the left side manager is never queried.
		    pairSide = pairSide.Intersect(availableSide);
            return Pair.CreateWithSides(pairSide, (side) => GetStatusText(_acousticOptionsSideManagers[side], _receiverChangeSideManagers[side]));
        }

		private void AcousticOptionsManager_SelectedAcousticOptionChanged(object sender, SidedEvent<AcousticOptionChangedArgs> e)
		{
            if (Status == null) return;
            // Only the side that raised the event is rebuilt and merged into the existing pair
            // through UnionPreserveOther, instead of rebuilding both sides.
            Status.TextPair = Status.TextPair.UnionPreserveOther(GetSidedStatusText(e.Side.ToFittingSide()));
        }

        private void MeasureAcousticOptionHandler_SidedEvent(object sender, SidedEvent<EventArgs> e)
		{
            if (Status == null) return;
            Status.TextPair = Status.TextPair.UnionPreserveOther(GetSidedStatusText(e.Side.ToFittingSide()));
		}

		private void ReceiverChangeCompletedProvider_ReceiverChangeCompleted(object sender, EventArgs e)
		{
			if (Status == null)
				return;

			// A completed receiver change rebuilds both sides and replaces the whole pair.
			Status.TextPair = GetSidedStatusText(FittingSide.Binaural);
		}

		private void OnSupportedFittingFeaturesChanged(object sender, EventArgs e)
		{
			// Feature support feeds the first check in OpenAcousticOptions_CanExecute, so the
			// command must be re-queried.
			OpenAcousticOptionsCommand.FireCanExecuteChanged();
		}

		private void OnRIDPollingHasOccurred(object sender, EventArgs e)
		{
			// RIDPollingHasBegun feeds OpenAcousticOptions_CanExecute, so each polling event
			// re-queries the command.
			OpenAcousticOptionsCommand.FireCanExecuteChanged();
		}
	}

    /// <summary>
    /// Maps a FittingSide to the alignment set in the matching property, so each instance can be
    /// configured separately where it is declared.
    /// </summary>
    public class SideToAlignmentConverter : IValueConverter
    {
		public SideToAlignmentConverter()
        {
			OnBinaural = HorizontalAlignment.Stretch;
			OnLeft = HorizontalAlignment.Left;
        	OnRight = HorizontalAlignment.Right;
			// Null means the None and Undefined sides produce no alignment by default.
			OnNone = null;
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is FittingSide)
            {
                switch ((FittingSide)value)
                {
                    case FittingSide.Binaural:
                        return OnBinaural;
                    case FittingSide.Left:
                        return OnLeft;
                    case FittingSide.Right:
                        return OnRight;
                    case FittingSide.None:
                    case FittingSide.Undefined:
                        // Without an OnNone value this returns UnsetValue, so the binding falls
                        // back to its fallback or default value.
                        return OnNone ?? DependencyProperty.UnsetValue;
                }
            }

            // Reached for non-FittingSide values and for any enum value not listed above.
            return DependencyProperty.UnsetValue;
        }

		public HorizontalAlignment OnBinaural { get; set; }
        public HorizontalAlignment OnLeft { get; set; }
        public HorizontalAlignment OnRight { get; set; }
        public HorizontalAlignment? OnNone { get; set; }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // One-way only: alignment is never converted back to a side.
            throw new NotSupportedException();
        }
    }

	/// <summary>
	/// Fitting formula selection model that reads its current side from the shared context and
	/// writes choices into each instrument's model and target parameters.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class FittingFormulaViewModel : FittingFormulaViewModelBase
	{
		private readonly IFittingViewModelContext _context;

		[ImportingConstructor]
		public FittingFormulaViewModel(IFittingViewModelContext context)
		{
			_context = context;
			// Both instruments are stored in a pair keyed by side, which TrySetFittingFormula
			// indexes with Side values.
			Instruments = new Pair<IFittingInstrument>(_context.LeftInstrument, _context.RightInstrument);
			// The selected choices are filled from the instruments before Refresh runs.
			SetInitialFittingFormula();
			Refresh();
		}

		public override FittingSide CurrentSide
		{
			get { return _context.CurrentSideProvider.CurrentSide; }
		}

		protected override bool AddListSeparator
		{
			get { return false; }
		}
		protected override bool TrySetFittingFormula(FittingSide fittingSide, NGIOptionAdjustmentChoice<FittingFormulaName> fittingFormula)
		{
			// Binaural writes the same formula to both instruments; None or Undefined write
			// nothing yet still report success.
			switch (fittingSide)
			{
				case FittingSide.Left:
				case FittingSide.Right:
					Instruments[fittingSide.ToSide()].ModelAndTargetParameters.FittingFormula = fittingFormula.Position;
					break;
				case FittingSide.Binaural:
					Instruments[Side.Left].ModelAndTargetParameters.FittingFormula = fittingFormula.Position;
					Instruments[Side.Right].ModelAndTargetParameters.FittingFormula = fittingFormula.Position;
					break;
			}
			return true;
		}

		private void SetInitialFittingFormula()
		{
			foreach (var instrument in Instruments)
			{
				var hearingAid = instrument.VirtualHearingAid;
				// Instruments without a virtual hearing aid are skipped, leaving that side's
				// selected choice unset.
				if (hearingAid == null)
					continue;

				var fittingFormulaName = instrument.ModelAndTargetParameters.FittingFormula;

				// A formula missing from the known list is replaced by a default computed from the
				// hearing aid's patient information and fitting configuration, and that default is
				// written back to the instrument so the two stay in agreement.
				if (!FittingFormulaListManager.Instance.AllFittingFormulas.ContainsKey(fittingFormulaName))
				{
					var fittingConfigFeature = hearingAid.GetComponent<IFittingConfigurationFeature>();
					var patientInfo = hearingAid.GetComponent<IPatientInformationFeature>();

					var defaultFittingFormulaName = FittingFormulaListManager.Instance.GetDefaultFittingFormula(patientInfo, fittingConfigFeature);

					// Update the instrument's parameters
					instrument.ModelAndTargetParameters.FittingFormula = defaultFittingFormulaName;
					fittingFormulaName = defaultFittingFormulaName;
				}

				var fittingFormulaItem = FittingFormulaListManager.Instance.GetFittingFormulaItem(fittingFormulaName);

				// The choice is stored on the property for the instrument's own side; an
				// instrument with any other side value sets neither.
				if (instrument.Side == Side.Left)
					LeftFittingFormulaSelectedChoice = FittingFormulaAdjustmentChoice.FromItem(fittingFormulaItem);
				else if (instrument.Side == Side.Right)
					RightFittingFormulaSelectedChoice = FittingFormulaAdjustmentChoice.FromItem(fittingFormulaItem);
			}
		}

		public void SetActive()
		{
			// SetActive and SetInactive must be called in pairs so State_SideChanged is attached
			// exactly once while active.
			_context.CurrentSideProvider.CurrentSideChanged += State_SideChanged;
		}

		public void SetInactive()
		{
			_context.CurrentSideProvider.CurrentSideChanged -= State_SideChanged;
		}
	}	
}
