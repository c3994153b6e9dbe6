namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Interface for providing post adjustment clean up methods that need to be called when this adjustment position has been changed.
    /// </summary>
    public interface IPostAdjustmentPositionChangeProvider
    {
        /// <summary>
        /// Resets other features that are effected by this adjustments position.
        /// </summary>
        /// <returns>bool isDataReset</returns>
        bool PerformPostAdjustmentPositionChangeCleanup();

        /// <summary>
        /// The PostAdjustmentPositionChangeType.
        /// </summary>
        PostAdjustmentPositionChangeType ChangeType { get; }
    }
}
