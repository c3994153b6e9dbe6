namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    /// <summary>
    /// The wireless family's volume control has 21 positions.
    /// </summary>
    public class VolumeControlGainNP5BLEWireless : VolumeControlGain
    {
        protected override int PositionCount => 21;
    }
}
