/*
 * An internal command that returns the inactive firmware version as a FirmwareVersion, a type from
 * the common firmware structures namespace.
 */
using System.Threading.Tasks;

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDevGetInactiveFirmwareVersionV1Command : IIsSupportedCommand
    {
        Task<FirmwareVersion> GetInactiveFirmwareVersionAsync();

        IPiccoloCommand<FirmwareVersion> CreateCommand();
    }
}
