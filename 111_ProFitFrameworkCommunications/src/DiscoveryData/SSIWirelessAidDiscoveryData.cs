/*
 * Discovery data for SSI aids, which takes NFMI IDs from values already in the discovery data
 * instead of reading them over GATT. It looks up parameters by literal string keys. The
 * constructor passes no instrument configuration provider and marks the discovery as Legacy.
 * Fitting progress comes from whether a patient name is present, not from a stored value.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.DiscoveryData
{
   /// <summary>Represents all shipping SSI hearing aids.</summary>
   public class SSIWirelessAidDiscoveryData : WirelessAidDiscoveryData
   {
      /// <summary>
      /// Discovery data keys under which the aid reports its own NFMI ID and its paired aid's NFMI
      /// ID.
      /// </summary>
      private const string WirelessDataNFMIAddress = "Nfmi_Id";
      private const string WirelessDataPairedNFMIAddress = "Nfmi_PairedDeviceId";

      public SSIWirelessAidDiscoveryData(
         IBleDeviceConnection wirelessConnection,
         IAdvertisementData adData,
         VersionsCharacteristicData versionData,
         Logger log,
         int sessionId)
         : base(wirelessConnection, adData, instrumentConfigurationProvider: null, versionData, log, sessionId)
      {
         // Set after the base constructor has run, so it replaces any status the base class
         // assigned.
         DiscoveryStatus = AidDiscoveryStatus.Legacy;
      }

      /// <summary>
      /// Reads only discovery data already held and never touches the connection, so it returns an
      /// already completed task.
      /// </summary>
      protected override Task PopulateInstrumentIdsFromGattAsync(
         string? otherAidSerialNumber,
         IBleDeviceConnection wirelessConnection)
      {
         var nfmiDeviceId = GetDiscoveryDataValue<uint>(WirelessDataNFMIAddress);

         // NFMI addresses are 20 bits long, so need to ensure a valid integer.
         if (nfmiDeviceId > 0x7FFF_FFFFu)
         {
            // Values above int.MaxValue become 0, so the (int) cast below never produces a
            // negative number; for example, 0x8000_0000 becomes 0.
            nfmiDeviceId = 0;
         }

         AidNFMIAddress = nfmiDeviceId.ToString(CultureInfo.InvariantCulture);

         WirelessIdentity = new DisconnectedWirelessIdentity
                            {
                               AidPairingId = SerialNumber,
                               BleMacAddress = DeviceConnectionAddress,
                               NfmiAddress = (int) nfmiDeviceId
                            };
         // A null serial number means no partner, and the paired address and identity are left
         // unchanged.
         if (otherAidSerialNumber != null)
         {
            var pairedNfmiDeviceId = GetDiscoveryDataValue<uint>(WirelessDataPairedNFMIAddress);

            // NFMI addresses are 20 bits long, so need to ensure a valid integer.
            if (pairedNfmiDeviceId > 0x7FFF_FFFFu)
               pairedNfmiDeviceId = 0;

            PairedAidNFMIAddress = pairedNfmiDeviceId.ToString(CultureInfo.InvariantCulture);

            PairedAidWirelessIdentity = new DisconnectedWirelessIdentity
                                        {
                                           AidPairingId = otherAidSerialNumber,
                                           NfmiAddress = (int) pairedNfmiDeviceId
                                        };
         }

         return Task.CompletedTask;
      }

      #region Param keys

      protected override PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier IsDemoUnitKey => "MDA_IsDemoUnit";
      protected override PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier AllowedToBeReadByAnyZenrovioInspireKey => "MDA_AllowedToBeReadByAnyZenrovioInspire";
      protected override PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier IsResetSettingsInProgressKey => "MDA_IsResetSettingsInProgress";
      protected override PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier IsBrandedBySuiteKey => "MDA_IsBrandedBySuite";
      protected override PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier PatientNameKey => "MDA_PatientName";

      #endregion Param keys

      #region OverriddenProperties

      protected override Func<bool> GetIsFirmwareUpdateInProgress =>
         () => GetDiscoveryDataValue<uint>("MDA_FirmwareUpdateStatus") != 0;

      protected override Func<int> GetFittingFormulaId =>
         () => Convert.ToInt32(GetDiscoveryDataValue<uint>("MDA_FittingFormula"));

      public override PRINOZO.VirtualFitting.ComponentFramework.Data.FittingProgress FittingProgress
      {
         get
         {
            // A null, empty or whitespace-only name gives Started; any other name gives
            // InProgress.
            if (!String.IsNullOrWhiteSpace(PatientName))
               return PRINOZO.VirtualFitting.ComponentFramework.Data.FittingProgress.InProgress;
            return PRINOZO.VirtualFitting.ComponentFramework.Data.FittingProgress.Started;
         }
      }

      #endregion OverriddenProperties
   }
}
