using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    ///     A base class designed for the set/get of the <see cref="FittingSessionType" />.
    /// </summary>
    public abstract class FittingSessionStatusCommandBase : FittingSessionActiveStatusBufferFlag, ISetFittingSessionStatusCommand, IFittingSessionStatus
    {
        /// <summary>
        /// The supported <see cref="FittingSessionType" /> instances.
        /// </summary>
        protected abstract IReadOnlyList<FittingSessionType> SupportedFittingSessionTypes { get; }

        /// <summary>
        ///     Called when the device needs to set the <see cref="FittingSessionType" />.
        ///     This method is invoked well after the input has been validated.
        /// </summary>
        /// <param name="fittingSessionType"> The new state of the fitting session.</param>
        /// <returns> Promise that encapsulates the async operation.</returns>
        protected abstract Task InternalSetFittingSessionAsync(FittingSessionType fittingSessionType);

        /// <summary>
        ///     Initializes a new <see cref="FittingSessionStatusCommandBase" /> instance.
        /// </summary>
        /// <param name="pcStatusBit">The bitmask to use for determining the status of a fitting session over PC.</param>
        /// <param name="mobileStatusBit">The bitmask to use for determining the status of a fitting session over Mobile.</param>
        protected FittingSessionStatusCommandBase(ulong pcStatusBit = DefaultPcStatusBit, ulong? mobileStatusBit = null)
        : base(pcStatusBit, mobileStatusBit) {}

        /// <inheritdoc />
        public bool IsFittingSessionTypeSupported(FittingSessionType fittingSessionType)
        {
            // Membership is decided entirely by the subclass list; an empty list rejects every
            // type, including None.
            return SupportedFittingSessionTypes.Contains(fittingSessionType);
        }
        
        /// <inheritdoc />
        public Task SetFittingSessionAsync(FittingSessionType fittingSessionType)
        {
            // Validation happens here, so InternalSetFittingSessionAsync implementations may
            // assume a supported type.
            if(!IsFittingSessionTypeSupported(fittingSessionType))
            {
                // Thrown synchronously instead of through a faulted task, so callers see it before
                // awaiting.
                throw new InvalidOperationException(FormattableString.Invariant($"Fitting session type {fittingSessionType} is not supported."));
            }

            return InternalSetFittingSessionAsync(fittingSessionType);
        }

        /// <inheritdoc />
        public FittingSessionType FittingSessionType
        {
            get
            {
                // Mobile takes priority over PC when both bits are set, and it is reported only
                // when the subclass lists MobileBasic as supported.
                if (IsFittingSessionTypeSupported(FittingSessionType.MobileBasic) && IsMobileFittingSessionActive)
                {
                    return FittingSessionType.MobileBasic;
                }

                if (IsPcFittingSessionActive)
                {
                    return FittingSessionType.PC;
                }

                // This is returned when neither status bit is set, even if None is not in the
                // supported list.
                return FittingSessionType.None;
            }
        }
    }
}
