/*
 * Maps adaptive tuning environments to identifier strings for two device families, and decides
 * which version of the feature, and so which environments, apply. GetAdaptiveTuningVersion gets
 * the version from the firmware configuration version or from a feature data capability.
 * GetAdaptiveTuningEnvironments uses that version to pick one of two blocks of 24 enum values.
 * AsString turns each environment into a Piccolo context name from the lookup table or, for SSI, a
 * three-letter code. The only shared state is the static lookup table, which the shown code fills
 * at initialization and afterwards only reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    public static class AdaptiveTuning
    {
        /// <summary>
        /// Key looked up in the context's FeatureDataDictionary to find this feature's
        /// capabilities.
        /// </summary>
        public const string FeatureDataKey = "Adaptive Tuning";
        /// <summary>
        /// Capability whose value must parse as an integer; 1 and 2 are the accepted versions.
        /// </summary>
        public const string SupportedAdaptiveTuningVersionCapabilityKey = "SupportedAdaptiveTuningVersion";

        /// <summary>
        /// Holds 48 entries: 24 for v1 (eight base environments, each with SpeechClarity and
        /// ListeningComfort variants) and 24 for v2 (three intents across four levels, each plain
        /// and Enhanced). Some values differ from the enum member names, such as the Restaurant
        /// spelling and "TransportationNoiseWithSpeech", so the strings cannot be derived from the
        /// names.
        /// </summary>
        private static readonly IDictionary<AdaptiveTuningEnvironment, string> _piccoloAdaptiveTuningEnvironmentsContextsAsString = new Dictionary<AdaptiveTuningEnvironment, string>
        {
            // v1
            {AdaptiveTuningEnvironment.DefaultHighLevelNoise, "DefaultHighLevel"},
            {AdaptiveTuningEnvironment.DefaultHighLevelNoiseSpeechClarity, "DefaultHighLevelSpeechClarity"},
            {AdaptiveTuningEnvironment.DefaultHighLevelNoiseListeningComfort, "DefaultHighLevelListeningComfort"},
            {AdaptiveTuningEnvironment.DefaultLowLevelNoise, "DefaultLowLevel"},
            {AdaptiveTuningEnvironment.DefaultLowLevelNoiseSpeechClarity, "DefaultLowLevelSpeechClarity"},
            {AdaptiveTuningEnvironment.DefaultLowLevelNoiseListeningComfort, "DefaultLowLevelListeningComfort"},
            {AdaptiveTuningEnvironment.TransportationNoise, "TransportationNoise"},
            {AdaptiveTuningEnvironment.TransportationNoiseSpeechClarity, "TransportationNoiseSpeechClarity"},
            {AdaptiveTuningEnvironment.TransportationNoiseListeningComfort, "TransportationNoiseListeningComfort"},
            {AdaptiveTuningEnvironment.LargeRoomSpeech, "LargeRoomSpeech"},
            {AdaptiveTuningEnvironment.LargeRoomSpeechSpeechClarity, "LargeRoomSpeechSpeechClarity"},
            {AdaptiveTuningEnvironment.LargeRoomSpeechListeningComfort, "LargeRoomSpeechListeningComfort"},
            {AdaptiveTuningEnvironment.ModerateLoudRestaraunt, "ModerateLoudRestaurant"},
            {AdaptiveTuningEnvironment.ModerateLoudRestarauntSpeechClarity, "ModerateLoudRestaurantSpeechClarity"},
            {AdaptiveTuningEnvironment.ModerateLoudRestarauntListeningComfort, "ModerateLoudRestaurantListeningComfort"},
            {AdaptiveTuningEnvironment.QuietRestaurantSpeech, "QuietRestaurantSpeech"},
            {AdaptiveTuningEnvironment.QuietRestaurantSpeechSpeechClarity, "QuietRestaurantSpeechSpeechClarity"},
            {AdaptiveTuningEnvironment.QuietRestaurantSpeechListeningComfort, "QuietRestaurantSpeechListeningComfort"},
            {AdaptiveTuningEnvironment.SpeechTransportationNoise, "TransportationNoiseWithSpeech"},
            {AdaptiveTuningEnvironment.SpeechTransportationNoiseSpeechClarity, "TransportationNoiseWithSpeechSpeechClarity"},
            {AdaptiveTuningEnvironment.SpeechTransportationNoiseListeningComfort, "TransportationNoiseWithSpeechListeningComfort"},
            {AdaptiveTuningEnvironment.WindNoise, "WindNoise"},
            {AdaptiveTuningEnvironment.WindNoiseSpeechClarity, "WindNoiseSpeechClarity"},
            {AdaptiveTuningEnvironment.WindNoiseListeningComfort, "WindNoiseListeningComfort"},
            
            // v2
        
            {AdaptiveTuningEnvironment.ComfortIntentHighLevel, "ComfortIntentHighLevel"},
            {AdaptiveTuningEnvironment.ComfortIntentHighLevelEnhanced, "ComfortIntentHighLevelEnhanced"},
            {AdaptiveTuningEnvironment.MusicIntentHighLevel, "MusicIntentHighLevel"},
            {AdaptiveTuningEnvironment.MusicIntentHighLevelEnhanced, "MusicIntentHighLevelEnhanced"},
            {AdaptiveTuningEnvironment.SpeechIntentHighLevel, "SpeechIntentHighLevel"},
            {AdaptiveTuningEnvironment.SpeechIntentHighLevelEnhanced, "SpeechIntentHighLevelEnhanced"},
            {AdaptiveTuningEnvironment.ComfortIntentLowLevel, "ComfortIntentLowLevel"},
            {AdaptiveTuningEnvironment.ComfortIntentLowLevelEnhanced, "ComfortIntentLowLevelEnhanced"},
            {AdaptiveTuningEnvironment.MusicIntentLowLevel, "MusicIntentLowLevel"},
            {AdaptiveTuningEnvironment.MusicIntentLowLevelEnhanced, "MusicIntentLowLevelEnhanced"},
            {AdaptiveTuningEnvironment.SpeechIntentLowLevel, "SpeechIntentLowLevel"},
            {AdaptiveTuningEnvironment.SpeechIntentLowLevelEnhanced, "SpeechIntentLowLevelEnhanced"},
            {AdaptiveTuningEnvironment.ComfortIntentTransportationNoise, "ComfortIntentTransportationNoise"},
            {AdaptiveTuningEnvironment.ComfortIntentTransportationNoiseEnhanced, "ComfortIntentTransportationNoiseEnhanced"},
            {AdaptiveTuningEnvironment.MusicIntentTransportationNoise, "MusicIntentTransportationNoise"},
            {AdaptiveTuningEnvironment.MusicIntentTransportationNoiseEnhanced, "MusicIntentTransportationNoiseEnhanced"},
            {AdaptiveTuningEnvironment.SpeechIntentTransportationNoise, "SpeechIntentTransportationNoise"},
            {AdaptiveTuningEnvironment.SpeechIntentTransportationNoiseEnhanced, "SpeechIntentTransportationNoiseEnhanced"},
            {AdaptiveTuningEnvironment.ComfortIntentWindNoise, "ComfortIntentWindNoise"},
            {AdaptiveTuningEnvironment.ComfortIntentWindNoiseEnhanced, "ComfortIntentWindNoiseEnhanced"},
            {AdaptiveTuningEnvironment.MusicIntentWindNoise, "MusicIntentWindNoise"},
            {AdaptiveTuningEnvironment.MusicIntentWindNoiseEnhanced, "MusicIntentWindNoiseEnhanced"},
            {AdaptiveTuningEnvironment.SpeechIntentWindNoise, "SpeechIntentWindNoise"},
            {AdaptiveTuningEnvironment.SpeechIntentWindNoiseEnhanced, "SpeechIntentWindNoiseEnhanced"},
        };

        /// <summary>
        /// The slicing assumes GetValues yields the 24 V1 environments first and the 24 V2
        /// environments right after. For example, V2 skips positions 0 to 23 and returns positions
        /// 24 to 47, so adding enum members anywhere other than the end shifts both sets.
        /// </summary>
        public static IEnumerable<AdaptiveTuningEnvironment> GetAdaptiveTuningEnvironments(AdaptiveTuningVersion adaptiveTuningVersion)
        {
            // Must match the size of each version's block in the enum order.
            const int environmentsPerVersion = 24;

            var allEnvironments = EnumUtils.GetValues<AdaptiveTuningEnvironment>();

            switch (adaptiveTuningVersion)
            {
                case AdaptiveTuningVersion.V1:
                    // Take is lazy, so the sequence is evaluated when the caller enumerates it.
                    return allEnvironments.Take(environmentsPerVersion);

                case AdaptiveTuningVersion.V2:
                    return allEnvironments.Skip(environmentsPerVersion).Take(environmentsPerVersion);
            }

            // Reached for any version value other than V1 or V2.
            throw new InvalidOperationException("A set of adaptive tuning environments was requested, but none are valid, as the feature is unsupported.");
        }

        /// <summary>
        /// When isPiccolo is set, only the lookup table is used, so any environment missing from it
        /// throws. Otherwise exactly four base environments have codes; their SpeechClarity and
        /// ListeningComfort variants and every v2 environment throw.
        /// </summary>
        public static string AsString(this AdaptiveTuningEnvironment environment, bool isPiccolo)
        {
            if (isPiccolo)
            {
                if (_piccoloAdaptiveTuningEnvironmentsContextsAsString.TryGetValue(environment, out var result))
                {
                    return result;
                }

                // An environment missing from the table throws here instead of falling through to
                // the SSI codes.
                throw new ArgumentException(FormattableString.Invariant($"Adaptive tuning environment {environment} is not supported for Piccolo."));
            }

            // SpeechTransportationNoise maps to "TRS", not to a code built from its name.
            switch (environment)
            {
                case AdaptiveTuningEnvironment.DefaultHighLevelNoise:
                    return "DHL";
                
                case AdaptiveTuningEnvironment.LargeRoomSpeech:
                    return "LRS";
                
                case AdaptiveTuningEnvironment.ModerateLoudRestaraunt:
                    return "MLR";
                
                case AdaptiveTuningEnvironment.SpeechTransportationNoise:
                    return "TRS";
            }

            // Invariant formatting keeps the enum text in the message independent of the current
            // culture.
            throw new ArgumentException(FormattableString.Invariant($"Adaptive tuning environment {environment} is not supported for SSI."));
        }

        /// <summary>
        /// The firmware check runs first, so an exact match of "21.2.4.0.0" returns V2 without
        /// reading the feature data. For example, capability "2" gives V2, "3" throws, and "abc", a
        /// missing capability or missing feature data all fall back to V1.
        /// </summary>
        public static AdaptiveTuningVersion GetAdaptiveTuningVersion(FeatureFactoryContext context)
        {
            if (context.FirmwareConfigurationVersion.String == "21.2.4.0.0")
            {
                return AdaptiveTuningVersion.V2;
            }

            const string defaultNotFoundValue = "value not found";
            
            var adaptiveTuningFeatureData = context.FeatureDataDictionary;
            // Starts as the placeholder text until the capability lookup overwrites it.
            var versionString = defaultNotFoundValue;

            // The && chain short-circuits, so capabilities are only read once the feature data
            // entry exists, and parsing happens only when the capability is present.
            if (adaptiveTuningFeatureData.TryGetValue(FeatureDataKey, out var featureData) &&
                featureData.Capabilities.TryGetValue(SupportedAdaptiveTuningVersionCapabilityKey, out versionString) &&
                int.TryParse(versionString, out var version))
            {
                switch (version)
                {
                    case 1:
                        return AdaptiveTuningVersion.V1;
                    
                    case 2:
                        return AdaptiveTuningVersion.V2;
                }

                // A parsable but unknown number fails loudly rather than falling back to V1.
                throw new NotImplementedException($"AdaptiveTuningVersion {version} is not supported.");
            }

            // Default when the feature data, the capability or a numeric value is absent.
            return AdaptiveTuningVersion.V1;
        }
    }
}
