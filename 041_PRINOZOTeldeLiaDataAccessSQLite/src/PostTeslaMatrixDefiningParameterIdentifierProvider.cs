/*
 * Names the matrix-defining parameters for non-Piccolo firmware of Tesla or later. Identifiers are
 * built from a parameter name, some with a second argument of 0. The matrix-defining set lists six
 * identifiers. Maximum digital gain, the expansion and compression thresholds, and both self-check
 * thresholds throw InvalidOperationException instead. Because IsCompatible is always true, a
 * consumer that caches this provider never needs to rebuild it.
 */
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    public class PostTeslaMatrixDefiningParameterIdentifierProvider 
        : IParameterSetManagerMatrixDefiningParameterIdentifierProvider
    {
        /// <summary>
        /// Built fresh on each access, and it must contain only getters that do not throw. Maximum
        /// digital gain is left out for that reason.
        /// </summary>
        public HashSet<ParameterIdentifier> MatrixDefiningParameterIdentifiers => new HashSet<ParameterIdentifier>
        {
            GainParameterIdentifier,
            OclThresholdParameterIdentifier,
            FogShapingParameterIdentifier,
            TinnitusBandParameterIdentifier,
            MaximumVoiceIndicatorMaxOutputParameterIdentifier,
            NoiseGeneratorLevelParameterIdentifier
        };

        /// <summary>
        /// Post-Tesla gain is read from "GTK2", whereas pre-Tesla uses "GainAtCompThreshold".
        /// </summary>
        public ParameterIdentifier GainParameterIdentifier => new ParameterIdentifier("GTK2", 0);
        public ParameterIdentifier MaximumDigitalGainParameterIdentifier
        {
            get
            {
                throw new System.InvalidOperationException(
                    "MaximumDigitalGain parameter doesn't exist in Pre-Piccolo devices.");
            }
        } 

        public ParameterIdentifier OclThresholdParameterIdentifier => new ParameterIdentifier("OCLThreshold", 0);

        /// <summary>
        /// Created with only a name and no second argument, unlike the OCL and tinnitus
        /// identifiers.
        /// </summary>
        public ParameterIdentifier FogShapingParameterIdentifier => new ParameterIdentifier("FOGShaping");
        public ParameterIdentifier TinnitusBandParameterIdentifier => new ParameterIdentifier("TinnitusTherapySubBandShaping", 0);


        /// <summary>
        /// Throws on every access. The compression and self-check getters in this class do the
        /// same.
        /// </summary>
        public ParameterIdentifier ExpansionThresholdParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Expansion threshold parameter doesn't exist in post Tesla devices."); }
        }

        public ParameterIdentifier CompressionThresholdParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Compression threshold parameter doesn't exist in post Tesla devices."); }
        }

        public ParameterIdentifier MaximumVoiceIndicatorMaxOutputParameterIdentifier =>
            new ParameterIdentifier("VOIOCLMaxThreshold");

        /// <summary>
        /// The noise generator level is in the set here, unlike the pre-Tesla provider, where its
        /// getter throws.
        /// </summary>
        public ParameterIdentifier NoiseGeneratorLevelParameterIdentifier => new ParameterIdentifier("TALNOMEXStimulusScalar");

        public ParameterIdentifier SelfCheckBaselineFrontMicBandThresholdParameterIdentifier 
        {
            get { throw new System.InvalidOperationException("Self check baseline front mic band threshold parameter not supported in post Tesla devices."); }
        }

        public ParameterIdentifier SelfCheckBaselineRearMicBandThresholdParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Self check baseline rear mic band threshold parameter not supported in post Tesla devices."); }
        }

        /// <summary>
        /// Casts without converting, so the stored list must already implement
        /// IReadOnlyList&lt;int&gt;. A list of doubles throws InvalidCastException.
        /// </summary>
        public IReadOnlyList<int> CastTinnitusBandParameterValueToListOfInt(IList tinnitusBandValues)
        {
            return (IReadOnlyList<int>)tinnitusBandValues;
        }

        /// <summary>
        /// This provider holds no version state, so every version is compatible.
        /// </summary>
        public bool IsCompatible(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            return true;
        }
    }
}
