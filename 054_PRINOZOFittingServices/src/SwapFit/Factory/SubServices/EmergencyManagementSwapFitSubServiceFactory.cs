/*
 * Creates the ISwapFitSubService component for emergency management. It is supported only when a
 * virtual fitting feature implements IEmergencyManagementFeature, and CreateComponent returns a
 * new EmergencyManagementSwapFitSubService without consulting the context.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class EmergencyManagementSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IEmergencyManagementFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new EmergencyManagementSwapFitSubService();
    }
}
