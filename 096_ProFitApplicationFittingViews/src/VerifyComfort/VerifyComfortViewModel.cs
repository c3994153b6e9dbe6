/*
 * View model for the Verify Comfort step. Each tone and sweep command invokes an Action delegate
 * assigned by outside code; a command does nothing while its delegate is unassigned. The Can*
 * flags control which buttons are enabled. The three state methods set these flags together and
 * then raise a change notification for all properties. On activation, FeatureEnabledSide is set to
 * the sides whose instrument supports binaural sweep centering, and its setter rejects sides
 * outside SupportedSide.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.VerifyComfort
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class VerifyComfortViewModel : AdjustmentFittingViewModel
	{
		/// <summary>
		/// Written only through the FeatureEnabledSide setter, which validates the value first.
		/// </summary>
		private FittingSide _featureEnabledSide;

		public System.Windows.Input.ICommand ToneWestCommand { get; }

		public System.Windows.Input.ICommand StopCommand { get; }

		public System.Windows.Input.ICommand ToneEastCommand { get; set; }

		public System.Windows.Input.ICommand SweepSlowCommand { get; }

		public System.Windows.Input.ICommand SweepMediumCommand { get; }

		public System.Windows.Input.ICommand SweepFastCommand { get; }

		/// <summary>
		/// Null until assigned. The Execute methods use null-conditional calls, so an unassigned
		/// action leaves its command inert.
		/// </summary>
		public Action PlayToneWest { get; set; }

		public Action PlayToneEast { get; set; }

		public Action StopPlayingTones { get; set; }

		public Action SetSweepSlow { get; set; }

		public Action SetSweepMedium { get; set; }

		public Action SetSweepFast { get; set; }

		/// <summary>
		/// The Can* flags raise no notification on their own. Callers rely on the state methods
		/// below to refresh bindings.
		/// </summary>
		public bool CanPlayWest { get; set; }

		public bool CanPlayEast { get; set; }

		public bool CanStop { get; set; }

		public bool CanSetSlow { get; set; }

		public bool CanSetMedium { get; set; }

		public bool CanSetFast { get; set; }

		public IAudiometerManager AudiometerManager { get; set; }

		public FittingSide FeatureEnabledSide
		{
			get
			{
				return _featureEnabledSide;
			}
			set
			{
				// Throws when SupportedSide is None, whatever the value. Otherwise it throws only
				// when SupportedSide is a single side and the value is a different non-None side.
				// Examples: supported Left with value Right or Binaural throws; supported Left
				// with value None is accepted; supported Binaural accepts any value.
				if (base.SupportedSide == FittingSide.None || (value != base.SupportedSide && base.SupportedSide != FittingSide.Binaural && value != FittingSide.None))
				{
					throw new ArgumentOutOfRangeException("Specified FeatureEnabledSide not contained in SupportedSide");
				}
				SetProperty(ref _featureEnabledSide, value, "FeatureEnabledSide");
			}
		}

		public string InformationText
		{
			get
			{
				// Rebuilt on every read. The order is: general directions, a blank line, the slow
				// sweep heading and directions, a blank line, then the fast sweep heading and
				// directions. There is no medium sweep section and no trailing newline.
				StringBuilder stringBuilder = new StringBuilder("");
				stringBuilder.Append(UITranslator.GetString(ProFitStringKeys.SSTR_DIRECTIONS) + System.Environment.NewLine);
				stringBuilder.Append(System.Environment.NewLine);
				stringBuilder.Append("**" + UITranslator.GetString(ProFitStringKeys.SSTR_SLOW_SWEEP) + "**" + System.Environment.NewLine);
				stringBuilder.Append(UITranslator.GetString(ProFitStringKeys.SSTR_SLOW_DIRECTIONS) + System.Environment.NewLine);
				stringBuilder.Append(System.Environment.NewLine);
				stringBuilder.Append("**" + UITranslator.GetString(ProFitStringKeys.SSTR_FAST_SWEEP) + "**" + System.Environment.NewLine);
				stringBuilder.Append(UITranslator.GetString(ProFitStringKeys.SSTR_FAST_DIRECTIONS));
				return stringBuilder.ToString();
			}
		}

		[ImportingConstructor]
		public VerifyComfortViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider)
			: base(context)
		{
			// Each command is built from its execute method alone. No can-execute delegate is
			// passed here, so enablement comes from the Can* properties.
			ToneWestCommand = new DelegateCommand(ExecuteToneWest);
			StopCommand = new DelegateCommand(ExecuteStop);
			ToneEastCommand = new DelegateCommand(ExecuteToneEast);
			SweepSlowCommand = new DelegateCommand(ExecuteSweepSlow);
			SweepMediumCommand = new DelegateCommand(ExecuteSweepMedium);
			SweepFastCommand = new DelegateCommand(ExecuteSweepFast);
		}

		/// <summary>
		/// While tones play, only Stop is enabled. The null property name notifies a change to all
		/// properties, so every Can* binding refreshes.
		/// </summary>
		public void SetPlayTonesStart()
		{
			CanSetSlow = false;
			CanSetMedium = false;
			CanSetFast = false;
			CanStop = true;
			CanPlayWest = false;
			CanPlayEast = false;
			OnPropertyChanged(null);
		}

		public void SetPlayTonesStop()
		{
			CanSetSlow = true;
			// In a remote fitting, only the slow sweep becomes available again after stopping.
			CanSetMedium = !IsRemoteFitting;
			CanSetFast = !IsRemoteFitting;
			CanStop = false;
			CanPlayWest = true;
			CanPlayEast = true;
			OnPropertyChanged(null);
		}

		/// <summary>
		/// Unlike the start state, this also disables Stop, leaving no tone control active.
		/// </summary>
		public void DisableToneControls()
		{
			CanSetSlow = false;
			CanSetMedium = false;
			CanSetFast = false;
			CanStop = false;
			CanPlayWest = false;
			CanPlayEast = false;
			OnPropertyChanged(null);
		}

		protected override void SetActive()
		{
			// The base activation runs first; the feature side is worked out afterwards.
			base.SetActive();
			SetFeatureEnabledSide((Side side) => FittingModel.InstrumentSupportsFeature(GetInstrument(side), FittingFeatures.BinauralSweepCentering));
		}

		/// <summary>
		/// Checks each single side of SupportedSide against the predicate and collects the passing
		/// sides in a SideHelper. Its combined Side then goes through the validating setter.
		/// Example: if both sides are supported and only the left instrument has the feature, only
		/// the left side is added.
		/// </summary>
		private void SetFeatureEnabledSide(Predicate<Side> isSideEnabled)
		{
			var sideHelper = new SideHelper();
			foreach (Side side in base.SupportedSide.GetSingleDormerex2SideIterator())
			{
				if (isSideEnabled(side))
				{
					sideHelper.Add(side);
				}
			}
			FeatureEnabledSide = sideHelper.Side;
		}

		private void ExecuteToneWest(object parameter)
		{
			PlayToneWest?.Invoke();
		}

		private void ExecuteStop(object parameter)
		{
			StopPlayingTones?.Invoke();
		}

		private void ExecuteToneEast(object parameter)
		{
			PlayToneEast?.Invoke();
		}

		private void ExecuteSweepSlow(object parameter)
		{
			SetSweepSlow?.Invoke();
		}

		private void ExecuteSweepMedium(object parameter)
		{
			SetSweepMedium?.Invoke();
		}

		private void ExecuteSweepFast(object parameter)
		{
			SetSweepFast?.Invoke();
		}
	}
}
