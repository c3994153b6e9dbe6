/*
 * Logs the identifying configuration of one hearing aid, one property per line, through the
 * caller's action. Optional parts (side, firmware configuration, marketed catalog and product,
 * fitting progress) appear only when supplied or applicable. The whole sequence runs under a
 * shared lock.
 */
namespace ProFit.Framework.Utils;

using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

public static class HearingAidInfoLogger
{
    /// <summary>
    /// Process-wide lock shared by every call of LogHearingAidConfiguration, so lines from
    /// concurrent calls are not mixed with one another.
    /// </summary>
    public static readonly object LoggerLock = new();

    public static void LogHearingAidConfiguration(this IHearingAidConfiguration hac, bool includeSide, FirmwareConfigurationVersion? fwConfig, Action<string> logMessage, FittingProgress? fittingProgress = null)
    {
        lock (LoggerLock)
        {
            if (includeSide)
            {
                logMessage(FormattableString.Invariant($"Side: {hac.Side}"));
            }

            if (fwConfig is not null)
            {
                logMessage(FormattableString.Invariant($"FW Config: {fwConfig}"));
            }
            // Catalog and product name are logged only for marketed configurations.
            if (hac is IMarketedHearingAidConfiguration mhac)
            {
                logMessage(FormattableString.Invariant($"Catalog: {mhac.CatalogName}"));
                // Only the first item of the returned pair, the product name, is logged.
                string productName = NGTranslationUtils.GetMarketedProductAndSeriesNamesAsZenrovioUsa(mhac.ToMarketedHearingAidConfigurationKey()).Item1;
                logMessage(FormattableString.Invariant($"Product: {productName}"));
            }
        
            logMessage(FormattableString.Invariant($"Melverex ID: {hac.HearingAidConfigurationId}"));
            logMessage(FormattableString.Invariant($"Product Profile: {hac.ProductProfile}"));
            logMessage(FormattableString.Invariant($"Tier: {hac.Tier}"));
            logMessage(FormattableString.Invariant($"Style: {hac.Style}"));
            logMessage(FormattableString.Invariant($"Matrix: {hac.Matrix}"));
            logMessage(FormattableString.Invariant($"Circuit Config: {hac.CircuitConfiguration}"));
            logMessage(FormattableString.Invariant($"CROS Type: {hac.CrosDeviceType}"));
            // Progress is logged only when a value was passed.
            if (fittingProgress.HasValue)
            {
                logMessage(FormattableString.Invariant($"Fitting Progress: {fittingProgress.Value}"));
            }
        }
    }
}
