namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>One pure-tone point: frequencies in Hz and levels in dB of both channels.</summary>
    public class TonePoint
    {
        public TonePoint(short freq1)
        {
            Freq1 = freq1;
        }

        public short Freq1 { get; set; }
        public short Freq2 { get; set; }
        public short Intensity1 { get; set; }
        public short Intensity2 { get; set; }
        public PointStatus Status { get; set; }
    }
}
