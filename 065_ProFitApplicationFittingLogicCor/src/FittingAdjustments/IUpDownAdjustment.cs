namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// This interface represents an adjustment
    /// allowing an IsMax, IsMin, Increment, and Decrement events.
    /// </summary>
    public interface IUpDownAdjustment
    {
        /// <summary>
        /// Raised when the value of IsMax changes.
        /// </summary>
        event EventHandler? IsMaxChanged;

        /// <summary>
        /// Raised when the value of IsMin changes.
        /// </summary>
        event EventHandler? IsMinChanged;

        /// <summary>
        /// Gets a value indicating whether or not the adjustment is at it's maximum value.
        /// </summary>
        bool IsMax { get; }

        /// <summary>
        /// Gets a value indicating whether or not the adjustment is at it's minimum value.
        /// </summary>
        bool IsMin { get; }

        /// <summary>
        /// Increments the value of the adjustment.
        /// </summary>
        void Increment();


        /// <summary>
        /// Decrements the value of the adjustment.
        /// </summary>
        void Decrement();
    }
}
