using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using IProgrammerInformation = ProFit.Framework.Communications.Interfaces.IProgrammerInformation;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Helpers for pairing, advertisement matching and fitting-start logging on detected aids.
    /// </summary>
    public static class IDetectedAidExtensions
    {
        /// <summary>
        /// This method is used to determine if the two items contains pairing identities. It is a deeper check than just examining
        /// the pairId, because each aid must report the other as its paired aid.
        /// </summary>
        /// <param name="currentAid">The current aid being considered by the application to add to the aid list</param>
        /// <param name="aidToMatch">The existing aid in the aid list that the current aid might potentially pair with.</param>
        /// <returns><c>true</c> if the two hearing aids have information that says they should be paired together.</returns>
        public static bool WantsToPairWith(this IDetectedAid currentAid, IDetectedAid aidToMatch)
        {
            // We do not want to evaluate legacy Inspire products
            if (currentAid.AidDiscoveryData.IsLegacyInspireProduct || aidToMatch.AidDiscoveryData.IsLegacyInspireProduct)
            {
                // Legacy Inspire products never pair, whichever side is legacy.
                return false;
            }

            // The CROS flag is per aid and is applied when comparing that aid's recorded partner
            // identity.
            var isIdentityPartOfCrosWirelessSystem = currentAid.MarketedHearingAidConfiguration?.CrosDeviceType.IsPartOfCrosSystem() ?? false;
            var isOtherHidentityPartOfCrosWirelessSystem = aidToMatch.MarketedHearingAidConfiguration?.CrosDeviceType.IsPartOfCrosSystem() ?? false;
            
            // Pairing must be mutual: each aid's recorded partner must match the other's identity.
            // A missing partner identity means no pair.
            return (currentAid.PairedAidWirelessIdentity?.IsPairingIdentityEquivalentTo(aidToMatch.WirelessIdentity, isIdentityPartOfCrosWirelessSystem) ?? false) &&
                   (aidToMatch.PairedAidWirelessIdentity?.IsPairingIdentityEquivalentTo(currentAid.WirelessIdentity, isOtherHidentityPartOfCrosWirelessSystem) ?? false);
        }

        /// <summary>
        /// This method is used to determine if the aid we're looking at is the same as the aid the advertisement data
        /// was received on. This can be checked using the DeviceAddress, the identityAddress or the opaque identifier.
        /// </summary>
        /// <param name="currentAid">The current aid we're drawing on the UI currently being evaluated.</param>
        /// <param name="advertisementData">The aid properties sent via advertisement data from the current aid.</param>
        /// <returns><c>true</c> if this is the proper aid for this advertisement data.</returns>
        public static bool IsAdvertisementFromAid(this IDetectedAid currentAid, IAdvertisementData advertisementData) =>
            // 1) Simple case, device is the same
            currentAid.DeviceConnectionAddress == advertisementData.DeviceAddress ||
            // 2) Device address is different, but identityAddress is the same
            currentAid.BleDeviceIdentity?.IdentityAddress == advertisementData.DeviceIdentity?.IdentityAddress && currentAid.BleDeviceIdentity?.IdentityAddress != null ||
            // 3) The opaque device identifiers match
            currentAid.BleDeviceIdentity?.OpaqueBleDeviceIdentifier?.HasNonNullValueAndIsEqualToOtherIdentifier(advertisementData.DeviceIdentity?.OpaqueBleDeviceIdentifier) == true;

        
        /// <summary>
        /// Create an IStartFittingAid object based off of the current DetectedAid properties at the time of this call.
        /// </summary>
        /// <param name="currentAid">The IDetectedAid object to quickly transform into a StartFittingAid object for entering fittings.</param>
        /// <returns>StartingFittingAid with the properties of this detected aid.</returns>
        public static IStartFittingAid ToStartFittingAid(this IDetectedAid currentAid) => 
            new StartFittingAid(currentAid.ProgrammableDevice, currentAid.AidDiscoveryData, null);

        /// <summary>
        /// Produces "Side: S/N serial" followed by a ", Flag" entry for each true condition, for
        /// example "Left: S/N 123, DemoUnit".
        /// </summary>
        private static string GetSummaryString(IDetectedAid aid)
        {
            var aidSummary = new StringBuilder();

            void AddIfConditionIsTrue(string condition, Func<bool> hasCondition)
            {
                if (hasCondition())
                {
                    // Invariant culture keeps log text the same across locales.
                    aidSummary.Append(CultureInfo.InvariantCulture, $", {condition}");
                }
            }

            aidSummary.Append(CultureInfo.InvariantCulture, $"{aid.Side}: S/N {aid.SerialNumber}");
            AddIfConditionIsTrue("BestFitPro", () => aid.IsChangedByBestFitPro);
            AddIfConditionIsTrue("DemoUnit", () => aid.IsDemoUnit);
            AddIfConditionIsTrue("InTestMode", () => aid.IsInTestMode);
            AddIfConditionIsTrue("ReceiverChangeInProgress", () => aid.IsReceiverChangeInProgress);
            AddIfConditionIsTrue("FirmwareUpdateInProgress", () => aid.AidDiscoveryData.IsFirmwareUpdateInProgress);
            AddIfConditionIsTrue("ResetToFactoryInProgress", () => aid.IsResetSettingsInProgress);
            AddIfConditionIsTrue("AllowedToBeReadByAnyVersion", () => aid.AidDiscoveryData.AllowedToBeReadByAnyZenrovioInspire);
            return aidSummary.ToString();
        }

        /// <summary>
        /// Log a summary of the operation and associated parameters.
        /// </summary>
        /// <param name="aids">The aids being used in this operation</param>
        /// <param name="fittingType">The type of operation</param>
        /// <param name="programmerInformation">The programmer being used in this operation</param>
        /// <param name="log">Optional. The logger to write the summary to; a default logger is used if not provided.</param>
        public static void LogStartFitting(this IEnumerable<IDetectedAid> aids, FittingType fittingType, IProgrammerInformation programmerInformation, IBasicLog log = null)
        {
            // Falls back to a logger named after this class when none is passed.
            log = log ?? BasicLogManager.GetLogger(nameof(IDetectedAidExtensions));
            // Disposing the block at the end of the method completes the log entry after all aid
            // lines are appended.
            using var block = log.CreateBlock(LogLevel.Verbose, log.MakeSummaryString($"Starting {fittingType.ToActionString()}"));
            block.AppendLine($"Programmer: {programmerInformation.InvariantName}");
            foreach (var aid in aids)
            {
                block.AppendLine(GetSummaryString(aid));
            }
        }
    }
}
