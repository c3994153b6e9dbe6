using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Indicates if tone generation is active or not.
    /// </summary>
    public class ToneGenerationActiveStatusBufferFlag : BitFlagStatusEntry, IToneGenerationActiveStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToneGenerationActiveStatusBufferFlag"/> class.
        /// </summary>
        /// <param name="bit">The bit.</param>
        public ToneGenerationActiveStatusBufferFlag(ulong bit = 0x04)
            : base(bit)
        {
        }

        /// <inheritdoc/>
        public bool IsToneGenerationActive => IsStatusSet;
    }
}
