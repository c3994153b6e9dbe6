namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.EAModel.AcousticTranslations;
    using Common.Extensions.System;
    using Common.Parameters;

    /// <summary>
    /// Gives a simulated hearing aid the values that no factory setting holds, its identity: the serial number,
    /// the NFMI device id and the BLE radio MAC address of the <see cref="ISimulationIdentityProvider"/>, under the
    /// manufacturing parameters a connected aid's identity is read from. Other parameters are left to later providers.
    /// </summary>
    public class SimulationValuesNotInFactorySettingProvider : IInitialParameterValueProvider
    {
        private static readonly ParameterIdentifier SerialNumberParameter = new ParameterIdentifier("DeviceManufacturing", "SerialNumber");
        private static readonly ParameterIdentifier NfmiDeviceIdParameter = new ParameterIdentifier("DeviceManufacturing", "NfmiDeviceId");
        private static readonly ParameterIdentifier BleRadioMacAddressParameter = new ParameterIdentifier("DeviceManufacturing", "BleRadioMacAddress");

        private readonly ISimulationIdentityProvider _simulationIdentity;

        /// <summary>
        /// The identity the controller factory gives a simulation when none is named: the right aid's.
        /// </summary>
        public static SimulationValuesNotInFactorySettingProvider Common { get; } = new SimulationValuesNotInFactorySettingProvider(new SimulationIdentityProvider(Side.Right));

        public SimulationValuesNotInFactorySettingProvider(ISimulationIdentityProvider simulationIdentity)
        {
            _simulationIdentity = simulationIdentity.ThrowIfNull(nameof(simulationIdentity));
        }

        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            var identityValues = new Dictionary<ParameterIdentifier, object>
            {
                [SerialNumberParameter] = _simulationIdentity.SerialNumber,
                [NfmiDeviceIdParameter] = _simulationIdentity.NfmiAddress.ToString("X", CultureInfo.InvariantCulture),
                [BleRadioMacAddressParameter] = _simulationIdentity.MacAddress.GetAddressBytes().ToList()
            };

            var values = new DigitalInstrumentValues();
            foreach (var parameterIdentifier in parameterIdentifiers.Where(identityValues.ContainsKey))
            {
                values[parameterIdentifier] = identityValues[parameterIdentifier];
            }

            return values;
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return GetInitialDigitalInstrumentValues(virtualHearingAid, parameterIdentifiers, digitalParameterValuesQuantizer).ToModeledValues(virtualHearingAid.ElectroAcousticModel);
        }
    }
}
