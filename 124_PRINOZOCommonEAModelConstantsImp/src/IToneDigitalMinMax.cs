namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// The range of the digital tone generator level.
    /// </summary>
    public interface IToneDigitalMinMax
    {
        double ToneDigitalMin { get; }

        double ToneDigitalMax { get; }
    }
}
