namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Corrections applied when targets are generated.
    /// </summary>
    public interface ITargetPreferences
    {
        int BinauralCorrection { get; }

        int AirBoneGapCorrectionPercentage { get; }
    }
}
