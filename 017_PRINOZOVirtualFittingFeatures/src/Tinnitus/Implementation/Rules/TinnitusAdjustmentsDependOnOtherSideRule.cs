/*
 * Copies this side's step size, reserve output and attenuation limit from the other side when
 * ear-to-ear sync applies through TV control or the other side's tinnitus level function. Only
 * this side is written, and the other side's values are taken as they are, with no min/max choice.
 * Nothing happens while deserializing. The copies run inside a transaction on this side.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using System;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class TinnitusAdjustmentsDependOnOtherSideRule
    {
        private readonly ITinnitusFeature _tinnitusFeature;
        private readonly ITinnitusFeature _otherSideTinnitusFeature;
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly ITinnitusTransactionAccess _thisSideTinnitusTransaction;

        public TinnitusAdjustmentsDependOnOtherSideRule(
            ITinnitusFeature tinnitusFeature, 
            ITinnitusFeature otherSideTinnitusFeature,
            IUserControlsFeature userControlsFeature, 
            ITinnitusTransactionAccess tinnitusTransactionAccess)
        {
            _tinnitusFeature = tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
            _otherSideTinnitusFeature = otherSideTinnitusFeature.ThrowIfNull(nameof(otherSideTinnitusFeature));
            _userControlsFeature = userControlsFeature.ThrowIfNull(nameof(userControlsFeature));
            _thisSideTinnitusTransaction = tinnitusTransactionAccess.ThrowIfNull(nameof(tinnitusTransactionAccess));
        }

        public void Apply(bool isDeserializing)
        {
            if (isDeserializing)
            {
                return;
            }

            if (!_userControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.TvControl) &&
                !_userControlsFeature.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.TinnitusLevel))
            {
                return;
            }

            using (_thisSideTinnitusTransaction.BeginTinnitusTransaction())
            {
                // Step size is copied first. Each later copy reads its positions at call time, so
                // it sees any change that the step-size write caused.
                CopyAdjustmentPositionFromOtherSide(tinnitusFeature => tinnitusFeature.StepSize);
                CopyAdjustmentPositionFromOtherSide(tinnitusFeature => tinnitusFeature.ReserveOutput);
                CopyAdjustmentPositionFromOtherSide(tinnitusFeature => tinnitusFeature.AttenuationLimit);
            }
        }

        /// <summary>
        /// getAdjustment selects the same adjustment on both features. If either side lacks it,
        /// that adjustment is skipped.
        /// </summary>
        private void CopyAdjustmentPositionFromOtherSide<T>(Func<ITinnitusFeature, IAdjustment<T>> getAdjustment)
        {
            IAdjustment<T> adjustment = getAdjustment?.Invoke(_tinnitusFeature);
            IAdjustment<T> otherSideAdjustment = getAdjustment?.Invoke(_otherSideTinnitusFeature);

            if (adjustment == null || otherSideAdjustment == null)
            {
                return;
            }

            // Compares through Equals so the generic T works. Writing only when the positions
            // differ avoids redundant sets, and the TrySetPosition result is not checked.
            if (!otherSideAdjustment.Position.Equals(adjustment.Position))
            {
                adjustment.TrySetPosition(otherSideAdjustment.Position);
            }
        }
    }
}
