/*
 * Declares an update step that acts for another step of type T, which can be swapped while the
 * proxy stays in place.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IProxyFirmwareUpdateStep<T> : IFirmwareUpdateStep
    {
        /// <summary>
        /// Replaces the step the proxy currently acts for with the given one.
        /// </summary>
        void ReplaceActiveStep(T replacementStep);
    }
}
