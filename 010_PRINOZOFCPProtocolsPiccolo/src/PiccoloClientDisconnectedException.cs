using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Indicates that the device disconnected while a Piccolo command was being executed; carries
    /// the response bytes received on each service before the disconnect.
    /// </summary>
    public class PiccoloClientDisconnectedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PiccoloClientDisconnectedException"/>.
        /// </summary>
        /// <param name="message">The description of the disconnect.</param>
        /// <param name="receivedResponses">The response bytes received so far, per service.</param>
        public PiccoloClientDisconnectedException(string message, IReadOnlyDictionary<PiccoloServiceType, byte[]> receivedResponses)
            : base(message)
        {
            ReceivedResponses = receivedResponses;
        }

        /// <summary>
        /// The response bytes received on each service before the disconnect.
        /// </summary>
        public IReadOnlyDictionary<PiccoloServiceType, byte[]> ReceivedResponses { get; }
    }
}
