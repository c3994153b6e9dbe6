/*
 * Does the same work as the environment-driven rule but runs on an expansion change. The private
 * expansion-with-telecoil position becomes twice the changed expansion, plus one when the held
 * environment is a telecoil one. The optional low level noise reduction flag is set to true only
 * for a nonzero expansion outside Music.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// Expansion個別、Expansionのプライベートの値を元にプライベートExpansion-TeleCoil T0のPositionを決定する <see cref="IAdjustmentDependencyRule{T}"/>の実装クラス
    ///
    /// 演算式:
    /// 　Expansionプライベート　＊　2 ＋　補正値(0|1)
    /// 　補正値:
    /// 　　Telecoilモード設定では1。
    /// 　　Telecoilモード設定以外で0。
    /// </summary>
    public class UpdatePrivateExpansionWithUniqueTelecoilFromExpansionAdjustmentRule : IAdjustmentPositionDependencyRule<int, int>
    {
        private readonly IReadOnlyAdjustment<EnvironmentName> _environmentAdjustment;
        private readonly IAdjustment<bool> _lowLevelNoiseReductionEnable;

        public UpdatePrivateExpansionWithUniqueTelecoilFromExpansionAdjustmentRule(IReadOnlyAdjustment<EnvironmentName> environmentAdjustment, IAdjustment<bool> privateLowLevelNoiseReductionEnable)
        {
            _environmentAdjustment = environmentAdjustment.ThrowIfNull(nameof(environmentAdjustment));
            // May be null; Apply then updates only the private position.
            _lowLevelNoiseReductionEnable = privateLowLevelNoiseReductionEnable;
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Example: expansion 0 gives 1 in a telecoil environment and 0 otherwise, and the
            // expansion-from-private rule maps both back to 0.
            affectedAdjustment.Position = _environmentAdjustment.Position.IsTelecoilEnvironment ? changingAdjustment.Position * 2 + 1 : changingAdjustment.Position * 2;

            if (_lowLevelNoiseReductionEnable != null)
            {
                _lowLevelNoiseReductionEnable.Position = changingAdjustment.Position != 0 && _environmentAdjustment.Position != EnvironmentName.Music;
            }
        }
    }
}
