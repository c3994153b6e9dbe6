/*
 * Recomputes threshold kneepoints after deserialization: for each product preset it reads that
 * preset's selected environment and asks the update service to recompute with three flags, whether
 * the environment is non-acoustic, is Music, or is disabled. When streaming MECO controls exist,
 * it does the same once more for the streaming model input source using the current streaming
 * environment.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.ThresholdKneepointUpdate;
using PRINOZO.VirtualFitting.Features.Streaming;

namespace PRINOZO.VirtualFitting.Services.Correction.Implementation
{
    public class ThresholdKneePointCorrectionService : IParameterCorrection, IPostDeserializationCorrectionService
    {
        [NeedsDependency]
        private readonly IThresholdKneepointUpdateService _thresholdKneepointUpdateService;

        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Optional dependency, so it may be null on devices without streaming.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IStreamingFeature _streamingFeature;

        public void CorrectParameterValues()
        {
			foreach (var preset in _presetConfiguration.ProductPresets)
			{
				// The preset is used as a key into the environments feature's presets, so each
				// product preset needs an entry there.
				var environmentName = _environmentsFeature.FeaturePresets[preset].Environment.Position;
				_thresholdKneepointUpdateService.UpdateThresholdKneepoints(preset, environmentName.IsNonAcousticEnvironment, environmentName == EnvironmentName.Music, environmentName.IsDisabledEnvironment);
			}

			// Skips the streaming pass when either the streaming feature or its MECO controls are
			// missing.
			if (_streamingFeature?.StreamingMecoControls != null)
			{
				var environmentName = _streamingFeature.StreamingMecoControls.GetCurrentEnvironment();
				_thresholdKneepointUpdateService.UpdateThresholdKneepoints(_streamingFeature.StreamingMecoControls.ModelInputSource, environmentName.IsNonAcousticEnvironment, environmentName == EnvironmentName.Music, environmentName.IsDisabledEnvironment);
			}
        }
    }
}
