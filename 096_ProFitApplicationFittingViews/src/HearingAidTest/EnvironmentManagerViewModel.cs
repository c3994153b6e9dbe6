/*
 * Builds the list of adaptive environment features shown on the environment manager sub-tab and
 * rebuilds it whenever the relevant context changes. Each rebuild asks the base class to refresh
 * one binaural composite view model per feature. It passes a factory and a per-instrument getter,
 * and each getter reads that feature's adjustment from the instrument's current preset. Every
 * non-null result that passes its feature-support check becomes an AdaptiveFeature with a title, a
 * key string and a tooltip. Rebuilds run when the view is activated, when the side changes, when
 * the test mode changes and, while the view is active, when the current memory index changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.HearingAidTest.Adjustments.Factories;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

// ReSharper disable ConvertIfStatementToNullCoalescingExpression
// ReSharper disable ConvertIfStatementToNullCoalescingAssignment

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// Exposes one composite adjustment view model per environment feature, plus AdaptiveFeatures,
    /// the bindable list that wraps those view models for display.
    /// </summary>
    public class EnvironmentManagerViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Used by the getters to build localized undo texts, either through
        /// AcousticAnalyzerAdjustmentHelpers or directly for the AFI undo text.
        /// </summary>
        protected readonly IWinningTranslatedSynonymProvider _wtsp;

        public EnvironmentManagerViewModel(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp, ICurrentMemoryIndexProvider currentMemoryIndexProvider) : base(context)
        {
            this._wtsp = wtsp;
            this.CurrentMemoryIndexProvider = currentMemoryIndexProvider;
        }

        /// <summary>
        /// Source of the CurrentMemoryIndexChanged event. A new memory index changes which preset
        /// the getters read, so the feature list must be rebuilt.
        /// </summary>
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; }

        /// <summary>
        /// The handler is attached before the first refresh, so a memory change that arrives right
        /// after activation still triggers a rebuild. Each call adds the handler again, so every
        /// SetActive needs exactly one matching SetInactive.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Detaching here stops memory-index changes from rebuilding the list while the sub-tab is
        /// not shown.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
            this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
        }

        /// <summary>
        /// The getters run per fitting instrument, so a different side can yield different
        /// adjustments and different visibility checks. The list is therefore rebuilt in full.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            this.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Override of <see cref="AdjustmentFittingViewModel.RefreshAdjustmentViewModels"/> to update all of the environment adjustment view models on the Environment Manager Fitting Sub-Tab.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // The base refresh runs first, and the environment-specific view models are rebuilt
            // after it.
            base.RefreshAdjustmentViewModels();
            this.RefreshEnvironmentAdjustmentViewModels();
        }

        private void RefreshEnvironmentAdjustmentViewModels()
        {
            // The rebuild replaces collections that the view binds to. If the caller is not on the
            // dispatcher thread, the method re-enters itself through InvokeNow and returns at
            // once, so the body runs only once and only on that thread.
            IBeginInvoke beginInvoker = AppController.Instance.BeginInvoke;
            if (beginInvoker.InvokeRequired)
            {
                beginInvoker.InvokeNow(RefreshEnvironmentAdjustmentViewModels);
                return;
            }

            // New collections are created on every refresh instead of clearing the old ones. The
            // views learn of the new instances only through the two OnPropertyChanged calls at the
            // end. Nothing in this method adds to LinkedAdaptiveFeatures, so it stays empty after
            // each refresh.
            this.AdaptiveFeatures = new ObservableCollection<AdaptiveFeature>();
            this.LinkedAdaptiveFeatures = new ObservableCollection<AdaptiveFeature>();

            // RefreshAdjustmentViewModel takes the current view model, a factory and a getter, and
            // returns the view model to keep. The null check below decides whether the feature is
            // listed at all. Quiet has no model-level support check.
            this.QuietFeatureAdjustment = RefreshAdjustmentViewModel(this.QuietFeatureAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR), GetQuietFeatureAdjustment);

            if (this.QuietFeatureAdjustment != null)
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.QuietFeatureAdjustment,
                    UITranslator.GetString(ProFitStringKeys.FittingQuietTitle), "Quiet",
                    UITranslator.GetString(ProFitStringKeys.EnvironmentManagerQuietToolTip)));
            }

            this.VoiceIQFeatureAdjustment = RefreshAdjustmentViewModel(this.VoiceIQFeatureAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR), GetVoiceIQFeatureAdjustment);

            // VoiceIQ is listed only when the composite exists and the fitting model also reports
            // the VoiceIQ feature.
            if (this.VoiceIQFeatureAdjustment != null && SupportsFittingFeature(FittingFeatures.VoiceIQ))
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.VoiceIQFeatureAdjustment,
                                                              GetSynonymFromFittingDataManager(Synonyms.VoiceIQLabel),
                                                              "VoiceIQ", UITranslator.GetString(ProFitStringKeys.FittingVoiceIqToolTip)));
            }

            // This factory, like the transient and music factories, is given the Instruments
            // collection, while the generic option factories take only a BinauralEnablingMode.
            this.MonauralNoiseReductionFeatureAdjustment = RefreshAdjustmentViewModel(this.MonauralNoiseReductionFeatureAdjustment,
                new MonuralNoiseReductionOptionAdjustmentViewModelFactory(Instruments), GetMonauralNoiseReductionFeatureAdjustment);

            // Monaural noise reduction needs both a composite view model and model-level support.
            // Its title comes from the fitting data manager's synonym, not from a fixed string
            // key.
            if (this.MonauralNoiseReductionFeatureAdjustment != null && SupportsFittingFeature(FittingFeatures.MonauralNoiseReduction))
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.MonauralNoiseReductionFeatureAdjustment,
                    GetSynonymFromFittingDataManager(Synonyms.NoiseReductionTomahawk),
                    "Speech in Noise", UITranslator.GetString(ProFitStringKeys.FittingMonauralNoiseReductionToolTip)));
            }

            this.TransientNoiseReductionFeatureAdjustment = RefreshAdjustmentViewModel(this.TransientNoiseReductionFeatureAdjustment,
                new TransientsOptionAdjustmentViewModelFactory(Instruments), GetTransientNoiseReductionAdjustment);

            // Transient noise reduction, wind and mechanical sounds are listed whenever their
            // composite exists, with no extra support check.
            if (this.TransientNoiseReductionFeatureAdjustment != null)
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.TransientNoiseReductionFeatureAdjustment,
                    UITranslator.GetString(ProFitStringKeys.ClassTransientTitle),
                    "TNR", UITranslator.GetString(ProFitStringKeys.FittingTransientToolTip)));
            }

            this.WindFeatureAdjustment = RefreshAdjustmentViewModel(this.WindFeatureAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR), GetWindFeatureAdjustment);

            if (this.WindFeatureAdjustment != null)
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.WindFeatureAdjustment,
                    UITranslator.GetString(ProFitStringKeys.FittingWind), "Wind", UITranslator.GetString(ProFitStringKeys.EnvironmentManagerWindToolTip)));
            }

            this.MechanicalSoundsFeatureAdjustment = RefreshAdjustmentViewModel(this.MechanicalSoundsFeatureAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR), GetMechanicalSoundsFeatureAdjustment);

            if (this.MechanicalSoundsFeatureAdjustment != null)
            {
                // The title comes from the synonym for the current fitting instrument's hearing
                // aid controller. If that instrument has no marketed controller, null is passed as
                // the controller. GetACurrentFittingInstrument's own result is not null-guarded.
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.MechanicalSoundsFeatureAdjustment,
                                                              GetSynonym(Synonyms.MechanicalSounds, GetACurrentFittingInstrument().MarketedHearingAidController?.HearingAidController),
                                                              "MechanicalSounds",
                    UITranslator.GetString(ProFitStringKeys.FittingMechanicalNoiseToolTip)));
            }

            this.MusicFeatureAdjustment = RefreshAdjustmentViewModel(this.MusicFeatureAdjustment,
                new MusicOptionAdjustmentViewModelFactory(Instruments), GetMusicFeatureAdjustment);

            // Music is listed in two cases. The first is when VoiceIQ is supported. The second is
            // when monaural noise reduction is supported and either side exposes an IMusicFeature.
            // Example: VoiceIQ is unsupported, monaural noise reduction is supported and only the
            // right aid has a music component, so Music is listed. If neither side has the
            // component, Music is not listed.
            if (this.MusicFeatureAdjustment != null
                && (SupportsFittingFeature(FittingFeatures.VoiceIQ)
                    || (SupportsFittingFeature(FittingFeatures.MonauralNoiseReduction) && this.SupportsDedicatedMusic())))
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.MusicFeatureAdjustment,
                    UITranslator.GetString(ProFitStringKeys.FittingMusic), "Music",
                    UITranslator.GetString(ProFitStringKeys.FittingMusicToolTip)));
            }

            this.DirectionalityFeatureAdjustment = RefreshAdjustmentViewModel(this.DirectionalityFeatureAdjustment,
                new OptionAdjustmentViewModelFactory<DirectionalityMode>(BinauralEnablingMode.OR), GetDirectionalityFeatureAdjustment);

            // Directionality is listed only if at least one instrument's circuit configuration is
            // directional, in addition to the composite being non-null.
            if (this.SupportsDirectionality() && this.DirectionalityFeatureAdjustment != null)
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.DirectionalityFeatureAdjustment,
                    UITranslator.GetString(ProFitStringKeys.FittingDirectionality), "Directionality",
                    UITranslator.GetString(ProFitStringKeys.FittingDirectionalityToolTip)));
            }

            // AFI is handled a little different than the rest of the features due to it being visible when its mode is set to high, but no longer enabled
            this.AFIFeatureAdjustment = RefreshAdjustmentViewModel(this.AFIFeatureAdjustment,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<FeedbackCancellationMode>(), GetAFIFeatureAdjustment);

            // AFI uses the visibility-enabled factory and has no model-level support check. Apart
            // from the null composite, nothing prevents it from being listed.
            if (this.AFIFeatureAdjustment != null)
            {
                this.AdaptiveFeatures.Add(new AdaptiveFeature(this.AFIFeatureAdjustment,
                                                              GetSynonym(Synonyms.AFI, GetACurrentFittingInstrument().MarketedHearingAidController?.HearingAidController),
                    "AFI", UITranslator.GetString(ProFitStringKeys.FittingFeedbackCancellationToolTip)));
            }

            this.FrequencyTranslationFeatureAdjustment = RefreshAdjustmentViewModel(this.FrequencyTranslationFeatureAdjustment,
               new OptionAdjustmentViewModelFactory<bool>(BinauralEnablingMode.OR), GetFrequencyTranslationFeatureAdjustment);
            
            if(this.FrequencyTranslationFeatureAdjustment !=null)
            {
                // Frequency translation uses AdaptiveFeatureWithSelectionBasedToolTip and passes
                // no tooltip string, unlike the other features.
                this.AdaptiveFeatures.Add(new AdaptiveFeatureWithSelectionBasedToolTip(this.FrequencyTranslationFeatureAdjustment,
                    UITranslator.GetString(ProFitStringKeys.FittingFrequencyTranslation), "FrequencyTranslation"));
            }


            // The two collection properties are plain auto-properties that raise no notification
            // on assignment. Without these calls, the bound views would keep showing the previous
            // collection instances.
            this.OnPropertyChanged(nameof(this.AdaptiveFeatures));
            this.OnPropertyChanged(nameof(this.LinkedAdaptiveFeatures));
        }

        /// <summary>
        /// The collection of the ON-SCREEN DISPLAY features
        /// </summary>
        public ObservableCollection<AdaptiveFeature> AdaptiveFeatures { get; set; }

        /// <summary>
        /// The collection of the LINKED features to be controlled only in Hardware mode, will not appear on the UI
        /// </summary>
        public ObservableCollection<AdaptiveFeature> LinkedAdaptiveFeatures { get; set; }

        /// <summary>
        /// The synonym is resolved on every read, so the name follows whatever the fitting data
        /// manager currently holds.
        /// </summary>
        public string ManagerDisplayName => this.GetSynonymFromFittingDataManager(Synonyms.EnvironmentManager);

        /// <summary>
        /// Goes through the session's fitting data manager instead of the injected _wtsp, and
        /// passes false as the second argument, as every synonym lookup in this class does.
        /// </summary>
        private string GetSynonymFromFittingDataManager(Synonyms key)
        {
            return AppController.Instance.SessionController.FittingController.Model.FittingDataManager
                .GetWinningTranslatedSynonym(key,false);
        }

        /// <summary>
        /// The controller may be null when the current instrument has no marketed hearing aid
        /// controller, and it is passed on unchanged.
        /// </summary>
        private string GetSynonym(Synonyms key, IHearingAidController? hac)
        {
            return NGTranslationUtils.GetSynonym(key, hac, false);
        }

        private bool SupportsDirectionality()
        {
            // Returns true if any instrument is directional. A null virtual hearing aid or a null
            // configuration counts as not directional. CircuitConfiguration itself is not
            // null-guarded.
            return this.Instruments.Any(i => i.VirtualHearingAid?.HearingAidConfiguration?.CircuitConfiguration.IsDirectional ?? false );
        }

        /// <summary>
        /// Returns true when the left or the right virtual hearing aid has an IMusicFeature
        /// component. A missing side counts as having none.
        /// </summary>
        private bool SupportsDedicatedMusic()
        {
            try
            {
                var leftMusicFeature = this.LeftFI?.VirtualHearingAid?.GetComponent<IMusicFeature>();
                var rightMusicFeature = this.RightFI?.VirtualHearingAid?.GetComponent<IMusicFeature>();

                return leftMusicFeature != null || rightMusicFeature != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Support is checked against the fitting model as a whole, not per instrument or per side.
        /// </summary>
        private bool SupportsFittingFeature(FittingFeatures feature)
        {
            return AppController.Instance.SessionController.FittingController.Model.SupportsFeature(feature);
        }


        #region Adaptive Features
        private BinauralOptionAdjustmentCompositeViewModel _quietFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel QuietFeatureAdjustment
        {
            get => this._quietFeatureAdjustment;
            set => this.SetProperty(ref this._quietFeatureAdjustment, value);
        }

        /// <summary>
        /// First reads the Quiet adjustment class for the current preset. If that returns nothing,
        /// it falls back to the Meco feature's expansion for the same preset index. If both are
        /// null, CreateAdjustmentInfo receives null. The undo text is always the Quiet text, even
        /// when the expansion adjustment is used.
        /// </summary>
        private AdjustmentInfo<int>? GetQuietFeatureAdjustment(IFittingInstrument fi)
        {
            var sceneAdaptiveQuietFeature = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.Quiet, fi.VirtualHearingAid, fi.CurrentPresetIndex);

            if (sceneAdaptiveQuietFeature == null)
            {
                // fall back to the expansion adjustment of the current memory
                sceneAdaptiveQuietFeature =
                    fi.VirtualHearingAid.GetComponent<IMecoFeature>()?.FeaturePresets?[fi.CurrentPresetIndex]?.Expansion;
            }

            return CreateAdjustmentInfo(sceneAdaptiveQuietFeature, fi.CurrentPresetIndex, AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.Quiet, this._wtsp));
        }

        private BinauralOptionAdjustmentCompositeViewModel? _voiceIQFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel? VoiceIQFeatureAdjustment
        {
            get => this._voiceIQFeatureAdjustment;
            set => this.SetProperty(ref this._voiceIQFeatureAdjustment, value);
        }

        /// <summary>
        /// VoiceIQ reads the SMNR adjustment class for the current preset and uses the SMNR undo
        /// text.
        /// </summary>
        private AdjustmentInfo<int> GetVoiceIQFeatureAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.SMNR, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex,
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.SMNR, this._wtsp));
        }

        /// <summary>
        /// Reads the MonauralNoiseReduction adjustment class from the current preset. The undo text
        /// comes from the same class type.
        /// </summary>
        private AdjustmentInfo<int> GetMonauralNoiseReductionFeatureAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.MonauralNoiseReduction, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex,
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.MonauralNoiseReduction, this._wtsp));
        }

        private BinauralOptionAdjustmentCompositeViewModel? _monauralNoisereductionFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel MonauralNoiseReductionFeatureAdjustment
        {
            get => this._monauralNoisereductionFeatureAdjustment;
            set => this.SetProperty(ref this._monauralNoisereductionFeatureAdjustment, value);
        }

        private BinauralOptionAdjustmentCompositeViewModel? _musicFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel MusicFeatureAdjustment
        {
            get => this._musicFeatureAdjustment;
            set => this.SetProperty(ref this._musicFeatureAdjustment, value);
        }

        /// <summary>
        /// Reads the Music adjustment class from the current preset, with the matching undo text.
        /// </summary>
        private AdjustmentInfo<int> GetMusicFeatureAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.Music, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex, AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.Music, this._wtsp));
        }

        private BinauralOptionAdjustmentCompositeViewModel _directionalityFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel DirectionalityFeatureAdjustment
        {
            get => this._directionalityFeatureAdjustment;
            set => this.SetProperty(ref this._directionalityFeatureAdjustment, value);
        }

        /// <summary>
        /// Directionality is the only getter typed on DirectionalityMode, which matches the
        /// DirectionalityMode option factory used in the refresh.
        /// </summary>
        private AdjustmentInfo<DirectionalityMode> GetDirectionalityFeatureAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<DirectionalityMode>(AdjustmentClassType.Directionality, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex,
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.Directionality, this._wtsp));
        }

        /// <summary>
        /// The property is declared above its backing field. It behaves the same as the other
        /// feature properties.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel AFIFeatureAdjustment
        {
            get => this._afiFeatureAdjustment;
            set => this.SetProperty(ref this._afiFeatureAdjustment, value);
        }

        private BinauralOptionAdjustmentCompositeViewModel _afiFeatureAdjustment;

        private AdjustmentInfo<FeedbackCancellationMode> GetAFIFeatureAdjustment(IFittingInstrument fi)
        {
            // Reads FeedbackCancellationMode directly from the IFeedbackCancellationFeature preset
            // at the current index. Only a missing component is null-guarded, not FeaturePresets
            // or the indexed preset. The undo text fills the translated template with the feedback
            // canceller synonym, formatted with the invariant culture, and uses the
            // increase/decrease style.
            return CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>()?
                               .FeaturePresets[fi.CurrentPresetIndex].FeedbackCancellationMode, fi.CurrentPresetIndex,
                new AdjustmentUndoTextInfo(
                    string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.MuteAndSwitchRestoreChangesInCompositionUndoText),
                        this._wtsp.GetWinningTranslatedSynonym(Synonyms.FeedbackCancellerName,false)), false, UndoTextTypeOption.IncreaseDecrease));
        }

        private BinauralOptionAdjustmentCompositeViewModel _transientNoiseReductionFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel TransientNoiseReductionFeatureAdjustment
        {
            get => this._transientNoiseReductionFeatureAdjustment;
            set => this.SetProperty(ref this._transientNoiseReductionFeatureAdjustment, value);
        }

        /// <summary>
        /// Reads the TransientNoiseReduction adjustment class from the current preset, with the
        /// matching undo text.
        /// </summary>
        private AdjustmentInfo<int> GetTransientNoiseReductionAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.TransientNoiseReduction, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex,
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.TransientNoiseReduction, this._wtsp));
        }

        private BinauralOptionAdjustmentCompositeViewModel _windFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel WindFeatureAdjustment
        {
            get => this._windFeatureAdjustment;
            set => this.SetProperty(ref this._windFeatureAdjustment, value);
        }

        private AdjustmentInfo<int> GetWindFeatureAdjustment(IFittingInstrument fi)
        {
            // Reads the Wind adjustment class from the current preset, with the matching undo
            // text.
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.Wind, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex, 
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.Wind, this._wtsp));
        }

        private BinauralOptionAdjustmentCompositeViewModel _mechanicalSoundsFeatureAdjustment;

        public BinauralOptionAdjustmentCompositeViewModel MechanicalSoundsFeatureAdjustment
        {
            get => this._mechanicalSoundsFeatureAdjustment;
            set => this.SetProperty(ref this._mechanicalSoundsFeatureAdjustment, value);
        }

        private AdjustmentInfo<int> GetMechanicalSoundsFeatureAdjustment(IFittingInstrument fi)
        {
            // Mechanical sounds are stored under the Machine adjustment class type, which supplies
            // both the adjustment and the undo text.
            return CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(AdjustmentClassType.Machine, fi.VirtualHearingAid, fi.CurrentPresetIndex), fi.CurrentPresetIndex, 
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.Machine, this._wtsp));
        }

        private BinauralOptionAdjustmentCompositeViewModel? _frequencyTranslationFeatureAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel? FrequencyTranslationFeatureAdjustment
        {
            get => this._frequencyTranslationFeatureAdjustment;
            set => this.SetProperty(ref this._frequencyTranslationFeatureAdjustment, value);
        }

        private AdjustmentInfo<bool> GetFrequencyTranslationFeatureAdjustment(IFittingInstrument fi)
        {
            // Reads the bool enable flag of the current frequency translation preset. A null
            // virtual hearing aid or a missing component yields null. The undo text uses the
            // enable/disable style.
            return CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[fi.CurrentPresetIndex].IsFrequencyTranslationEnabled, fi.CurrentPresetIndex,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.FrequencyTranslationToggledInCompositionUndoText), false, UndoTextTypeOption.EnableDisable));
        }

        #endregion

        /// <summary>
        /// A test mode change can alter which adjustments apply, so the whole adjustment set,
        /// including the environment features, is rebuilt.
        /// </summary>
        internal void OnTestModeChanged()
        {
            this.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Runs only while the view is active, between SetActive and SetInactive, and rebuilds
        /// everything for the newly selected memory.
        /// </summary>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object? sender, EventArgs e)
        {
            this.RefreshAdjustmentViewModels();
        }
    }
}
