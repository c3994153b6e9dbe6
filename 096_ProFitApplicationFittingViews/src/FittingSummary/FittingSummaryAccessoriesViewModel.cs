/*
 * Supplies the fitting summary's list of currently paired wireless accessories and flags when none
 * are paired. The support flags are computed once in the constructor from the feature-supporting
 * instruments. The list is rebuilt when the base class asks for a refresh and, while the view is
 * active, when the patient BLE-blocked state changes. That subscription is added in SetActive and
 * removed in SetInactive, in both cases only when the provider reports the state as available.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class FittingSummaryAccessoriesViewModel : AdjustmentFittingViewModel
	{
		private readonly FittingSummaryViewModel _parentViewModel;
		private readonly bool _isFittingSimulated;
		private readonly bool _supportsSlotBasedAccessories;
		private readonly bool _supportsLEAudioAccessories;

		public bool IsWirelessAccessoriesSupported { get; }

    private List<string> _accessories;
		public List<string> Accessories
		{
			get => _accessories;
			set
			{
				// IsNoAccessoryPaired reads the list, so its change is raised only when
				// SetProperty reports a new value.
				if (SetProperty(ref _accessories, value))
				{
					OnPropertyChanged(nameof(IsNoAccessoryPaired));
				}
			}
		}

		public FittingSummaryAccessoriesViewModel(IFittingViewModelContext context, FittingSummaryViewModel parentViewModel)
			: base(context)
		{
			_parentViewModel = parentViewModel;
			_isFittingSimulated = context.Instruments.Either(
				(i, s) => i.Source == FittingInstrumentSource.Simulated);

			IsWirelessAccessoriesSupported = GetSupportsBluetoothAccessories();
			_supportsSlotBasedAccessories = FeatureSupportedInstruments.All(
				fi => fi.VirtualHearingAid.SupportsSlotBasedBluetoothStreamingAccessories());
			_supportsLEAudioAccessories = FeatureSupportedInstruments.All(fi => fi.VirtualHearingAid.SupportsLEAudioAccessories());
			Accessories = new List<string>();
		}

		protected override void SetActive()
		{
			base.SetActive();

			if (ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedAvailable)
			ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedChanged += WirelessFeaturesManager_IsPatientBleBlockedChanged;
		}

		protected override void SetInactive()
		{
			base.SetInactive();

			if (ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedAvailable)
			{
				ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedChanged -= WirelessFeaturesManager_IsPatientBleBlockedChanged;
			}
		}

		private void WirelessFeaturesManager_IsPatientBleBlockedChanged(object sender, System.EventArgs e)
		{
			RefreshAccessories();
		}

		protected override void RefreshAdjustmentViewModels()
		{
			RefreshAccessories();
		}

		private void RefreshAccessories()
		{
			// Gathers the paired accessories through each instrument's display adapter; assigning
			// the new list also raises the IsNoAccessoryPaired notification.
			Accessories = Instruments
				.Convert(i => i.DetailsDisplayAdapter)
				.GetCurrentlyPairedAccessories()
				.ToList();
		}

		private bool GetSupportsBluetoothAccessories()
		{
			return FeatureSupportedInstruments.All(fi => SupportsBluetoothAccessories(fi));
		}

		private bool SupportsBluetoothAccessories(IFittingInstrument fi)
		{
			// An instrument counts only if the parent summary shows it and it supports slot-based
			// streaming or LE Audio accessories.
			return _parentViewModel.ShouldShowSummary(fi) &&
				(fi.VirtualHearingAid.SupportsSlotBasedBluetoothStreamingAccessories()
					|| fi.VirtualHearingAid.SupportsLEAudioAccessories());
		}

		/// <summary>
		/// True whenever patient BLE is blocked; otherwise only when some accessory type is
		/// supported and the list is empty, so slot-based support with zero accessories gives true.
		/// </summary>
		public bool IsNoAccessoryPaired =>
			ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlocked || (
				(_supportsSlotBasedAccessories || _supportsLEAudioAccessories)
				&& Accessories.Count == 0);
	}
}
