using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main
{
    /// <summary>
    /// The translated name of each input level, as the curve input level captions give it.
    /// </summary>
    public static class RateLevelTrebleExtensions
    {
        public static string GetLabel(this RateLevelTreble level)
        {
            switch (level)
            {
                case RateLevelTreble.Soft:
                    return UITranslator.GetString(ProFitStringKeys.CurveInputLevel_Soft);
                case RateLevelTreble.Average:
                    return UITranslator.GetString(ProFitStringKeys.CurveInputLevel_Average);
                default:
                    return UITranslator.GetString(ProFitStringKeys.CurveInputLevel_Loud);
            }
        }
    }
}
