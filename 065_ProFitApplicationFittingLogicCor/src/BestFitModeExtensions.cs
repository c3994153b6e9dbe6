/*
 * Classifies best-fit modes: exactly three modes (BestFitSingle, TargetFitSingle,
 * TargetFitTinnitus) count as single, and every other mode returns false.
 */
namespace ProFit.Application.FittingLogicCore
{
    public static class BestFitModeExtensions
    {
        public static bool IsSingle(this BestFitMode mode)
        {
            switch (mode)
            {
                case BestFitMode.BestFitSingle:
                case BestFitMode.TargetFitSingle:
                case BestFitMode.TargetFitTinnitus:
                    return true;
                default:
                    return false;
            }
        }
    }
}
