namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Instrument values that can be written to a device once converted to digital values.
    /// </summary>
    public interface IInstrumentValuesConvertibleToDigital
    {
        DigitalInstrumentValues ToDigitalValues();
    }
}
