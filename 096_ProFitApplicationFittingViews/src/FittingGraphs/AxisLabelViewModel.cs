/*
 * Supplies the translated axis label strings for one side's fitting graph. SetActive raises change
 * notifications for all four labels and then subscribes to FittingDataChanged, which raises them
 * again only when the model changed. The X and Y labels are computed on every read from the
 * instrument's model and target parameters, while the two other labels are fixed translated
 * strings.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.ComponentModel.Composition;
using System.Text;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AxisLabelViewModel : BinauralFittingViewModel
    {
        [ImportingConstructor]
        public AxisLabelViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
        }

        [Import]
        public FittingSide Side { get; set; }

        /// <summary>
        /// The instrument is looked up by the imported Side on every access, so Side must be set
        /// before SetActive runs.
        /// </summary>
        private IFittingInstrument FittingInstrument => Instruments[Side];

        #region Presenter logic

        #region Fitting state event handlers
        protected override void SetActive()
        {
            base.SetActive();

            RefreshLabels();

            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
        }

        protected override void SetInactive()
        {
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;

            base.SetInactive();
        }

        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only a model change can alter the stimulus, coupler or level unit that the labels
            // depend on; other data changes are ignored.
            if (e.ModelChanged)
            {
                RefreshLabels();
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// The getters compute their values on demand, so raising the notifications is enough to
        /// make bindings read them again.
        /// </summary>
        private void RefreshLabels()
        {
            OnPropertyChanged(nameof(XAxis));
            OnPropertyChanged(nameof(YAxis));
            OnPropertyChanged(nameof(XAxisFrequencyTranslation));
            OnPropertyChanged(nameof(YAxisAudiometer));
        }

        public string XAxis
        {
            get
            {
                // Without a virtual hearing aid, or with a stimulus other than Speech or
                // CCITT_speech, the label is an empty string.
                if (FittingInstrument.VirtualHearingAid != null)
                {
                    switch (FittingInstrument.ModelAndTargetParameters.InputStimulus)
                    {
                        case InputStimulusType.Speech:
                            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UIWord_SplOut_Hz);
                        case InputStimulusType.CCITT_speech:
                            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UIWord_SplOutITUTm159);
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The name comes from the hearing aid together with the coupler and level unit, and is
        /// empty when no virtual hearing aid is attached.
        /// </summary>
        public string YAxis =>
            FittingInstrument.VirtualHearingAid != null
                ? CommonFittingDataFunctions.GetYAxisDisplayName(FittingInstrument.VirtualHearingAid, FittingInstrument.ModelAndTargetParameters.Coupler, FittingInstrument.ModelAndTargetParameters.LevelUnit)
                : string.Empty;

        public string XAxisFrequencyTranslation =>
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UIWord_SplOutITUTm159DB);

        public string YAxisAudiometer =>
            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UIHtml_AudiometerDb);

        /// <summary>
        /// A plain auto-property that raises no change notification and is not read by any label
        /// here.
        /// </summary>
        public bool IsAudiometer { get; set; }
    }
}
