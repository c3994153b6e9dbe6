/*
 * Sets a private expansion position from two read-only adjustments held since construction: the
 * expansion position times three, plus an offset chosen by the current environment. Apply ignores
 * the changing adjustment and the change info and reads both sources again on each call, so the
 * result follows their current positions. Each expansion step therefore owns a group of three
 * private positions, one for each environment class.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>これはPrivateExpansion制御するFeatureで使用
    /// Expansionの設定を元にPrivateExpansionのPositionを制御する <see cref="IAdjustmentDependencyRule{T}"/>の実装クラス
    /// 
    /// 演算式：
    ///   NormalSide.Position = プライベートExpansion
    ///   ExpansionAdjustment = Expansion
    ///   EnvironmentAdjustment = Environment名
    ///   場合分け：
    ///     EnvironmentAdjustment == Music
    ///       NormalSide.Position = ExpansionAdjustment * 3 + 2;
    ///     EnvironmentAdjustment == Telecoil or EnvironmentAdjustment == Automatic Telecoil or EnvironmentAdjustment == Telecoil Loop
    ///       NormalSide.Position = ExpansionAdjustment * 3 + 1;
    ///     others
    ///       NormalSide.Position = ExpansionAdjustment * 3;
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PrivateExpansionDependsOnExpansionAndEnvironmentRule<T> : IAdjustmentPositionDependencyRule<T, int>
    {
        /// <summary>
        /// Read-only source whose current environment picks the offset of 0, 1 or 2 that Apply
        /// adds; a null argument fails in the constructor.
        /// </summary>
        private readonly IReadOnlyAdjustment<EnvironmentName> _environmentNameAdjustment;
        /// <summary>
        /// Read-only expansion whose position Apply scales by three; a null argument also fails in
        /// the constructor.
        /// </summary>
        private readonly IReadOnlyAdjustment<int> _expansion;

        public PrivateExpansionDependsOnExpansionAndEnvironmentRule(IReadOnlyAdjustment<EnvironmentName> environmentNameAdjustment, IReadOnlyAdjustment<int> expansion)

        {
            _environmentNameAdjustment = environmentNameAdjustment.ThrowIfNull(nameof(environmentNameAdjustment));
            _expansion = expansion.ThrowIfNull(nameof(expansion));
               
        }

        public void Apply(IReadOnlyAdjustment<T> changingAdjustment, PositionChangedEventArgs<T> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            var correctPrivateMecoPosition = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            // Base of the three-slot group. For example, expansion 2 gives 6, so Music yields 8,
            // any of the three telecoil environments yields 7, and every other environment yields
            // 6.
            var ssiExpansionPosition = _expansion.Position * 3;

            if (_environmentNameAdjustment.Position == EnvironmentName.Music)
            {
                correctPrivateMecoPosition.Position = ssiExpansionPosition + 2;
            }
            else if (_environmentNameAdjustment.Position == EnvironmentName.Telecoil ||
                _environmentNameAdjustment.Position == EnvironmentName.AutomaticTelecoil ||
                     _environmentNameAdjustment.Position == EnvironmentName.TelecoilLoop)
            {
                correctPrivateMecoPosition.Position = ssiExpansionPosition + 1;
            }
            else
            {
                correctPrivateMecoPosition.Position = ssiExpansionPosition;
            }
        }
    }
}
