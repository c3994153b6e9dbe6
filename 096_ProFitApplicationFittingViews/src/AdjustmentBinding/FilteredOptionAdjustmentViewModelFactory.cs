/*
 * An option factory whose mediators are FilteredOptionAdjustmentMediator instances limited to
 * DesiredPositions. Both constructors set binaural enabling to OR. Each mediator gets the
 * DesiredPositions reference held when it is created, so assigning the property later affects only
 * mediators created afterwards.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	/// <summary>
	/// Filters the desired positions to apply to MediatedAdjustment
	/// </summary>
	public class FilteredOptionAdjustmentViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
	{
		#region Properties

		// ctor
		public FilteredOptionAdjustmentViewModelFactory() : base(BinauralEnablingMode.OR)
		{
			// Defaults to an empty list, never null.
			DesiredPositions = new List<T>();
		}

		public FilteredOptionAdjustmentViewModelFactory(IEnumerable<T> desiredPositions) : base(BinauralEnablingMode.OR)
		{
			DesiredPositions = desiredPositions;
		}

		public IEnumerable<T> DesiredPositions { get; set; }
		#endregion

		#region Methods

		public override OptionAdjustmentMediator<T> CreateOptionAdjustmentMediator(
			Func<bool> applyChangesBinaurally,
			Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos,
			IEventTransactionManager eventTransactionManager)
		{
			// No cancel callback is passed here, unlike the directionality factory's mediator.
			return new FilteredOptionAdjustmentMediator<T>(
				applyChangesBinaurally,
				mediatedAdjustmentInfos,
				eventTransactionManager,
				DesiredPositions);
		}

		#endregion
	}
}
