namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A shared, settable reference that has a value once it is not null.
    /// </summary>
    public class OptionalReference<T> : INullable<T>
        where T : class
    {
        public OptionalReference(T value)
        {
            Value = value;
        }

        public bool HasValue => Value != null;

        public T Value { get; set; }
    }
}
