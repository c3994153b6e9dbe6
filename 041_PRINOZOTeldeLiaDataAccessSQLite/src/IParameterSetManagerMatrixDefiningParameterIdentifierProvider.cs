/*
 * IsCompatible picks out the provider that applies to a firmware configuration version. The
 * identifier set and the named identifiers then tell which parameters to read for that family:
 * gain, thresholds, tinnitus band, noise generator level, self-check baselines and the others. A
 * helper turns an untyped tinnitus band value list into integers.
 */
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The identifiers of the matrix-defining parameters on one family of firmware platforms, all
    /// read together from the parameter sets (MatrixDefiningParameterIdentifiers).
    /// </summary>
    public interface IParameterSetManagerMatrixDefiningParameterIdentifierProvider
    {
        bool IsCompatible(FirmwareConfigurationVersion firmwareConfigurationVersion);

        HashSet<ParameterIdentifier> MatrixDefiningParameterIdentifiers { get; }

        ParameterIdentifier GainParameterIdentifier { get; }

        ParameterIdentifier MaximumDigitalGainParameterIdentifier { get; }

        ParameterIdentifier OclThresholdParameterIdentifier { get; }

        ParameterIdentifier FogShapingParameterIdentifier { get; }

        ParameterIdentifier TinnitusBandParameterIdentifier { get; }

        ParameterIdentifier ExpansionThresholdParameterIdentifier { get; }

        ParameterIdentifier CompressionThresholdParameterIdentifier { get; }

        ParameterIdentifier MaximumVoiceIndicatorMaxOutputParameterIdentifier { get; }

        ParameterIdentifier NoiseGeneratorLevelParameterIdentifier { get; }

        ParameterIdentifier SelfCheckBaselineFrontMicBandThresholdParameterIdentifier { get; }

        ParameterIdentifier SelfCheckBaselineRearMicBandThresholdParameterIdentifier { get; }

        /// <summary>
        /// Takes a non-generic list and returns a read-only list of int.
        /// </summary>
        IReadOnlyList<int> CastTinnitusBandParameterValueToListOfInt(IList tinnitusBandValues);
    }
}
