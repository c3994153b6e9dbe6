/*
 * A real-time data channel with a frequency-lowering skip flag and a third-octave conversion
 * factor.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IRealTimeDataChannel : IChannel
    {
        bool IgnoredDuringFrequencyLowering { get; }

        double ThirdOctaveConversionFactor { get; }
    }
}
