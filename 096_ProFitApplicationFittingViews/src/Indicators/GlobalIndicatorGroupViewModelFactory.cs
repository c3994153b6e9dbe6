/*
 * Creates global indicator group view models that cover every indicator id under the GlobalBool
 * group, one per style category. Each view model gets the shared view-model context and a set of
 * strings chosen by category. Only the Speech and Tone categories are supported; any other throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Indicators;

[Export, PartCreationPolicy(CreationPolicy.NonShared)]
public class GlobalIndicatorGroupViewModelFactory {
    /// <summary>
    /// The injected context is passed unchanged to every group this factory creates.
    /// </summary>
    private readonly IFittingViewModelContext _context;

    [ImportingConstructor]
    public GlobalIndicatorGroupViewModelFactory(IFittingViewModelContext context) {
        _context = context;
    }

    /// <summary>
    /// If usableSide is omitted, default(FittingSide) is passed on to the group.
    /// </summary>
    public IndicatorGroupViewModel Create(IndicatorStyleCategory indicatorStyleCategory, FittingSide usableSide = default) {
        return new IndicatorGroupViewModel(_context, IndicatorGroup.GlobalBool, IndicatorGroupId.All, indicatorStyleCategory, GetStringData(indicatorStyleCategory), usableSide);
    }   

    /// <summary>
    /// Each case supplies an id, a header key, a help key and three tracking pairs for reset, level
    /// increase and level decrease. The speech and tone cases differ only in their id, their keys
    /// and the second value of each pair.
    /// </summary>
    private IndicatorGroupStringData GetStringData(IndicatorStyleCategory indicatorStyleCategory)
    {
        switch (indicatorStyleCategory)
        {
            case IndicatorStyleCategory.Speech:
                return new IndicatorGroupStringData("GlobalSpeech",
                    ProFitStringKeys.INDICATOR_GLOBAL_SPEECH_HEADER,
                    ProFitStringKeys.INDICATOR_GLOBAL_SPEECH_HELP,
                    new KeyValuePair<string, string>("Indicator Global Reset Clicked", "Voice"),
                    new KeyValuePair<string, string>("Indicator Global Level Increased", "Voice"),
                    new KeyValuePair<string, string>("Indicator Global Level Decreased", "Voice"));
            case IndicatorStyleCategory.Tone:
                return new IndicatorGroupStringData("GlobalTone",
                    ProFitStringKeys.INDICATOR_GLOBAL_TONE_HEADER,
                    ProFitStringKeys.INDICATOR_GLOBAL_TONE_HELP,
                    new KeyValuePair<string, string>("Indicator Global Reset Clicked", "PureTone"),
                    new KeyValuePair<string, string>("Indicator Global Level Increased", "PureTone"),
                    new KeyValuePair<string, string>("Indicator Global Level Decreased", "PureTone"));
            // An unlisted category throws here, which also makes Create throw before any view
            // model is built.
            default:
                throw new ArgumentOutOfRangeException(nameof(indicatorStyleCategory));
        }
    }
}
