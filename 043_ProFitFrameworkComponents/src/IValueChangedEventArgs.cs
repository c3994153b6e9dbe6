namespace ProFit.Framework.Components
{
    /// <summary>
    /// Provides the old and the new value of a changed value.
    /// </summary>
    public interface IValueChangedEventArgs<T>
    {
        /// <summary>
        /// Gets the old value of which the value is changing to the new value.
        /// </summary>
        /// <returns>The old value</returns>
        T OldValue { get; }

        /// <summary>
        /// Gets the new value to which the value is changing from the old value.
        /// </summary>
        /// <returns>The new value</returns>
        T NewValue { get; }
    }
}
