using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// The function chosen for one gesture of a user control, with its ear-to-ear and enable settings.
    /// </summary>
    public interface IGestureAdjustment : IAdjustment<UserControlFunction>
    {
        UserControlGesture UserControlGesture { get; }

        IAdjustment<bool> EarToEarAdjustment { get; }

        IAdjustment<bool> EnableAdjustment { get; }
    }
}
