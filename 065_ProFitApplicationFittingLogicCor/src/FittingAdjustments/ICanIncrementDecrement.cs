namespace ProFit.Application.FittingLogicCore.FittingAdjustments;

/// <summary>
/// Interface for adjustments that need to raise events for CanIncrement and CanDecrement
/// when the PositionList is changed, but which generally have an unknown number of items
/// in the PositionList which can possibly be dynamic.
/// </summary>
public interface ICanIncrementDecrement
{
    /// <summary>
    /// Returns an indicator as to whether this sub-adjustment has the ability to
    /// be incremented (i.e. make the sub-adjustments to hearing aid larger).
    /// </summary>
    bool CanIncrement();

    /// <summary>
    /// Increments this sub-adjustment.
    /// </summary>
    void Increment();

    /// <summary>
    /// Returns an indicator as to whether this sub-adjustment has the ability to
    /// be decremented (i.e. make the sub-adjustments to hearing aid smaller).
    /// </summary>
    bool CanDecrement();

    /// <summary>
    /// Decrements this sub-adjustment.
    /// </summary>
    void Decrement();
}
