/*
 * Read-only firmware feature checks, with one boolean for each feature set, such as
 * SupportsFfrsFeature.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IFirmwareFeatureSupport
    {
        bool SupportsEvanstonFeatures { get; }

        bool SupportsFlorenceFeatures { get; }

        bool SupportsOrela2dot5Features { get; }

        bool SupportsGalteto1dot2Features { get; }

        bool SupportsFfrsFeature { get; }
    }
}
