namespace ProFit.Framework.Components
{
    /// <summary>
    /// Component to hold a value with tracking for changes
    /// </summary>
    public interface IDirtyValueTracker
    {
        /// <summary>
        /// True when the held value differs from the last stored one.
        /// </summary>
        bool Dirty { get; }
        /// <summary>
        /// Stores the current value so Dirty becomes false.
        /// </summary>
        void UpdateWithCurrentValue();
    }
}
