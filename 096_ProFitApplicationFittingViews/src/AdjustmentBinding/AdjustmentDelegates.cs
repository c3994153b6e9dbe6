/*
 * Declares the delegate types that adjustment-binding code passes around to create commands, look
 * up adjustments on a fitting instrument, build tooltips and veto position changes. The increment
 * and decrement creators take the adjustment, an optional preset environment adjustment and the
 * ordered sequence of positions to step through. They can also take an optional cancel function.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// Returns a bool for a proposed move of one side to newPosition. presetIndex is nullable, so a
	/// caller may pass no preset.
	/// </summary>
	public delegate bool CancelPositionChangeFunc<T>(FittingSide side, T newPosition, int? presetIndex);

	public delegate CompositeCommand CompositeCommandCreator(IEnumerable<ICommand> commands, CreateCommandTransaction createCommandTransaction = null);

	/// <summary>
	/// The returned IDisposable scopes the transaction, and the caller chooses whether graph
	/// updates are suppressed.
	/// </summary>
	public delegate IDisposable CreateCommandTransaction(bool suppressGraphUpdates);

	public delegate AdjustmentDecrementCommand<T> DecrementCommandCreator<T>(IAdjustment<T> adjustment, IAdjustment<EnvironmentName> preset, IReadOnlyList<T> positionSequence, CancelPositionChangeFunc<T> cancelPositionChange = null);

	public delegate AdjustmentIncrementCommand<T> IncrementCommandCreator<T>(IAdjustment<T> adjustment, IAdjustment<EnvironmentName> preset, IReadOnlyList<T> positionSequence, CancelPositionChangeFunc<T> cancelPositionChange = null);

	public delegate AdjustmentInfo<bool> GetAdjustment(IFittingInstrument fi);

	public delegate AdjustmentInfo<T> GetFittingAdjustment<T>(IFittingInstrument fi);

	public delegate AdjustmentInfo<int> GetPositionAdjustmentByIndex(IFittingInstrument fi, int index);

	public delegate AdjustmentInfo<T> GetPresetAdjustment<T>(IFittingInstrument fi, int presetIndex);

	public delegate string GetToolTipFromAdjustmentInfo<T>(AdjustmentInfo<T> adjustment, FittingSide side);

	public delegate string GetToolTip<T>(IAdjustment<T> adjustment, FittingSide side);

	public delegate AdjustmentInfo<int> GetUpDownAdjustmentByIndex(IFittingInstrument fi, int index);
}
