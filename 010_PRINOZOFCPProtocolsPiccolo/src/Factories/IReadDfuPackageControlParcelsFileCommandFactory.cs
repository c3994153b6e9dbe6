/*
 * Builds a command that reads the requested number of control parcels from a device firmware
 * update package. The parcels come back as one raw byte array.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadDfuPackageV1 instead.")]
    public interface IReadDfuPackageControlParcelsFileCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<byte[]> CreateCommand(int numberOfControlParcelsToRead);
    }
}
