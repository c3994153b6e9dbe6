/*
 * Record that pairs a source index with a destination index, environment and action.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.SwapFit
{
    public record PresetMapping(int SourceIndex, int DestinationIndex, EnvironmentName SourceEnvironment, PresetAction Action);
}
