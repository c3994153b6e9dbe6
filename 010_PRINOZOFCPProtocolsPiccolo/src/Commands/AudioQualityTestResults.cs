/*
 * Holds, as read-only values, the two counts an audio quality test reports: how many audio blocks
 * were processed and how many unexpected events were detected.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public class AudioQualityTestResults
    {
        public AudioQualityTestResults(int numberOfAudioBlocksProcessed, int numberOfUnexpectedEventsDetected)
        {
            NumberOfAudioBlocksProcessed = numberOfAudioBlocksProcessed;
            NumberOfUnexpectedEventsDetected = numberOfUnexpectedEventsDetected;
        }

        public int NumberOfAudioBlocksProcessed { get; }
        public int NumberOfUnexpectedEventsDetected { get; }
    }
}
