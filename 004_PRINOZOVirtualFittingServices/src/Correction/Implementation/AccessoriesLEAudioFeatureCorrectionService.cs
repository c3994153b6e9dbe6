/*
 * Corrects the LE Audio broadcast auto start/stop adjustment after deserialization by setting it
 * to AutoStartOff, but only for firmware whose platform ID is 21 and platform version is 0.
 */
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.Common.ComponentFramework;
using System;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.VirtualFitting.Services.Correction.Implementation
{
    public class AccessoriesLEAudioFeatureCorrectionService : IParameterCorrection, IPostDeserializationCorrectionService
    {
        public AccessoriesLEAudioFeatureCorrectionService(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Evaluated once, so later calls to CorrectParameterValues depend only on the version
            // given at construction.
            _requiresCorrection = firmwareConfigurationVersion.PlatformID == 21 && firmwareConfigurationVersion.PlatformVersion == 0;
		}
        public void CorrectParameterValues()
        {
			// Does nothing when the version does not match, or when the feature or its broadcast
			// adjustment is absent.
			if (_requiresCorrection)
				if (_accessoriesFeature?.BroadcastAutoStartStopAdjustment != null)
				{
					_accessoriesFeature.BroadcastAutoStartStopAdjustment.Position = BroadcastAutoStartStopPosition.AutoStartOff;
				}
		}

        /// <summary>
        /// Injected by the component framework after construction, not set by the constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IAccessoriesLEAudioFeature _accessoriesFeature;

        private readonly bool _requiresCorrection;
	}
}
