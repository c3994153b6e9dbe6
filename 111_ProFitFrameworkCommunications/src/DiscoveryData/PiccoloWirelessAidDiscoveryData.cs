/*
 * Builds the marketed hearing aid configuration for Piccolo-family aids from GATT characteristics
 * and discovery data, then reads NFMI IDs to fill in wireless identities.
 * CreateMarketedHearingAidConfigurationAsync takes a CROS type from the device configuration
 * characteristic or the older WiCros one, and a parameter set style from the circuit code. It
 * combines these with catalog IDs from discovery data into a key for the factory.
 * PopulateInstrumentIdsFromGattAsync calls it first, then reads this aid's NFMI ID and, when a
 * partner serial number is given, the opposite side's ID. Either ID is rejected if it exceeds
 * MaximumNfmiId. The key properties map the base class's parameter lookups to manufacturer data
 * area identifiers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using HearingAidParameters = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda;

namespace ProFit.Framework.Communications.DiscoveryData
{
   /// <summary>Represents a Piccolo Wireless aid discovery.</summary>
   public class PiccoloWirelessAidDiscoveryData : WirelessAidDiscoveryData
   {
      /// <summary>
      /// Upper bound for NFMI IDs read over GATT; 1_048_575 is 2^20 − 1, the largest 20-bit value.
      /// </summary>
      private const int MaximumNfmiId = 1_048_575;

      /// <summary>
      /// Used by subclasses such as the remote aid, which supply their own connection in
      /// LoadHearingAidInfoAsync rather than at construction.
      /// </summary>
      protected PiccoloWirelessAidDiscoveryData(
         IInstrumentConfigurationProvider instrumentConfigurationProvider,
         VersionsCharacteristicData versionData,
         Logger log)
         : base(instrumentConfigurationProvider, versionData, log)
      {
         InstrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
      }

      public PiccoloWirelessAidDiscoveryData(
         IBleDeviceConnection wirelessConnection,
         IAdvertisementData adData,
         IInstrumentConfigurationProvider instrumentConfigurationProvider,
         VersionsCharacteristicData versionData,
         Logger log,
         int sessionId)
         : base(wirelessConnection, adData, instrumentConfigurationProvider, versionData, log, sessionId)
      {
         InstrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
      }

      public PiccoloWirelessAidDiscoveryData(
         IInstrumentConfigurationProvider instrumentConfigurationProvider,
         IAdvertisementData advertisementData,
         Logger log,
         int sessionId)
         : base(instrumentConfigurationProvider, advertisementData, log, sessionId)
      {
         InstrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
      }

      /// <summary>
      /// Returns the configuration made by the common factory, or logs a warning and rethrows; the
      /// warning depends on how far the reads got before the failure.
      /// </summary>
      protected async Task<IMarketedHearingAidConfiguration> CreateMarketedHearingAidConfigurationAsync(
         IInstrumentConfigurationProvider instrumentConfigurationProvider,
         IBleDeviceConnection wirelessConnection)
      {
         // Tells the catch block which stage failed. It turns true once the CROS type reads are
         // done, so a later failure is logged as bad or unknown data rather than a failed read;
         // this includes a failure while reading the circuit code.
         bool readDataFromDeviceSuccessfully = false;

         try
         {
            // Stays NotApplicable when neither CROS characteristic exists on the device.
            CrosDeviceType crosDeviceType = CrosDeviceType.NotApplicable;

            Log.BleInfo($"Attempting to read from {nameof(IDeviceConfigurationGattCharacteristic)} on {wirelessConnection.DeviceAddress}");

            var deviceConfigChar = await wirelessConnection.GetGattCharacteristicAsync<IDeviceConfigurationGattCharacteristic>()
                                                           .ConfigureAwait(false);

            // A null characteristic means the device does not expose it, so the older WiCros
            // characteristic is tried instead.
            if (deviceConfigChar != null)
            {
               var deviceConfigResult = await deviceConfigChar.ReadDeviceConfigurationAsync().ConfigureAwait(false);
               crosDeviceType = deviceConfigResult.CrosDeviceType;
            }
            else
            {
               // Legacy support.
               Log.BleInfo($"Checking for the presence of {nameof(IWiCrosDeviceTypeGattCharacteristic)} on {wirelessConnection.DeviceAddress}");

               var wiCrosDeviceTypeChar = await wirelessConnection.GetGattCharacteristicAsync<IWiCrosDeviceTypeGattCharacteristic>()
                                                                  .ConfigureAwait(false);

               // If this one is also missing, the CROS type keeps its NotApplicable default.
               if (wiCrosDeviceTypeChar != null)
               {
                  Log.BleInfo(
                     $"Attempting to read from {nameof(IWiCrosDeviceTypeGattCharacteristic)} on {wirelessConnection.DeviceAddress}");

                  crosDeviceType = await wiCrosDeviceTypeChar.ReadWiCrosDeviceTypeAsync().ConfigureAwait(false);
               }
            }

            Log.BleInfo(
               "Attempting to create a MarketedHearingAidConfigurationKey using the data returned from the HA Info GATT characteristic and WiCros Device Type (if any).");

            readDataFromDeviceSuccessfully = true;

            // Stays null when the hardware revision characteristic is missing or returns any other
            // circuit code.
            string? parameterSetStyle = null;

            var circuitCodeChar = await wirelessConnection.GetGattCharacteristicAsync<IHardwareRevisionGattCharacteristic>()
                                                          .ConfigureAwait(false);

            if (circuitCodeChar != null)
            {
               string sn = await circuitCodeChar.ReadCircuitCodeAsync().ConfigureAwait(false);
               // The comparison is exact and case-sensitive: "R20" gives "OrionRicBleNfmiLiIonV3",
               // "R21" gives "OrionRicBleLiIonV3", and "r20" or "R22" leave the style null.
               if (sn == "R20")
               {
                  parameterSetStyle = "OrionRicBleNfmiLiIonV3";
               }
               else if (sn == "R21")
               {
                  parameterSetStyle = "OrionRicBleLiIonV3";
               }
            }

            // Side.None keeps the key independent of which ear the aid is on; the three IDs come
            // from discovery data, not from GATT.
            var key = new MarketedHearingAidConfigurationKey(
               GetDiscoveryDataValue<int>(HearingAidParameters.CatalogId),
               GetDiscoveryDataValue<int>(HearingAidParameters.MasterMarketingLineId),
               GetDiscoveryDataValue<int>(HearingAidParameters.HearingAidConfigurationId),
               crosDeviceType,
               Side.None,
               parameterSetStyle);

            Log.BleInfo(
               $"Attempting to create a {nameof(IMarketedHearingAidConfigurationKey)} from:" +
               $"{Environment.NewLine}\tCatalog: {key.CatalogId}" +
               $"\tMML ID: {key.MasterMarketingLineId}" +
               $"\tHAC ID: {key.HearingAidConfigurationId}" +
               $"\tCROS Type: {key.CrosDeviceType}");

            // If the factory fails for a key it does not know, the catch below logs the "unknown
            // or incorrect data" warning.
            return MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key, instrumentConfigurationProvider);
         }
         catch
         {
            if (readDataFromDeviceSuccessfully)
            {
               Log.BleWarn(
                  $"Device {wirelessConnection.DeviceAddress} likely returned sufficient but unknown or incorrect data from the HA INFO characteristic" +
                  $" to create a known marketed hearing aid configuration.");
            }
            else
            {
               Log.BleWarn(
                  $"Failed to read sufficient information from device {wirelessConnection.DeviceAddress} to create a marketed hearing aid configuration key.");
            }

            // A bare throw rethrows the original exception and keeps its stack trace.
            throw;
         }
      }

      /// <summary>
      /// Fills in this aid's NFMI address and wireless identity, and the partner's as well when a
      /// partner serial number is given; any read failure or out-of-range ID ends in an exception.
      /// </summary>
      protected override async Task PopulateInstrumentIdsFromGattAsync(
         string? otherAidSerialNumber,
         IBleDeviceConnection wirelessConnection)
      {
         // First set MarketingHearingAidConfiguration because it is used when reading other GATT characteristics below.
         MarketedHearingAidConfiguration =
            await CreateMarketedHearingAidConfigurationAsync(InstrumentConfigurationProvider, wirelessConnection);

         Log.BleInfo($"Attempting to retrieve {nameof(INfmiDeviceIdGattCharacteristic)} from {wirelessConnection.DeviceAddress}");

         // Stays 0 when the characteristic is absent, so a missing characteristic gives address
         // "0", while a failed read throws.
         int nfmiDeviceId = 0;

         try
         {
            var nfmiGattChar = await wirelessConnection.GetGattCharacteristicAsync<INfmiDeviceIdGattCharacteristic>()
                                                       .ConfigureAwait(false);

            if (nfmiGattChar != null)
            {
               Log.BleInfo(
                  $"Device {wirelessConnection.DeviceAddress} did have the NFMI ID GATT characteristic, attempting to read from it.");

               nfmiDeviceId = await nfmiGattChar.ReadNfmiDeviceIdAsync().ConfigureAwait(false);
            }
         }
         catch
         {
            Log.BleWarn(
               $"Failed checking for or reading from the NFMI Device ID characteristic on device {wirelessConnection.DeviceAddress}");
            throw;
         }

         // For example, 1_048_575 is accepted and 1_048_576 throws; there is no lower-bound check.
         if (nfmiDeviceId > MaximumNfmiId)
         {
            Log.BleWarn(
               $"The NFMI ID returned by device {wirelessConnection.DeviceAddress} was {nfmiDeviceId}, greater than the maximum of {MaximumNfmiId}");
            throw new ArgumentOutOfRangeException("NFMI device ID should be between 0 and " + MaximumNfmiId);
         }

         // Invariant culture keeps the digits unlocalized, so 4660 always becomes "4660".
         AidNFMIAddress = nfmiDeviceId.ToString(CultureInfo.InvariantCulture);

         // Only this aid's identity carries the BLE address; the partner identity below has just
         // the pairing ID and NFMI address.
         WirelessIdentity = new DisconnectedWirelessIdentity
                            {
                               AidPairingId = SerialNumber,
                               BleMacAddress = DeviceConnectionAddress,
                               NfmiAddress = nfmiDeviceId
                            };

         // A null serial number means no partner, and the paired address and identity are left
         // untouched.
         if (otherAidSerialNumber != null)
         {
            Log.BleInfo(
               $"Attempting to retrieve {nameof(IOppositeSideNfmiDeviceIdGattCharacteristic)} from device {wirelessConnection.DeviceAddress}.");

            // As for this aid, a missing opposite-side characteristic leaves 0 and a failed read
            // rethrows.
            int pairedNfmiDeviceId = 0;

            try
            {
               var pairedNfmiGattChar = await wirelessConnection.GetGattCharacteristicAsync<IOppositeSideNfmiDeviceIdGattCharacteristic>()
                                                                .ConfigureAwait(false);

               if (pairedNfmiGattChar != null)
               {
                  Log.BleInfo(
                     $"Device {wirelessConnection.DeviceAddress} did have the Opposite Side NFMI ID GATT characteristic, attempting to read from it.");

                  pairedNfmiDeviceId = await pairedNfmiGattChar.ReadOppositeSideNfmiDeviceIdAsync().ConfigureAwait(false);
               }
            }
            catch
            {
               Log.BleWarn(
                  $"Failed checking for or reading from the Opposite Side NFMI ID characteristic on device {wirelessConnection.DeviceAddress}");
               throw;
            }

            if (pairedNfmiDeviceId > MaximumNfmiId)
            {
               Log.BleWarn(
                  $"The Opposite Side NFMI ID returned by device {wirelessConnection.DeviceAddress} was {pairedNfmiDeviceId}, greater than the maximum of {MaximumNfmiId}");
               throw new ArgumentOutOfRangeException("NFMI device ID should be between 0 and " + MaximumNfmiId);
            }

            PairedAidNFMIAddress = pairedNfmiDeviceId.ToString(CultureInfo.InvariantCulture);

            PairedAidWirelessIdentity = new DisconnectedWirelessIdentity
                                        {
                                           AidPairingId = otherAidSerialNumber,
                                           NfmiAddress = pairedNfmiDeviceId
                                        };
         }
      }

      /// <summary>
      /// These keys point the base class's lookups at manufacturer data area parameters.
      /// </summary>
      protected override ParameterIdentifier IsDemoUnitKey => HearingAidParameters.IsDemoUnit;
      protected override ParameterIdentifier AllowedToBeReadByAnyZenrovioInspireKey => HearingAidParameters.AllowedToBeReadByAnyZenrovioInspire;
      protected override ParameterIdentifier IsResetSettingsInProgressKey => HearingAidParameters.IsResetSettingsInProgress;
      protected override ParameterIdentifier IsBrandedBySuiteKey => HearingAidParameters.IsBrandedBySuite;
      protected override ParameterIdentifier PatientNameKey => HearingAidParameters.PatientName;

      public override FittingProgress FittingProgress => GetDiscoveryDataValue<FittingProgress>(HearingAidParameters.FittingProgress);

      /// <summary>
      /// Unlike the other lookups, this one passes false as a second argument.
      /// </summary>
      protected override Func<bool> GetIsFirmwareUpdateInProgress =>
         () => GetDiscoveryDataValue<bool>(HearingAidParameters.IsFirmwareUpdateInProgress, false);

      /// <summary>
      /// The discovery data value is read each time the returned delegate is called, not when the
      /// property is accessed.
      /// </summary>
      protected override Func<int> GetFittingFormulaId =>
         () => GetDiscoveryDataValue<int>(HearingAidParameters.FittingFormula);
   }
}
