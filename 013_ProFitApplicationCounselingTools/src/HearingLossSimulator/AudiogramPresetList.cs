using System.Collections.ObjectModel; 
using System.Collections.Generic;
using ProFit.Application.MVC;

namespace ProFit.Application.CounselingTools.HearingLossSimulator 
{
    /// <summary>
    /// Observable list of presets. Each Add raises its own change notification.
    /// </summary>
    internal class AudiogramPresetList : ObservableCollection<AudiogramPreset>
    {
        public AudiogramPresetList()
        { 
        }

        /// <summary>
        /// Populates the list of audiogram presets
        /// </summary>
        /// <param name="presetData">List of audiogram presets.</param>
        public void PopulateAudiogramPresets(List<AudiogramPreset> presetData)
        {
            // A null list throws. Duplicates are added as given, with no check.
            foreach (AudiogramPreset preset in presetData)
            { 
                Add(preset); 
            }
        }
    } 
}
