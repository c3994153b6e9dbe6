/*
 * Makes sure a virtual hearing aid has the features and services that tinnitus stimulus changes
 * rely on, creating a factory only for each component it lacks. The acoustic options factory goes
 * through AddComponentsIfNotPresent first. The remaining missing factories are then gathered into
 * a feature list and a service list and passed together in a single AddComponents call.
 */
using PRINOZO.VirtualFitting.Features.AcousticOptions.Factory;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetEnabled.Factory;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;
using PRINOZO.VirtualFitting.Services.TargetMatch.Factory;
using PRINOZO.VirtualFitting.Services.TargetMatch.Implementation;
using PRINOZO.VirtualFitting.Services.Tinnitus.Factory;
using PRINOZO.VirtualFitting.Services.Tinnitus.Implementation;
using System.Collections.Generic;

namespace PRINOZO.App.HearingAid.Services
{
    public static class TinnitusExtensions
    {
        public static bool AddComponentsForTinnitusStimulusChanges(this IVirtualHearingAid vha)
        {
            // Null is passed for the service factories, so this call offers only the one feature
            // factory.
            vha.AddComponentsIfNotPresent(
                new[] { new AcousticOptionsFeatureFactory() },
                null);

            // Each check asks the hearing aid for the component by type, and a factory is created
            // only when GetComponent returns null. A component that is already present is
            // therefore not added again.
            var acousticViewConversionFactory = vha.GetComponent<IAcousticViewConversionService>() == null ? new AcousticViewConversionServiceFactory() : null;
            var presetEnabledFactory = vha.GetComponent<IPresetEnabledFeature>() == null ? new PresetEnabledFeatureFactory() : null;
            var tinnitusModelingFactory = vha.GetComponent<TinnitusModelingService>() == null ? new TinnitusModelingServiceFactory() : null;
            var tinnitusTargetMatchFactory = vha.GetComponent<TinnitusTargetMatchService>() == null ? new TinnitusTargetMatchServiceFactory() : null;
            var tinnitusSpectralTiltFactory = vha.GetComponent<TinnitusSpectralTiltService>() == null ? new TinnitusSpectralTiltServiceFactory() : null;
            var tinnitusCustomAcousticStimulusFactory = vha.GetComponent<TinnitusCustomAcousticStimulusService>() == null ? new TinnitusCustomAcousticStimulusServiceFactory() : null;

            var featureFactories = new List<FeatureFactory>
            {
                presetEnabledFactory,
            };
            // Drops the null placeholders left by components that are already present; if
            // everything is present, empty lists reach AddComponents.
            featureFactories.RemoveAll(x => x == null);

            var serviceFactories = new List<VirtualFittingServiceFactory>
            {
                tinnitusModelingFactory,
                tinnitusTargetMatchFactory,
                tinnitusSpectralTiltFactory,
                tinnitusCustomAcousticStimulusFactory,
                acousticViewConversionFactory,
            };
            serviceFactories.RemoveAll(x => x == null);

            vha.AddComponents(featureFactories, serviceFactories);

            // Returns true on every path, whether or not anything was added.
            return true;
        }
    }
}
