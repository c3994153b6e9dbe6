using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// The untyped base of every command: the service it is routed to, whether the programming lock
    /// must be held before it is sent, and the raw bytes that go to the device.
    /// </summary>
    public interface IPiccoloCommand
    {
        /// <summary>
        /// Gets the Piccolo service that the command will interact with.
        /// </summary>
        PiccoloServiceType Service { get; }

        /// <summary>
        /// Gets a value indicating whether the command requires that programming mode lock be set prior to sending the command.
        /// </summary>
        bool IsProgrammingLockRequired { get; }

        /// <summary>
        /// Gets the command bytes associated with the Piccolo command.
        /// </summary>
        IReadOnlyList<byte> CommandBytes { get; }
    }
}
