using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Piccolo protocol event notification.
    /// </summary>
    public interface IPiccoloEventNotification
    {
        /// <summary>
        /// Gets the group identifier for the event.
        /// </summary>
        PiccoloEventGroupId GroupId { get; }

        /// <summary>
        /// Gets the event identifier with the specified event group.
        /// </summary>
        byte EventId { get; }

        /// <summary>
        /// Gets the raw argument bytes of the event.
        /// </summary>
        IReadOnlyList<byte> ArgumentBytes { get; }
    }
}
