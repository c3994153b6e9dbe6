/*
 * Declares reading the fitting compatibility as a FirmwareConfigurationVersion. The async call
 * takes a forceRead flag that defaults to false, while CreateCommand takes no arguments.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetFittingCompatibilityV1Command : IIsSupportedCommand
    {
        Task<FirmwareConfigurationVersion> GetFittingCompatibilityAsync(bool forceRead = false);

        IPiccoloCommand<FirmwareConfigurationVersion> CreateCommand();
    }
}
