/*
 * Declares a fitting context: a validity flag, a best-fit attempt that returns success as a bool,
 * the current preset index, set asynchronously, and checks of whether presets are enabled.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System.Threading.Tasks;

namespace ProFit.Application.MVC
{
    public interface IFittingContext
    {
        bool IsValidContext { get; }

        bool TryExecuteBestFit(BestFitMode bestFitMode, BestFitPromptConditions promptConditions = BestFitPromptConditions.NeedsApplySettings | BestFitPromptConditions.ShouldBePrompted);

        Task SetCurrentPresetIndexAsync(int PresetIndex);

        bool IsCurrentPresetEnabled { get; }

        bool IsPresetAtIndexEnabled(int PresetIndex);

        int CurrentPresetIndex { get; }
    }
}
