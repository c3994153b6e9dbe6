/*
 * Exposes a feature completion notification as a UiEventReturnCodes result, which is a different
 * type from the UiErrorCodes in the command replies, together with the FeatureIds value, a request
 * id byte and a byte list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiFeatureCompletedV1Notification
    {
        UiEventReturnCodes ReturnCode { get; }
        FeatureIds FeatureId { get; }
        byte RequestId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
