/*
 * Loads identity and catalog information for a Piccolo remote aid over an open BLE connection and
 * decides whether it can be handled. It reads the serial number and discovery data first, stops if
 * the aid is unsupported, then builds and stores the marketed hearing aid configuration. Finally
 * it asks the catalog service whether the result fits the catalog, and downgrades the status to
 * Unrecognized if it does not.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using ProFit.Framework.Communications.CatalogOverride;
using ProFit.Framework.Communications.Interfaces;
using HearingAidParameters = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda;

namespace ProFit.Framework.Communications.DiscoveryData
{
   /// <summary>Represents an ORION Piccolo remote aid discovery.</summary>
   public class PiccoloRemoteAidDiscoveryData : PiccoloWirelessAidDiscoveryData
   {
      public PiccoloRemoteAidDiscoveryData(
         IInstrumentConfigurationProvider instrumentConfigurationProvider,
         VersionsCharacteristicData versionData)
         : base(instrumentConfigurationProvider, versionData, Logger.Common())
      {
         InstrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
      }

      public override async Task LoadHearingAidInfoAsync(IBleDeviceConnection wirelessConnection)
      {
         await ReadSerialNumberAsync(wirelessConnection).ConfigureAwait(false);
         // Discovery data is read before the configuration is built, because the configuration key
         // takes its catalog, marketing line and configuration IDs from discovery data values.
         await ReadDiscoveryDataAsync(wirelessConnection).ConfigureAwait(false);

         if (DiscoveryStatus == AidDiscoveryStatus.Unsupported)
         {
            // No point in continuing.
            return;
         }

         var marketedHaConfig = await CreateMarketedHearingAidConfigurationAsync(InstrumentConfigurationProvider, wirelessConnection)
                                      .ConfigureAwait(false);
         // The configuration is stored before the catalog check, because that check receives this
         // object and can see the new value; any exception from building the configuration
         // propagates out of this method.
         MarketedHearingAidConfiguration = marketedHaConfig;

         // This check only lowers the status to Unrecognized and logs it; a compatible aid keeps
         // the status set earlier.
         if (!CatalogService.IsDiscoveryInfoCompatibleWithCatalog(this))
         {
            DiscoveryStatus = AidDiscoveryStatus.Unrecognized;
            Log.BleInfo(
               $"Changed DiscoveryStatus to {DiscoveryStatus} for DeviceAddress: {wirelessConnection.DeviceAddress}, SN: {SerialNumber}, HACID: {marketedHaConfig.HearingAidConfigurationId}, FWConfig: {FirmwareConfiguration}");
         }
      }
   }
}
