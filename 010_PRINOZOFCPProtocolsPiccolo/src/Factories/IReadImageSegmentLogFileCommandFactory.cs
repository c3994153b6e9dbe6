/*
 * Declares a factory for a parameterless command whose result is a read-only collection of
 * ImageSegmentLogFileRecord entries. The record type comes from the generated Dfu namespace.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadImageSegmentLogV1 instead.")]
    public interface IReadImageSegmentLogFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<IReadOnlyCollection<ImageSegmentLogFileRecord>> CreateCommand();
    }
}
