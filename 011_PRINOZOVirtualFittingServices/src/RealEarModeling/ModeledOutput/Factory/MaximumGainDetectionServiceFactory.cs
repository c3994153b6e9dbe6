/*
 * Offers IMaximumGainDetectionService only when the context holds both a Meco feature and a volume
 * control feature. It builds the service from one MaximumGainDetectionServicePreset per entry in
 * the product preset configuration.
 */
using System.Linq;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory
{
    /// <copydocfrom cref="VirtualFittingServiceFactory"/>
    public class MaximumGainDetectionServiceFactory : VirtualFittingServiceFactory
    {
        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Looks for an instance of each feature type in the context's feature collection; a
            // null first match means that feature is absent.
            var mecoIsSupported = context.Features.OfType<IMecoFeature>().FirstOrDefault() != null;
            var volumeControlIsSupported = context.Features.OfType<IVolumeControlFeature>().FirstOrDefault() != null;

            // Both must be present, so a device with Meco but no volume control gets no component.
            return mecoIsSupported && volumeControlIsSupported;
        }

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override System.Type ComponentType { get; } = typeof(IMaximumGainDetectionService);

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Select is deferred, so each preset object is constructed only when the service
            // enumerates this sequence, not at this line.
            var presets = context.PresetConfiguration.ProductPresets.Select(
                presetIndex =>
                    new MaximumGainDetectionServicePreset(presetIndex));

            return new MaximumGainDetectionService(presets);
        }
    }
}
