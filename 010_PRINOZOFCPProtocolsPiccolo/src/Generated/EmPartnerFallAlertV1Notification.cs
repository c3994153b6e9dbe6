using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Emergency Management Service V1
    /// <para> </para>
    /// <para>Command group 11, command index 5 (service , command group 11 (0xb), command notification event ids 5 (0x05))</para>
    /// </summary>
    internal partial class EmPartnerFallAlertV1Notification : IEmPartnerFallAlertV1Notification
    {
        #region Fields

        /// <summary>
        /// Raw encoded response from accessory that the notification was decoded from.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        #endregion

        #region Constructors


        /// <summary>
        /// Initialize an instance of <see cref="EmPartnerFallAlertV1Notification"/>.
        /// </summary>
        /// <param name="rawBytes">Raw encoded response from accessory</param>
        /// <param name="remainingBytes">Remaining bytes in buffer after decoding response.</param>
        public EmPartnerFallAlertV1Notification(
            IReadOnlyList<byte> rawBytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            // FromBytes throws on a wrong group or event id, so no instance is built for another
            // notification.
            FromBytes(rawBytes, out remainingBytes);

            // Record decoded bytes
            _rawBytes = (remainingBytes.Count > 0)
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
        }


        #endregion
    }
}
