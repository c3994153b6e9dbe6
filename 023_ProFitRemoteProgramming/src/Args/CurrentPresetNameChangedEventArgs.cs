/*
 * Carries the new preset name for CurrentPresetNameChanged, stored exactly as given, null
 * included.
 */
namespace ProFit.RemoteProgramming.Args
{
    public class CurrentPresetNameChangedEventArgs : EventArgs
    {
        public string NewPresetName { get; }

        public CurrentPresetNameChangedEventArgs(string newPresetName)
        {
            NewPresetName = newPresetName;
        }
    }
}
