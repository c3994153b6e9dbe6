namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A value that may be absent, readable as any base type of T.
    /// </summary>
    public interface ICovariantNullable<out T>
    {
        bool HasValue { get; }

        T Value { get; }
    }
}
