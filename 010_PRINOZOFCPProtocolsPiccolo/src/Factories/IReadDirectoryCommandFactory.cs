/*
 * Builds a parameterless directory read. The result maps each integer file id to a list of
 * FileType values, so one id can carry several types.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetDirectoryV1 instead.")]
    public interface IReadDirectoryCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<Dictionary<int, List<FileType>>> CreateCommand();
    }
}
