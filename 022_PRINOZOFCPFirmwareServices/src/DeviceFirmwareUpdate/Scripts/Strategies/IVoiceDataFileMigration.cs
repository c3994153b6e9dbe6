using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;

/// <summary>
/// When a voice data file (VDF) is preserved in a DFU operation, it can only be copied from the source
/// device if the target device has a compatible key and voice/language data. The same is true when
/// it is copied from the source input image to the target firmware image. The implementation of this interface
/// will test compatibility, and if it's not compatible, filter out languages and voice table elements that 
/// are not compatible.
/// </summary>
public interface IVoiceDataFileMigration
{
    /// <summary>
    /// Returns parcelizers that carry the voice data file across, after filtering out languages and
    /// voice table entries that do not fit the target. Null means there is nothing to migrate.
    /// maximumCountOfParcelsToChain limits how many parcels are chained, 16 by default.
    /// </summary>
    Task<IReadOnlyCollection<IContentParcelizer>?> GetVoiceDataFileMigrationParcelizersAsync(
        CancellationToken cancellationToken = default, bool useAsyncParcelWriteIfAvailable = false,
        int maximumCountOfParcelsToChain = 16);
}
