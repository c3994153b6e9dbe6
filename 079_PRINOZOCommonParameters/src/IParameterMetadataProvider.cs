namespace PRINOZO.Common.Parameters
{
    /// <summary>
    /// What a device's parameter set tells about its parameters: which are there, their
    /// properties, and which presets the device holds.
    /// </summary>
    public interface IParameterMetadataProvider : IParameterPropertyProvider, IParameterAvailabilityProvider, IAvailablePresetIndicesProvider
    {
    }
}
