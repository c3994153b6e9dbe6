/*
 * Creates wireless aid discovery data asynchronously. It builds it either from a device connection
 * with its advertisement, configuration provider, logger and session ID, or from a remote ProFit
 * connection.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.DiscoveryData;

public interface IWirelessAidDiscoveryDataFactory
{
    Task<IWirelessAidDiscoveryData> CreateDiscoveryDataAsync(IDeviceConnection deviceConnection, IAdvertisementData adData, IInstrumentConfigurationProvider instrumentConfigurationProvider, Logger log, int sessionId);

    /// <summary>
    /// The remote variant needs no advertisement, logger or session ID, unlike the local one.
    /// </summary>
    Task<IWirelessAidDiscoveryData> CreateRemoteDiscoveryDataAsync(IProFitDeviceConnection deviceConnection, IInstrumentConfigurationProvider instrumentConfigurationProvider);
}
