/*
 * Writes a developer-level log block describing a discovered hearing aid: a one-line summary, then
 * side, serial number, firmware, configuration, status, connection type and, when present, the
 * marketed configuration. The whole write holds HearingAidInfoLogger.LoggerLock, so output from
 * calls taking the same lock cannot interleave.
 */
namespace ProFit.Framework.Communications.DiscoveryData
{
    using System;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection.Discovery;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using ProFit.Framework.Communications.CatalogOverride;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    public static class DiscoveredAidInfoLogger
    {
        public enum AidDiscoveryType
        {
            Discovered, ReadyForDisplay, Updated, Removed,

            // 105 Toast: the detected devices views' names (joined where the meaning matches)
            DiscoveredAid = Discovered,
            /// <summary>
            /// The aliases share values with earlier members: Update equals Updated (2) and
            /// DiscoveredAid equals Discovered (0). The logger therefore treats each alias like its
            /// base member.
            /// </summary>
            Update = Updated,
            Unknown = 4,
            AttemptDiscoveryResultFound = 5,
            NewPairDiscovery = 6,
        }

        public static void LogDiscoveredInfo(this IAidDiscoveryData aidData, Logger log, AidDiscoveryType discoveryType)
        {
            lock (HearingAidInfoLogger.LoggerLock)
            {
                // Only Updated, or its alias, is labelled Updated. Removed, ReadyForDisplay and
                // the other values are logged as Discovered.
                string type = discoveryType == AidDiscoveryType.Updated ? "Updated" : "Discovered";
                // Non-wireless data gets the NW label here and the Wired connection type below.
                string details = aidData is IWirelessAidDiscoveryData ? $"{type} Aid" : $"{type} NW Aid";
                string summary = FormattableString.Invariant($"{details}, Side: {aidData.ConnectionSide}");
                // Only ReadyForDisplay runs the summary through MakeSummaryString.
                if (discoveryType == AidDiscoveryType.ReadyForDisplay)
                {
                    summary = log.MakeSummaryString(summary);
                }

                using (var block = log.CreateBlock(LogLevel.DevLog, details, summary))
                {
                    block.AppendLine(FormattableString.Invariant($"Side: {aidData.ConnectionSide}"));
                    block.AppendLine(FormattableString.Invariant($"SN: {aidData.SerialNumber}"));
                    block.AppendLine(FormattableString.Invariant($"FW: {aidData.FirmwareVersion}"));
                    block.AppendLine(FormattableString.Invariant($"FW Config: {aidData.FirmwareConfiguration}"));
                    block.AppendLine(FormattableString.Invariant($"Discovery Status: {aidData.DiscoveryStatus}"));

                    string connectionType = aidData is IWirelessAidDiscoveryData ? "BLE" : "Wired";
                    // The programmable device's own text is preferred. The BLE or Wired label
                    // appears only when no device is attached.
                    block.AppendLine(aidData.ProgrammableDevice != null ? FormattableString.Invariant($"Connection Type: {aidData.ProgrammableDevice}") : FormattableString.Invariant($"Connection Type: {connectionType}"));
                    
                    if (aidData.MarketedHearingAidConfiguration is { } marketed)
                    {
                        HearingAidInfoLogger.LogHearingAidConfiguration(marketed, false, null, block.AppendLine, aidData.FittingProgress);
                    }
                }
            }
        }
    }
}
