/*
 * Declares access to the product's parameter sets: the parameter values a hearing aid
 * configuration gets on a firmware configuration version for each use. Each query also takes a
 * manufacturing variation package id, which defaults to 0 when omitted. The version of the
 * parameter set is looked up separately by configuration id.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The parameter sets of the product data: the parameter values a hearing aid configuration
    /// gets on a firmware configuration for each use (factory setting, tests, best fit, shipping,
    /// firmware update), optionally for one manufacturing variation package.
    /// </summary>
    public interface IParameterSetProvider
    {
        /// <summary>
        /// Callers that omit the package id get package 0.
        /// </summary>
        IAnchoredInstrumentElementValues GetFactorySettingParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        IAnchoredInstrumentElementValues GetManufacturingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        /// <summary>
        /// Returns all writeable fitting test values, while the next query returns only the Fog
        /// subset.
        /// </summary>
        IAnchoredInstrumentElementValues GetAllWriteableFittingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        IAnchoredInstrumentElementValues GetWriteableFogFittingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        IAnchoredInstrumentElementValues GetBestFitParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        IAnchoredInstrumentElementValues GetShippingParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        IAnchoredInstrumentElementValues GetFirmwareUpdateDefaultParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        /// <summary>
        /// Restricts the result to the parameter identifiers in desiredParameters.
        /// </summary>
        IAnchoredInstrumentElementValues GetMatrixDefiningParameterValues(ISet<ParameterIdentifier> desiredParameters, IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId = 0);

        (int Major, int Minor) GetParameterSetVersion(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion);
    }
}
