using System.Globalization;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.TeldeLia.Definition.ProductStructures;

/// <summary>
/// Provides a means to serialize and deserialize a type of hearing aid
/// configuration that uses parameters in the V1 legacy format to store
/// values.
/// </summary>
[Serializable]
public class HearingAidConfigurationV1Serialization
{
    /// <summary>
    /// Gets or sets product family id.
    /// </summary>
    [ParameterAssociation("MDA_ProductFamilyId")]
    public uint ProductFamilyID { get; set; }

    /// <summary>
    /// Gets or sets style id.
    /// </summary>
    [ParameterAssociation("MDA_StyleId")]
    public uint StyleID { get; set; }

    /// <summary>
    /// Gets or sets matrix peak output.
    /// </summary>
    [ParameterAssociation("MDA_MatrixPeakOutput")]
    public uint MatrixOutput { get; set; }

    /// <summary>
    /// Gets or sets matrix gain.
    /// </summary>
    [ParameterAssociation("MDA_MatrixGain")]
    public uint MatrixGain { get; set; }

    /// <summary>
    /// Gets or sets circuit (package) id.
    /// </summary>
    [ParameterAssociation("MDA_CircuitFeaturePackageId")]
    public uint CircuitFeaturePackageID { get; set; }

    /// <summary>
    /// Gets or sets product line id used to influence product features.
    /// </summary>
    [ParameterAssociation("MDA_ProductLineId")]
    public uint ProductLineIncludeID { get; set; }

    /// <summary>
    /// Gets or sets CROS device type id, or zero if this instrument
    /// configuration is not for a CROS.
    /// </summary>
    [ParameterAssociation("MDA_CROS/BiCROSDeviceType", Required = false)]
    public uint CrosDeviceTypeID { get; set; }

    /// <summary>
    /// Gets or sets design group id.
    /// </summary>
    [ParameterAssociation("MDA_DesignGroupId")]
    public uint DesignGroupID { get; set; }

    /// <summary>
    /// Create instance of the <see cref="HearingAidConfigurationV1Serialization"/>
    /// from the list of the instrument parameters. Returns <c>null</c> if <paramref
    /// name="instrumentValues"/> doesn't contain the parameter names expected to be
    /// seen. Throws <see cref="ArgumentException"/> if <paramref name="instrumentValues"/>
    /// only contains some of the parameters expected.
    /// </summary>
    /// <param name="instrumentValues">
    /// List of instrument parameter values to create the class from.
    /// </param>
    /// <returns>
    /// Instance of the <see cref="HearingAidConfigurationV1Serialization"/>.
    /// </returns>
    public static HearingAidConfigurationV1Serialization? FromInstrumentValues(
        InstrumentValues instrumentValues)
    {
        // One flag per required name, in a fixed order. The CROS device type is not in the list
        // because it is optional, and a null instrumentValues gives all false.
        var parametersFound = new[]
        {
            "MDA_ProductFamilyId", "MDA_StyleId", "MDA_MatrixGain", 
            "MDA_MatrixPeakOutput", "MDA_DesignGroupId", 
            "MDA_CircuitFeaturePackageId", "MDA_ProductLineId"
        }
        .Select(param => instrumentValues is not null && 
            instrumentValues.ContainsKey(param)).ToArray();
        // No required parameter at all means the values describe a different format, so null is
        // returned instead of an error.
        if (!parametersFound.Any(present => present))
        {
            return null;
        }
        else if (!parametersFound.All(present => present == true))
        {
            // A partial set cannot make a consistent configuration. For example, five of the seven
            // names present throws here instead of filling the rest with zero.
            throw new ArgumentException("Only some of the parameters needed to " +
                "create an AudiologyInstrumentConfig could be found", 
                nameof(instrumentValues));
        }

        // Convert.ToUInt32 throws on negative, non-numeric or out-of-range values. Invariant
        // culture makes string inputs parse the same under every locale.
        uint productFamilyID = Convert.ToUInt32(
            instrumentValues["MDA_ProductFamilyId"], CultureInfo.InvariantCulture);
        uint styleID = Convert.ToUInt32(
            instrumentValues["MDA_StyleId"], CultureInfo.InvariantCulture);
        uint matrixPeakOutput = Convert.ToUInt32(
            instrumentValues["MDA_MatrixPeakOutput"], CultureInfo.InvariantCulture);
        uint matrixGain = Convert.ToUInt32(
            instrumentValues["MDA_MatrixGain"], CultureInfo.InvariantCulture);
        uint desingGroupID = Convert.ToUInt32(
            instrumentValues["MDA_DesignGroupId"], CultureInfo.InvariantCulture);
        uint circuitFeaturePackageID = Convert.ToUInt32(
            instrumentValues["MDA_CircuitFeaturePackageId"], CultureInfo.InvariantCulture);
        uint productLineIncludeID = Convert.ToUInt32(
            instrumentValues["MDA_ProductLineId"], CultureInfo.InvariantCulture);
        
        // The CROS device type is optional and stays zero, which the property documents as not a
        // CROS, when the instrument values do not contain it.
        uint crosDeviceTypeID = instrumentValues.ContainsKey("MDA_CROS/BiCROSDeviceType")
            ? Convert.ToUInt32(instrumentValues["MDA_CROS/BiCROSDeviceType"], CultureInfo.InvariantCulture)
            : 0;
        return new HearingAidConfigurationV1Serialization()
        {
            StyleID = styleID,
            CrosDeviceTypeID = crosDeviceTypeID,
            MatrixGain = matrixGain,
            MatrixOutput = matrixPeakOutput,
            DesignGroupID = desingGroupID,
            ProductFamilyID = productFamilyID,
            ProductLineIncludeID = productLineIncludeID,
            CircuitFeaturePackageID = circuitFeaturePackageID
        };
    }

    /// <summary>
    /// Create instance of the
    /// <see cref="HearingAidConfigurationV1Serialization"/> from the
    /// instance of the <see cref="MarketedHearingAidConfiguration"/>.
    /// </summary>
    /// <param name="marketedHearingAidConfiguration">Instance of the
    /// <see cref="MarketedHearingAidConfiguration"/> to create the class
    /// from.</param>
    /// <returns>Instance of the
    /// <see cref="HearingAidConfigurationV1Serialization"/>.</returns>
    public static HearingAidConfigurationV1Serialization FromMarketedHearingAidConfiguration(
        IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
    {
        // Each value is cast straight to uint, so a negative int or enum value wraps to a large
        // unsigned number instead of throwing, unless the project enables checked arithmetic.
        return new HearingAidConfigurationV1Serialization()
        {
            StyleID = (uint)marketedHearingAidConfiguration.Style,
            MatrixGain = (uint)marketedHearingAidConfiguration.Matrix.Gain,
            MatrixOutput = (uint)marketedHearingAidConfiguration.Matrix.Output,
            CrosDeviceTypeID = (uint)marketedHearingAidConfiguration.CrosDeviceType,
            DesignGroupID = (uint)marketedHearingAidConfiguration.LegacyDesignGroupId,
            ProductFamilyID = (uint)marketedHearingAidConfiguration.LegacyProductFamilyId,
            ProductLineIncludeID =
                (uint)marketedHearingAidConfiguration.LegacyProductLineIncludeId,
            CircuitFeaturePackageID =
                (uint)marketedHearingAidConfiguration.LegacyCircuitFeaturePackageId,
        };
    }
}
