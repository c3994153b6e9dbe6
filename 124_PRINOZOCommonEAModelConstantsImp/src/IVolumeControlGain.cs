namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// The gain of each volume control position, per taper table, in dB.
    /// </summary>
    public interface IVolumeControlGain
    {
        double this[VolumeControlGainTaperType taper, int index] { get; }

        /// <summary>
        /// The position of the table at which the gain is 0 dB.
        /// </summary>
        int ZeroPositionFor(VolumeControlGainTaperType taper);
    }
}
