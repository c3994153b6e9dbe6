/*
 * Command contract that erases the log held in the device file named by fileId and fileType; it
 * returns no value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.AFS
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.EraseLogV1 instead.")]
    public interface IAfsEraseLogCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task EraseLogAsync(int fileId, FileType fileType);
    }
}
