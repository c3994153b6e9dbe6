/*
 * Routes each parameter-set query to one of two sub-providers, chosen per call from the firmware
 * platform of the supplied firmware configuration version. Both sub-providers are built once in
 * the constructor from the same parameter converter and held for the life of the instance. Each
 * public method hands its arguments unchanged to the selected sub-provider and returns that result
 * directly. No other state is kept, so calls may come in any order and the same instance can serve
 * different platforms one after another.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.Conversion;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// Implements the same interface as its two sub-providers, so callers cannot tell whether they
    /// got this dispatcher or one sub-provider directly. The only logic it adds is the platform
    /// choice.
    /// </summary>
    public class ParameterSetDataProvider : IParameterSetProvider
    {
        /// <summary>
        /// Serves every firmware platform for which IsPiccolo() returns false. It is the fallback
        /// branch of the selector below.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IParameterSetProvider _internalSubProviderPrePiccolo;

        /// <summary>
        /// Serves only platforms for which IsPiccolo() returns true.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IParameterSetProvider _internalSubProviderPiccolo;

        /// <summary>
        /// Both sub-providers receive the same converter reference, so anything held in that
        /// converter is shared between the two code paths.
        /// </summary>
        public ParameterSetDataProvider(IParameterConverter parameterConverter)
        {
            // The converter is checked before either sub-provider is created, so a failed check
            // leaves no sub-provider built.
            parameterConverter.ThrowIfNull(nameof(parameterConverter));

            // The two sub-providers are created here rather than passed in, so this class alone
            // decides which concrete types handle each platform.
            _internalSubProviderPiccolo = new ParameterSetDataSubProviderPiccolo(parameterConverter);
            _internalSubProviderPrePiccolo = new ParameterSetDataSubProviderPrePiccolo(parameterConverter);
        }

        /// <summary>
        /// Like every query below, this passes manufacturingVariationPackageId through as given. A
        /// caller that omits it sends 0 to the sub-provider, and this class gives 0 no meaning of
        /// its own.
        /// </summary>
        public IAnchoredInstrumentElementValues GetFactorySettingParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                          FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                          int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetFactorySettingParameterValues(hearingAidConfiguration,
                                                                                                         firmwareConfigurationVersion,
                                                                                                         manufacturingVariationPackageId);
        }

        /// <summary>
        /// Chooses the sub-provider the same way as the factory-setting query. A given firmware
        /// configuration version therefore reaches the same sub-provider for manufacturing-test
        /// values as for every other kind of value.
        /// </summary>
        public IAnchoredInstrumentElementValues GetManufacturingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                             FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                             int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetManufacturingTestParameterValues(hearingAidConfiguration,
                                                                                                            firmwareConfigurationVersion,
                                                                                                            manufacturingVariationPackageId);
        }

        /// <summary>
        /// Forwards to the selected sub-provider without filtering anything. Deciding which
        /// parameters count as writeable is left entirely to that sub-provider.
        /// </summary>
        public IAnchoredInstrumentElementValues GetAllWriteableFittingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                                   FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                                   int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetAllWriteableFittingTestParameterValues(hearingAidConfiguration,
                                                                                                                  firmwareConfigurationVersion,
                                                                                                                  manufacturingVariationPackageId);
        }

        /// <summary>
        /// Forwards unchanged, exactly like the broader writeable fitting-test query above. Any
        /// narrowing of the result happens inside the sub-provider.
        /// </summary>
        public IAnchoredInstrumentElementValues GetWriteableFogFittingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                            FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                            int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetWriteableFogFittingTestParameterValues(hearingAidConfiguration,
                                                                                                                  firmwareConfigurationVersion,
                                                                                                                  manufacturingVariationPackageId);
        }

        public IAnchoredInstrumentElementValues GetBestFitParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                   FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                   int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetBestFitParameterValues(hearingAidConfiguration,
                                                                                                         firmwareConfigurationVersion,
                                                                                                         manufacturingVariationPackageId);
        }

        public IAnchoredInstrumentElementValues GetShippingParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                    FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                    int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetShippingParameterValues(hearingAidConfiguration,
                                                                                                         firmwareConfigurationVersion,
                                                                                                         manufacturingVariationPackageId);
        }

        public IAnchoredInstrumentElementValues GetFirmwareUpdateDefaultParameterValues(IHearingAidConfiguration hearingAidConfiguration,
                                                                                  FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                                  int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetFirmwareUpdateDefaultParameterValues(hearingAidConfiguration,
                                                                                                                  firmwareConfigurationVersion,
                                                                                                                  manufacturingVariationPackageId);
        }

        /// <summary>
        /// desiredParameters goes first and is passed through untouched. Limiting the result to
        /// those identifiers is the sub-provider's job, not this class's.
        /// </summary>
        public IAnchoredInstrumentElementValues GetMatrixDefiningParameterValues(ISet<ParameterIdentifier> desiredParameters,
                                                                          IHearingAidConfiguration hearingAidConfiguration,
                                                                          FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                          int manufacturingVariationPackageId = 0)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetMatrixDefiningParameterValues(desiredParameters,
                                                                                                         hearingAidConfiguration,
                                                                                                         firmwareConfigurationVersion,
                                                                                                         manufacturingVariationPackageId);
        }

        /// <summary>
        /// This query takes a configuration id instead of a configuration object but still picks
        /// the sub-provider from the firmware version. A Piccolo version therefore gets the Piccolo
        /// provider's version pair for that id.
        /// </summary>
        public (int Major, int Minor) GetParameterSetVersion(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            return PickConcreteSubProviderToUse(firmwareConfigurationVersion).GetParameterSetVersion(hearingAidConfigurationId,
                                                                                                 firmwareConfigurationVersion);
        }

        /// <summary>
        /// Runs on every call and caches nothing, so the choice always follows the version passed
        /// in rather than an earlier one.
        /// </summary>
        private IParameterSetProvider PickConcreteSubProviderToUse(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // The choice is binary. If IsPiccolo() on the platform returns true, the Piccolo
            // sub-provider is used; any other platform, including one added later, goes to the
            // pre-Piccolo sub-provider. For example, two back-to-back calls with a Piccolo version
            // and then a non-Piccolo version reach different sub-providers through the same
            // instance.
            return firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                        ? _internalSubProviderPiccolo
                        : _internalSubProviderPrePiccolo;
        }
    }
}
