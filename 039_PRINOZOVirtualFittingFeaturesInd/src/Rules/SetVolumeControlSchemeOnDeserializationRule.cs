/*
 * During deserialization only, derives the volume control scheme from a loaded indicator style.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

    public static class SetVolumeControlSchemeOnDeserializationRule
    {
        public static void Apply(bool isDeserializing, IndicatorStyle deserializedStyle, IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment)
        {
            if (!isDeserializing) return;
            // Only VolumeControlScheme1 yields Scheme1. Any other style, such as
            // VolumeControlScheme2TwoBeeps, yields Scheme2.
            volumeControlSchemeAdjustment.Position = deserializedStyle == IndicatorStyle.VolumeControlScheme1 ? IndicatorVolumeControlScheme.Scheme1 : IndicatorVolumeControlScheme.Scheme2;
        }
    }
}
