namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// A parameter set: whole anchored values, and the parameters of which only some elements are given.
    /// </summary>
    public interface IAnchoredInstrumentElementValues
    {
        AnchoredInstrumentValues AnchoredInstrumentValues { get; }

        IPartialInstrumentValues PartialInstrumentValues { get; }
    }
}
