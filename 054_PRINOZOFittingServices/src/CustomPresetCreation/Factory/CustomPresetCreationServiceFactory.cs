/*
 * Supplies ICustomPresetCreationService only for real, non-simulated devices on the Piccolo
 * platform, which is the opposite platform test to the CROS correction factory. Each
 * CreateComponent call wires a fresh set of objects: a parameter identifier provider tied to the
 * preset configuration's mobile preset index, a stateless environments service, and the context's
 * logger and preset configuration.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.CustomPresetCreation.Implementation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation;

namespace PRINOZO.Fitting.Services.CustomPresetCreation.Factory
{
    public class CustomPresetCreationServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ICustomPresetCreationService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return !context.IsSimulated &&
                   context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            var parameterIdentifierProvider = new CustomPresetParameterIdentifierProvider(
                context.PresetConfiguration);
            // No override: the service builds its own default sub-services.
            var statelessService = new StatelessEnvironmentsService(
                subServicesOverride: null);
            return new CustomPresetCreationService(
                context.Logger,
                context.PresetConfiguration,
                parameterIdentifierProvider,
                statelessService);
        }
    }
}
