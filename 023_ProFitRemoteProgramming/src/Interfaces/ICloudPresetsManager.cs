/*
 * Loads and unloads custom presets on the left and right sides together, each side through its own
 * ICustomPresetLoadManager. Events report a load, a change of the loaded preset, an unload and a
 * new current preset name.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Data;
using System.Collections.Generic;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudPresetsManager
    {
        event EventHandler<CustomPresetLoadedIntoCurrentInstrumentEventArgs> CustomPresetLoadedIntoCurrentInstrument;
        event EventHandler<CustomPresetLoadedIntoCurrentInstrumentEventArgs> LoadedCustomPresetChanging;
        event EventHandler CustomPresetUnloadedFromCurrentInstrument;
        event EventHandler<CurrentPresetNameChangedEventArgs> CurrentPresetNameChanged;
        void OnCurrentPresetNameChanged(string newPresetName);

        void UnloadCustomPreset(ICustomPresetLoadManager leftPresetLoadManager,
            ICustomPresetLoadManager rightPresetLoadManager, bool suppressEvent = false);

        /// <summary>
        /// Takes the new identifier before the old one, the reverse of the event arguments'
        /// constructor; each side gets its own list of parameters to ignore.
        /// </summary>
        void LoadCustomPreset(
            ICustomPresetLoadManager leftPresetLoadManager, ICustomPresetLoadManager rightPresetLoadManager,
            IEnumerable<ParameterIdentifier> leftIgnoredParameters, IEnumerable<ParameterIdentifier> rightIgnoredParameters, string newCustomPresetIdentifier, string oldCustomPresetIdentifier);
    }
}
