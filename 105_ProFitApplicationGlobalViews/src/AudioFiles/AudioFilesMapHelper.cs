using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ProFit.Application.GlobalViews.AudioFiles
{
    /// <summary>
    /// Extension helpers that hide outdated "PFS" sound entries and resolve audio file paths to
    /// files that exist on disk.
    /// </summary>
    public static class AudioFilesMapHelper
    {
        private const string AUDIO_FILES_FOLDER_NAME = "AudioPlayerFiles";
        private const string VOICE_SAMPLES_FOLDER_NAME = "Voice Samples";

        /// <summary>
        /// Decided once per process and cached: when no AudioPlayerFiles folder sits under the
        /// current working directory, relative paths are resolved against the entry assembly's
        /// folder instead. Changing the working directory later has no effect on this value.
        /// </summary>
        private static bool MustUseAbsolutePath
        {
            get
            {
                if (!_useAbsolutePath.HasValue)
                {
                    var path = Path.Combine(Directory.GetCurrentDirectory(), AUDIO_FILES_FOLDER_NAME);
                    _useAbsolutePath = !Directory.Exists(path);
                }

                return _useAbsolutePath.Value;
            }
        }

        private static bool? _useAbsolutePath;

        /// <summary>
        /// Contains all the sound categories that need to be removed from display
        /// </summary>
        private static IEnumerable<string> CategoryIDsToRemove = new[] { "SoundPoint", "T2 On Demand" };

        /// <summary>
        /// Contains all the sound IDs that need to be removed from display
        /// </summary>
        private static IEnumerable<string> AudioFileIDsToRemove = new[]
        {
            "SoundPointStimulus",
            "T2BeginSession",
            "T2EndSession",
            "T2NoAdjustmentAvailable",
            "T230SecondWarning",
            "T2AdjustmentConfirmed",
            "T2ErrorReplaceBattery"
        };

        /// <summary>
        /// Only categories of type "PFS" can be obsolete; a custom category with the same ID stays
        /// visible.
        /// </summary>
        public static bool IsObsolete(this Category category)
        {
            return category.Type == "PFS" && CategoryIDsToRemove.Contains(category.ID);
        }

        /// <summary>
        /// Only "PFS" files can be obsolete; the ID must match exactly, case included.
        /// </summary>
        public static bool IsObsolete(this AudioFile audioFile)
        {
            return audioFile.Type == "PFS" && AudioFileIDsToRemove.Contains(audioFile.ID);
        }

        /// <summary>
        /// Changes the path of the audio file if needed.
        /// </summary>
        /// <param name="audioFile"></param>
        /// <returns>true if the path was changed, otherwise false.</returns>
        public static bool UpdateAudioPathIfNeeded(this AudioFile audioFile)
        {
            // Runs first so that a stored event id is turned into a relative mp3 path before any
            // existence check. Its result is kept so the caller still learns of that change even
            // when no file is found.
            var changed = audioFile.UpdateFmodEventIdToMp3LocationIfNeeded();

            // A path that already resolves is left untouched, so an existing .wav file is never
            // swapped for an .mp3.
            if (File.Exists(audioFile.AudioFilePath))
            {
                return changed;
            }

            var newFilePath = audioFile.AudioFilePath;

            // For example, "AudioPlayerFiles\x.wav" becomes "AudioPlayerFiles\x.mp3"; any other
            // extension passes through unchanged.
            newFilePath = ConvertWavPathToMp3IfNeeded(newFilePath);

            // Rooted paths are never rebased; only relative ones are joined to the executable's
            // folder.
            if (MustUseAbsolutePath && !Path.IsPathRooted(newFilePath))
            {

                var executionDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                newFilePath = Path.Combine(executionDir, newFilePath);

            }


            // The stored path is replaced only when the candidate exists, so a missing file keeps
            // its old value.
            if (File.Exists(newFilePath))
            {
                audioFile.AudioFilePath = newFilePath;
                return true;
            }

            
            return changed;
        }


        /// <summary>
        /// Audio files are played from Mp3 files instead of Fmod events, so the "AudioFilePath" property
        /// may still hold an Fmod event id.
        /// If the file is from the PFS category, we check the event id stored in the AudioFilePath property, and
        /// if we find a match, we attribute a correct file path instead. Otherwise, we do nothing.
        /// </summary>
        /// <returns>true if the audio file was as changed, otherwise false.</returns>
        private static bool UpdateFmodEventIdToMp3LocationIfNeeded(this AudioFile audioFile)
        {
            // Non-"PFS" files never hold an event id here, so their path is never rewritten.
            if (audioFile.Type != "PFS")
            {
                return false;
            }

            var voiceSamplesFolder = Path.Combine(AUDIO_FILES_FOLDER_NAME, VOICE_SAMPLES_FOLDER_NAME);

            // The match is exact and case-sensitive. The result is relative, for example
            // "AudioPlayerFiles\Voice Samples\Romanian_male.mp3", and is resolved later by the
            // caller.
            switch (audioFile.AudioFilePath)
            {
                case "VoiceSamplesRomanianMale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "Romanian_male.mp3");
                    break;
                case "VoiceSamplesRomanianFemale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "Romanian_female.mp3");
                    break;
                case "VoiceSamplesPunjabiMale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "Punjabi_male.mp3");
                    break;
                case "VoiceSamplesBahasaMale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "Indonesia_male.mp3");
                    break;
                case "VoiceSamplesBahasaFemale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "Indonesia_female.mp3");
                    break;
                case "VoiceSamplesHungarianMale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "hungarian_male.mp3");
                    break;
                case "VoiceSamplesHungarianFemale":
                    audioFile.AudioFilePath = Path.Combine(voiceSamplesFolder, "hungarian_female.mp3");
                    break;
                // Unknown ids and ordinary paths fall through with no change.
                default:
                    return false;
            }

            return true;
        }

        private static string ConvertWavPathToMp3IfNeeded(string path)
        {
            // A path with no extension gives an empty string here and is returned as it is.
            if (Path.GetExtension(path).ToLowerInvariant() == ".wav")
            {
                var fileName = Path.GetFileNameWithoutExtension(path);
                return Path.Combine(Path.GetDirectoryName(path), fileName + ".mp3");
            }

            return path;
        }
    }
}
