using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
    /// <summary>
    /// Holds wireless identity parameters.
    /// </summary>
    public class WirelessConfiguration : IWirelessConfiguration
    {
        private readonly bool _isCrosFitting;
        private readonly IWirelessIdentity _thisAidWirelessIdentity;
        private readonly IWriteableWirelessIdentity _pairedAidWirelessIdentity;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="thisAidWirelessIdentity">The wireless identity of this hearing aid.</param>
        /// <param name="otherAidWirelessIdentity">The wireless identity of the other (wireless) hearing aid.</param>
        /// <param name="isCrosFitting">Is this instance a CROS fitting 
        /// (CROS fittings use Near Field Magnetic Induction for pairing, not Bluetooth).</param>
        public WirelessConfiguration(IWirelessIdentity thisAidWirelessIdentity, IWriteableWirelessIdentity otherAidWirelessIdentity,
            bool isCrosFitting)
        {
            _thisAidWirelessIdentity = thisAidWirelessIdentity.ThrowIfNull(nameof(thisAidWirelessIdentity));
            _pairedAidWirelessIdentity = otherAidWirelessIdentity.ThrowIfNull(nameof(otherAidWirelessIdentity));
            _isCrosFitting = isCrosFitting;
        }                  

        /// <inheritdoc />
        public IWirelessIdentity ThisAidIdentity
        {
            get { return _thisAidWirelessIdentity; }
        }

        /// <inheritdoc />
        public IWirelessIdentity PairedAidIdentity
        {
            get { return _pairedAidWirelessIdentity; }
        }

        /// <inheritdoc />
        public bool IsAidPaired()
        {
            bool isPaired;

            // CROS fittings pair over NFMI, so pairing is judged by the NFMI address rather than
            // by the Bluetooth pairing id.
            if (_isCrosFitting)
            {
                // NfmiAddress maps the raw values 0 and 1 to null, so those values count as
                // unpaired.
                isPaired = _pairedAidWirelessIdentity.NfmiAddress.HasValue;
            }
            else
            {
                // An id of "0", or one that is null, empty or whitespace, means no paired aid.
                isPaired = !(_pairedAidWirelessIdentity.AidPairingId == "0" ||
                             string.IsNullOrWhiteSpace(_pairedAidWirelessIdentity.AidPairingId));
            }

            return isPaired;
        }
    }
}
