/*
 * Exposes an indicator run reply as a UiErrorCodes return code, a request id byte and a read-only
 * byte list, without the entry data fields of the feature reply.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiExecIndicatorV2Response
    {
        UiErrorCodes ReturnCode { get; }
        byte RequestId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
