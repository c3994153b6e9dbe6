/*
 * Keeps the ear-to-ear positions of the short-press and extended-press gestures in step. When one
 * of them moves to a same-side composite direction, its ear-to-ear position is copied to the
 * other, provided the other exists in the feature's gestures and has its ear-to-ear adjustment
 * enabled. Nothing happens while deserializing.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
  public class UpdateSyncedE2EAdjustmentsRule
  {
    private readonly IUserControlsFeature _userControlsFeature;

    public UpdateSyncedE2EAdjustmentsRule(
      IUserControlsFeature userControlsFeature
    )
    {
      _userControlsFeature = userControlsFeature.ThrowIfNull(nameof(userControlsFeature));
    }

    public void Apply(IGestureAdjustment changingGesture, bool isDeserializing)
    {
      if (isDeserializing ||
          !changingGesture.Position.IsSameSideCompositeDirection())
      {
        return;
      }

      if (_userControlsFeature.Gestures
            .TryGetValue(GetSyncedGesture(changingGesture.UserControlGesture),
                         out var syncedGesture)
          && syncedGesture.EarToEarAdjustment.Enabled)
      {
        syncedGesture.EarToEarAdjustment.Position = changingGesture.EarToEarAdjustment.Position;
      }
    }

    /// <summary>
    /// Pairs short press with extended press and back; any other gesture, for example
    /// GestureExtendedPressTransmitter, throws InvalidOperationException, and Apply reaches this
    /// only for same-side composite positions.
    /// </summary>
    private static UserControlGesture GetSyncedGesture(UserControlGesture function)
    {
      if (function == UserControlGesture.GestureShortPress)
      {
        return UserControlGesture.GestureExtendedPress;
      }

      if (function == UserControlGesture.GestureExtendedPress)
      {
        return UserControlGesture.GestureShortPress;
      }

      throw new System.InvalidOperationException($"Invalid user control gesture: {function}");
    }
  }
}
