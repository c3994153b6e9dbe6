/*
 * Maps parameter identifiers from a source preset onto the custom (mobile) preset, and names the
 * volume and exclusion parameters used in custom preset creation. The custom preset index is read
 * once, in the constructor; every identifier property then builds new objects on each access.
 * Preset-bound parameters take two shapes: those inside a per-preset context such as Memory1, and
 * those in a shared context that carry the preset index as their element.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.CustomPresetCreation.Implementation
{
    public class CustomPresetParameterIdentifierProvider : ICustomPresetParameterIdentifierProvider
    {
        public CustomPresetParameterIdentifierProvider(
            IPresetConfiguration presetConfiguration)
        {
            presetConfiguration.ThrowIfNull(nameof(presetConfiguration));
            // Only indexes 0 to 4 have a context name. Any other index is accepted here, but it
            // makes CustomPresetContextName, and every property built on it, throw
            // KeyNotFoundException.
            _customPresetIndex = presetConfiguration.GetMobilePresetIndex();
        }

        public string CustomPresetContextName => _primaryContextNamePerPreset[_customPresetIndex];
        public string ActiveMemoryMonitorContextName => "ActiveMemoryMonitor";

        private readonly int _customPresetIndex;
        private static readonly Dictionary<int, string> _primaryContextNamePerPreset =
            new Dictionary<int, string>
            {
                [0] = "Memory1",
                [1] = "Memory2",
                [2] = "Memory3",
                [3] = "Memory4",
                [4] = "Memory5"
            };

        public ParameterIdentifier VolumeControlStepSizeParameter =>
            new ParameterIdentifier("UserInterface", "VolumeStepSize");

        public ParameterIdentifier VolumeMaxIndexParameter =>
            new ParameterIdentifier("UserInterface", "VolumeMaxIndex");

        public ParameterIdentifier VolumeMinIndexParameter =>
            new ParameterIdentifier("UserInterface", "VolumeMinIndex");

        /// <summary>
        /// Unlike the three UserInterface volume table parameters, this parameter and the ones
        /// below live in the custom preset's own context, so they follow the preset index.
        /// </summary>
        public ParameterIdentifier VolumeDefaultIndexParameter =>
            new ParameterIdentifier(CustomPresetContextName, "VolumeDefaultIndex");

        public ParameterIdentifier WiCrosBalanceDefaultIndexParameter =>
            new ParameterIdentifier(CustomPresetContextName, "BalanceDefaultIndex");

        public ParameterIdentifier TinnitusTherapyDefaultIndexParameter =>
            new ParameterIdentifier(CustomPresetContextName, "TinnitusTherapyDefaultIndex");

        public ParameterIdentifier MaximumAppliedVolumeParameter =>
            new ParameterIdentifier(CustomPresetContextName, "MaximumAppliedVolume");

        /// <summary>
        /// The first three entries use the custom preset index as their element and the fourth sits
        /// in its context, so all four refer to the custom preset itself.
        /// </summary>
        public IList<ParameterIdentifier> CustomPresetParameterExclusions =>
            new List<ParameterIdentifier>
            {
                new ParameterIdentifier("UserInterface", "MemoryEnable", _customPresetIndex),
                new ParameterIdentifier("BleConfiguration", "WirelessMemoryEnable", _customPresetIndex),
                new ParameterIdentifier("Manufacturer", "MemoryEnvironments", _customPresetIndex),
                new ParameterIdentifier(CustomPresetContextName, "AdaptiveTuningAutoEnable"),
            };

        public IList<ParameterIdentifier> GlobalVolumeControlParameters =>
            new List<ParameterIdentifier>()
            {
                VolumeControlStepSizeParameter,
                VolumeMaxIndexParameter,
                VolumeMinIndexParameter
            };

        public ParameterIdentifier GetCustomPresetParameterIdentifier(
            ParameterIdentifier sourceIdentifier,
            int sourcePresetIndex)
        {
            // Example with source index 1 and custom index 3: (Memory2, X) becomes (Memory4, X),
            // built without an element; (UserInterface, MemoryEnable, 1) becomes (UserInterface,
            // MemoryEnable, 3). Anything else throws ArgumentException.
            if (sourceIdentifier.Context == _primaryContextNamePerPreset[sourcePresetIndex])
            {
                return new ParameterIdentifier(CustomPresetContextName, sourceIdentifier.Name);
            }

            if (sourceIdentifier.Element == sourcePresetIndex)
            {
                return new ParameterIdentifier(
                    sourceIdentifier.Context,
                    sourceIdentifier.Name,
                    _customPresetIndex);
            }

            throw new System.ArgumentException(
                $"The parameter identifier provided ({sourceIdentifier}) was not recognized as a preset-based identifier.");
        }
    }
}
