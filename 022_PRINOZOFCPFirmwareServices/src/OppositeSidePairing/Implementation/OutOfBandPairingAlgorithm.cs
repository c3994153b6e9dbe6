using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing.Implementation
{
    /// <summary>
    /// Stand-in for the out-of-band pairing key derivation: the bond keys and the binaural set identity resolving key
    /// two paired aids share are derived from their identity resolving keys and default passwords that this source
    /// does not hold. It is constructed as its callers construct it, and every derivation refuses, so pairing two aids
    /// fails at run time; no default password is given (each is null).
    /// </summary>
    public class OutOfBandPairingAlgorithm : IOutOfBandPairingAlgorithm
    {
        public static string DefaultIntermediatePassword => null;

        public static string DefaultLongTermKeyPassword => null;

        public static string DefaultEdivAndRandPassword => null;

        public OutOfBandPairingAlgorithm(string intermediatePassword, string longTermKeyPassword, string edivAndRandPassword)
        {
        }

        public IReadOnlyCollection<byte> GenerateBinauralSetIdentityResolvingKey(
            IIdentityResolvingKeyCollection firstIdentityResolvingKey,
            IIdentityResolvingKeyCollection secondIdentityResolvingKey) =>
            throw new NotSupportedException("The out-of-band pairing key derivation is not part of this source.");

        public IBleDeviceBondKeys GenerateBondKeys(
            IIdentityResolvingKeyCollection firstIdentityResolvingKey,
            IIdentityResolvingKeyCollection secondIdentityResolvingKey) =>
            throw new NotSupportedException("The out-of-band pairing key derivation is not part of this source.");
    }
}
