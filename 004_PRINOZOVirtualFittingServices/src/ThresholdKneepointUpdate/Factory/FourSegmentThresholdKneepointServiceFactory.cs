/*
 * Factory for the four-segment threshold kneepoint update service. It reports
 * IThresholdKneepointUpdateService as its component type. It accepts a context only when the
 * context holds an environments feature and a meco feature. It builds the service from the shared
 * generator, the hearing aid configuration and a Piccolo flag taken from the firmware platform.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.VirtualFitting.Services.ThresholdKneepointUpdate.Factory
{
    /// <summary>
    ///     Factory that generates a IThresholdKneepointUpdateService
    /// </summary>
    public class FourSegmentThresholdKneepointServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            var environmentFeature = context.Features.FirstOrDefault(feature => feature is IEnvironmentsFeature) as IEnvironmentsFeature;
            // The feature is matched as IMecoFeature but kept only if it also implements
            // IModelInputMeco; otherwise the as-cast yields null and the context counts as
            // unsupported.
            var inputFosFeature = context.Features.FirstOrDefault(feature => feature is IMecoFeature) as IModelInputMeco;

            return inputFosFeature != null && environmentFeature != null;
        }

        public override Type ComponentType => typeof(IThresholdKneepointUpdateService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The Piccolo flag decides which of the service's two threshold update paths it uses.
            return new Implementation.FourSegmentThresholdKneepointUpdateService(ThresholdKneepointGenerator.Common, context.HearingAidConfiguration, context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo());
        }
    }
}
