/*
 * Combines several path-specific override providers into one, so callers can treat a whole upgrade
 * plan as a single provider. Each method calls every provider in collection order with the same
 * inputs and merges the returned values into one new DigitalInstrumentValues. An empty collection
 * yields an empty result.
 */
using PRINOZO.Common.ComponentFramework.Data;

using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.Fitting.HearingAid;
using  PRINOZO.Common.Extensions.System;

using System.Collections.Generic;


namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public class ProductUpgradePathSpecificOverridesPlan : IFirmwareUpgradePathSpecificParameterOverrides
    {
        private readonly IReadOnlyCollection<IFirmwareUpgradePathSpecificParameterOverrides> _overridesCollection;

        public ProductUpgradePathSpecificOverridesPlan(IReadOnlyCollection<IFirmwareUpgradePathSpecificParameterOverrides> overridesCollection)
        {
            _overridesCollection = overridesCollection.ThrowIfNull(nameof(overridesCollection));
        }

        public DigitalInstrumentValues GetPathSpecificParameterOverrides(
            DigitalInstrumentValues targetFactorySettingsDeviceValues,
            DigitalInstrumentValues sourceDeviceValues,
            ILogicalEntityPreservationSet preservationSet,
            IHearingAidController simulatedTargetHac
            )
        {
            var unionOfOverrides = new DigitalInstrumentValues();

            // Every provider receives the same unchanged inputs, so no provider sees another
            // provider's overrides; their results are combined only here.
            foreach (var overridesInstance in _overridesCollection)
            {
                unionOfOverrides.AddRange(
                    overridesInstance.GetPathSpecificParameterOverrides(targetFactorySettingsDeviceValues, sourceDeviceValues, preservationSet, simulatedTargetHac)
                    );
            }

            return unionOfOverrides;
        }

        public DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(DigitalInstrumentValues targetDeviceFactorySettingsValues) 
        {
            var unionOfOverrides = new DigitalInstrumentValues();

            foreach (var overridesInstance in _overridesCollection)
            {
                var overridesToAdd = overridesInstance.GetRequiredTargetDeviceParameterValues(targetDeviceFactorySettingsValues);

                // Providers may return null from this method when they have no required target
                // values, as OppositeSideBondKeysParameterOverrides does; those providers add
                // nothing.
                if(overridesToAdd != null)
                    unionOfOverrides.AddRange(overridesToAdd);
            }

            return unionOfOverrides;
        }

        /// <summary>
        /// Exposes the same collection reference passed to the constructor, not a copy.
        /// </summary>
        public IReadOnlyCollection<IFirmwareUpgradePathSpecificParameterOverrides> OverridesAccessorForUnitTests => _overridesCollection;
    }
}
