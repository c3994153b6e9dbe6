using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS
{
    /// <summary>
    /// Obsolete; erases the log file named by fileId and fileType.
    /// </summary>
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.EraseLogV1 instead.")]
    public interface IAfsEraseLogCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        /// <param name="fileType">
        /// FileType should be eFileType.FT_DeviceSideLogV2 for Cygnus.
        /// FileType should be eFileType.FT_Log for Mayflower.
        /// </param>
        IPiccoloCommand<INullResponse> CreateCommand(int fileId, FileType fileType);
    }
}
