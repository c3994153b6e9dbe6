using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    /// <summary>
    /// Gives the firmware feature parameters to write on the active memory before a soundpoint session starts.
    /// </summary>
    public interface ISoundpointFirmwareFeatureParameterProvider
    {
        DigitalInstrumentValues GetInitialParameters(int presetIndex);
    }
}
