using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    ///     A flag that represents the fitting session active status buffer with both the PC and mobile fitting session bits.
    /// </summary>
    public class FittingSessionActiveStatusBufferFlag : MultiBitFlagStatus, IPCFittingSessionActiveStatus, IMobileFittingSessionActiveStatus, ICapabilityDependentCommand
    {
        /// <summary>
        ///     The default bit to use for the PC fitting session status bit.
        /// </summary>
        public const ulong DefaultPcStatusBit = 0x1000;

        /// <summary>
        ///     The default bit to use for the mobile fitting session status bit.
        /// </summary>
        public const ulong DefaultMobileStatusBit = 0x2000;

        /// <summary>
        /// This is a bitmask tested against the status buffer, not a bit index; the default 0x1000
        /// tests a single bit.
        /// </summary>
        private readonly ulong _pcStatusBit;
        /// <summary>
        /// Null means the device has no mobile status bit, so the mobile session always reads
        /// inactive.
        /// </summary>
        private readonly ulong? _mobileStatusBit;

        /// <summary>
        /// Initializes a new <see cref="FittingSessionActiveStatusBufferFlag" /> instance.
        /// </summary>
        /// <param name="pcStatusBit">The bitmask to use for determining the status of a fitting session over PC.</param>
        /// <param name="mobileStatusBit">The bitmask to use for determining the status of a fitting session over Mobile.</param>
        public FittingSessionActiveStatusBufferFlag(ulong pcStatusBit = DefaultPcStatusBit, ulong? mobileStatusBit = null)
        {
            _pcStatusBit = pcStatusBit;
            _mobileStatusBit = mobileStatusBit;
        }

        /// <inheritdoc />
        public virtual bool IsPcFittingSessionActive => IsStatusBitSet(_pcStatusBit);

        /// <inheritdoc />
        public bool IsMobileFittingSessionActive
        {
            get
            {
                // Without a configured bit there is nothing to test, so the answer is false
                // instead of testing a mask of zero.
                if (_mobileStatusBit == null)
                {
                    return false;
                }

                return IsStatusBitSet(_mobileStatusBit.Value);
            }
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // The status read is available only when the device reports the fitting-session
            // capability.
            return capabilities.Contains(Capability.EnableFittingSession);
        }
    }
}
