/*
 * A decrement command that orders positions by an explicit sequence, or by the map's ordered
 * positions when none is given. It moves to the nearest earlier entry in that sequence that is
 * also enabled, skipping disabled ones. CanDecrement uses the same test, so it is true exactly
 * when such an entry exists.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public class SortedAdjustmentDecrementCommand<T> : AdjustmentDecrementCommand<T>
	{
		protected IList<T> _positionSequence;

		public SortedAdjustmentDecrementCommand(
			AdjustmentInfo<T> adjustmentInfo,
			IEnumerable<T> positionSequence = null,
			IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null,
			CancelPositionChangeFunc<T> cancelPositionChange = null)
			: base(adjustmentInfo, presetEnvironmentAdjustment, cancelPositionChange)
		{
			// A given sequence is copied into a list. With neither a sequence nor a map this is
			// null, and CanDecrement then catches the failure and returns false.
			_positionSequence = positionSequence?.ToList() ?? _adjustment.PositionMap?.OrderedPositions.ToList();
		}

		protected override bool CanDecrement()
		{
			try
			{
				if (_adjustment.Enabled == false)
				{
					return false;
				}

				int currentPositionIndex = _positionSequence.IndexOf(_adjustment.Position);
				// Sequence [A,B,C,D], current C (index 2), enabled {A,C}: A has index 0 < 2, so
				// true. An enabled position missing from the sequence has index -1 and also counts
				// as earlier.
				return _adjustment.GetEnabledPositions().Any(pos => _positionSequence.IndexOf(pos) < currentPositionIndex);
			}
			catch
			{
				return false;
			}
		}

		protected override T GetNextDecrementPosition()
		{
			int currentPositionIndex = _positionSequence.IndexOf(_adjustment.Position);

			T[] sortedEnabledPositions = _adjustment.GetEnabledPositions().ToArray();

			// In the same example B is not enabled and is skipped, so A is returned; if the
			// current position is not in the sequence the index is -1 and the loop does not run.
			for (int position = currentPositionIndex - 1; position >= 0; position--)
			{
				if (sortedEnabledPositions.Contains(_positionSequence[position]))
				{
					return _positionSequence[position];
				}
			}

			// With no earlier enabled entry the current position is returned unchanged.
			return _adjustment.Position;
		}
	}
}
