/*
 * Tries to build the ordered content parcelizers for an application package from the log state,
 * the differential assets and the next sequence number the device expects; the bool reports
 * success.
 */
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public interface IApplicationPackageNvmDataParcelizersFactory
    {
        bool TryCreateParcelizersForApplicationPackage(ControlParcelLogFileState controlParcelState, IReadOnlyCollection<DifferentialDfuNvmBlock> differentialDfuAssets, int nextSequenceNumberExpectedByDevice, out IReadOnlyList<IContentParcelizer> contentParcelizers);
    }
}
