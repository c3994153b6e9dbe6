using System;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.DspChannels.Implementation;

namespace PRINOZO.FCP.FirmwareServices.DspChannels.Factory
{
    /// <summary>
    /// Factory for creating a DspChannelDefinition for the current FirmwarePlatform.
    /// </summary>
    public class DspChannelDefinitionFactory: DeviceComponentFactory
    {
        /// <summary>
        /// Creates a DspChannelDefinition for the given platform.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override object CreateComponent(IDeviceContext context)
        {
            // Unsupported platforms yield null here rather than reaching the default branch, so
            // the exception below only fires if the two switches drift apart.
            if (!IsComponentSupportedFor(context)) return null;

            // Each platform maps to a shared channel-layout instance; adding a platform needs a
            // case here and in IsComponentSupportedFor, otherwise it is either rejected or throws.
            switch (context.FirmwarePlatform)
            {
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Olympia:
                    return EightChannelDsp.Common;

                case Common.Definition.FirmwareStructures.FirmwarePlatform.Moxie:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Legacy:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Nx3009:
                    return SixteenChannelDsp.Common;

                case Common.Definition.FirmwareStructures.FirmwarePlatform.Ht3016:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Ht31:
                    return TwentyFourChannelDsp.Common;
                default:
                    throw new NotImplementedException("Unknown PlatformID in DspChannelDefinitionFactory.");
            }
        }

        /// <summary>
        /// Which component type to be created.
        /// </summary>
        public override Type ComponentType => typeof(IDspChannelDefinition);

        /// <summary>
        /// Determines whether the given Fitting is supported by this type factory.
        /// </summary>
        /// <param name="context">The target Fitting specific for a device.</param>
        /// <returns></returns>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            // This list must stay identical to the cases in CreateComponent, since CreateComponent
            // checks support first and throws for anything it does not map.
            switch (context.FirmwarePlatform)
            {
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Olympia:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Moxie:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Legacy:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Nx3009:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Ht3016:
                case Common.Definition.FirmwareStructures.FirmwarePlatform.Ht31:
                    return true;
                default:
                    return false;
            }
        }
    }
}
