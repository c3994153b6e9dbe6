/*
 * Presents a virtual hearing aid as a start-fitting aid with no hardware behind it. It has no
 * programmable device, firmware version or connection address, and it always reports that it can
 * fit with the current view and is not already in fitting. The firmware configuration comes from
 * the virtual aid itself. Wireless identities, serial number and fitting progress are read through
 * its fitting configuration feature on each access. The marketed configuration can be passed in
 * directly or looked up from a key.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications
{
    public class StartFittingAidFromVirtualHearingAid : IStartFittingAid
    {
        private readonly IVirtualHearingAid _vha;
        private readonly IFittingConfigurationFeature _fittingConfiguration;

        /// <summary>
        /// Resolves the key through NGDataUtils.GetMarketedConfiguration, then runs the other
        /// constructor with the result.
        /// </summary>
        public StartFittingAidFromVirtualHearingAid(IVirtualHearingAid vha, IMarketedHearingAidConfigurationKey mhacConfigKey, bool isBrandedBySuite) :
            this(vha, NGDataUtils.GetMarketedConfiguration(mhacConfigKey), isBrandedBySuite)
        { }

        public StartFittingAidFromVirtualHearingAid(IVirtualHearingAid vha, IMarketedHearingAidConfiguration mhacConfig, bool isBrandedBySuite)
        {
            _vha = vha;
            // Looks the feature up once here; a null virtual aid leaves it null.
            _fittingConfiguration = vha?.GetComponent<IFittingConfigurationFeature>();
            MarketedHearingAidConfiguration = mhacConfig;
            IsBrandedBySuite = isBrandedBySuite;

        }
        public FirmwareVersion FirmwareVersion => null;
        public bool CanFitWithCurrentView => true;
        public bool IsAlreadyInFitting => false;
        public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration { get; }
        public FirmwareConfigurationVersion FirmwareConfiguration => _vha.FirmwareConfigurationVersion;

        public PRINOZO.FCP.Programmers.IProgrammableDevice ProgrammableDevice => null;
        /// <summary>
        /// DeviceAddress.None shows there is no physical connection to reach.
        /// </summary>
        public DeviceAddress DeviceConnectionAddress => DeviceAddress.None;
        public IWirelessIdentity WirelessIdentity => _fittingConfiguration.WirelessConfiguration.ThisAidIdentity;
        public IWirelessIdentity PairedAidWirelessIdentity => _fittingConfiguration.WirelessConfiguration.PairedAidIdentity;
        public string SerialNumber => _fittingConfiguration.SerialNumber;
        public string OtherSideSerialNumber { get; set; }
        public FittingProgress FittingProgress => _fittingConfiguration.FittingProgress;
        public bool IsBrandedBySuite { get; }

        public bool InitiallySelectedInFitting { get; set; } = true;
    }
}
