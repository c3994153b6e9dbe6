/*
 * Abstract base for rules that confine an integer adjustment to a range computed from another
 * adjustment. Subclasses supply GetAllowedPositionRange. Apply passes it the limiting adjustment
 * and the limited adjustment's ordered position items. It then clamps the current position into
 * the range and sets the enabled state of every position item to match the range. The whole rule
 * is skipped when the music preset asks to skip compression-ratio constraints, or when the
 * dedicated-music callback is true in the Music environment. Each of the three constructor values
 * may be null; a null value turns its check off.
 */
#region Imported Namespaces

using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

#endregion

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
	public abstract class LimitPositionsByCompressionConstraintRule
		: IAdjustmentPositionDependencyRule<int, int>
	{
		#region Instance Fields

		private readonly Func<bool> _isDedicatedMusic;
		private readonly IMusicFeaturePreset _musicFeaturePreset;
		private readonly Func<EnvironmentName> _environmentFunc;

		#endregion


		#region Abstract Methods

		/// <summary>
		/// Returns inclusive bounds for the limited adjustment. Apply leaves limitingPositions
		/// null. Callers may pass explicit limiting positions to get a range for values that are
		/// not the adjustments' current state.
		/// </summary>
		public abstract (int minPosition, int maxPosition) GetAllowedPositionRange(
			IReadOnlyAdjustment<int> limitingAdjustment,
			IEnumerable<KeyValuePair<int, IPositionItem>> orderedLimitedAdjustmentPositionItems,
			IReadOnlyList<int> limitingPositions = null);

		#region Constructors

		protected LimitPositionsByCompressionConstraintRule(
			Func<bool> isDedicatedMusic,
			IMusicFeaturePreset musicFeaturePreset,
			Func<EnvironmentName> environmentFunc)
		{
			_isDedicatedMusic = isDedicatedMusic;
			_musicFeaturePreset = musicFeaturePreset;
			_environmentFunc = environmentFunc;
		}

		#endregion

		#endregion


		#region Methods

		public void Apply(
			IReadOnlyAdjustment<int> changingAdjustment,
			PositionChangedEventArgs<int> positionChangeInfo,
			IAdjustment<int> affectedAdjustment)
		{
			// A null callback yields a null environment, and the music branch requires a non-null
			// environment.
			var environment = _environmentFunc?.Invoke();
			if (
				(_musicFeaturePreset != null && _musicFeaturePreset.SkipCompressionRatioConstraints)
				|| (_isDedicatedMusic != null && _isDedicatedMusic.Invoke() && environment != null && environment == EnvironmentName.Music))
			{
				return;
			}

			var limitingAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
			var limitedAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

			// The ordered items are materialized once, because they are both handed to the
			// subclass and iterated again below.
			var limitedAdjustmentPositionItems = limitedAdjustment.PositionMap.ToOrderedEnumerable().AsReadOnlyList();
			var (minPosition, maxPosition) = GetAllowedPositionRange(
				limitingAdjustment: limitingAdjustment,
				orderedLimitedAdjustmentPositionItems: limitedAdjustmentPositionItems);

			// With range (2,5), a position of 7 becomes 5. A position already inside the range is
			// left unchanged and no assignment happens.
			var position = limitedAdjustment.Position.LimitByBounds(minPosition, maxPosition);
			if (limitedAdjustment.Position != position)
			{
				// The target entry is enabled before Position is assigned, so the new position
				// lands on an enabled item.
				limitedAdjustment.PositionMap[position].Enabled = true;
				limitedAdjustment.Position = position;
			}

			foreach (var positionPair in limitedAdjustmentPositionItems)
			{
				var adjustmentPosition = positionPair.Key;

				// Both bounds are inclusive: (2,5) enables 2 through 5 and disables the rest. If
				// min exceeds max, every item ends up disabled.
				var isEnabled = (adjustmentPosition >= minPosition) && !(adjustmentPosition > maxPosition);
				positionPair.Value.Enabled = isEnabled;
			}
		}

		#endregion
	}
}
