/*
 * Declares a factory for a parameterless command that yields a System.Version, read back as the
 * application file system version.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetVersionV1 instead.")]
    public interface IReadApplicationFileSystemVersionCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<Version> CreateCommand();
    }
}
