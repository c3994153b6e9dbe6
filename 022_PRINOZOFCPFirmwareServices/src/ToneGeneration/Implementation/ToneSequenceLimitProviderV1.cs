using PRINOZO.Common.EAModel.Tones;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DspChannels;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    /// <summary>
    /// Provides the frequency and tone count limits for master tone sequences.
    /// </summary>
    public class ToneSequenceLimitProviderV1 : IToneSequenceLimitProvider
    {
        /// <summary>
        /// Fixed limits in Hz with at most 8 tones per master sequence.
        /// </summary>
        public int LowerFrequencyLimit => 100;

        public int UpperFrequencyLimit => 7500;

        public int MaxToneCount => 8;
    }
}
