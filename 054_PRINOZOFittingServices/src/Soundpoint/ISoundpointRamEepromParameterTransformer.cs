using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    /// <summary>
    /// Maps soundpoint parameters between their RAM names and their preset-scoped EEPROM names.
    /// </summary>
    public interface ISoundpointRamEepromParameterTransformer
    {
        DigitalInstrumentValues GetRamParametersFromEepromParameters(InstrumentValues eepromValues);

        DigitalInstrumentValues GetEepromParametersFromRamParameters(InstrumentValues ramValues, int presetIndex);
    }
}
