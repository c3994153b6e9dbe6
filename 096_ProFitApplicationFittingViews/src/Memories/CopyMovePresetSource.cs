/*
 * Immutable value holding a preset name and a flag that says whether the preset is a custom one.
 */
namespace ProFit.Application.FittingViews.Memories
{
    public class CopyMovePresetSource
    {
        public string PresetName { get; }

        public bool IsCustomPreset { get; }

        public CopyMovePresetSource(string presetName, bool isCustomPreset)
        {
            PresetName = presetName;
            IsCustomPreset = isCustomPreset;
        }
    }
}
