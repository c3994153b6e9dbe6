/*
 * An increment command for adjustments with several up/down children. It does not walk a position
 * map: it either delegates to ICanIncrementDecrement or adds one to the integer position. IsMax
 * decides whether it can execute. IsMax changes and child position changes also raise
 * CanExecuteChanged.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	internal class MultiAdjustmentIncrementCommand : AdjustmentIncrementCommand<int>
	{
		#region Constructor

		/// <summary>
		/// The adjustment must implement IMultiUpDownAdjustment, because the casts here, in
		/// CanExecute and in Dispose are dereferenced directly.
		/// </summary>
		public MultiAdjustmentIncrementCommand(AdjustmentInfo<int> adjustmentInfo, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null) : base(adjustmentInfo, presetEnvironmentAdjustment)
		{
			(_adjustment as IMultiUpDownAdjustment).IsMaxChanged += MultiUpDownAdjustment_IsMaxChanged;
			(_adjustment as IMultiUpDownAdjustment).AnyChildPositionItemChanged += OnAnyPositionMapItemChanged;
		}

		#endregion

		#region Methods

		private void MultiUpDownAdjustment_IsMaxChanged(object sender, EventArgs e)
		{
			FireCanExecuteChanged();
		}

		#endregion

		#region ICommand Implementation

		public override bool CanExecute(object parameter)
		{
			// Only the preset state and the increment state are checked; DisabledExternally is not
			// consulted.
			if (IsPresetDisabled())
			{
				return false;
			}

			ICanIncrementDecrement incrementableAdjustment = _adjustment as ICanIncrementDecrement;
			if (incrementableAdjustment != null)
			{
				return incrementableAdjustment.CanIncrement();
			}
			return !(_adjustment as IMultiUpDownAdjustment).IsMax;
		}

		/// <summary>
		/// Does not repeat the CanExecute checks, unlike the base Execute.
		/// </summary>
		public override void Execute(object parameter)
		{
			ICanIncrementDecrement incrementableAdjustment = _adjustment as ICanIncrementDecrement;
			if (incrementableAdjustment != null)
			{
				incrementableAdjustment.Increment();
			}
			else
			{
				// Raises the integer position by exactly one.
				_adjustment.Position++;
			}
		}

		#endregion

		#region IDisposable Implementation

		public override void Dispose()
		{
			// The base detaches the standard and environment handlers; the two handlers added in
			// this constructor are detached after it.
			base.Dispose();
			(_adjustment as IMultiUpDownAdjustment).IsMaxChanged -= MultiUpDownAdjustment_IsMaxChanged;
			(_adjustment as IMultiUpDownAdjustment).AnyChildPositionItemChanged -= OnAnyPositionMapItemChanged;
		}

		#endregion
	}
}
