using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Utils;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    public static class FittingInstrumentUtils
    {
        /// <summary>
        /// Get the preset index values that are editable by GUI
        /// </summary>
        /// <param name="fi1">Fitting instrument</param>
        /// <param name="fi2">Other side's instrument</param>
        /// <returns>the preset index values that are editable by GUI</returns>
        public static IEnumerable<int> GetEditablePresetIndicesForAllInstruments(IFittingInstrument fi1, IFittingInstrument fi2)
        {
            // Union keeps each index once, so an index editable on both sides appears a single
            // time.
            var indices = new List<int>();

            if (fi1 != null)
            {
                indices.AddRange(GetEditablePresetIndicesForInstrument(fi1));
            }

            if (fi2 != null)
            {
                // Union drops duplicates from the first side as well, not just the overlap with
                // the second.
                indices = indices.Union(GetEditablePresetIndicesForInstrument(fi2)).ToList();
            }

            return indices;
        }

        /// <summary>
        /// Get the preset index values that are editable by GUI
        /// </summary>
        /// <param name="fi">Fitting instrument</param>
        /// <returns>the preset index values that are editable by GUI</returns>
        public static IEnumerable<int> GetEditablePresetIndicesForInstrument(IFittingInstrument fi)
        {
            // Visible presets form the base set; fi must not be null here, as it is dereferenced
            // directly.
            IEnumerable<int> editablePresetIndices = PresetUtils.GetVisiblePresetIndicesForInstrument(fi.VirtualHearingAid);

            // if LCP loaded, return custom presets PLUS PHP presets.
            if (fi.CloudInformation?.IsCustomPresetLoaded ?? false)
            {
                // Mobile presets are added only when cloud information says custom presets are
                // loaded; a null CloudInformation counts as not loaded.
                editablePresetIndices = editablePresetIndices.Union(fi.VirtualHearingAid.PresetConfiguration.MobilePresets);
            }

            return editablePresetIndices;

        }

        /// <summary>
        /// Sides whose source is None are ignored; if every side is None the result is true, since
        /// All over an empty sequence is true.
        /// </summary>
        public static bool IsInstrumentPairSimulated(IReadOnlyPair<IFittingInstrument> instruments)
        {
            return instruments.Where(s => s.Source != FittingInstrumentSource.None)
                .All(s => s.Source == FittingInstrumentSource.ChosenFromSimulation);
        }
    }
}
