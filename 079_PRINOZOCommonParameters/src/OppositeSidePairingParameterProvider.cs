/*
 * Supplies the parameter identifiers used to pair a device with its opposite side. These cover the
 * opposite side's bond keys, its binaural set identity resolving key, and fixed manufacturing and
 * fitting identifiers. Two identifiers depend on the parameter layout: the resolving key is either
 * the FittingConfiguration or the legacy BleSystem parameter, and the five bond key identifiers
 * share one context, either FittingConfiguration or BleSystem. A constructor fixes both choices,
 * by probing which parameters a device offers or from two explicit flags, and they cannot change
 * afterwards.
 */
namespace PRINOZO.Common.Parameters
{
    using System.Collections.Generic;
    using ComponentFramework.Data;
    using Extensions.System;

    public class OppositeSidePairingParameterProvider : IOppositeSidePairingParameterProvider
    {
        private static readonly ParameterIdentifier _legacyAftonBinauralSirkParameter =
          new ParameterIdentifier("BleSystem", "OtherHaBinauralSetIdentityResolvingKey");

        private static readonly ParameterIdentifier _fittingConfigurationBinauralSirkParameter =
            new ParameterIdentifier("FittingConfiguration", "OppositeSideBinauralSetIdentityResolvingKey");

        private static readonly ParameterIdentifier _fittingConfigurationOppositeSideBondKeyParameterId =
            new ParameterIdentifier("FittingConfiguration", "OtherHaLongTermKey");

        /// <summary>
        /// Context shared by all five bond key identifiers, set to "FittingConfiguration" or
        /// "BleSystem" by the constructors.
        /// </summary>
        private readonly string _contextOfOppositeSideE2eBondKeys;

        /// <summary>
        /// Returns the five bond key identifiers in the BleSystem context, for example
        /// ("BleSystem", "OtherHaLongTermKey").
        /// </summary>
        public static IReadOnlyList<ParameterIdentifier> GetLegacyOppositeSideE2eBondKeyParameters()
        {
            var provider = new OppositeSidePairingParameterProvider(true, false);
            return provider.GetE2eBleBondKeyParameters();
        }

        /// <summary>
        /// Returns the five bond key identifiers in the FittingConfiguration context. The second
        /// constructor flag does not affect this list.
        /// </summary>
        public static IReadOnlyList<ParameterIdentifier> GetOppositeSideE2eBondKeyParameters()
        {
            var provider = new OppositeSidePairingParameterProvider(false, false);
            return provider.GetE2eBleBondKeyParameters();
        }

        /// <summary>
        /// The two choices are probed independently. For example, a device that has
        /// FittingConfiguration OtherHaLongTermKey but lacks the FittingConfiguration resolving key
        /// gets FittingConfiguration bond keys and the legacy BleSystem resolving key.
        /// </summary>
        public OppositeSidePairingParameterProvider(IParameterAvailabilityProvider availabilityProvider)
        {
            availabilityProvider.ThrowIfNull(nameof(availabilityProvider));
            OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier =
                availabilityProvider.Contains(_fittingConfigurationBinauralSirkParameter)
                    ? _fittingConfigurationBinauralSirkParameter
                    : _legacyAftonBinauralSirkParameter;
            _contextOfOppositeSideE2eBondKeys =
                availabilityProvider.Contains(_fittingConfigurationOppositeSideBondKeyParameterId)
                    ? "FittingConfiguration"
                    : "BleSystem";
        }
        
        /// <summary>
        /// The first flag picks the bond key context and the second picks the resolving key. True
        /// means the legacy choice in both cases.
        /// </summary>
        public OppositeSidePairingParameterProvider(bool legacyOppositeSidePairingParameters, bool legacyOppositeSideBinauralSirkParameter)
        {
            OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier = legacyOppositeSideBinauralSirkParameter
                    ? _legacyAftonBinauralSirkParameter
                    : _fittingConfigurationBinauralSirkParameter;
            _contextOfOppositeSideE2eBondKeys = legacyOppositeSidePairingParameters
                    ? "BleSystem"
                    : "FittingConfiguration";
        }

        /// <summary>
        /// The five identifiers always come in this order: MAC address, paired resolving key, long
        /// term key, encrypted diversifier, random value.
        /// </summary>
        public IReadOnlyList<ParameterIdentifier> GetE2eBleBondKeyParameters()
        {
            var list = new[]
            {
                OppositeSideBleMacAddressParameterIdentifier,
                OppositeSidePairedIdentityResolvingKeyIdentifier,
                LongTermKeyParameterIdentifier,
                EncryptedDiversifierParameterIdentifier,
                RandomValueParameterIdentifier
            };

            return list;
        }

        public ParameterIdentifier SerialNumberParameterIdentifier =>
          new ParameterIdentifier("DeviceManufacturing", "SerialNumber");

        public ParameterIdentifier BleRadioMacAddressParameterIdentifier =>
          new ParameterIdentifier("DeviceManufacturing", "BleRadioMacAddress");

        public ParameterIdentifier NfmiAddressParameterIdentifier =>
          new ParameterIdentifier("DeviceManufacturing", "NfmiDeviceId");

        public ParameterIdentifier CrosTypeParameterIdentifier =>
          new ParameterIdentifier("System", "WiCrosDeviceType");

        /// <summary>
        /// Virtual, unlike the other identifiers here, so a subclass can supply a different
        /// opposite side serial number parameter.
        /// </summary>
        public virtual ParameterIdentifier OppositeSideSerialNumberParameterIdentifier =>
            new ParameterIdentifier("FittingConfiguration", "OppositeSideSerialNumber");

        /// <summary>
        /// This and the four identifiers below follow the bond key context chosen at construction.
        /// </summary>
        public ParameterIdentifier OppositeSideBleMacAddressParameterIdentifier =>
            new ParameterIdentifier(_contextOfOppositeSideE2eBondKeys, "OtherHaBleRadioMacAddress");

        public ParameterIdentifier OppositeSidePairedIdentityResolvingKeyIdentifier =>
            new ParameterIdentifier(_contextOfOppositeSideE2eBondKeys, "OtherHaIdentityResolvingKey");

        public ParameterIdentifier LongTermKeyParameterIdentifier =>
            new ParameterIdentifier(_contextOfOppositeSideE2eBondKeys, "OtherHaLongTermKey");

        public ParameterIdentifier EncryptedDiversifierParameterIdentifier =>
            new ParameterIdentifier(_contextOfOppositeSideE2eBondKeys, "OtherHaEncryptedDiversifier");

        public ParameterIdentifier RandomValueParameterIdentifier =>
            new ParameterIdentifier(_contextOfOppositeSideE2eBondKeys, "OtherHaRandomNumber");

        public ParameterIdentifier OppositeSideNfmiAddressParameterIdentifier =>
            new ParameterIdentifier("NfmiGlobal", "OppositeSideNfmiDeviceId");

        public ParameterIdentifier OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier { get; }

        public ParameterIdentifier ProvisionedSetIdentityResolvingKeyParameterIdentifier =>
            new ParameterIdentifier("DeviceManufacturing", "ProvisionedSetIdentityResolvingKey");
    }
}
