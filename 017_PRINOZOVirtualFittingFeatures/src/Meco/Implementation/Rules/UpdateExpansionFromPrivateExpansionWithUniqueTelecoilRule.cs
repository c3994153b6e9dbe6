/*
 * Derives the expansion position from a private expansion-with-telecoil position in which each
 * expansion step owns two private positions: even for non-telecoil environments, odd for telecoil
 * ones. If the private position has the wrong parity for the current environment, it is corrected
 * first. The correction uses the single position of correct parity whose parameter values equal
 * the current ones. Without such a position, it moves to the neighbour, one up for telecoil and
 * one down otherwise, clamped to the map bounds. Apply then halves the corrected position,
 * subtracting one first in telecoil mode.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// プライベートExpansion-TeleCoil T0とEnvironmentを元にExpansionのPositionを制御する <see cref="IAdjustmentDependencyRule{T}"/>の実装クラス
    ///
    /// プライベートExpansion-TeleCoil T0のPositionがEnvironmentに合わない（Telecoilでは奇数、それ以外では偶数でない）場合は、
    /// 同じパラメータ値を持つ適合Positionが一つだけあればそれを使い、なければ隣のPositionに補正する。
    /// </summary>
    public class UpdateExpansionFromPrivateExpansionWithUniqueTelecoilRule : IAdjustmentPositionDependencyRule<int, int>
    {
        /// <summary>
        /// Read on every Apply to decide which parity is acceptable; a null argument fails in the
        /// constructor.
        /// </summary>
        private readonly IReadOnlyAdjustment<EnvironmentName> _environmentAdjustment;

        public UpdateExpansionFromPrivateExpansionWithUniqueTelecoilRule(IReadOnlyAdjustment<EnvironmentName> environmentAdjustment)
        {
            _environmentAdjustment = environmentAdjustment.ThrowIfNull(nameof(environmentAdjustment));
        }

        /// <summary>
        /// プライベートExpansion-TeleCoil T0の変更起因で、Expansionを設定するルール。
        ///
        /// changingAdjustmentを元に、affectedAdjustmentを制御する。
        /// </summary>
        /// <param name="changingAdjustment">変更された<see cref="IReadOnlyAdjustment{T}"/>:プライベートExpansion-TeleCoil T0</param>
        /// <param name="positionChangeInfo">現状では役割なし</param>
        /// <param name="affectedAdjustment">変更の影響を受ける<see cref="IAdjustment{T}"/>:Expansion</param>
        ///
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            var privateExpansionWithUniqueTelecoilAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var expansionAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var privateExpansionPosition = GetCorrectPrivateExpansionPosition(privateExpansionWithUniqueTelecoilAdjustment);

            // Integer division maps a pair back to one step. A telecoil private 7 gives (7-1)/2 =
            // 3, and a non-telecoil private 6 gives 6/2 = 3.
            expansionAdjustment.Position = _environmentAdjustment.Position.IsTelecoilEnvironment ? (privateExpansionPosition - 1) / 2 : privateExpansionPosition / 2;
        }

        private int GetCorrectPrivateExpansionPosition(IReadOnlyAdjustment<int> privateExpansionWithUniqueTelecoilAdjustment)
        {
            var isTelecoilEnvironment = _environmentAdjustment.Position.IsTelecoilEnvironment;          
            var privateExpansionPosition = privateExpansionWithUniqueTelecoilAdjustment.Position;

            if (IsPrivateExpansionPositionAcceptableForEnvironment(isTelecoilEnvironment, privateExpansionPosition))
            {
                return privateExpansionWithUniqueTelecoilAdjustment.Position; // No need to correct Position
            }

            // The parameter values of the current, unsuitable position serve as the reference for
            // finding an equivalent position of the right parity.
            var currentPositionParameterValues = privateExpansionWithUniqueTelecoilAdjustment.PositionMap[privateExpansionPosition].ParameterValues;

            var matchingPositions = privateExpansionWithUniqueTelecoilAdjustment.PositionMap.ToOrderedEnumerable()
                                .Where(x => IsPrivateExpansionPositionAcceptableForEnvironment(isTelecoilEnvironment, x.Key) && PrivateExpansionParameterValuesAreEqual(x.Value.ParameterValues, currentPositionParameterValues))
                                .ToArray();

            // Zero matches and several matches both fall through to the neighbour step, so an
            // ambiguous match is never chosen.
            if (matchingPositions.Length == 1)
            {
                return matchingPositions[0].Key;
            }

            // Example: in a telecoil environment, private position 4 becomes 5; in a non-telecoil
            // environment, 5 becomes 4. The clamp keeps the result within the first and last
            // ordered positions of the map.
            privateExpansionPosition = isTelecoilEnvironment ? privateExpansionPosition + 1 : privateExpansionPosition - 1;

            var positions = privateExpansionWithUniqueTelecoilAdjustment.PositionMap.OrderedPositions;
            return privateExpansionPosition.LimitByBounds(positions.First(), positions.Last());
        }

        private static bool IsPrivateExpansionPositionAcceptableForEnvironment(bool isTelecoilEnvironment, int currentPosition)
        {
            // Because == binds tighter than ^, this is true for odd positions in a telecoil
            // environment and for even positions otherwise.
            return isTelecoilEnvironment ^ currentPosition % 2 == 0;
        }

        private static bool PrivateExpansionParameterValuesAreEqual(IReadOnlyList<object> pv1, IReadOnlyList<object> pv2)
        {
            // Each list must hold exactly one entry; null or any other count makes the pair
            // unequal.
            if ((pv1 != null ? pv1.Count != 1 : true) ||
                (pv2 != null ? pv2.Count != 1 : true))
            {
                return false;
            }

            // That single entry must itself be a list convertible to doubles; otherwise the value
            // is null and the comparison fails.
            var pv1Value = (pv1[0] as IReadOnlyList<object>)?.ConvertToTypedEnumerable<double>().ToList();
            var pv2Value = (pv2[0] as IReadOnlyList<object>)?.ConvertToTypedEnumerable<double>().ToList();

            if (pv1Value == null || pv2Value == null || pv1Value.Count != pv2Value.Count)
            {
                return false;
            }

            // Compares element by element with ApproximatelyEquals and is true only when every
            // pair matches; two empty lists compare equal.
            return !pv1Value.Where((t, i) => !t.ApproximatelyEquals(pv2Value[i])).Any();
        }
    }
}
