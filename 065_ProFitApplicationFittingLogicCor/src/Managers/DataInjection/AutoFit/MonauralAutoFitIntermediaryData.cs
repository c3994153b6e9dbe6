/*
 * Holds the three auto-fit spectra for one ear and renders them as a text report. The report shows
 * each spectrum under a heading in double asterisks, followed by its values only, comma-separated.
 */
using System.Buffers.Binary;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection.AutoFit;

public record MonauralAutoFitIntermediaryData : ILoadedData
{
    private string? _prettyPrintString;

    public required Spectrum RealEarCouplerDifferenceHearingAid { get; init; }
    public required Spectrum VentInCorrection { get; init; }
    public required Spectrum VentOutCorrection { get; init; }

    /// <summary>
    /// Built through ThreadSafe.LazyInit and kept in _prettyPrintString, so later reads reuse the
    /// stored text.
    /// </summary>
    public string PrettyPrintString => ThreadSafe.LazyInit(ref _prettyPrintString, GetPrettyPrintString);

    private string GetPrettyPrintString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("**Real Ear Coupler Difference (Hearing Aid)**");
        // Each value is written with two decimals in the invariant culture, so 1.234 becomes
        // "1.23" with a dot on any machine. Frequency keys are not printed, and the order follows
        // the Spectrum's own enumeration.
        sb.AppendLine(string.Join(", ", RealEarCouplerDifferenceHearingAid.Values.Select(v => v.ToString("F2", System.Globalization.CultureInfo.InvariantCulture))));
        sb.AppendLine();
        sb.AppendLine("**Vent In Correction**");
        sb.AppendLine(string.Join(", ", VentInCorrection.Values.Select(v => v.ToString("F2", System.Globalization.CultureInfo.InvariantCulture))));
        sb.AppendLine();
        sb.AppendLine("**Vent Out Correction**");
        sb.AppendLine(string.Join(", ", VentOutCorrection.Values.Select(v => v.ToString("F2", System.Globalization.CultureInfo.InvariantCulture))));
        return sb.ToString();
    }
}
