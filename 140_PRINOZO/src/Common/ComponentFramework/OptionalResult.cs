namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A result that may be missing; the default instance has no value.
    /// </summary>
    public readonly struct OptionalResult<T>
    {
        public OptionalResult(T value)
        {
            Value = value;
            HasValue = true;
        }

        public bool HasValue { get; }

        public T Value { get; }
    }
}
