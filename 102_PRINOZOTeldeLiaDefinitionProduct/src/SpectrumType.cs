/*
 * Numbers the spectrum kinds with fixed values that are not contiguous, since 1, 3 and 8 to 16
 * have no member. Casting an unlisted number to this enum gives an unnamed value rather than an
 * error.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    // Should match PRINOZO.Lookup_ProductSpectrumType.SpectrumType
    public enum SpectrumType
    {
        Unknown = 0,
        MicrophoneSensitivity = 2,
        ReceiverSensitivity = 4,
        CircuitInput = 5,
        CircuitOutput = 6,
        SystemSaturation = 7,
        Ha1ToHa2Correction = 17,
        /// <summary>
        /// The ThinTube members, 18 to 27, follow their numbered sizes in order from 0Minus to
        /// 5Plus.
        /// </summary>
        ThinTubeShallowPediatric0Minus = 18,
        ThinTubePediatric0 = 19,
        ThinTubeExtraShort1 = 20,
        ThinTubeShort2 = 21,
        ThinTubeMedium3 = 22,
        ThinTubeDeepMedium3Plus = 23,
        ThinTubeLong4 = 24,
        ThinTubeDeepLong4Plus = 25,
        ThinTubeExtraLong5 = 26,
        ThinTubeDeepExtraLong5Plus = 27,
        PediatricEarhook = 28,
        SystemSaturationPlus = 29,
        HearClear2 = 30
    }
}
