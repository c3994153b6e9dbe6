namespace PRINOZO.Common.Parameters
{
    /// <summary>
    /// What a device's parameter definitions tell about its parameters: which exist, their limits
    /// and element counts, and the values they can hold once quantized.
    /// </summary>
    public interface IParameterPropertyAndQuantizationAccess : IParameterPropertyProvider, IDigitalParameterValuesQuantizer, IParameterAvailabilityProvider
    {
    }
}
