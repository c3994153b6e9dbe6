namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// Changes step size, reserve gain and attenuation limit of a volume control together, so that the rules between
    /// them run once for the whole change.
    /// </summary>
    public interface IVolumeControlTransactionAccess
    {
        /// <summary>
        /// True while such a change is being applied.
        /// </summary>
        bool TransactionInProgress { get; }

        /// <summary>
        /// Sets the given positions (a null one stays as it is); returns whether the change was applied.
        /// </summary>
        bool UpdateVolumeControlAdjustmentPositionsInATransaction(int? stepSize, int? reserveGain, int? attenuationLimit, bool fireVolumeControlPositionChangesComplete = false);
    }
}
