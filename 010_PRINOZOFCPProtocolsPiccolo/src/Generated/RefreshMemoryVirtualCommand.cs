/*
 * Wraps the UI exec-feature V2 command to select a memory by index or to refresh the current one.
 * Each Create method builds the command with InhibitIndicator and InhibitE2e set plus a flag
 * derived from the volume reset option, and each Async method runs that command through the
 * processor and throws when the reply's return code is not zero. Overloads without an option use
 * ConfiguredByParameter, which adds no flag.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using static PiccoloProtocolExtensions;

    internal class RefreshMemoryVirtualCommand : IRefreshMemoryVirtualCommand
    {
        private readonly IUiExecFeatureV2Command _uiExecFeatureV2;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public RefreshMemoryVirtualCommand(IUiExecFeatureV2Command uiExecFeatureV2, IPiccoloCommandProcessor commandProcessor)
        {
            _uiExecFeatureV2 = uiExecFeatureV2.ThrowIfNull(nameof(uiExecFeatureV2));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }

        /// <summary>
        /// Depends only on the exec-feature command; no capability of its own is checked.
        /// </summary>
        public bool IsSupported => _uiExecFeatureV2.IsSupported;

        public async Task RefreshMemoryAsync(byte index)
        {
            // Delegates with ConfiguredByParameter, so the flags carry neither ForceDefault nor
            // InhibitDefault.
            await RefreshMemoryAsync(index, VolumeResetOption.ConfiguredByParameter).ConfigureAwait(false);
        }

        public async Task RefreshMemoryAsync(byte index, VolumeResetOption volumeResetOption)
        {
            var execFeatureResponse =
                await _commandProcessor
                    .ExecuteCommandAsync(CreateRefreshMemoryCommand(index, volumeResetOption))
                    .ConfigureAwait(false);
            // Any nonzero return code becomes an InvalidOperationException; the rest of the reply
            // is not used.
            if (execFeatureResponse.ReturnCode != 0)
            {
                throw new InvalidOperationException($"UiExecFeatureV2 failed to SetMemory = {index}.");
            }
        }

        public IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshMemoryCommand(byte index)
        {
            return CreateRefreshMemoryCommand(index, VolumeResetOption.ConfiguredByParameter);
        }

        public IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshMemoryCommand(byte index, VolumeResetOption volumeResetOption)
        {
            // Only indices 0 to 7 are accepted; 8 throws before any command is built.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(index, nameof(index), 0, 7);
            // For ForceResetLevel the flags are InhibitIndicator, InhibitE2e and ForceDefault.
            var flags = UiExecFeatureV2Flags.InhibitIndicator | UiExecFeatureV2Flags.InhibitE2e | ConvertVolumeResetOptionToFlags(volumeResetOption);
            // The index goes out as the feature value of SetMemory.
            return _uiExecFeatureV2.CreateCommand(flags, FeatureIds.SetMemory, index);
        }

        public async Task RefreshCurrentMemoryAsync()
        {
            await RefreshCurrentMemoryAsync(VolumeResetOption.ConfiguredByParameter).ConfigureAwait(false);
        }

        public IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshCurrentMemoryCommand()
        {
            return CreateRefreshCurrentMemoryCommand(VolumeResetOption.ConfiguredByParameter);
        }

        public async Task RefreshCurrentMemoryAsync(VolumeResetOption volumeResetOption)
        {
            var execFeatureResponse =
                await _commandProcessor
                    .ExecuteCommandAsync(CreateRefreshCurrentMemoryCommand(volumeResetOption))
                    .ConfigureAwait(false);
            if (execFeatureResponse.ReturnCode != 0)
            {
                throw new InvalidOperationException("UiExecFeatureV2 failed to Refresh current memory.");
            }
        }

        public IPiccoloCommand<IUiExecFeatureV2Response> CreateRefreshCurrentMemoryCommand(VolumeResetOption volumeResetOption)
        {
            var flags = UiExecFeatureV2Flags.InhibitIndicator | UiExecFeatureV2Flags.InhibitE2e | ConvertVolumeResetOptionToFlags(volumeResetOption);
            // RefreshMemory is sent with value 0 and no index check.
            return _uiExecFeatureV2.CreateCommand(flags, FeatureIds.RefreshMemory, 0);
        }

        private static UiExecFeatureV2Flags ConvertVolumeResetOptionToFlags(VolumeResetOption volumeResetOption)
        {
            // ForceResetLevel maps to ForceDefault and ForceMaintainLevel to InhibitDefault; every
            // other option, ConfiguredByParameter included, maps to None.
            return volumeResetOption == VolumeResetOption.ForceResetLevel
                ? UiExecFeatureV2Flags.ForceDefault
                : volumeResetOption == VolumeResetOption.ForceMaintainLevel
                    ? UiExecFeatureV2Flags.InhibitDefault
                    : UiExecFeatureV2Flags.None;
        }
    }
}
