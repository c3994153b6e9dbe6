/*
 * When the environment changes, sets the private expansion-with-telecoil position to twice the
 * current expansion, plus one in a telecoil environment. For example, expansion 3 gives 7 in
 * telecoil and 6 otherwise. If a low level noise reduction adjustment was supplied, it is set to
 * true exactly when expansion is nonzero and the environment is not Music.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// Expansion-TeleCoil固有、EnvironmentのPositionを元にプライベートExpansion-TeleCoil T0のPositionを決定する <see cref="IAdjustmentDependencyRule{T}"/>の実装クラス
    /// 
    /// 演算式:
    /// 　プライベートExpansion-TeleCoil T0 Position = Expansion-TeleCoil固有　Position　＊　2 ＋　補正値(0|1)
    /// 　補正値:
    /// 　　Telecoilモードでは1。
    /// 　　Telecoilモード以外で0。
    /// </summary>
    public class UpdatePrivateExpansionWithUniqueTelecoilFromEnvironmentAdjustmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, int>
    {
        private readonly IReadOnlyAdjustment<int> _expansionAdjustment;
        private readonly IAdjustment<bool> _lowLevelNoiseReductionEnable;

        public UpdatePrivateExpansionWithUniqueTelecoilFromEnvironmentAdjustmentRule(IReadOnlyAdjustment<int> expansionAdjustment,
            IAdjustment<bool> privateLowLevelNoiseReductionEnable)
        {
            _expansionAdjustment = expansionAdjustment.ThrowIfNull(nameof(expansionAdjustment));
            // Optional and not null-checked; Apply skips the noise reduction update when it is
            // null.
            _lowLevelNoiseReductionEnable = privateLowLevelNoiseReductionEnable;
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // The odd/even result produces the parity that the expansion-from-private rule expects
            // when it maps the position back to an expansion step.
            affectedAdjustment.Position = changingAdjustment.Position.IsTelecoilEnvironment ? _expansionAdjustment.Position * 2 + 1 : _expansionAdjustment.Position * 2;
            
            if (_lowLevelNoiseReductionEnable != null)
            {
                _lowLevelNoiseReductionEnable.Position = _expansionAdjustment.Position != 0 && changingAdjustment.Position != EnvironmentName.Music;
            }
        }
    }
}
