/*
 * Declares the checks an advertisement filter offers: early pass or fail tests on signal strength,
 * device address, company IDs and ad kinds, and a final step that builds discovery information
 * from an advertisement when it meets the discovery settings.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    public interface IBleAdvertisementFilter
    {
        bool EagerlyCheckIfSignalStrengthThresholdFilterPasses(int signalStrength);

        bool EagerlyCheckIfDeviceAddressFilterPasses(in BleDeviceAddress deviceAddress,
                                                     IBleDeviceIdentity? identityIfAlreadyKnown = null);

        /// <summary>
        /// Company IDs arrive as int here, while the advertising data extensions produce ushort
        /// values.
        /// </summary>
        bool EagerlyCheckCompanyIdsFilterSpan(ReadOnlySpan<int> companyIds);

        bool EagerlyCheckCompanyIdsFilterWhenNoManufacturerSpecificAdSectionsAreAvailable();

        bool EagerlyCheckExtendedAndOrLegacyAdFiltersAndRemoveUnwantedAds(List<IBleAdvertisingData> advertisements);

        IBleDiscoveryInformation CreateDiscoveryInformationIfAdMeetsDiscoverySettings(
            in BleAdvertisement advertisement,
            IBleDeviceIdentity? identityIfAlreadyKnown = null,
            BleAdvertisingDeviceFilters? manualFilterChecksAlreadyPerformed = null);
    }
}
