using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Used to decorate an PRINOZO adjustment to include properties/methods/events required for the application
    /// </summary>
    public interface IFittingAdjustment<T> : IAdjustment<T>, IStringKeyOverride
    {
        /// <summary>
        /// Raised when a requested position change fails. The handler receives the failure details
        /// in the event arguments.
        /// </summary>
        event EventHandler<AdjustmentPositionChangeFailedEventArgs>? AdjustmentPositionChangeFailed;

        /// <summary>
        /// Event which fires when the PositionList is changed in the underlying adjustment
        /// </summary>
        event EventHandler? PositionListChanged;
    }
}
