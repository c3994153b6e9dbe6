/*
 * Names the matrix-defining parameters for firmware before Tesla. Identifiers are built from a
 * parameter name, some with a second argument of 0. The matrix-defining set lists seven
 * identifiers, including the expansion and compression thresholds that only this platform
 * provides. Maximum digital gain, noise generator level and both self-check thresholds throw
 * InvalidOperationException instead. IsCompatible is always true, so one cached instance serves
 * every pre-Tesla version.
 */
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    public class PreTeslaMatrixDefiningParameterIdentifierProvider
        : IParameterSetManagerMatrixDefiningParameterIdentifierProvider
    {
        /// <summary>
        /// Built fresh on each access. Every getter listed must not throw, which is why noise
        /// generator level is left out.
        /// </summary>
        public HashSet<ParameterIdentifier> MatrixDefiningParameterIdentifiers => new HashSet<ParameterIdentifier>
        {
            GainParameterIdentifier,
            OclThresholdParameterIdentifier,
            FogShapingParameterIdentifier,
            TinnitusBandParameterIdentifier,
            ExpansionThresholdParameterIdentifier,
            CompressionThresholdParameterIdentifier,
            MaximumVoiceIndicatorMaxOutputParameterIdentifier
        };

        /// <summary>
        /// Pre-Tesla gain is read from "GainAtCompThreshold", named without a second argument.
        /// </summary>
        public ParameterIdentifier GainParameterIdentifier => new ParameterIdentifier("GainAtCompThreshold");

        public ParameterIdentifier MaximumDigitalGainParameterIdentifier
        {
            get
            {
                throw new System.InvalidOperationException(
                    "MaximumDigitalGain parameter doesn't exist in Pre-Piccolo devices.");
            }
        } 

        public ParameterIdentifier OclThresholdParameterIdentifier => new ParameterIdentifier("OCLThreshold", 0);

        public ParameterIdentifier FogShapingParameterIdentifier => new ParameterIdentifier("FOGShaping");
        public ParameterIdentifier TinnitusBandParameterIdentifier => new ParameterIdentifier("TinnitusTherapySubBandShaping", 0);

        /// <summary>
        /// Only this provider returns a usable expansion threshold. The other two throw for it.
        /// </summary>
        public ParameterIdentifier ExpansionThresholdParameterIdentifier
            => new ParameterIdentifier("ExpansionThreshold", 0);

        public ParameterIdentifier CompressionThresholdParameterIdentifier =>
            new ParameterIdentifier("CompressionThreshold", 0);

        /// <summary>
        /// The same identifier as the post-Tesla provider uses.
        /// </summary>
        public ParameterIdentifier MaximumVoiceIndicatorMaxOutputParameterIdentifier =>
            new ParameterIdentifier("VOIOCLMaxThreshold");

        /// <summary>
        /// Throws on every access. The self-check getters below do the same and are likewise kept
        /// out of the set.
        /// </summary>
        public ParameterIdentifier NoiseGeneratorLevelParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Noise Generator Level parameter doesn't exist in pre Tesla devices."); }
        }

        public ParameterIdentifier SelfCheckBaselineFrontMicBandThresholdParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Self check baseline front mic band threshold parameter not supported in pre Tesla devices."); }
        }

        public ParameterIdentifier SelfCheckBaselineRearMicBandThresholdParameterIdentifier
        {
            get { throw new System.InvalidOperationException("Self check baseline rear mic band threshold parameter not supported in pre Tesla devices."); }
        }

        /// <summary>
        /// Casts without converting, so the stored list must already implement
        /// IReadOnlyList&lt;int&gt;, or InvalidCastException is thrown.
        /// </summary>
        public IReadOnlyList<int> CastTinnitusBandParameterValueToListOfInt(IList tinnitusBandValues)
        {
            return (IReadOnlyList<int>)tinnitusBandValues;
        }

        /// <summary>
        /// Holds no version state, so the consumer keeps the first instance it creates.
        /// </summary>
        public bool IsCompatible(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            return true;
        }
    }
}
