/*
 * Computes the allowed range of the moderate adjustment by intersecting two sub-rule ranges, one
 * driven by soft and one by loud. If the two ranges do not overlap, the gap between them is
 * measured. Either loud is shifted by that gap (input level Soft) or soft is (any other level),
 * clamped to its position map, and that sub-range is recomputed. When no limitingPositions are
 * given, the shift is written to the real adjustment: the entry is enabled and Position is set.
 * With explicit positions, only a hypothetical range is recomputed and nothing is changed.
 */
#region Imported Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

#endregion

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
	public class LimitPositionsByDualCompressionConstraintRule : LimitPositionsByCompressionConstraintRule
	{
		#region Instance Fields

		private readonly LimitPositionsByCompressionConstraintRule _moderateDependsOnSoftRule;
		private readonly LimitPositionsByCompressionConstraintRule _moderateDependsOnLoudRule;
		private readonly IAdjustment<int> _softAdjustment;
		private readonly IAdjustment<int> _loudAdjustment;
		/// <summary>
		/// Picks which adjustment moves to resolve a conflict: Soft moves loud, and every other
		/// level moves soft.
		/// </summary>
		private readonly InputLevelCategory _inputLevel;

		#endregion


		#region Constructors

		public LimitPositionsByDualCompressionConstraintRule(
			LimitPositionsByCompressionConstraintRule moderateDependsOnSoftRule,
			LimitPositionsByCompressionConstraintRule moderateDependsOnLoudRule,
			IAdjustment<int> softAdjustment,
			IAdjustment<int> loudAdjustment,
			Func<bool> isDedicatedMusic,
			Func<EnvironmentName> environmentFunc,
			IMusicFeaturePreset musicFeaturePreset,
			InputLevelCategory inputLevel)
			: base(isDedicatedMusic, musicFeaturePreset, environmentFunc)
		{
			_moderateDependsOnSoftRule = moderateDependsOnSoftRule.ThrowIfNull(nameof(moderateDependsOnSoftRule));
			_moderateDependsOnLoudRule = moderateDependsOnLoudRule.ThrowIfNull(nameof(moderateDependsOnLoudRule));
			_softAdjustment = softAdjustment.ThrowIfNull(nameof(softAdjustment));
			_loudAdjustment = loudAdjustment.ThrowIfNull(nameof(loudAdjustment));
			_inputLevel = inputLevel;
		}

		/// <summary>
		/// Convenience constructor with no music checks (the base treats the nulls as off) and
		/// input level Soft.
		/// </summary>
		public LimitPositionsByDualCompressionConstraintRule(
			LimitPositionsByCompressionConstraintRule softRule,
			LimitPositionsByCompressionConstraintRule loudRule,
			IAdjustment<int> softAdjustment,
			IAdjustment<int> loudAdjustment)
			: this(softRule, loudRule, softAdjustment, loudAdjustment, null, null, null, InputLevelCategory.Soft)
		{ }

		#endregion


		#region Methods

		public override (int minPosition, int maxPosition) GetAllowedPositionRange(
			IReadOnlyAdjustment<int> limitingAdjustment,
			IEnumerable<KeyValuePair<int, IPositionItem>> orderedLimitedAdjustmentPositionItems,
			IReadOnlyList<int> limitingPositions = null)
		{
			// The limiting adjustment is only checked by reference. Both sub-ranges are computed
			// whichever of soft or loud actually changed.
			if (
				(!ReferenceEquals(limitingAdjustment, _softAdjustment))
				&& (!ReferenceEquals(limitingAdjustment, _loudAdjustment)))
			{
				throw new ArgumentOutOfRangeException(
					nameof(limitingAdjustment),
					"Unexpected limiting adjustment provided");
			}

			// limitingPositions is either null or exactly [soft, loud].
			if (limitingPositions != null && limitingPositions.Count != 2)
			{
				throw new ArgumentException(
					"Expected number of limiting positions is 2.",
					nameof(limitingPositions));
			}

			// When positions are null, each sub-rule gets null, as in the base Apply. Otherwise
			// each sub-rule gets a one-element array.
			var isAnyLimitingPositionNull = (limitingPositions == null) || (limitingPositions.Count != 2);
			var (softLimitingPosition, loudLimitingPosition) = isAnyLimitingPositionNull
				? (null, null)
				: (new[] { limitingPositions[0] }, new[] { limitingPositions[1] });

			// Materialized once, since up to four sub-rule calls read it.
			var orderedLimitedAdjustmentPositionItemsCollection = orderedLimitedAdjustmentPositionItems != null
				? orderedLimitedAdjustmentPositionItems.AsReadOnlyCollection()
				: null;

			var (softMinPosition, softMaxPosition) = _moderateDependsOnSoftRule.GetAllowedPositionRange(
				limitingAdjustment: _softAdjustment,
				orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection,
				limitingPositions: softLimitingPosition);
			var (loudMinPosition, loudMaxPosition) = _moderateDependsOnLoudRule.GetAllowedPositionRange(
				limitingAdjustment: _loudAdjustment,
				orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection,
				limitingPositions: loudLimitingPosition);

			// Soft's range lies above loud's. Example: soft (4,6) and loud (0,2) give diff 2. At
			// level Soft, loud position 3 becomes 5, clamped to 0..Count-1. Otherwise soft
			// position 5 becomes 3.
			if (softMinPosition > loudMaxPosition)
			{
				var diff = softMinPosition - loudMaxPosition;

				if (_inputLevel == InputLevelCategory.Soft)
				{
					// The clamp keeps the index valid for PositionMap below.
					var newLoudPosition = ((isAnyLimitingPositionNull ? _loudAdjustment.Position : limitingPositions[1]) + diff).LimitByBounds(0, _loudAdjustment.PositionMap.Count - 1);

					// Only the live-position path changes the adjustment. The range is then
					// recomputed from its new Position without explicit positions.
					if (isAnyLimitingPositionNull)
					{
						_loudAdjustment.PositionMap[newLoudPosition].Enabled = true;
						_loudAdjustment.Position = newLoudPosition;

						(loudMinPosition, loudMaxPosition) = _moderateDependsOnLoudRule.GetAllowedPositionRange(
							limitingAdjustment: _loudAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection);
					}
					else
					{
						(loudMinPosition, loudMaxPosition) = _moderateDependsOnLoudRule.GetAllowedPositionRange(
							limitingAdjustment: _loudAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection,
							limitingPositions: new[] { newLoudPosition });
					}
				}
				else
				{
					var newSoftPosition = ((isAnyLimitingPositionNull ? _softAdjustment.Position : limitingPositions[0]) - diff).LimitByBounds(0, _softAdjustment.PositionMap.Count - 1);

					// As for loud above: the soft adjustment itself is moved only when no explicit
					// positions were given.
					if (isAnyLimitingPositionNull)
					{
						_softAdjustment.PositionMap[newSoftPosition].Enabled = true;
						_softAdjustment.Position = newSoftPosition;

						(softMinPosition, softMaxPosition) = _moderateDependsOnSoftRule.GetAllowedPositionRange(
							limitingAdjustment: _softAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection);
					}
					else
					{
						(softMinPosition, softMaxPosition) = _moderateDependsOnSoftRule.GetAllowedPositionRange(
							limitingAdjustment: _softAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection,
							limitingPositions: new[] { newSoftPosition });
					}
				}
			}

			// Mirror case, soft's range below loud's, checked against ranges the first block may
			// already have updated. Example: soft (0,1) and loud (3,5) give diff 2, so loud moves
			// down 2 or soft moves up 2.
			if (softMaxPosition < loudMinPosition)
			{
				var diff = loudMinPosition - softMaxPosition;

				if (_inputLevel == InputLevelCategory.Soft)
				{
					var newLoudPosition = ((isAnyLimitingPositionNull ? _loudAdjustment.Position : limitingPositions[1]) - diff).LimitByBounds(0, _loudAdjustment.PositionMap.Count - 1);

					if (isAnyLimitingPositionNull)
					{
						_loudAdjustment.PositionMap[newLoudPosition].Enabled = true;
						_loudAdjustment.Position = newLoudPosition;

						(loudMinPosition, loudMaxPosition) = _moderateDependsOnLoudRule.GetAllowedPositionRange(
							limitingAdjustment: _loudAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection);
					}
					else
					{
						(loudMinPosition, loudMaxPosition) = _moderateDependsOnLoudRule.GetAllowedPositionRange(
							limitingAdjustment: _loudAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection,
							limitingPositions: new[] { newLoudPosition });
					}
				}
				else
				{
					// Soft moves up by the gap, clamped to 0..Count-1.
					var newSoftPosition = ((isAnyLimitingPositionNull ? _softAdjustment.Position : limitingPositions[0]) + diff).LimitByBounds(0, _softAdjustment.PositionMap.Count - 1);

					if (isAnyLimitingPositionNull)
					{
						_softAdjustment.PositionMap[newSoftPosition].Enabled = true;
						_softAdjustment.Position = newSoftPosition;

						(softMinPosition, softMaxPosition) = _moderateDependsOnSoftRule.GetAllowedPositionRange(
							limitingAdjustment: _softAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection);
					}
					else
					{
						(softMinPosition, softMaxPosition) = _moderateDependsOnSoftRule.GetAllowedPositionRange(
							limitingAdjustment: _softAdjustment,
							orderedLimitedAdjustmentPositionItems: orderedLimitedAdjustmentPositionItemsCollection,
							limitingPositions: new[] { newSoftPosition });
					}
				}
			}

			// Intersection: soft (1,4) and loud (2,6) give (2,4). If the recomputed ranges still
			// do not overlap, min exceeds max, and the base Apply then disables every position.
			return
				(
					Math.Max(softMinPosition, loudMinPosition),
					Math.Min(softMaxPosition, loudMaxPosition)
				);
		}

		#endregion
	}
}
