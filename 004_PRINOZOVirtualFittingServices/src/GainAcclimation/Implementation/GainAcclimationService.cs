/*
 * Exposes the manual and automatic gain acclimation sub-services as one service object, each
 * sub-service given in the constructor.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Provides implementation for gain acclimation service.
    /// </summary>
    public class GainAcclimationService : IGainAcclimationService, IVirtualFittingService
    {
        #region Ctor

        /// <summary>
        /// The sub-services are stored unchanged and returned by the read-only properties.
        /// </summary>
        public GainAcclimationService(IManualGainAcclimationSubService manualService, IAutomaticGainAcclimationSubService automaticService)
        {
            // Only the manual sub-service is checked for null here.
            manualService.ThrowIfNull("manualService");

            ManualGainAcclimation = manualService;
            AutomaticGainAcclimation = automaticService;
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        [SubMembersNeedDependencies]
        public IAutomaticGainAcclimationSubService AutomaticGainAcclimation { get; }

        /// <inheritdoc />
        [SubMembersNeedDependencies]
        public IManualGainAcclimationSubService ManualGainAcclimation { get; }

        #endregion
    }
}
