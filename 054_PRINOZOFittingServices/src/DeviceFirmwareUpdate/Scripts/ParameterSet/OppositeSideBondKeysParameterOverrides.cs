/*
 * Builds the override values that carry Bluetooth LE bonding data for the opposite-side device
 * from source firmware parameters to target firmware parameters during a firmware upgrade. The
 * constructor wraps the source and target availability providers in pairing-parameter providers,
 * which map each logical bonding value to the identifier used by that firmware.
 * GetPathSpecificParameterOverrides first checks that every source end-to-end bond key parameter
 * exists by name in the target firmware, then reads each value from the source device under the
 * source identifier and stores it under the target identifier.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Fitting.HearingAid;

using PRINOZO.FCP.Programmers.Connection;

using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public class OppositeSideBondKeysParameterOverrides : IFirmwareUpgradePathSpecificParameterOverrides
    {
        private readonly IParameterAvailabilityProvider _targetAvailabilityProvider;
        private readonly IParameterAvailabilityProvider _sourceAvailabilityProvider;
        private readonly IOppositeSidePairingParameterProvider _sourceParameterProvider;
        private readonly IOppositeSidePairingParameterProvider _targetParameterProvider;
        private readonly bool _manuallyMigrateOppositeSideBinauralSirk;
        private readonly ICategorizedLogger _log;

        public OppositeSideBondKeysParameterOverrides(IParameterAvailabilityProvider targetAvailabilityProvider, IParameterAvailabilityProvider sourceAvailabilityProvider, ICategorizedLogger log)
        {
            _targetAvailabilityProvider = targetAvailabilityProvider.ThrowIfNull(nameof(targetAvailabilityProvider));
            _sourceAvailabilityProvider = sourceAvailabilityProvider.ThrowIfNull(nameof(sourceAvailabilityProvider));
            _log = log.ThrowIfNull(nameof(log));
            _sourceParameterProvider = new OppositeSidePairingParameterProvider(_sourceAvailabilityProvider);
            _targetParameterProvider = new OppositeSidePairingParameterProvider(_targetAvailabilityProvider);
            // The binaural set identity resolving key is copied only when both firmwares list its
            // identifier among their available simple parameters and the two identifiers differ;
            // if either side lacks it, or both use the same identifier, no override entry is
            // produced for it.
            _manuallyMigrateOppositeSideBinauralSirk = targetAvailabilityProvider.AvailableSimpleParameterNames.Contains(_targetParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier)
            && sourceAvailabilityProvider.AvailableSimpleParameterNames.Contains(_sourceParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier)
            &&_sourceParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier != _targetParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier;
        }

        public DigitalInstrumentValues GetPathSpecificParameterOverrides(
            DigitalInstrumentValues targetFactorySettingsDeviceValues,
            DigitalInstrumentValues sourceDeviceValues,
            ILogicalEntityPreservationSet preservationSet,
            IHearingAidController simulatedTargetHac
            )
        {
            // The source bond key list is kept whole so a failing entry can be reported, while the
            // target side is reduced to a set of names for lookups.
            var sourceParameters = _sourceParameterProvider.GetE2eBleBondKeyParameters();
            var targetDeviceE2eParameters = _targetParameterProvider.GetE2eBleBondKeyParameters().Select(x => x.Name).ToHashSet();
            // Matching is by Name only. For example, if the source lists names A, B and C and the
            // target lists only A and B, C is returned here and the upgrade stops.
            var invalidSourceParameter = sourceParameters.FirstOrDefault(x => !targetDeviceE2eParameters.Contains(x.Name));

            // A default identifier means every source name was found; anything else is logged and
            // then thrown, so no partial override set is returned.
            if(invalidSourceParameter != default(ParameterIdentifier))
            {
                _log.Error($"Source parameter {invalidSourceParameter} did not have an equivalent parameter in the target firmware.");
                throw new InvalidOperationException($"Source parameter {invalidSourceParameter} did not have an equivalent parameter in the target firmware.");
            }

            // Each entry reads the source device value under the source identifier and writes it
            // under the target identifier, so the values carry over even when the two firmwares
            // name the parameters differently.
            var parametersToReturn =
                new DigitalInstrumentValues
                {
                        [_targetParameterProvider.OppositeSideBleMacAddressParameterIdentifier] = sourceDeviceValues[_sourceParameterProvider.OppositeSideBleMacAddressParameterIdentifier],
                        [_targetParameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier] = sourceDeviceValues[_sourceParameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier],
                        [_targetParameterProvider.LongTermKeyParameterIdentifier] = sourceDeviceValues[_sourceParameterProvider.LongTermKeyParameterIdentifier],
                        [_targetParameterProvider.RandomValueParameterIdentifier] = sourceDeviceValues[_sourceParameterProvider.RandomValueParameterIdentifier],
                        [_targetParameterProvider.EncryptedDiversifierParameterIdentifier] = sourceDeviceValues[_sourceParameterProvider.EncryptedDiversifierParameterIdentifier]
                };

            if(_manuallyMigrateOppositeSideBinauralSirk)
            {
                parametersToReturn[_targetParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier] = sourceDeviceValues[_sourceParameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier];
            }

            return parametersToReturn;
        }

        /// <summary>
        /// Returning null rather than an empty set is accepted by
        /// ProductUpgradePathSpecificOverridesPlan, which skips null results when merging.
        /// </summary>
        public DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(DigitalInstrumentValues targetDeviceFactorySettingsValues)
        {
            // Nothing we need to set here (must already be injected in the target factory settings).
            return null;
        }
    }
}
