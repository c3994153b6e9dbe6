namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Reference added to the receiver sensitivity to give the output at full scale, in dB.
    /// </summary>
    public interface IReceiverSensitivityReference
    {
        double Value { get; }
    }
}
