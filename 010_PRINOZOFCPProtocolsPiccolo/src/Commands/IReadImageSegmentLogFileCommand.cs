/*
 * Command contract that reads every record of the image segment log file in one call, taking no
 * range, and returns them as a read-only collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadImageSegmentLogV1 instead.")]
    public interface IReadImageSegmentLogFileCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<IReadOnlyCollection<ImageSegmentLogFileRecord>> ReadAllImageSegmentLogFileRecordsAsync();
    }
}
