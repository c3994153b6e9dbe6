using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.Soundpoint.Implementation
{
    /// <summary>
    /// Base Implementation for <see cref="ISoundpointRamEepromParameterTransformer"/>.
    /// </summary>
    public abstract class RamEepromParameterTransformer : ISoundpointRamEepromParameterTransformer
    {
        /// <summary>
        /// Passes back a dictionary which maps parameters that handles their Ram to Eeprom names.
        /// </summary>
        protected abstract IDictionary<string, string> RamToEeprom { get; }

        /// <summary>
        /// Passes back a dictionary which maps parameters that handles their Eeprom to Ram names.
        /// </summary>
        protected abstract IDictionary<string, string> EepromToRam { get; }

        /// <inheritdoc />
        public DigitalInstrumentValues GetRamParametersFromEepromParameters(InstrumentValues eepromValues)
        {
            var ramParams = new DigitalInstrumentValues();

            foreach (var parameter in eepromValues)
            {
                // Parameters with no RAM name are silently dropped, so an incomplete map loses
                // values without an error.
                if (!EepromToRam.ContainsKey(parameter.Key.Name)) continue;

                // RAM identifiers carry no preset index; duplicate target names in the map would
                // make Add collide.
                ramParams.Add(new ParameterIdentifier(EepromToRam[parameter.Key.Name]), parameter.Value);
            }

            return ramParams;
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetEepromParametersFromRamParameters(InstrumentValues ramValues, int presetIndex)
        {
            var eepromParams = new DigitalInstrumentValues();

            foreach (var parameter in ramValues)
            {
                if (!RamToEeprom.ContainsKey(parameter.Key.Name)) continue;

                // The preset index is reattached here because the EEPROM side is preset-scoped.
                eepromParams.Add(new ParameterIdentifier(RamToEeprom[parameter.Key.Name], presetIndex), parameter.Value);
            }

            return eepromParams;
        }
    }
}
