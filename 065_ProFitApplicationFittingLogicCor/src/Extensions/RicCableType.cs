namespace ProFit.Application.FittingLogicCore.Extensions
{
    /// <summary>
    /// The order of members sets their numeric values, so reordering changes any persisted value.
    /// </summary>
    public enum RicCableType
    {
        Standard,
        MIC,

        // 096 fitting graphs: the mini receiver cable
        Mini = 2,

        // 105 Toast: the cable of an aid reporting no inward-facing microphone
        CNO = 3,
        // 096 AcousticOptions cable mismatch
        NotAStockCable = 4,
        SevenPin = 5,
    }
}
