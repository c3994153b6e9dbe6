/*
 * View model for the Tuning Assistant indicator, kept permanently force-enabled. Its flag starts
 * true and cannot be changed afterwards.
 */
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Indicators;

public class TuningAssistantIndicatorViewModel : CanBeForceEnabledCompositeMultiIndicatorViewModel
{
    private bool _isForceEnabled;

    public TuningAssistantIndicatorViewModel(TuningAssistantIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context)
        : base(model, generateToneSequenceProvider, mediaPlayerService, context)
    {
        _isForceEnabled = true;
    }

    /// <summary>
    /// The Tuning Assistant indicator is always enabled.
    /// </summary>
    public override bool IsForceEnabled
    {
        get { return _isForceEnabled; }
        set
        {
            // Any write throws, even one that sets true, so callers must never assign this
            // property for this indicator.
            throw new IndicatorAlwaysEnabledException("Tuning Assistant");
        }
    }
}
