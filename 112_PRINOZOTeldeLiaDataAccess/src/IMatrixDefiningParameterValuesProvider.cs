/*
 * Declares the queries for the matrix-defining parameter values of a hearing aid configuration on
 * one firmware configuration version. These include gain, output, tinnitus gain, expansion and
 * compression thresholds, noise generator level and self-check microphone band thresholds. Every
 * query takes the same two arguments. Per-band or per-channel quantities come back as read-only
 * lists, and scalar ones as a single double.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The matrix-defining parameter values of a hearing aid configuration on a firmware
    /// configuration: its gain, output and threshold limits from the product's parameter sets.
    /// </summary>
    public interface IMatrixDefiningParameterValuesProvider
    {
        /// <summary>
        /// Returns one value per element of the parameter.
        /// </summary>
        IReadOnlyList<double> GetMaximumMecoGainParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        /// <summary>
        /// A single value rather than a list.
        /// </summary>
        double GetMaximumDigitalGainParameterValue(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        IReadOnlyList<double> GetFullOnGainShapingParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        IReadOnlyList<double> GetMaximumMaxOutputParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        IReadOnlyList<double> GetMaximumVoiceIndicatorMaxOutputParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        /// <summary>
        /// The only query that yields integers.
        /// </summary>
        IReadOnlyList<int> GetMaximumTinnitusGainParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        IReadOnlyList<double> GetExpansionThresholdParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        IReadOnlyList<double> GetCompressionThresholdParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        /// <summary>
        /// A single value.
        /// </summary>
        double GetNoiseGeneratorLevelParameterValue(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        /// <summary>
        /// The front and rear microphones have separate queries with the same shape.
        /// </summary>
        IReadOnlyList<double> GetSelfCheckBaselineFrontMicBandThresholdParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);

        IReadOnlyList<double> GetSelfCheckBaselineRearMicBandThresholdParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);
    }
}
