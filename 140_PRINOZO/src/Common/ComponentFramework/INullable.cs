namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A value that may be absent and can be set later.
    /// </summary>
    public interface INullable<T>
    {
        bool HasValue { get; }
        T Value { get; set; }
    }
}
