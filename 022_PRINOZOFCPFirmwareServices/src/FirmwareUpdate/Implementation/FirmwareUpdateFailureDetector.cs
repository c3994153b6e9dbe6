/*
 * Reports a failed firmware update by reading the stored update status parameter and treating any
 * value other than Success as failure.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public class FirmwareUpdateFailureDetector : IFirmwareUpdateFailureDetector
    {
        [NeedsDependency]
        private readonly IDigitalParameterAccessAndConfiguration _parameterAccess;

        public async Task<bool> IsFailedFirmwareUpdateAsync()
        {
            // A missing status parameter counts as no failure, and because && short-circuits, the
            // read is then never attempted.
            return _parameterAccess.Contains("MDA_FirmwareUpdateStatus")
                && (await _parameterAccess.ReadValueAsync<FirmwareUpdateState>("MDA_FirmwareUpdateStatus").ConfigureAwait(false)) != FirmwareUpdateState.Success;
        }
    }
}
