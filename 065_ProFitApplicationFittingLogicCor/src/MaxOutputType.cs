/*
 * Frequency region a max output setting targets, or None as zero.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum MaxOutputType
    {
        None,
        HighFrequency,
        LowFrequency
    }
}
