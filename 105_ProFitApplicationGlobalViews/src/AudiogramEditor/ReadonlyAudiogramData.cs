/*
 * Pairs raw audiogram bytes with the format tag the read-only viewer needs to decode them.
 */
using ProFit.OfficeSystem.Interface;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Audiogram data.
    /// </summary>
    public class ReadonlyAudiogramData
    {
        public byte[] AudiogramByteData { get; set; }

        public OfficeSystemAudiogramFormat AudiogramDataFormat { get; set; }
    }
}
