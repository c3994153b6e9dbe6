/*
 * Supplies Google Fast Pair default parameter values as overrides for a firmware upgrade path,
 * limited to parameters the target device actually exposes. GetPathSpecificParameterOverrides
 * first rejects targets without the Fast Pair capability flag or of the Cohen CROS type. It then
 * asks FastPairConfiguration for brand and series defaults. Either rejection logs the reason and
 * returns an empty value set, so firmware or simulated defaults stay in place. Accepted defaults
 * are pruned to available parameter names before being logged and returned.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System;
using System.Linq;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public class GoogleFastPairParameterOverrides : IFirmwareUpgradePathSpecificParameterOverrides
    {
        private readonly IParameterAvailabilityProvider _targetParameterAvailabilityProvider;
        private readonly Brand _targetBrand;
        private readonly ConnectivityCapabilities _targetDeviceConnectivityCapabilities;
        private readonly PRINOZO.Common.ComponentFramework.Data.CrosDeviceType _targetCrosDeviceType;
        private readonly string _untranslatedZenrovioMarketingSeries;
        private readonly ICategorizedLogger _log;

        public GoogleFastPairParameterOverrides(
            IParameterAvailabilityProvider targetParameterAvailabilityProvider,
            Brand targetBrand,
            ConnectivityCapabilities deviceConnectivityCapabilities,
            CrosDeviceType crosDeviceType,
            string untranslatedZenrovioMarketingSeries,
            ICategorizedLogger log
        )
        {
            // The provider's simple parameter names decide which defaults survive; the factory
            // passes the target device's parameter instantiation here.
            _targetParameterAvailabilityProvider = targetParameterAvailabilityProvider.ThrowIfNull(nameof(targetParameterAvailabilityProvider));
            // Brand, capabilities and CROS type are stored without null checks; only the provider,
            // the series string and the logger must be non-null.
            _targetBrand = targetBrand;
            _targetDeviceConnectivityCapabilities = deviceConnectivityCapabilities;
            _targetCrosDeviceType = crosDeviceType;
            _untranslatedZenrovioMarketingSeries = untranslatedZenrovioMarketingSeries.ThrowIfNull(nameof(untranslatedZenrovioMarketingSeries));
            _log = log.ThrowIfNull(nameof(log));
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetPathSpecificParameterOverrides(
            DigitalInstrumentValues targetFactorySettingsDeviceValues,
            DigitalInstrumentValues sourceDeviceValues,
            ILogicalEntityPreservationSet preservationSet,
            IHearingAidController simulatedTargetHac
        )
        {
            // Both conditions must pass: a target whose flags include GoogleFastPair but whose
            // CROS type is Cohen still gets no Fast Pair values.
            if (!_targetDeviceConnectivityCapabilities.HasFlag(ConnectivityCapabilities.GoogleFastPair) ||
                _targetCrosDeviceType == CrosDeviceType.Cohen)
            {
                _log.Info($"Google Fast Pair not supported for connectivity capabilities '{_targetDeviceConnectivityCapabilities}' or CROS device type '{_targetCrosDeviceType}'. Firmware/simulated defaults will be used.");
                // An empty set is returned rather than null, so callers always receive a value set
                // from this method.
                return new DigitalInstrumentValues();
            }

            // Brand support is reported through the out flag rather than through the returned set,
            // so the flag alone decides whether to fall back.
            var values = FastPairConfiguration.GetDefaultGoogleFastPairParametersForBrandAndSeries(_targetBrand, _untranslatedZenrovioMarketingSeries, out var isBrandSupported);
            if (!isBrandSupported)
            {
                _log.Info($"Google Fast Pair not supported for brand '{_targetBrand}'. Firmware/simulated defaults will be used.");
                return new DigitalInstrumentValues();
            }

            // ToList snapshots the unavailable entries first, so removing keys from values does
            // not disturb the enumeration over that same collection.
            foreach (var value in values.Where(x => !_targetParameterAvailabilityProvider.AvailableSimpleParameterNames.Contains(x.Key)).ToList())
            {
                // Remove values we're not putting, we don't want to set them to null.
                values.Remove(value.Key);
            }

            // The null-conditional chain keeps this log line working when no simulated target
            // controller is supplied; the LPI version then prints as empty.
            _log.Info($"Google Fast Pair parameters in target LPI {simulatedTargetHac?.VirtualHearingAid?.LogicalParameterInterfaceVersion}: {Environment.NewLine}\t{values}");
            return values;
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(DigitalInstrumentValues targetDeviceFactorySettingsValues)
        {
            return null;
        }
    }
}
