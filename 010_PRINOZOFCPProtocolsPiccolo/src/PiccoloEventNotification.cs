using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo {

    /// <summary>
    /// The default event notification implementation.
    /// </summary>
    public class PiccoloEventNotification : IPiccoloEventNotification {
        /// <summary>
        /// Initializes a new instance of <see cref="PiccoloEventNotification"/>.
        /// </summary>
        /// <param name="groupId">
        /// The group ID of the event.
        /// </param>
        /// <param name="eventId">
        /// The event notification's ID
        /// </param>
        /// <param name="argumentBytes">
        /// The event notification's argument bytes, or null if the event has no arguments.
        /// </param>
        public PiccoloEventNotification(PiccoloEventGroupId groupId, byte eventId, IReadOnlyList<byte> argumentBytes) {
            GroupId = groupId;
            EventId = eventId;
            // Stored as given with no copy or null check; ToEventDetails indexes this list for
            // parity-error events, so those events need at least one byte here.
            ArgumentBytes = argumentBytes;
        }

        /// <inheritdoc />
        public PiccoloEventGroupId GroupId { get; }

        /// <inheritdoc />
        public byte EventId { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> ArgumentBytes { get; }

        /// <inheritdoc />
        public override string ToString() {
            // ToString gives the readable description, so logging a notification shows the decoded
            // event rather than the type name.
            return this.ToEventDetails();
        }
    }
}
