/*
 * Names the matrix-defining parameters for Piccolo firmware as block-and-name identifiers. The
 * gain identifier depends on the IsNewCompressorSupported flag of the version given at
 * construction. IsCompatible compares only that flag, which tells a caller holding this provider
 * when it must build a new one. Getters for parameters this platform does not have throw
 * InvalidOperationException, and for that reason they are left out of
 * MatrixDefiningParameterIdentifiers.
 */
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    public class PiccoloMatrixDefiningParameterIdentifierProvider 
        : IParameterSetManagerMatrixDefiningParameterIdentifierProvider
    {
        /// <summary>
        /// The only version-dependent input. It is fixed at construction and read by
        /// GainParameterIdentifier and IsCompatible.
        /// </summary>
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        public PiccoloMatrixDefiningParameterIdentifierProvider(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _firmwareConfigurationVersion = firmwareConfigurationVersion;

        }

        /// <summary>
        /// Two versions with equal IsNewCompressorSupported count as compatible, even if they
        /// differ in other ways.
        /// </summary>
        public bool IsCompatible(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            return _firmwareConfigurationVersion.IsNewCompressorSupported ==
                   firmwareConfigurationVersion.IsNewCompressorSupported;
        }

        /// <summary>
        /// A new set is built on each access, so every listed getter runs each time. Adding a
        /// throwing getter here would make the whole set fail.
        /// </summary>
        public HashSet<ParameterIdentifier> MatrixDefiningParameterIdentifiers => new HashSet<ParameterIdentifier>
        {
            GainParameterIdentifier,
            MaximumDigitalGainParameterIdentifier,
            OclThresholdParameterIdentifier,
            FogShapingParameterIdentifier,
            TinnitusBandParameterIdentifier,
            NoiseGeneratorLevelParameterIdentifier,
            SelfCheckBaselineFrontMicBandThresholdParameterIdentifier,
            SelfCheckBaselineRearMicBandThresholdParameterIdentifier
        };

        /// <summary>
        /// With the flag false, the result is ("Memory1", "GainAtThresholdKneePoint2"). With the
        /// flag true, the slow compressor variant of the same knee point is returned.
        /// </summary>
        public ParameterIdentifier GainParameterIdentifier
        {
            get
            {
                if (!_firmwareConfigurationVersion.IsNewCompressorSupported)
                {
                    return new ParameterIdentifier("Memory1", "GainAtThresholdKneePoint2");
                }
                return new ParameterIdentifier("Memory1", "SlowCompressorGainAtThresholdKneePoint2");
            }
        }
        public ParameterIdentifier MaximumDigitalGainParameterIdentifier 
            => new ParameterIdentifier("MemoryGlobal", "MaximumDigitalGain");

        public ParameterIdentifier OclThresholdParameterIdentifier => new ParameterIdentifier("Memory1", "OCLThreshold");

        public ParameterIdentifier FogShapingParameterIdentifier => new ParameterIdentifier("MemoryGlobal", "FogShaping");

        public ParameterIdentifier TinnitusBandParameterIdentifier
            => new ParameterIdentifier("Memory1", "TinnitusTherapySubBandShaping");


        /// <summary>
        /// Throws on every access and is not in the matrix-defining set. The same holds for the
        /// compression and voice indicator getters below.
        /// </summary>
        public ParameterIdentifier ExpansionThresholdParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Expansion threshold parameter doesn't exist in post Tesla devices."); }
        }

        public ParameterIdentifier CompressionThresholdParameterIdentifier 
        {
            get { throw new System.InvalidOperationException("Compression threshold parameter doesn't exist in post Tesla devices."); }
        }

        public ParameterIdentifier MaximumVoiceIndicatorMaxOutputParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Maximum Voice Indicator Max Output parameter doesn't exist in Piccolo devices."); }
        }

        /// <summary>
        /// Piccolo takes its noise generator level from the "FbcCalibration" block.
        /// </summary>
        public ParameterIdentifier NoiseGeneratorLevelParameterIdentifier => new ParameterIdentifier("FbcCalibration", "FbcStimulusScalar");

        public ParameterIdentifier SelfCheckBaselineFrontMicBandThresholdParameterIdentifier =>
            new ParameterIdentifier("SelfCheck",
                "SelfCheckBaselineFrontMicBandThreshold");

        public ParameterIdentifier SelfCheckBaselineRearMicBandThresholdParameterIdentifier =>
            new ParameterIdentifier("SelfCheck",
                "SelfCheckBaselineRearMicBandThreshold");

        /// <summary>
        /// Piccolo tinnitus values must arrive as an IReadOnlyList&lt;double&gt;, or the cast
        /// throws InvalidCastException. Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and
        /// 3.5 becomes 4.
        /// </summary>
        public IReadOnlyList<int> CastTinnitusBandParameterValueToListOfInt(IList tinnitusBandValues)
        {
            return ((IReadOnlyList<double>)tinnitusBandValues).SelectToList(x => System.Convert.ToInt32(x));
        }
    }
}
