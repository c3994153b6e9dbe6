namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Attack/release level offset, in dB.
    /// </summary>
    public interface IAttRelOffset
    {
        double Value { get; }
    }
}
