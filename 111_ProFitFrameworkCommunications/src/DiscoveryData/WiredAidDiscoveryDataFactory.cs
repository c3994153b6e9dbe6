/*
 * Builds wired discovery data in one of two ways. The full path reads the listed parameters
 * through the firmware control, constructs the data as Supported and then loads the hearing aid
 * configuration, which may lower that status. The limited path reads nothing and keeps a
 * caller-chosen status other than Supported, leaving every parameter-backed property at its
 * default.
 */
using PRINOZO.Common.Extensions.System;

using PRINOZO.FCP.Parameters.Interfaces;

using PRINOZO.FCP.FirmwareControl;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.Common.Logging;
using System.Threading.Tasks;
using System;
using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.DiscoveryData
{
    public class WiredAidDiscoveryDataFactory
    {
        /// <summary>
        /// The connection is not null-checked and supplies the firmware versions. Exceptions from
        /// reading parameters or loading configuration reach the caller with no data returned.
        /// </summary>
        public async Task<IWiredAidDiscoveryData> CreateFullDiscoveryDataAsync(
                                                    IProgrammableDevice device,
                                                    IProFitDeviceConnection deviceConnection,
                                                    IFirmwareControl firmwareControl,
                                                    Logger log)
        {
            device.ThrowIfNull(nameof(device));
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            log.ThrowIfNull(nameof(log));

            var requestedParameters = WiredAidDiscoveryData.WiredDiscoveryParameterIdentifiers;

            var digitalParameterAccess = firmwareControl.GetComponent<IDigitalParameterAccess>();
            var wiredDiscoveryParamData = await digitalParameterAccess.ReadValuesAsync(requestedParameters, true, true).ConfigureAwait(false);

            // Supported is only the starting status; the next call may change it to Unsupported or
            // Unrecognized.
            var wadi = new WiredAidDiscoveryData(device, deviceConnection, AidDiscoveryStatus.Supported, wiredDiscoveryParamData, log);
            await wadi.LoadHearingAidInfoAsync(firmwareControl).ConfigureAwait(false);
            return wadi;
        }

        public IWiredAidDiscoveryData CreateLimitedDiscoveryData(
                                    IProgrammableDevice device,
                                    AidDiscoveryStatus discoveryStatus,
                                    IProFitDeviceConnection deviceConnection,
                                    Logger log)
        {
            device.ThrowIfNull(nameof(device));
            log.ThrowIfNull(nameof(log));

            // Limited data has no parameter values or configuration, so the Supported status is
            // reserved for the full path.
            if (discoveryStatus == AidDiscoveryStatus.Supported)
            {
                throw new ArgumentException("This aid has been fully discovered and is supported. Call the CreateFullDiscoveryDataAsync method instead.", nameof(discoveryStatus));
            }

            return new WiredAidDiscoveryData(device, deviceConnection, discoveryStatus, null, log);
        }
    }
}
