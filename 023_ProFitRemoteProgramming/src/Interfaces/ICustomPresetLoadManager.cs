/*
 * Loads a custom preset by identifier on one side while skipping the listed parameters. Unloading
 * reports its result as a bool. It also tracks the loaded snapshot identifier and whether the side
 * is ready to load.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICustomPresetLoadManager
    {
        string CurrentlyLoadedCustomPresetSnapshotIdentifier { get; set; }
        bool IsReadyToLoadCustomPresets { get; }
        bool UnloadCustomPreset();
        void LoadCustomPreset(string newPresetIdentifier, IEnumerable<ParameterIdentifier> ignoredParameters);
    }
}
