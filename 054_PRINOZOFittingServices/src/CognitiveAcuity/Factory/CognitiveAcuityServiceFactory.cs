using System;
using PRINOZO.Fitting.Services.CognitiveAcuity.Implementation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Fitting.Services.CognitiveAcuity.Factory
{
    /// <summary>
    /// Factory for create CognitiveAcuityService-object.
    /// </summary>
    public class CognitiveAcuityServiceFactory : FittingServiceFactory
    {
        /// <summary>
        /// Key looked up in the service data of the context to decide whether this service is
        /// offered.
        /// </summary>
        private string cognitiveAcuityKeyword = "CognitiveAcuityService";

        /// <summary>
        /// Should return true if this instance of a <see cref="FittingServiceFactory"/> is capable to provide the service for the passed configuration
        /// </summary>
        /// <param name="context">contain all informations needed by services to decide if they are needed or not</param>
        /// <returns>indicate if this instance of a <see cref="FittingServiceFactory"/> is capable to provide a service for the passed configuration</returns>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Never offered on the Piccolo platform, whatever the service data says.
            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return false;
            }

            // Is service supported?
            return context.ServiceDataDictionary.ContainsKey(cognitiveAcuityKeyword);
        }

        /// <summary>
        /// Return Type of the CognitiveAcuityService-Object
        /// </summary>
        public override Type ComponentType => typeof(ICognitiveAcuityService);

        /// <summary>
        /// Create and return a CognitiveAcuityService-Object.
        /// </summary>
        /// <param name="context">the context used for service creation</param>
        /// <returns>A CognitiveAcuityService-Object</returns>
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Dependencies are not passed here; the fields marked as needing dependencies are
            // filled in after creation.
            return new CognitiveAcuityService();
        }
    }
}
