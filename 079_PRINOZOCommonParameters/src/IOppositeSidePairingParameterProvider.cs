/*
 * Names the parameter identifiers used to pair with the opposite side. These are this side's
 * serial number, Ble radio MAC, Nfmi address and Cros type, and the opposite side's serial number
 * and addresses. The rest are key material: long-term key, encrypted diversifier, random value and
 * identity resolving keys.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters
{
    public interface IOppositeSidePairingParameterProvider
    {
        ParameterIdentifier SerialNumberParameterIdentifier { get; }
        ParameterIdentifier BleRadioMacAddressParameterIdentifier { get; }
        ParameterIdentifier NfmiAddressParameterIdentifier { get; }
        ParameterIdentifier CrosTypeParameterIdentifier { get; }
        ParameterIdentifier OppositeSideSerialNumberParameterIdentifier { get; }
        ParameterIdentifier OppositeSideBleMacAddressParameterIdentifier { get; }
        ParameterIdentifier OppositeSidePairedIdentityResolvingKeyIdentifier { get; }
        ParameterIdentifier OppositeSideNfmiAddressParameterIdentifier { get; }
        ParameterIdentifier LongTermKeyParameterIdentifier { get; }
        ParameterIdentifier EncryptedDiversifierParameterIdentifier { get; }
        ParameterIdentifier RandomValueParameterIdentifier { get; }
        ParameterIdentifier OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier { get;  }
        ParameterIdentifier ProvisionedSetIdentityResolvingKeyParameterIdentifier { get; }

        /// <summary>
        /// Returns the identifiers that make up the E2e Ble bond keys as a read-only list; the
        /// implementation decides which of the properties above it includes.
        /// </summary>
        IReadOnlyList<ParameterIdentifier> GetE2eBleBondKeyParameters();
    }
}
