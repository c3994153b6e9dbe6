/*
 * Declares a factory for a parameterless command whose result is a DeviceFileAttributes object. It
 * takes no file id argument.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetFileAttributesV1 instead.")]
    public interface IReadFileAttributesCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<DeviceFileAttributes> CreateCommand();
    }
}
