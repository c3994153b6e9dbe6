/*
 * Builds the lists of watermark texts shown over several fitting graphs for one side: a base list,
 * plus lists for frequency translation, verify comfort, tinnitus, audiometer and acoustic model
 * update views. RefreshWatermarks rebuilds all six arrays from scratch by combining the same small
 * helpers in different orders, then raises one change notification for all properties. While
 * active, the view model listens to up to six events on the instrument, its managers and the
 * wireless feature state provider, and each of them triggers a full rebuild. SetInactive removes
 * the same handlers. Side and the imported providers must be set before activation, because the
 * instrument is looked up through Instruments[Side] on every access.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.Managers;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Framework.Components;
using ProFitStringEnums;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WatermarkViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Read only by AddAutoFitEnabledWatermark, where a report scope makes the
        /// retrieved-session flag count as false.
        /// </summary>
        readonly ReportScopeProvider _reportScope;

        [ImportingConstructor]
        public WatermarkViewModel(IFittingViewModelContext vmContext, ReportScopeProvider reportScope)
            : base(vmContext)
        {
            _reportScope = reportScope;
        }

        [Import]
        public FittingSide Side { get; set; }

        /// <summary>
        /// Used only when the instrument source is neither live nor cloud, to choose between the
        /// two offline watermark texts.
        /// </summary>
        [Import]
        public IWasSideOriginallyLiveProvider WasSideOriginallyLiveProvider { get; set; }

        /// <summary>
        /// Only its IsFrequencyTranslationSupported flag is read, to add the not-supported text to
        /// FrequencyTranslationStrings.
        /// </summary>
        [Import]
        public FrequencyTranslationCurveViewModel FrequencyTranslationCurves { get; set; }

        /// <summary>
        /// Gets the IFittingInstrument for the side of the ViewModel.
        /// </summary>
        private IFittingInstrument FittingInstrument
        {
            // Looks up the instrument on every access rather than caching it, so subscribe and
            // unsubscribe each act on whatever Instruments[Side] returns at that moment.
            get { return Instruments[Side]; }
        }

        protected override void SetActive()
        {
            base.SetActive();

            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            FittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;

            // The acoustic option manager can be null, so its handler is attached only when it
            // exists; SetInactive repeats the same check before detaching.
            if (FittingInstrument.AcousticOptionSideManager != null)
            {
                FittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged += AcousticOptionSideManager_SelectedAcousticOptionChanged;
            }

            // Handle when the mute state is changed.
            FittingInstrument.MuteSideManager.MuteActiveChanged += MuteSideManager_MuteActiveChanged;

            // Handle when the TinnitusPlayPause state is changed.
            if (FittingInstrument.TinnitusManager.TinnitusPlayPauseManager != null)
            {
                FittingInstrument.TinnitusManager.TinnitusPlayPauseManager.TinnitusPlayingChanged += TinnitusManager_IsTinnitusStimulusPausedChanged;
            }

            // Handle when the BLE block state is changed.
            ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedChanged += WirelessFeatureStateProvider_IsPatientBleBlockedChanged;

            // Rebuilt after all handlers are attached, so the arrays match the state at activation
            // and any later change is caught.
            RefreshWatermarks();
        }

        /// <summary>
        /// Detaches the same handlers that SetActive attached, under the same null checks, and
        /// calls base.SetInactive last, whereas SetActive calls the base first.
        /// </summary>
        protected override void SetInactive()
        {
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            FittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;

            if (FittingInstrument.AcousticOptionSideManager != null)
            {
                FittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged -= AcousticOptionSideManager_SelectedAcousticOptionChanged;
            }
            // Unsubscribe when switched away.
            FittingInstrument.MuteSideManager.MuteActiveChanged -= MuteSideManager_MuteActiveChanged;

            if (FittingInstrument.TinnitusManager.TinnitusPlayPauseManager != null)
            {
                FittingInstrument.TinnitusManager.TinnitusPlayPauseManager.TinnitusPlayingChanged -= TinnitusManager_IsTinnitusStimulusPausedChanged;
            }

            ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlockedChanged -= WirelessFeatureStateProvider_IsPatientBleBlockedChanged;

            base.SetInactive();
        }

        /// <summary>
        /// Every handler below ignores its arguments and rebuilds all six arrays, because the
        /// standard watermark in every list depends on instrument state.
        /// </summary>
        void FittingInstrument_LiveDisconnectedModeChanged(object sender, System.EventArgs e)
        {
            RefreshWatermarks();
        }

        void FittingInstrument_FittingDataChanged(object sender, FittingLogicCore.FittingDataChangedEventArgs e)
        {
            RefreshWatermarks();
        }

        void AcousticOptionSideManager_SelectedAcousticOptionChanged(object sender, FittingLogicCore.Managers.AcousticOptionChangedArgs e)
        {
            RefreshWatermarks();
        }

        void MuteSideManager_MuteActiveChanged(object sender, System.EventArgs e)
        {
            RefreshWatermarks();
        }

        void TinnitusManager_IsTinnitusStimulusPausedChanged(object sender, System.EventArgs e)
        {
            RefreshWatermarks();
        }

        void WirelessFeatureStateProvider_IsPatientBleBlockedChanged(object sender, System.EventArgs e)
        {
            RefreshWatermarks();
        }

        /// <summary>
        /// Plain auto-properties with no notification of their own; RefreshWatermarks replaces each
        /// array and then announces all changes at once.
        /// </summary>
        public string[] Strings { get; set; }
        public string[] FrequencyTranslationStrings { get; set; }
        public string[] VerifyComfortStrings { get; set; }
        public string[] TinnitusStrings { get; set; }
        public string[] AudiometerStrings { get; set; }
        public string[] AcousticModelUpdateStrings { get; set; }

        /// <summary>
        /// Each array starts from a fresh list, and the order of the Add calls sets the order of
        /// texts within it; Strings and VerifyComfortStrings receive the same combination.
        /// </summary>
        private void RefreshWatermarks()
        {
            //Standard watermark
            var stringsList = new List<string>();
            AddStandardWatermark(stringsList);
            AddFOGWatermark(stringsList);
            Strings = stringsList.ToArray();

            stringsList = new List<string>();
            AddStandardWatermark(stringsList);
            AddFOGWatermark(stringsList);
            AddFrequencyTranslationWatermark(stringsList);
            FrequencyTranslationStrings = stringsList.ToArray();

            //VerifyComfort watermark
            stringsList = new List<string>();
            AddStandardWatermark(stringsList);
            AddFOGWatermark(stringsList);
            VerifyComfortStrings = stringsList.ToArray();

            // Tinnitus watermark
            stringsList = new List<string>();
            AddStandardWatermark(stringsList);
            // The null-conditional with == true treats a missing play/pause manager as not
            // allowed, which also keeps AddTinnitusMicMutedWatermark from reaching a null manager.
            if (FittingInstrument.TinnitusManager.TinnitusPlayPauseManager?.IsPlayPauseAllowed == true)
            {
                AddTinnitusMicMutedWatermark(stringsList);
            }
            TinnitusStrings = stringsList.ToArray();

            // Audiometer watermark
            stringsList = new List<string>();
            AddStandardWatermark(stringsList);
            AddMicMutedWatermark(stringsList);
            AudiometerStrings = stringsList.ToArray();

            // Acoustic Model Update watermarks
            stringsList = new List<string>();
            AddStandardWatermark(stringsList);
            AddAutoFitEnabledWatermark(stringsList);
            AddFOGWatermark(stringsList);
            AcousticModelUpdateStrings = stringsList.ToArray();

            // Passing null raises one notification for all properties, following the
            // INotifyPropertyChanged convention, and this is how the view learns that the six
            // arrays were replaced.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Adds at most one connection text, then the BLE-blocked text. A live or cloud source adds
        /// watermark_String_29 only when it cannot communicate with the instrument and its
        /// CrosDeviceType is not Programmer. Any other source adds watermark_String_26 if the side
        /// was originally live, otherwise the offline text.
        /// </summary>
        private void AddStandardWatermark(List<string> strings)
        {
            // Note: Offline modes affect the wide band watermark.
            if (FittingInstrument.Source.IsLiveOrCloud())
            {
                // For iOS, it is not showing the offline watermark for iOS when
                // it is still connected wirelessly. Add a condition here to mimic
                // that behavior. If it is having incorrect behavior, just remove the condition
                // and always show the watermark.
                if (FittingInstrument.CanCommunicateWithLiveInstrument == false &&
                   (FittingInstrument.CrosDeviceType != CrosDeviceType.Programmer))
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.watermark_String_29));
                }
            }
            else
            {
                if (WasSideOriginallyLiveProvider.WasSideOriginallyLive(this.Side))
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.watermark_String_26));
                }
                else
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.watermark_Offline));
                }

            }

            // Independent of the connection check, so a blocked patient BLE state can add a second
            // text to the same list.
            if (ViewModelContext.WirelessFeatureStateProvider.IsPatientBleBlocked)
            {
                strings.Add(UITranslator.GetString(ProFitStringKeys.blePatientEnabledDisableIndicator_BLE_Blocked));
            }
        }

        private void AddFrequencyTranslationWatermark(List<string> strings)
        {
            if (FrequencyTranslationCurves.IsFrequencyTranslationSupported == false)
            {
                strings.Add(UITranslator.GetString(ProFitStringKeys.Feature_is_not_supported));
            }
        }

        // Full on gain
        private void AddFOGWatermark(List<string> strings)
        {
            // The current preset index is read once and used with both components, so the
            // environments feature and the gain detection service must each have an entry at that
            // index.
            var fogService = FittingInstrument.VirtualHearingAid.GetComponent<IMaximumGainDetectionService>();
            var environmentsFeature = FittingInstrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            var presetIndex = FittingInstrument.CurrentPresetIndex;

            // A current preset whose environment is Music never gets the maximum-gain text,
            // whatever the gain detection service reports.
            if (environmentsFeature.FeaturePresets[presetIndex].Environment.Position == EnvironmentName.Music)
                return;

            // The text is added only when the service exists, flags this preset as set to maximum
            // omnidirectional gain, and the preset is enabled.
            if (fogService != null && fogService.Presets[presetIndex].IsSetToMaximumOmnidirectionalGain)
            {
                if (FittingInstrument.IsPresetEnabled(presetIndex))
                    strings.Add(UITranslator.GetString(ProFitStringKeys.Maximum_Gain_Detected));
            }
        }

        private void AddAutoFitEnabledWatermark(List<string> strings)
        {
            // The acoustic option manager can be absent, as in SetActive; then there is no valid
            // delta curve and the data is not from a retrieved session.
            IAutoFitResultCache autoFitResultCache = FittingInstrument.FittingDataManager.AutoFitManager.AutoFitResultCache;
            AcousticModelUpdateDataManager acousticModelUpdateDataManager = FittingInstrument.AcousticOptionSideManager?.AcousticModelUpdateManager;

            bool isAutoFitEnabled = autoFitResultCache.AutoFitEnabledSide.IsSideIncluded(Side);
            // A missing manager or a null pre-adjustment response gives false here, so the
            // watermark can still appear when no acoustic option manager exists.
            bool hasValidDeltaCurve = acousticModelUpdateDataManager?.PreAdjustmentAverageResponse != null;
            // The == true turns a null manager into false; as in
            // AcousticModelUpdatedGraphViewModel.RefreshPoints, the retrieved-session flag is read
            // only outside a report scope.
            bool isDataFromRetrievedSession = !_reportScope.IsReportScope && acousticModelUpdateDataManager?.IsDataFromRetrievedSession == true;

            // Example: with auto fit enabled, outside a report scope, data from a retrieved
            // session and a valid curve, the text is added. Without the retrieved session but with
            // a curve, it is not added. With auto fit disabled, it is never added.
            if (isAutoFitEnabled)
            {
                // We want to display the watermark when:
                // If data is from an old session: display watermark
                // else
                //   if there is not a valid delta curve: display watermark
                if (isDataFromRetrievedSession || !hasValidDeltaCurve)
                {
                    strings.Add(UITranslator.GetString(ProFitStringKeys.Auto_Fit_is_Enabled));
                }
            }
        }

        private void AddMicMutedWatermark(List<string> strings)
        {
            // The audiometer list gets this text whenever the instrument is muted, regardless of
            // tinnitus state.
            if (FittingInstrument.MuteSideManager.InstrumentMuted)
            {
                strings.Add(UITranslator.GetString(ProFitStringKeys.watermark_MicIsMuted));
            }
        }

        private void AddTinnitusMicMutedWatermark(List<string> strings)
        {
            // Relies on a non-null play/pause manager; RefreshWatermarks calls this only after
            // IsPlayPauseAllowed is true, which requires the manager to exist. The text is added
            // while the stimulus is not playing.
            if (!FittingInstrument.TinnitusManager.TinnitusPlayPauseManager.IsPlaying)
            {
                strings.Add(UITranslator.GetString(ProFitStringKeys.Mute_Indicator_Outside_Hearing_Aid_Is_Muted));
            }
        }
    }
}
