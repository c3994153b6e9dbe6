/*
 * Enumerates three WOLA stacking options: Even, Odd and RealImaginary.
 */
namespace CYNORIA.FenleRel
{
    public enum WolaStacking
    {
        Even,
        Odd,
        RealImaginary
    }
}
