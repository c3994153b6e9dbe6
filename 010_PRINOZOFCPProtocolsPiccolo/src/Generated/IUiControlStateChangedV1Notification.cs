/*
 * Exposes a generic control state change as a UiControlObjectIds value and a raw unsigned 32-bit
 * state, plus a read-only byte list.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiControlStateChangedV1Notification
    {
        UiControlObjectIds ObjectId { get; }
        uint ObjectState { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
