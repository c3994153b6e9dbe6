/*
 * Adds four per-ear adjustment view models, reserve gain and VC step size for the left and right
 * ear, on top of the base volume-control adjustments. Whenever the base refreshes its adjustments,
 * the override rebuilds these four from a factory and a side-filtered getter, then raises a
 * property change for each. Changes are applied to both ears when the reserve-gain/step-size side
 * is binaural or the base rule asks for it.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FineTuning;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection.Legacy
{
	/// <summary>
	/// Adds support for reserve gain and step size VC adjustments in addition to the adjustments provided by VolumeControlViewModel. Its is needed until LRL functionality is fully supported by the product team.
	/// </summary>
	[Export]
	public class LegacyDualMonauralVolumeControlViewModel : VolumeControlViewModel
	{
		/// <summary>
		/// These properties are replaced rather than mutated on each refresh, and bindings see the
		/// new instance through the OnPropertyChanged calls in RefreshAdjustmentViewModels.
		/// </summary>
		public BinauralOptionAdjustmentCompositeViewModel LeftReserveGainAdjustment { get; private set; }

		public BinauralOptionAdjustmentCompositeViewModel RightReserveGainAdjustment { get; private set; }

		public BinauralOptionAdjustmentCompositeViewModel LeftVCStepSizeAdjustment { get; private set; }

		public BinauralOptionAdjustmentCompositeViewModel RightVCStepSizeAdjustment { get; private set; }

		#region Constructor

		[ImportingConstructor]
		public LegacyDualMonauralVolumeControlViewModel(IFittingViewModelContext context)
			: base(context)
		{
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Forwards to the three-argument overload with SupportedSide, so binaural adjustments
		/// built through this override are limited to the side the base reports as supported.
		/// </summary>
		protected override BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment)
		{
			return CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment, SupportedSide);
		}

		/// <summary>
		/// Example: when CurrentReserveGainAndStepSizeAvailableSide is Binaural, this returns true
		/// whatever the base answers; otherwise the base decides.
		/// </summary>
		protected override bool ShouldApplyChangesBinaurally()
		{
			return CurrentReserveGainAndStepSizeAvailableSide == FittingSide.Binaural || base.ShouldApplyChangesBinaurally();
		}

		#endregion

		#region Protected Virtual Methods

		protected override void RefreshAdjustmentViewModels()
		{
			// Base adjustments are refreshed first. Each of the four calls below then receives the
			// current instance, a factory and a getter, and its result replaces the property.
			base.RefreshAdjustmentViewModels();

			// The factory getter's result is cast to the int factory type, so a factory of another
			// type throws InvalidCastException here.
			LeftReserveGainAdjustment = RefreshAdjustmentViewModel<int>(LeftReserveGainAdjustment, (IOptionAdjustmentViewModelFactory<int>)GetReserveGainOptionAdjustmentViewModelFactory(), GetLeftReserveGainAdjustment);
			OnPropertyChanged(nameof(LeftReserveGainAdjustment));

			RightReserveGainAdjustment = RefreshAdjustmentViewModel<int>(RightReserveGainAdjustment, (IOptionAdjustmentViewModelFactory<int>)GetReserveGainOptionAdjustmentViewModelFactory(), GetRightReserveGainAdjustment);
			OnPropertyChanged(nameof(RightReserveGainAdjustment));

			LeftVCStepSizeAdjustment = RefreshAdjustmentViewModel<int>(LeftVCStepSizeAdjustment, (IOptionAdjustmentViewModelFactory<int>)GetStepSizeOptionAdjustmentViewModelFactory(), GetLeftVCStepSizeAdjustment);
			OnPropertyChanged(nameof(LeftVCStepSizeAdjustment));

			RightVCStepSizeAdjustment = RefreshAdjustmentViewModel<int>(RightVCStepSizeAdjustment, (IOptionAdjustmentViewModelFactory<int>)GetStepSizeOptionAdjustmentViewModelFactory(), GetRightVCStepSizeAdjustment);
			OnPropertyChanged(nameof(RightVCStepSizeAdjustment));
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Used as the getter delegate. It returns null for any instrument that is not left.
		/// Otherwise it wraps the volume-control feature's ReserveGain, with undo text taken from
		/// the translated reserve-gain category in increase/decrease style.
		/// </summary>
		private AdjustmentInfo<int> GetLeftReserveGainAdjustment(IFittingInstrument fi)
		{
			if (fi.Side != Side.Left)
			{
				return null;
			}

			return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IVolumeControlFeature>().ReserveGain, new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentCategory_VolumeControl_ReserveGain), false, UndoTextTypeOption.IncreaseDecrease));
		}

		private AdjustmentInfo<int> GetRightReserveGainAdjustment(IFittingInstrument fi)
		{
			if (fi.Side != Side.Right)
			{
				return null;
			}

			return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IVolumeControlFeature>().ReserveGain, new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentCategory_VolumeControl_ReserveGain), false, UndoTextTypeOption.IncreaseDecrease));
		}

		/// <summary>
		/// Works like the reserve-gain getters but wraps the feature's StepSize and uses the
		/// step-size category text. The right-side twin below differs only in the side it accepts.
		/// </summary>
		private AdjustmentInfo<int> GetLeftVCStepSizeAdjustment(IFittingInstrument fi)
		{
			if (fi.Side != Side.Left)
			{
				return null;
			}

			return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IVolumeControlFeature>().StepSize, new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentCategory_VolumeControl_StepSize), false, UndoTextTypeOption.IncreaseDecrease));
		}

		private AdjustmentInfo<int> GetRightVCStepSizeAdjustment(IFittingInstrument fi)
		{
			if (fi.Side != Side.Right)
			{
				return null;
			}

			return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IVolumeControlFeature>().StepSize, new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AdjustmentCategory_VolumeControl_StepSize), false, UndoTextTypeOption.IncreaseDecrease));
		}

		#endregion
	}
}
