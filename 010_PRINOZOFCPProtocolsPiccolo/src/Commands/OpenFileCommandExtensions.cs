/*
 * Deprecated helpers that open two kinds of device files through an open-file command. Each fixes
 * the file type, and the voice indicator helper also fixes the file id.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public static class OpenFileCommandExtensions
    {
        /// <summary>
        /// Fixed file id sent when opening the voice indicator file.
        /// </summary>
        private const int CompressedVoiceDataFileId = 22084;

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.OpenFileV1 instead.")]
        public static async Task OpenVoiceIndicatorFileAsync(this IOpenFileCommand openFileCommand, FileAccessMode fileAccessMode)
        {
            await openFileCommand.OpenFileAsync(CompressedVoiceDataFileId, FileType.VoiceIndicator, fileAccessMode)
                                 .ConfigureAwait(continueOnCapturedContext: false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.OpenFileV1 instead.")]
        public static async Task OpenBleAccessoryDatabaseFileAsync(this IOpenFileCommand openFileCommand, FileAccessMode fileAccessMode, int accessoryContextIndex)
        {
            // The accessory context index is passed as the file id, paired with the ContextData
            // file type.
            await openFileCommand.OpenFileAsync(accessoryContextIndex, FileType.ContextData, fileAccessMode)
                                 .ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
