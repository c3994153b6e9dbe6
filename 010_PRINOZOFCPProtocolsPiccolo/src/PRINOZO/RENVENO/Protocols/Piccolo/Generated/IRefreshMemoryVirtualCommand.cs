/*
 * Declares the memory refresh command as four pairs of an async method and a command builder: by
 * index or for the current memory, each with or without a VolumeResetOption. Every builder yields
 * an IPiccoloCommand of IUiExecFeatureV2Response, while the async methods return a plain Task.
 */
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IRefreshMemoryVirtualCommand : IIsSupportedCommand
    {
        Task RefreshMemoryAsync(Byte index);
        IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshMemoryCommand(Byte index);

        Task RefreshCurrentMemoryAsync();
        IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshCurrentMemoryCommand();

        Task RefreshMemoryAsync(Byte index, VolumeResetOption volumeResetOption);
        IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshMemoryCommand(Byte index, VolumeResetOption volumeResetOption);

        Task RefreshCurrentMemoryAsync(VolumeResetOption volumeResetOption);
        IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshCurrentMemoryCommand(VolumeResetOption volumeResetOption);
    }
}
