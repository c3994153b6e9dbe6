/*
 * Forces the favorite button action to StartStopAudioStream when the changing bool adjustment,
 * handled here as the media accessory, becomes true.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class FavoriteButtonActionDependsOnMediaAccessoryPositionRule : IAdjustmentPositionDependencyRule<bool, FavoriteButtonAction>
    {
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<FavoriteButtonAction> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            var media = changingAdjustment;
            var favoriteButtonAction = affectedAdjustment;

            // Only a true position on an enabled button switches the action. During
            // deserialization the stored action is kept, and a false position never reverts it.
            if (media.Position && favoriteButtonAction.Enabled && !positionChangeInfo.IsDeserializing)
                favoriteButtonAction.Position = FavoriteButtonAction.StartStopAudioStream;
        }
    }
}
