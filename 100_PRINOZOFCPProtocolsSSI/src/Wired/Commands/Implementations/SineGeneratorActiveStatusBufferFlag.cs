using PRINOZO.FCP.Protocols.SSI;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// <see cref="ISineGeneratorActiveStatus"/> implementation that is based on
    /// a Status Bit Flag in the device status buffer.
    /// </summary>
    public class SineGeneratorActiveStatusBufferFlag : BitFlagStatusEntry, ISineGeneratorActiveStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SineGeneratorActiveStatusBufferFlag"/> class.
        /// </summary>
        /// <param name="bit">The status bit flag.</param>
        public SineGeneratorActiveStatusBufferFlag(ulong bit = 0x2000) : base(bit)
        {
        }

        /// <inheritdoc />
        public bool IsSineGeneratorActive => IsStatusSet;
    }
}
