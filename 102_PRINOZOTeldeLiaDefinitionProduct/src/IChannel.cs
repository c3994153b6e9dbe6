/*
 * A channel: its index, its band edges and two centre frequencies, all as integers.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IChannel
    {
        int Index { get; }

        int LowFrequency { get; }

        int HighFrequency { get; }

        int ModelCenterFrequency { get; }

        int DisplayCenterFrequency { get; }
    }
}
