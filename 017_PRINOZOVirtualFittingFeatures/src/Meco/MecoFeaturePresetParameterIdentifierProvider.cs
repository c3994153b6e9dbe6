/*
 * Maps each named compression, output-limit, expansion and volume setting to a ParameterIdentifier
 * for one stored preset, using one of two naming schemes. The constructor fixes the scheme and the
 * preset, and no state changes after that, so the getters can be read in any order and any number
 * of times. When _isPiccolo is false, most getters pair a short code with the zero-based preset
 * index. When it is true, they pair a per-preset "MemoryN" context with a long descriptive name.
 * The fast-compressor virtual identifiers and the channel-mask flag do not follow this per-preset
 * pattern.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    public class MecoFeaturePresetParameterIdentifierProvider : IMecoControlsParameterIdentifierProvider
    {
        /// <summary>
        /// Set once in the constructor; every branching getter tests it to choose between the
        /// short-code scheme and the context-plus-name scheme.
        /// </summary>
        private readonly bool _isPiccolo;
        private readonly int _presetIndex;
        /// <summary>
        /// Used only in the Piccolo branches; the short-code branches use _presetIndex directly
        /// instead.
        /// </summary>
        private readonly string _context;

        public MecoFeaturePresetParameterIdentifierProvider(bool isPiccolo, int presetIndex)
        {
            _isPiccolo = isPiccolo;
            _presetIndex = presetIndex;
            // Turns the zero-based index into a one-based context name. For example, presetIndex 0
            // gives "Memory1" and presetIndex 2 gives "Memory3", while _presetIndex itself stays 0
            // or 2.
            _context = "Memory" + (presetIndex + 1);
        }

        public ParameterIdentifier GainAtThresholdKneepoint1Parameter
        {
            get
            {
                // Non-Piccolo: the short code "GTK1" is paired with the raw preset index, for
                // example ("GTK1", 0) for the first preset. Piccolo: the first preset gives
                // ("Memory1", "SlowCompressorGainAtThresholdKneePoint1").
                if (!_isPiccolo)
                    return new ParameterIdentifier("GTK1", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorGainAtThresholdKneePoint1");
            }
        }

        public ParameterIdentifier GainAtThresholdKneepoint2Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("GTK2", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorGainAtThresholdKneePoint2");
            }
        }

        public ParameterIdentifier GainAtThresholdKneepoint3Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("GTK3", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorGainAtThresholdKneePoint3");
            }
        }

        public ParameterIdentifier ThresholdKneepoint1Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("TK1", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorThresholdKneePoint1");
            }
        }

        public ParameterIdentifier ThresholdKneepoint2Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("TK2", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorThresholdKneePoint2");
            }
        }

        public ParameterIdentifier ThresholdKneepoint3Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("TK3", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorThresholdKneePoint3");
            }
        }


        public ParameterIdentifier FastCompressorGainAtThresholdKneePoint1Parameter
        {
            get
            {
                // Same split as the slow-compressor getters, with the codes "FTK1" and "FTK2" used
                // in place of "GTK".
                if (!_isPiccolo)
                    return new ParameterIdentifier("FTK1", _presetIndex);
                return new ParameterIdentifier(_context, "FastCompressorGainAtThresholdKneePoint1");
            }
        }

        public ParameterIdentifier VirtualFastCompressorGainAtThresholdKneePoint1Parameter
        {
            // Built by casting a '#'-prefixed string, with no reference to _isPiccolo or the
            // preset. Every instance therefore returns the same identifier for every preset.
            get => (ParameterIdentifier)"#FastCompressorGainAtThresholdKneePoint1";
        }

        public ParameterIdentifier FastCompressorGainAtThresholdKneePoint2Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("FTK2", _presetIndex);
                return new ParameterIdentifier(_context, "FastCompressorGainAtThresholdKneePoint2");
            }
        }

        public ParameterIdentifier VirtualFastCompressorGainAtThresholdKneePoint2Parameter
        {
            get => (ParameterIdentifier)"#FastCompressorGainAtThresholdKneePoint2";
        }

        public ParameterIdentifier VirtualFastCompressorChannelMaskValueParameter
        {
            get => (ParameterIdentifier)"#ChannelMaskValue";
        }
        public ParameterIdentifier IsFastCompressorChannelMaskEnabledParameter
        {
            get
            {
                // Non-Piccolo gets an identifier cast from a null string instead of a named one.
                // Piccolo gets a "Manufacturer" context, not _context, so all presets share one
                // flag.
                if (!_isPiccolo)
                    return (ParameterIdentifier)(string)null;
                return new ParameterIdentifier("Manufacturer", "IsFastCompressorChannelMaskEnabled");
            }
        }         

        public ParameterIdentifier CompressionRatio3Parameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("CR3", _presetIndex);
                return new ParameterIdentifier(_context, "SlowCompressorCompressionRatio3");
            }
        }

        public ParameterIdentifier MaxOutputParameter
        {
            get
            {
                // The non-Piccolo code is "OCLThreshold", which differs in case from the Piccolo
                // name "OclThreshold".
                if (!_isPiccolo)
                    return new ParameterIdentifier("OCLThreshold", _presetIndex);
                return new ParameterIdentifier(_context, "OclThreshold");
            }
        }

        public ParameterIdentifier ExpansionRatioParameter
        {
            get
            {
                if (!_isPiccolo)
                    return new ParameterIdentifier("ER", _presetIndex);
                return new ParameterIdentifier(_context, "ExpanderExpansionRatio");
            }
        }

        public ParameterIdentifier OroclParameter
        {
            get
            {
                // Only the non-Piccolo scheme names this setting. Piccolo gets an identifier built
                // from string.Empty.
                if (!_isPiccolo)
                    return new ParameterIdentifier("OROCLEnable", _presetIndex);
                return new ParameterIdentifier(string.Empty);
            }
        }

        public ParameterIdentifier EqualizerSliderGainParameter
        {
            get
            {
                // The reverse of OroclParameter: non-Piccolo gets the string.Empty identifier, and
                // only Piccolo names the equalizer gain.
                if (!_isPiccolo)
                    return new ParameterIdentifier(string.Empty);
                return new ParameterIdentifier(_context, "EqualizerSliderGain");
            }
        }

        public ParameterIdentifier MaximumAppliedVolume
        {
            get
            {
                if (!_isPiccolo)
                {
                    // Follows the same per-preset pattern as the others, with code
                    // "VC_ChnlMaxAppliedVolumeLevel" and the raw index.
                    return new ParameterIdentifier("VC_ChnlMaxAppliedVolumeLevel", _presetIndex);
                }
                return new ParameterIdentifier(_context, "MaximumAppliedVolume");
            }
        }
    }
}
