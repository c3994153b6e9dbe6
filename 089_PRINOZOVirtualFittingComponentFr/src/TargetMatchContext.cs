namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Why a target match runs: the rules of the features treat a match of one side alone differently from one of
    /// both sides.
    /// </summary>
    public enum TargetMatchContext
    {
        Monaural,
        BilateralMpoBoost,
        BilateralMatchContext,
        BestFit,
        FirstFitting,
        StartFitting,
        MemoryChanged,
        PresetReconfiguredByUser,
        SwapFit,
    }
}
