/*
 * Extends the composite indicator view model with a choice between transmitter and receiver demo
 * playback. ChooseDemoSideCommand stores its boolean parameter in IsTransmitterDemoSelected, which
 * notifies bindings through SetProperty. GetIndicatorSummaries builds at most one tone summary,
 * for the indicator on the current side. That summary carries the indicator's wave file, fixed
 * warble cue and post-cue tones, the pre-cue flag and the demo choice.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Indicators;
using System.Windows.Input;
using PRINOZO.App.HearingAid;
using ProFit.Framework.Preferences;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Indicators
{
    public class QuebecCROSIndicatorViewModel : CompositeMultiIndicatorViewModel
    {
        #region Private Fields
        private bool _isTransmitterDemoSelected;
        #endregion

        #region Constructors
        public QuebecCROSIndicatorViewModel(CompositeIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
            // The bound parameter becomes the demo choice directly: true selects the transmitter
            // demo.
            ChooseDemoSideCommand = new DelegateCommand<bool>((param) =>
            {
                IsTransmitterDemoSelected = param;
            });
        }
        #endregion

        #region public Properties
        public bool IsTransmitterDemoSelected
        {
            get { return _isTransmitterDemoSelected; }
            set { SetProperty(ref _isTransmitterDemoSelected, value); }
        }
        public ICommand ChooseDemoSideCommand { get; set; }
        #endregion

        #region Protected Methods
        protected override IEnumerable<IndicatorToneSummary> GetIndicatorSummaries(IndicatorAttributes attributes)
        {
            // Because this method is an iterator, the choice is read when enumeration starts, not
            // when the method is called.
            var isTransmitterDemo = IsTransmitterDemoSelected;
            var indicator = GetIndicator(attributes, CurrentSide.ToSide(), false);
            // No summary is produced when the current side has no indicator or the indicator is
            // not available.
            if (indicator != null && indicator.Enabled.Enabled)
            {
                var wavePath = GetWaveFilePath(indicator, attributes, CurrentSide.ToSide());
                // A missing PreCueEnabled adjustment counts as pre-cue off.
                yield return new IndicatorToneSummary(wavePath, BuildAlertTonePath("Cue_Warble"), BuildAlertTonePath("PostCue_Warble"), indicator.PreCueEnabled?.Position ?? false, isTransmitterDemo);
            }
        }
        #endregion
    }
}
