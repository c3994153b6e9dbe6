using System.Collections.Generic;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the ISrStatusChangedV1Notification
    /// </summary>
    public interface ISrStatusChangedV1Notification
    {
        /// <summary>
        /// Ready
        /// </summary>
        bool Ready { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
