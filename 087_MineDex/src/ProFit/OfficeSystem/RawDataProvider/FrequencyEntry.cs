namespace ProFit.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// One audiogram point of a curve read by the <see cref="AudiogramParser"/>: the score (-32767
    /// when nothing was measured), and whether there was no response or the ear was masked.
    /// </summary>
    public class FrequencyEntry
    {
        public FrequencyEntry(double score, bool isNoResponse, bool isMasked)
        {
            Score = score;
            IsNoResponse = isNoResponse;
            IsMasked = isMasked;
        }

        public double Score { get; set; }
        public bool IsNoResponse { get; set; }
        public bool IsMasked { get; set; }
    }
}
