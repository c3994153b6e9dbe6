/*
 * Presents a discovered physical aid as a start-fitting aid. The programmable device is kept as
 * given. Most identity, firmware and progress properties read through to the discovery data on
 * each access, so they show its current values and are not a snapshot. Only OtherSideSerialNumber
 * and InitiallySelectedInFitting are held locally, and both can be set.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications
{
    public class StartFittingAid : IStartFittingAid
    {
        private readonly IAidDiscoveryData _discoveredAid;

        public StartFittingAid(
            IProgrammableDevice programmableDevice,
            IAidDiscoveryData discoveryData,
            IStartFittingAid originalStartFittingAid = null)
        {
            ProgrammableDevice = programmableDevice.ThrowIfNull(nameof(programmableDevice));
            _discoveredAid = discoveryData.ThrowIfNull(nameof(discoveryData));
            // Copies the other side's serial number when an earlier start-fitting aid is passed
            // in; with none it starts null and can be set later.
            OtherSideSerialNumber = originalStartFittingAid?.OtherSideSerialNumber;
        }

        public IProgrammableDevice ProgrammableDevice { get; }
        public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration => _discoveredAid.MarketedHearingAidConfiguration;
        public FirmwareConfigurationVersion FirmwareConfiguration => _discoveredAid.FirmwareConfiguration;
        public FirmwareVersion FirmwareVersion => _discoveredAid.FirmwareVersion;
        public DeviceAddress DeviceConnectionAddress => _discoveredAid.DeviceConnectionAddress;
        public IWirelessIdentity WirelessIdentity => _discoveredAid.WirelessIdentity;
        public IWirelessIdentity PairedAidWirelessIdentity => _discoveredAid.PairedAidWirelessIdentity;
        public string SerialNumber => _discoveredAid.SerialNumber;
        public string OtherSideSerialNumber { get; set; }
        public FittingProgress FittingProgress => _discoveredAid.FittingProgress;
        public bool IsBrandedBySuite => _discoveredAid.IsBrandedBySuite;

        /// <summary>
        /// Starts true; callers can clear it so this aid is left unselected when fitting begins.
        /// </summary>
        public bool InitiallySelectedInFitting { get; set; } = true;
    }
}
