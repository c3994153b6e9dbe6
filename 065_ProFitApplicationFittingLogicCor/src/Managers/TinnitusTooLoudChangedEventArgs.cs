using System;

using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Class containing data for tinnitus too loud changed event arguments
    /// </summary>
    public class TinnitusTooLoudChangedEventArgs: EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusTooLoudChangedEventArgs"/> class
        /// with the supplied side,preset index (both current and tinnitus), and environment name.
        /// </summary>
        /// <param name="singleSide">The single side.</param>
        /// <param name="currentPresetIndex">Index of the current preset.</param>
        /// <param name="presetIndex">Index of the preset.</param>
        /// <param name="environmentName">Name of the environment.</param>
        /// <param name="tooLoud">Boolean to indicate whether tinnitus sound was too loud.</param>
        public TinnitusTooLoudChangedEventArgs(Side singleSide, int currentPresetIndex, int presetIndex, string environmentName, bool tooLoud)
        {
            // CurrentPresetIndex is the memory that is active on the instrument, which can differ
            // from PresetIndex, the memory whose level was checked.
            Side = singleSide;
            CurrentPresetIndex = currentPresetIndex;
            PresetIndex = presetIndex;
            TooLoud = tooLoud;
            // The environment name is the localized name of PresetIndex, not of the current
            // memory.
            EnvironmentName = environmentName;
        }


        /// <summary>
        /// Gets the side
        /// </summary>
        public Side Side { get; }

        /// <summary>
        /// Gets Current Preset index
        /// </summary>
        public int CurrentPresetIndex { get; }

        /// <summary>
        /// Gets the preset index
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        /// Gets a boolean to indicate whether the sound level is too loud
        /// </summary>
        public bool TooLoud { get; }

        /// <summary>
        /// Gets the environment name.
        /// </summary>
        public string EnvironmentName { get; }
    }
}
