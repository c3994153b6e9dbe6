namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// A snapshot of an acoustic value pair: both frames are fixed. Collections of these convert
    /// to plain value collections through <see cref="IAcousticValueCollectionConversion"/>.
    /// </summary>
    public interface IReadOnlyAcousticValuePair : IAcousticValueCollectionConversion
    {
        AnchoredAcousticProperty AnchoredProperty { get; }

        object AcousticValue { get; }

        object DigitalValue { get; }

        object AnchoredValue { get; }
    }

    public interface IReadOnlyAcousticValuePair<T> : IReadOnlyAcousticValuePair
    {
        new T AcousticValue { get; }

        new T DigitalValue { get; }

        new T AnchoredValue { get; }
    }
}
