using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Indicates if the indicator playback is active or not.
    /// </summary>
    public class IndicatorPlaybackActiveStatusBufferFlag : BitFlagStatusEntry, IIndicatorPlaybackActiveStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndicatorPlaybackActiveStatusBufferFlag"/> class.
        /// </summary>
        /// <param name="bit">The bit.</param>
        public IndicatorPlaybackActiveStatusBufferFlag(ulong bit = 0x10)
            : base(bit)
        {
        }

        /// <inheritdoc/>
        public bool IsIndicatorPlaybackActive => IsStatusSet;
    }
}
