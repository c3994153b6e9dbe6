/*
 * Extension helpers that look up optional components on an IFirmwareControl and pass the
 * asynchronous read on to them. The two firmware helpers differ only in how they handle a missing
 * component. A third helper creates a parameter value provider from a digital parameter access.
 */
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.HearingAid
{
    internal static class HearingAidControllerCreationHelperExtensions
    {
        public static Task<IMarketedHearingAidConfigurationKey> GetHearingAidConfigurationKeyAsync(this IFirmwareControl firmwareControl)
        {
            IHearingAidConfigurationAccess hearingAidConfigurationAccess = firmwareControl.GetComponent<IHearingAidConfigurationAccess>();
            // A missing configuration access component throws InvalidOperationException from this
            // call itself, not through a faulted task. The exception therefore reaches the caller
            // before there is any task to await.
            if (hearingAidConfigurationAccess == null)
            {
                throw new InvalidOperationException("Cannot find a component that implements IHearingAidConfigurationAccess. You are probably missing the Factory that creates this.");
            }

            return hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync();
        }

        public static Task<bool> IsRecoveryFromFailedFirmwareUpdateAsync(this IFirmwareControl firmwareControl)
        {
            IFirmwareUpdateFailureDetector detector = firmwareControl.GetComponent<IFirmwareUpdateFailureDetector>();
            if (detector != null)
            {
                return detector.IsFailedFirmwareUpdateAsync();
            }

            // Unlike the configuration key lookup, a missing detector is not an error. It is
            // reported as "no failed update" through an already completed task.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Wraps the given parameter access in a LiveDeviceInitialParameterValueProvider, creating
        /// a new instance on every call.
        /// </summary>
        public static IInitialParameterValueProvider CreateLiveInitialParameterValueProvider(this IDigitalParameterAccess digitalParameterAccess) =>
            new LiveDeviceInitialParameterValueProvider(digitalParameterAccess);
    }
}
