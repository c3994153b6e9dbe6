/*
 * Builds a boolean adjustment's parts: a view model for each side, a binaural view model over the
 * right and left ones, and the mediator. Every side view model gets the factory's Name and
 * GetToolTip. The binaural view model gets the selection mode passed to the constructor, and the
 * mediator gets CancelPositionChangeFunc. Set that property before CreateBooleanAdjustmentMediator
 * is called, because its value is read then.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// May be used unmodified to adjust simple boolean adjustments
	/// </summary>
	internal class BooleanAdjustmentViewModelFactory : IBooleanAdjustmentViewModelFactory
	{
		/// <summary>
		/// Keeps its default enum value when the parameterless constructor is used.
		/// </summary>
		protected BinauralIsSelectedMode _binauralSelectionMode;

		public BooleanAdjustmentViewModelFactory()
		{
			// The default tooltip returns an empty string for any adjustment and side; the
			// settable property can replace it.
			Name = string.Empty;
			// tooltip Not Required
			GetToolTip = (adj, side) => string.Empty;
		}

		public BooleanAdjustmentViewModelFactory(BinauralIsSelectedMode binauralSelectionMode)
		{
			Name = string.Empty;
			// tooltip Not Required
			GetToolTip = (adj, side) => string.Empty;

			_binauralSelectionMode = binauralSelectionMode;
		}

		public string Name { get; set; }
		public GetToolTip<bool> GetToolTip { get; set; }
        /// <summary>
        /// Nothing assigns a default, so it stays null unless a caller sets it.
        /// </summary>
        public CancelPositionChangeFunc<bool> CancelPositionChangeFunc { get; set; }

		public virtual BooleanAdjustmentViewModel CreateBooleanAdjustmentViewModel(
			IFittingInstrument fi,
			BooleanAdjustmentMediator mediator,
			FittingSide side,
			AdjustmentInfo<bool> adjustmentInfo)
		{
			// Only adjustments flagged TracksPresetEnabled get the environment adjustment for
			// their preset index; all others get null.
			IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> presetEnvironmentAdjustment =
					adjustmentInfo.TracksPresetEnabled ? fi.VirtualHearingAid.GetEnvironmentsAdjustment(adjustmentInfo.PresetIndex) : null;
			return new BooleanAdjustmentViewModel(mediator, side, adjustmentInfo.Adjustment, Name, GetToolTip, presetEnvironmentAdjustment);
		}

		public virtual IBooleanAdjustmentViewModel CreateBinauralBooleanAdjustmentViewModel(
			BooleanAdjustmentMediator mediator,
			BooleanAdjustmentViewModel rightContext,
			BooleanAdjustmentViewModel leftContext)
		{
			return new BinauralBooleanAdjustmentViewModel(mediator, rightContext, leftContext, _binauralSelectionMode);
		}

		public virtual BooleanAdjustmentMediator CreateBooleanAdjustmentMediator(
			Func<bool> applyChangesBinaurally,
			Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos,
			IEventTransactionManager eventTransactionManager)
		{
			return new BooleanAdjustmentMediator(applyChangesBinaurally, booleanAdjustmentInfos, eventTransactionManager, CancelPositionChangeFunc);
		}
	}
}
