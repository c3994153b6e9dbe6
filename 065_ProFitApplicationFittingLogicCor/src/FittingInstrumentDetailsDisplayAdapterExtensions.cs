/*
 * Builds per-side display strings for a left/right pair of instrument display adapters, where each
 * side may consult or fall back on the opposite side's adapter. A null pair or a null side gives a
 * null entry in the product name and serial number lookups, while the accessory lookup expects a
 * non-null pair.
 */
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore
{
    public static class FittingInstrumentDetailsDisplayAdapterExtensions
    {
        public static IReadOnlyPair<string> GetAbbreviatedMarketedProductNames(this IReadOnlyPair<IFittingInstrumentDetailsDisplayAdapter> displayAdapters)
        {
            // Each side is passed the opposite adapter, which may be null.
            return new Pair<string>(
                displayAdapters?.Left?.GetMarketedProductName(true, true, CrosTypeProductNameFormat.Abbreviated, displayAdapters.Right),
                displayAdapters?.Right?.GetMarketedProductName(true, true, CrosTypeProductNameFormat.Abbreviated, displayAdapters.Left)
            );
        }

        public static IReadOnlyPair<string> GetSerialNumbers(this IReadOnlyPair<IFittingInstrumentDetailsDisplayAdapter> displayAdapters)
        {
            // A side with no adapter takes the serial number the opposite adapter reports for its
            // other side; with Left null and Right.OtherSideSerialNumber "X", Left becomes "X".
            return new Pair<string>(
                displayAdapters?.Left?.SerialNumber ?? displayAdapters?.Right?.OtherSideSerialNumber,
                displayAdapters?.Right?.SerialNumber ?? displayAdapters?.Left?.OtherSideSerialNumber
            );
        }

        public static IEnumerable<string> GetCurrentlyPairedAccessories(this IReadOnlyPair<IFittingInstrumentDetailsDisplayAdapter> displayAdapters)
        {
            // Right is asked only when Left is null or returns null, and an empty array is
            // returned when neither yields a list, so callers never get null.
            return displayAdapters.Left?.GetCurrentlyPairedAccessories(displayAdapters.Right)
                ?? displayAdapters.Right?.GetCurrentlyPairedAccessories(displayAdapters.Left)
                ?? Array.Empty<string>();
        }
    }
}
