/*
 * Speech-mapping sound environment that passes a fixed event path, with or without a locale, to
 * its base class, and keeps its speakers fixed by discarding any distance it is given.
 */
using ProFit.Framework.WaveForm;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
    internal class SpeechMappingSoundEnvironment : SoundEnvironmentBase, ISpeechMappingSoundEnvironment
    {
        public SpeechMappingSoundEnvironment()
            : base(SoundEnvironment.SpeechMapping, "InspireDesigner/SpeechMapping")
        {
        }

        public SpeechMappingSoundEnvironment(string locale)
            : base(SoundEnvironment.SpeechMapping, "InspireDesigner/SpeechMapping", locale)
        {
        }

        /// <summary>
        /// Both arguments are discarded, so passing refresh has no effect either.
        /// </summary>
        public void SetSoundDistance(float distance, bool refresh)
        {
            // NOTE: Ignore distances since we want a fixed set of speakers!
            return;
        }
    }
}
