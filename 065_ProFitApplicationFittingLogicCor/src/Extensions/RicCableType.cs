namespace ProFit.Application.FittingLogicCore.Extensions
{
    /// <summary>
    /// The order of members sets their numeric values, so reordering changes any persisted value.
    /// </summary>
    public enum RicCableType
    {
        Standard,
        MIC,

        // 105 Toast: the cable of an aid reporting no inward-facing microphone (next number)
        CNO = 2,
    }
}
