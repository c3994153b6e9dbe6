/*
 * Builds the input stimulus service and picks its soft-level offset strategy from the active
 * features, the firmware platform and the service data. The telecoil strategies are used only when
 * the meco feature is an IModelInputMeco and the platform is not Piccolo. Otherwise the no-op
 * strategy is used.
 */
using System;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider.Factory
{
    public class InputStimulusProviderServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// The factory applies only when some feature is an IEnvironmentsFeature. CreateComponent
        /// depends on this, because its First call would throw InvalidOperationException if no such
        /// feature were present.
        /// </summary>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.Features.Any(feature => feature is Features.Environments.IEnvironmentsFeature);
        }

        public override Type ComponentType => typeof(IInputStimulusProviderService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            ISoftLevelOffsetProvider softLevelOffsetProvider;
            var mecoFeature = context.Features.FirstOrDefault(feature => feature is IMecoFeature);
            // A non-model-input meco feature, a missing meco feature or a Piccolo platform each
            // fall through to the no-op provider, which always gives an offset of 0.
            if (mecoFeature is IModelInputMeco && !context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                // Only the presence of the key is tested, not its value. When the key is absent,
                // the telecoil-loop variant is chosen, which offsets all telecoil environments.
                // When it is present, only telecoil environments without a loop get the offset.
                if (!context.ServiceDataDictionary.ContainsKey("NoTelecoilLoopOffset"))
                    softLevelOffsetProvider = new TelecoilWithTelecoilLoopSoftLevelOffsetProvider();
                else
                    softLevelOffsetProvider = new TelecoilSoftLevelOffsetProvider();

            }
            else
                softLevelOffsetProvider = new NoopSoftLevelOffsetProvider();

            // The service receives the first environments feature, which is the same kind of
            // feature that IsComponentSupportedFor checked for.
            return new InputStimulusProviderService(context.Features.First(feature => (feature is Features.Environments.IEnvironmentsFeature)) as Features.Environments.IEnvironmentsFeature, 
                context.HearingAidConfiguration, 
                softLevelOffsetProvider);
        }
    }
}
