/*
 * Picks an expansion position each time the environment changes. The telecoil case covers this
 * side being telecoil, or this side receiving streaming while the other side's preset is telecoil.
 * That case asks for 4, or for 2 when the environment is a telecoil loop and the max flag is off.
 * Theatre gets 0 and Music gets 3. Every other environment takes the expansion of the meco preset
 * at the Star Normal index. Apart from Theatre, a requested value missing from the target's
 * position map is replaced by the map's largest enabled position.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;


namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
    /// <summary>
    /// EnvironmentのPositionに合わせてExpansionのPositionを設定するAdjustmentRule
    /// 
    /// Telecoil系Environment（または反対側がTelecoil系でストリーミング受信中）  Expansionが4
    ///                                     （TelecoilLoopで最大設定しない場合は2）
    /// Theatre                                   Expansionが0
    /// Music                                     Expansionが3
    /// その他全てのEnvironment                   Star NormalプリセットのExpansion
    /// 
    /// 設定値がPositionMapに存在しない場合は最大の有効Positionを設定する（Theatreを除く）
    /// </summary>
    public class SSIExpansionDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, int>
    {
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IMecoFeature _mecoFeature;
        /// <summary>
        /// When false, a telecoil loop environment asks for 2 instead of 4; other telecoil
        /// environments still ask for 4.
        /// </summary>
        private readonly bool _setMaxForTelecoilLoop;

        public SSIExpansionDependsOnEnvironmentRule(IEnvironmentsFeature environmentsFeature, IMecoFeature mecoFeature, bool setMaxForTelecoilLoop)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _mecoFeature = mecoFeature.ThrowIfNull(nameof(_mecoFeature));
            _setMaxForTelecoilLoop = setMaxForTelecoilLoop;
        }

        /// <summary>
        /// もう一方のサイドのEnvironmentsFeaturePreset
        /// </summary>
        public IEnvironmentsFeaturePreset OtherSideEnvironmentsFeaturePreset { get; set; }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            var environmentAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var expansionAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var environmentValue = environmentAdjustment.Position;

            int correctExpansionPosition;

            // The null-conditional with ?? false counts a missing other-side preset as
            // non-telecoil. Streaming on this side alone therefore never enters this branch.
            if (environmentValue.IsTelecoilEnvironment ||
                ((OtherSideEnvironmentsFeaturePreset?.Environment.Position.IsTelecoilEnvironment ?? false) &&
                 environmentValue.IsReceiveStreaming))
            {
                correctExpansionPosition = !environmentValue.Equals(EnvironmentName.TelecoilLoop) || _setMaxForTelecoilLoop
                    ? 4
                    : 2;

                // For example, if the map has no position 4, the largest enabled position is used
                // instead.
                expansionAdjustment.Position = expansionAdjustment.PositionMap.ContainsPosition(correctExpansionPosition)
                    ? correctExpansionPosition : expansionAdjustment.PositionMap.FindMaxEnabledPosition();
            }
            else if (environmentValue == EnvironmentName.Theatre)
            {
                // Theatre writes 0 directly, without checking the position map.
                expansionAdjustment.Position = 0;
            }
            else
            {
                // The Star Normal preset index from the environments feature selects a meco
                // preset, and that preset's expansion becomes the default for non-Music
                // environments.
                var defaultExpansion =  environmentValue.Equals(EnvironmentName.Music) ? 3 : _mecoFeature.FeaturePresets[_environmentsFeature.GetStarNormalPresetIndex()].Expansion.Position;
                expansionAdjustment.Position = expansionAdjustment.PositionMap.ContainsPosition(defaultExpansion)
                        ? defaultExpansion : expansionAdjustment.PositionMap.FindMaxEnabledPosition();
            }
        }
    }
}
