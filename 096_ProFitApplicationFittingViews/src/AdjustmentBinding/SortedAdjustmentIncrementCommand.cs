/*
 * An increment command that orders positions by an explicit sequence, or by the map's ordered
 * positions when none is given. It moves to the nearest later entry in that sequence that is also
 * enabled, skipping disabled ones. CanIncrement applies the same test.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public class SortedAdjustmentIncrementCommand<T> : AdjustmentIncrementCommand<T>
	{
		protected IList<T> _positionSequence;

		public SortedAdjustmentIncrementCommand(
			AdjustmentInfo<T> adjustmentInfo,
			IEnumerable<T> positionSequence = null,
			IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null,
			CancelPositionChangeFunc<T> cancelPositionChange = null)
			: base(adjustmentInfo, presetEnvironmentAdjustment, cancelPositionChange)
		{
			// A given sequence is copied into a list. With neither a sequence nor a map this is
			// null, and CanIncrement then catches the failure and returns false.
			_positionSequence = positionSequence?.ToList() ?? _adjustment.PositionMap?.OrderedPositions.ToList();
		}

		protected override bool CanIncrement()
		{
			try
			{
				if (_adjustment.Enabled == false)
				{
					return false;
				}

				int currentPositionIndex = _positionSequence.IndexOf(_adjustment.Position);
				// Sequence [A,B,C,D], current B (index 1), enabled {B,D}: D has index 3 > 1, so
				// true.
				return _adjustment.GetEnabledPositions().Any(pos => _positionSequence.IndexOf(pos) > currentPositionIndex);
			}
			catch
			{
				return false;
			}
		}

		protected override T GetNextIncrementPosition()
		{
			int currentPositionIndex = _positionSequence.IndexOf(_adjustment.Position);

			T[] sortedEnabledPositions = _adjustment.GetEnabledPositions().ToArray();

			// In the same example C is skipped and D is returned; a current position not in the
			// sequence gives -1, so the scan starts at index 0 and returns the first enabled
			// entry.
			for (int position = currentPositionIndex + 1; position < _positionSequence.Count; position++)
			{
				if (sortedEnabledPositions.Contains(_positionSequence[position]))
				{
					return _positionSequence[position];
				}
			}

			// With no later enabled entry the current position is returned unchanged.
			return _adjustment.Position;
		}
	}
}
