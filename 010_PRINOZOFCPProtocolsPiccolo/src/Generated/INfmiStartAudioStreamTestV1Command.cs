/*
 * Starts an NFMI audio stream test configured by coil voltage, carrier multiplier and id bytes,
 * plus role and stream type enums. The direct call and CreateCommand take identical parameters,
 * and neither yields data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiStartAudioStreamTestV1Command : IIsSupportedCommand
    {
        Task StartAudioStreamTestAsync(byte coilVoltage, byte carrierMultiplier, byte id, NfmiStartAudioStreamTestRolesV1 role, NfmiStartAudioStreamTestStreamTypesV1 streamType);
        IPiccoloCommand<INullResponse> CreateCommand(byte coilVoltage, byte carrierMultiplier, byte id, NfmiStartAudioStreamTestRolesV1 role, NfmiStartAudioStreamTestStreamTypesV1 streamType);
        
    }
}
