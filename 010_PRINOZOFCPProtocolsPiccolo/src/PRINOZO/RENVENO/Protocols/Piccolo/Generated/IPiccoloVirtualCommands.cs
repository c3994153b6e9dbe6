/*
 * Exposes the refresh-memory, mute and DFU status reader objects as properties, plus
 * SetMicrophoneMuteAsync, which takes the desired mute state as a Boolean.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IPiccoloVirtualCommands
    {
        IRefreshMemoryVirtualCommand RefreshMemory { get; }
        IMutedStatusToggle Mute { get; }
        IDfuPackageAgentStatusReaderEventDecoder DfuAgentStatusReaderAndEventDecoder { get; }

        Task SetMicrophoneMuteAsync(Boolean isMuting);
    }
}
