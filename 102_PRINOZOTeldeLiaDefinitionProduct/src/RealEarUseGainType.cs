/*
 * Real-ear gain kinds, numbered implicitly from 0: Average, then Soundfield0, Soundfield45 and
 * Soundfield90.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public enum RealEarUseGainType
    {
        Average,
        Soundfield0,
        Soundfield45,
        Soundfield90
    }
}
