/*
 * Carries the previous and the new custom preset identifiers for the preset load events; the
 * constructor takes old first, while LoadCustomPreset takes new first.
 */
namespace ProFit.RemoteProgramming.Args
{
    public class CustomPresetLoadedIntoCurrentInstrumentEventArgs : EventArgs
    {
        public string OldCustomPresetIdentifier { get; }
        public string NewCustomPresetIdentifier { get; }

        public CustomPresetLoadedIntoCurrentInstrumentEventArgs(string oldCustomPresetIdentifier, string newCustomPresetIdentifier)
        {
            OldCustomPresetIdentifier = oldCustomPresetIdentifier;
            NewCustomPresetIdentifier = newCustomPresetIdentifier;
        }
    }
}
