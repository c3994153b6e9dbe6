/*
 * Exposes an offline mode indicator whose force-enabled state is fixed: the constructor sets it to
 * true, the getter returns that stored value, and any attempt to assign it is rejected.
 */
using ProFit.Application.FittingLogicCore.Indicators;

namespace ProFit.Application.FittingViews.Indicators
{
    public class OfflineModeIndicatorViewModel : CanBeForceEnabledCompositeMultiIndicatorViewModel
    {
        private bool _isForceEnabled;

        public OfflineModeIndicatorViewModel(
            OfflineModeIndicatorModel model,
            IGenerateToneSequenceProvider generateToneSequenceProvider,
            IMediaPlayerService mediaPlayerService,
            IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
            _isForceEnabled = true;
        }

        public override bool IsForceEnabled
        {
            get
            {
                return _isForceEnabled;
            }
            set
            {
                // Every assignment throws, even one that passes true, so callers must not write
                // this property.
                throw new IndicatorAlwaysEnabledException("Offline Mode");
            }
        }
    }
}
