/*
 * Bundles a source preset's index, its digital instrument values and its volume control table
 * state.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.CustomPresetCreation.Implementation
{
    internal record SourcePresetInformation(
        int SourcePresetIndex,
        DigitalInstrumentValues SourcePresetDigitalInstrumentValues,
        VolumeControlTableState VolumeControlTableState);
}
