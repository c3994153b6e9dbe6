/*
 * Keeps an ordered list of feature status view models for the fitting summary, and this list can
 * be read from more than one thread. While the view model is active, it subscribes to change
 * notifications from some of the feature statuses on each instrument side. Any change rebuilds the
 * whole list and raises StatusChanged. Each rebuild disposes the old entries and adds, in a fixed
 * display order, each status for which the factory returns an entry. Deactivation removes the same
 * handlers under the same support checks and empties the list.
 */
using System;
using System.Collections.ObjectModel;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingSummary.Status;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.PowerManagement;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class FittingSummaryStatusesViewModel : AdjustmentFittingViewModel
	{
		public event EventHandler StatusChanged;

		/// <summary>
		/// Entries are never updated in place; each refresh disposes and recreates them, so the
		/// position of an entry is its display position.
		/// </summary>
		public ObservableCollection<StatusViewModel> Statuses { get; } = new ObservableCollection<StatusViewModel>();

		private readonly PowerOnDelayStatus _powerOnDelayStatus;
		private readonly AutoSleepStatus _autoSleepStatus;
		private readonly CrosStatus _crosStatus;
		private readonly FittingSummaryViewModel _parentViewModel;
		private readonly AutoFitFeatureStatus _autoFitFeatureStatus;
		private readonly FeedbackCancellationInitializationStatus _feedbackCancellationInitializationStatus;
		private readonly SelfCheckStatus _selfCheckStatus;
		private readonly ManualGainAcclimationStatus _manualGainAcclimationStatus;
		private readonly AutomaticGainAcclimationStatus _automaticGainAcclimationStatus;
		private readonly ScifModeStatus _scifModeStatus;
		private readonly BluetoothCommunicationStatus _bluetoothCommunicationStatus;
		private readonly MotionBasedOptimizationStatus _motionBasedOptimizationStatus;

		/// <summary>
		/// Guards Statuses both for the WPF binding engine, through
		/// EnableCollectionSynchronization, and for RefreshStatuses and DisposeStatuses, so that a
		/// rebuild cannot interleave with UI reads.
		/// </summary>
		private readonly object _collectionsLock = new object();

		public FittingSummaryStatusesViewModel(IFittingViewModelContext context,
			IPromptForAutoSleepTinnitusConflict promptForAutoSleepTinnitusConflict,
			FittingSummaryViewModel parentViewModel) : base(context)
		{
			_parentViewModel = parentViewModel;
			// The feature status objects are created once and reused by every refresh; only the
			// StatusViewModel wrappers around them are rebuilt.
			_powerOnDelayStatus = new PowerOnDelayStatus();
			_autoSleepStatus = new AutoSleepStatus(promptForAutoSleepTinnitusConflict);
			_crosStatus = new CrosStatus();
			_autoFitFeatureStatus = new AutoFitFeatureStatus();
			_feedbackCancellationInitializationStatus = new FeedbackCancellationInitializationStatus();
			_selfCheckStatus = new SelfCheckStatus();
			_manualGainAcclimationStatus = new ManualGainAcclimationStatus();
			_automaticGainAcclimationStatus = new AutomaticGainAcclimationStatus();
			_scifModeStatus = new ScifModeStatus();
			_bluetoothCommunicationStatus = new BluetoothCommunicationStatus();
			_motionBasedOptimizationStatus = new MotionBasedOptimizationStatus();

			//allow status list to be accessed by multiple threads
			System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Statuses, _collectionsLock);
		}

		protected override void SetActive()
		{
			// Subscribes per instrument on each side that the helper yields for SupportedSide.
			// Cros, auto fit, feedback cancellation, self check and automatic gain acclimation are
			// not bound here, so they change only when something else triggers a refresh.
			foreach (Side side in new SideHelper(SupportedSide).SingleDormerex2SideIterator)
			{
				var fi = GetInstrument(side);

				if (_powerOnDelayStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_powerOnDelayStatus.BindToStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_autoSleepStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_autoSleepStatus.BindToStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_manualGainAcclimationStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_manualGainAcclimationStatus.BindToStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_bluetoothCommunicationStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_bluetoothCommunicationStatus.BindToStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_motionBasedOptimizationStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_motionBasedOptimizationStatus.BindToStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				// SCIF mode is bound on every instrument without a support check.
				_scifModeStatus.BindToStatusChanged(
					fi,
					FeatureStatus_Changed);
			}

			base.SetActive();
		}

		protected override void SetInactive()
		{
			// Repeats the support checks from SetActive so that each handler removed here is one
			// that SetActive added.
			foreach (Side side in new SideHelper(SupportedSide).SingleDormerex2SideIterator)
			{
				var fi = GetInstrument(side);

				if (_powerOnDelayStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_powerOnDelayStatus.UnBindFromStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_autoSleepStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_autoSleepStatus.UnBindFromStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_manualGainAcclimationStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_manualGainAcclimationStatus.UnBindFromStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_bluetoothCommunicationStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_bluetoothCommunicationStatus.UnBindFromStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				if (_motionBasedOptimizationStatus.IsSupportedBy(fi.VirtualHearingAid))
				{
					_motionBasedOptimizationStatus.UnBindFromStatusChanged(
						fi,
						FeatureStatus_Changed);
				}

				_scifModeStatus.UnBindFromStatusChanged(
					fi,
					FeatureStatus_Changed);
			}

			base.SetInactive();

			// The list is emptied after unbinding, so no stale entries stay visible while the view
			// model is inactive.
			DisposeStatuses();
		}

		/// <summary>
		/// Adjustment refreshes are routed through the full status rebuild.
		/// </summary>
		protected override void RefreshAdjustmentViewModels()
		{
			RefreshStatuses();
		}

		/// <summary>
		/// One generic handler serves every status whatever its payload type. The event arguments
		/// are ignored and all entries are rebuilt.
		/// </summary>
		private void FeatureStatus_Changed<T>(object sender, PositionChangedEventArgs<T> e)
		{
			RefreshStatuses();
			StatusChanged?.Invoke(this, new EventArgs());
		}

		internal void RefreshStatuses()
		{
			// Monitor locks are reentrant, so the nested lock taken by DisposeStatuses on the same
			// thread does not deadlock.
			lock (_collectionsLock)
			{
			DisposeStatuses();

			// When inactive, the list stays empty after disposal.
			if (IsActive)
			{
				// Order of elements in Statuse list is important, this is order in which user will see the information
				AddStatusIfSupported(_crosStatus);
				// The auto fit status reads its state from the fitting instrument itself rather
				// than from the virtual hearing aid.
				AddStatusIfSupported(_autoFitFeatureStatus, fi => fi);
				AddStatusIfSupported(_feedbackCancellationInitializationStatus);
				AddStatusIfSupported(_manualGainAcclimationStatus);
				AddStatusIfSupported(_automaticGainAcclimationStatus);
				AddStatusIfSupported(_motionBasedOptimizationStatus);
				// The self check source is the hearing aid controller. The null-conditional
				// operator passes null when the instrument has no marketed controller.
				AddStatusIfSupported(_selfCheckStatus, fi => fi.MarketedHearingAidController?.HearingAidController);
				AddStatusIfSupported(_powerOnDelayStatus);
				AddStatusIfSupported(_autoSleepStatus);
				AddStatusIfSupported(_scifModeStatus);
				AddStatusIfSupported(_bluetoothCommunicationStatus);
			}
			}
		}

		/// <summary>
		/// Uses the instrument's VirtualHearingAid as the state source by default.
		/// </summary>
		private void AddStatusIfSupported<T>(IFeatureStatus<T, IVirtualHearingAid> status)
		{
			AddStatusIfSupported(status, fi => fi.VirtualHearingAid);
		}

		private void AddStatusIfSupported<T, TStateSource>(IFeatureStatus<T, TStateSource> status,
			Func<IFittingInstrument, TStateSource> getStateSource)
		{
			StatusViewModel statusElement = StatusViewModel.CreateStatusIfSupported(
				status,
				_parentViewModel,
				getStateSource,
				Instruments,
				_parentViewModel.IsReport,
				CurrentSide,
				_parentViewModel.FeatureSupportedSide,
				EventTransactionManager);
			// A null result means the factory produced no entry for this status, so nothing is
			// added and the display order of the remaining entries is kept.
			if (statusElement != null)
			{
				Statuses.Add(statusElement);
			}
		}

		private void DisposeStatuses()
		{
			lock (_collectionsLock)
			{
			// Each entry releases its adjustments before the collection drops its reference to it.
			foreach (StatusViewModel status in Statuses)
			{
				status.DisposeAdjustments();
			}

			Statuses.Clear();
			}
		}
	}
}
