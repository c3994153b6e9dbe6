namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Application.FittingViews.CommonViewModels;
    using ProFit.Application.MVC;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;
    using ProFit.RemoteProgramming.Args;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.AEC;
    using PRINOZO.VirtualFitting.Features.AudioInput;
    using PRINOZO.VirtualFitting.Features.Directionality;
    using PRINOZO.VirtualFitting.Features.Environments;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

    /// <summary>
    /// Sound Manager view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SoundManagerViewModel : AdjustmentFittingViewModel
    {
        #region Fields

        /// <summary>
        /// The comfort classes - each class for control sound produced by specific sound sources.
        /// This collections contains all instances of the comfort class view models that are created from the platform
        /// settings for the selected instrument.
        /// </summary>
        private ObservableCollection<ComfortClassViewModel> _comfortClasses;

        /// <summary>
        /// The sound enhancment classes - each class for control specific types of sound enhancement.
        /// This collections contains all instances of the soundEnhancment class view models that are created from the platform
        /// settings for the selected instrument.
        /// </summary>
        private ObservableCollection<SoundEnhancementClassViewModel> _soundEnhancementClasses;

        /// <summary>
        /// The directionality classes - each class for control directionality produced by specific sound sources.
        /// This collections contains all instances of the comfort class view models that are created from the platform
        /// settings for the selected instrument.
        /// </summary>
        private ObservableCollection<ComfortClassViewModel> _directionalityClasses;

        /// <summary>
        /// The directionality class.
        /// </summary>
        private DirectionalityComfortClassViewModel _directionalityModeClass;
        
        /// <summary>
        /// The Spatial Adaptation class.
        /// </summary>
        private SpatialAwarenessClassViewModel _spatialAdaptationClass;

        /// <summary>
        /// The comfort classes - each class for control sound Compression speed.
        /// This collections contains all instances of the comfort class view models that are created from the platform
        /// settings for the selected instrument.
        /// </summary>
        private ObservableCollection<FastCompressorClassViewModel> _fastCompressorClasses;

        /// <summary>
        /// The binaural boolean motion optimization adjustment
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _motionOptimizationAdjustment;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundManagerViewModel"/> class.
        /// </summary>
        /// <param name="wtsp"> The winning translated synonym provider. </param>
        /// <param name="context"> The view model context. </param>
        [ImportingConstructor]
        public SoundManagerViewModel(IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context)
            : base(context)
        {
            this.WinningTranslatedSynonymProvider = wtsp;

            this.EditSoundEnhancementDetailsCommand = this.GetNavigationCommand(commands => commands.NavigateToSoundEnhancementDetails);
            this.EditFastCompressorDetailsCommand = this.GetNavigationCommand(commands => commands.NavigateToFastCompressorDetails);
            this.EditComfortDetailsCommand = this.GetNavigationCommand(commands => commands.NavigateToAcousticAnalyzerComfortDetails);
            this.EditDirectionalityDetailsCommand = this.GetNavigationCommand(commands => commands.NavigateToAcousticAnalyzerDirectionalityDetails);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the winning translated synonym provider.
        /// </summary>
        protected IWinningTranslatedSynonymProvider WinningTranslatedSynonymProvider { get; }

        /// <summary>
        /// Gets the command to navigate to the Sound Enhancement details view.
        /// </summary>
        public ICommand EditSoundEnhancementDetailsCommand { get; }

        /// <summary>
        /// Gets the command to navigate to the Fast Compressor details view.
        /// </summary>
        public ICommand EditFastCompressorDetailsCommand { get; }

        /// <summary>
        /// Gets the command to navigate to the Comfort Details view.
        /// </summary>
        public ICommand EditComfortDetailsCommand { get; }

        /// <summary>
        /// Gets the command to navigate to the Directionality Details view.
        /// </summary>
        public ICommand EditDirectionalityDetailsCommand { get; }

        /// <summary>
        /// Gets the list of Preset environment names.
        /// </summary>
        public List<PresetEnvironmentViewModel> PresetEnvironments { get; private set; }

        /// <summary>
        /// Gets or sets the View Model for the Surround Acoustic Comfort control.
        /// </summary>
        public ObservableCollection<ComfortClassViewModel> ComfortClasses
        {
            get
            {
                return this._comfortClasses;
            }

            set
            {
                this.SetProperty(ref this._comfortClasses, value);
            }
        }

        /// <summary>
        /// Gets the number of comfort class settings for the current side.
        /// </summary>
        public int ComfortClassSettingsCount
        {
            get
            {
                // Reads only the first comfort class and its first adjustment, so this throws if
                // ComfortClasses is empty or null. It has no supported check like the other
                // counts. Maximum is the top step, so a range of 0..4 gives 5 settings.
                return CurrentSide.IsSideIncluded(FittingSide.Right) ?
                    ComfortClasses[0].ComfortClassAdjustments[0].RightAdjustment.Maximum + 1 : ComfortClasses[0].ComfortClassAdjustments[0].LeftAdjustment.Maximum + 1;
            }
        }

        /// <summary>
        /// Gets or sets the View Model for the Sound Enhncment control.
        /// </summary>
        public ObservableCollection<SoundEnhancementClassViewModel> SoundEnhancementClasses
        {
            get
            {
                return this._soundEnhancementClasses;
            }

            set
            {
                this.SetProperty(ref this._soundEnhancementClasses, value);
            }
        }

        /// <summary>
        /// Gets the number of sound enhancement settings for the current side, or 0 if sound enhancement is not supported.
        /// </summary>
        public int SoundEnhancementClassSettingsCount
        {
            get
            {
                if (!IsSoundEnhancementSupported)
                {
                    return 0;
                }

                // Relies on IsSoundEnhancementSupported having found a MonauralNoiseReduction
                // class. FirstOrDefault would return null if SoundEnhancementClasses was built
                // before support changed.
                return CurrentSide.IsSideIncluded(FittingSide.Right) ?
                        SoundEnhancementClasses.FirstOrDefault(c => c.ClassType == AdjustmentClassType.MonauralNoiseReduction).ComfortClassAdjustments[0].RightAdjustment.Maximum + 1
                            : SoundEnhancementClasses.FirstOrDefault(c => c.ClassType == AdjustmentClassType.MonauralNoiseReduction).ComfortClassAdjustments[0].LeftAdjustment.Maximum + 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Sound Enhncemnt is supported by the current selected VHA for any supported side.
        /// </summary>
        public bool IsSoundEnhancementSupported
        {
            get
            {
                return this.IsFeatureAvailable<int>(AdjustmentClassType.MonauralNoiseReduction);
            }
        }

        /// <summary>
        /// Gets or sets the View Model for the Directionality control.
        /// </summary>
        public ObservableCollection<ComfortClassViewModel> DirectionalityClasses
        {
            get
            {
                return this._directionalityClasses;
            }

            set
            {
                this._directionalityModeClass = null;
                this._spatialAdaptationClass = null;
                this.SetProperty(ref this._directionalityClasses, value);
                this.OnPropertyChanged(nameof(this.DirectionalityModeClass));
                this.OnPropertyChanged(nameof(this.SpatialAdaptationClass));
            }
        }

        /// <summary>
        /// Gets the directionality mode class.
        /// </summary>
        public DirectionalityComfortClassViewModel DirectionalityModeClass
        {
            get
            {
                // Cached on first read and cleared when DirectionalityClasses is replaced.
                if (this._directionalityModeClass == null)
                {
                    this._directionalityModeClass = this._directionalityClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Directionality) as DirectionalityComfortClassViewModel;
                }

                return this._directionalityModeClass;
            }
        }
       
        /// <summary>
        /// Gets the Spatial Adaptation class.
        /// </summary>
        public SpatialAwarenessClassViewModel SpatialAdaptationClass
        {
            get
            {
                // Same caching as DirectionalityModeClass; cleared when the collection is replaced.
                if (this._spatialAdaptationClass == null)
                {
                    this._spatialAdaptationClass = this._directionalityClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.SpatialAdaptation) as SpatialAwarenessClassViewModel;
                }

                return this._spatialAdaptationClass;
            }
        }

        /// <summary>
        /// Gets the number of directionality settings for the current side, or 0 if directionality is not supported.
        /// </summary>
        public int DirectionalityClassSettingsCount
        {
            get
            {
                if (!this.IsDirectionalitySupported)
                {
                    return 0;
                }

                // Uses DirectionalityClasses[0], which is the directionality tile only because
                // CreateDirectionalityViewModels adds it before spatial awareness.
                return this.CurrentSide.IsSideIncluded(FittingSide.Right) ?
                    DirectionalityClasses[0].ComfortClassAdjustments[0].RightAdjustment.Maximum + 1 : DirectionalityClasses[0].ComfortClassAdjustments[0].LeftAdjustment.Maximum + 1;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether directionality is supported by the current selected VHA.
        /// This checks if there is a feature matching the type requested for any of the supported sides.
        /// </summary>
        public bool IsDirectionalitySupported
        {
            get
            {
                return this.IsFeatureAvailable<DirectionalityMode>(AdjustmentClassType.Directionality);
            }
        }

        /// <summary>
        /// Gets a value indicating whether directionality is supported by the selected VHA for the current fitting side.
        /// </summary>
        public bool IsDirectionalitySupportedForCurrentSide
        {
            get
            {
                return this.IsFeatureAvailable<DirectionalityMode>(AdjustmentClassType.Directionality, this.CurrentSide);
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether Spatial Awareness is supported by the current VHA for any supported side.
        /// </summary>
        public bool IsDnnBasedSpatialAwarenessSupported
        {
            get
            {
                return this.IsFeatureAvailable<bool>(AdjustmentClassType.SpatialAdaptation);
            }
        }

        /// <summary>
        /// Gets a value indicating whether RollOff mode is supported by any VHA for any supported side.
        /// </summary>
        public bool IsRollOffSupported
        {
            get
            {
                // Checks each ear on its own and stops at the first one whose current preset has a
                // roll-off mode. The index is the instrument's current preset, not one of the
                // listed presets.
                foreach (var side in this.SupportedSide.GetSingleDormerex2SideIterator())
                {
                    var fittingInstrument = this.GetInstrument(side);

                    if (fittingInstrument.VirtualHearingAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[fittingInstrument.CurrentPresetIndex]?.LowFrequencyRollOffMode != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the View Model for the Fast Compressor control.
        /// </summary>
        public ObservableCollection<FastCompressorClassViewModel> FastCompressorClasses
        {
            get
            {
                return this._fastCompressorClasses;
            }

            set
            {
                this.SetProperty(ref this._fastCompressorClasses, value);
            }
        }

        /// <summary>
        /// Gets the number of fast compressor settings for the current side, or 0 if the fast compressor is not supported.
        /// </summary>
        public int FastCompressorClassSettingsCount
        {
            get
            {
                if (!this.IsFastCompressorSupported)
                {
                    return 0;
                }

                // Guarded by IsFastCompressorSupported, the same check that decides whether the
                // class is added, so FirstOrDefault finds it as long as the collection is current.
                return CurrentSide.IsSideIncluded(FittingSide.Right) ?
                        FastCompressorClasses.FirstOrDefault(c => c.ClassType == AdjustmentClassType.FastCompressorStrength).ComfortClassAdjustments[0].RightAdjustment.Maximum + 1
                            : FastCompressorClasses.FirstOrDefault(c => c.ClassType == AdjustmentClassType.FastCompressorStrength).ComfortClassAdjustments[0].LeftAdjustment.Maximum + 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Fast Compressor Speed is supported by the current VHA for any supported side.
        /// </summary>
        public bool IsFastCompressorSupported
        {
            get
            {
                return this.IsFeatureAvailable<int>(AdjustmentClassType.FastCompressorStrength);
            }
        }

        /// <summary>
        /// Gets a value indicating whether Fast Compressor Speed is supported by the selected VHA for the current fitting side.
        /// </summary>
        public bool IsFastCompressorSupportedForCurrentSide
        {
            get
            {
                return this.IsFeatureAvailable<int>(AdjustmentClassType.FastCompressorStrength, this.CurrentSide);
            }
        }

        /// <summary>
        /// Gets the label for Fast Compressor Speed with winning translated synonym.
        /// </summary>
        public string FastCompressorLabel
        {
            get
            {
                return this.WinningTranslatedSynonymProvider.GetWinningTranslatedSynonym(Synonyms.FastCompressionSpeed, false);
            }
        }

        /// <summary>
        /// Gets the current value of the motion optimization adjustment for the current fitting side.
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel MotionOptimizationAdjustment
        {
            get
            {
                return this._motionOptimizationAdjustment;
            }

            private set
            {
                this.SetProperty(ref this._motionOptimizationAdjustment, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether motion based optimization is enabled
        /// for the current fitting side.
        /// </summary>
        public bool IsMotionBasedOptimizationEnabledForCurrentSide
        {
            get
            {
                // If left or right adjustment is supported for the selected
                // fitting side, we can report whether the adjustment is enabled.
                return this.GetMotionOptimizationAdjustment(this.CurrentSide)?.Enabled ?? false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the enable Motion Based Optimization
        /// adjustment is only supported on the right side.
        /// </summary>
        public bool IsMotionOptimizationRightSideOnly
        {
            get
            {
                // Each lookup checks only the requested side, so a null result means that ear
                // lacks the adjustment.
                var right = this.GetMotionOptimizationAdjustment(FittingSide.Right);
                var left = this.GetMotionOptimizationAdjustment(FittingSide.Left);

                // Right side is only supported when right adjustment value is not null
                // and left adjustment is null
                return !SupportedSide.IsSingleSide() && right != null && left == null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the enable Motion Based Optimization
        /// adjustment is only supported on the left side.
        /// </summary>
        public bool IsMotionOptimizationLeftSideOnly
        {
            get
            {
                var right = this.GetMotionOptimizationAdjustment(FittingSide.Right);
                var left = this.GetMotionOptimizationAdjustment(FittingSide.Left);

                // Left side is only supported when right adjustment value is null
                // and left adjustment is not null
                return !SupportedSide.IsSingleSide() && right == null && left != null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the destinations custom memories have been enabled.
        /// </summary>
        [Import("AllowCustomMemoriesInSoundManager", AllowDefault = true)]
        public bool DisplayCustomMemories { get; set; }

        /// <summary>
        /// Gets or sets the prompt used for frequency lowering setting conflicts.
        /// </summary>
        [Import]
        public IPromptForSettingConflict PromptForFrequencyLoweringSettingConflict { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the adjustment view models and the preset environments.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // The base refresh runs first so shared adjustment state is current before the motion
            // adjustment and preset rows are rebuilt.
            base.RefreshAdjustmentViewModels();
            this.MotionOptimizationAdjustment = this.RefreshAdjustmentViewModel(
                this.MotionOptimizationAdjustment,
                new BooleanAdjustmentViewModelFactory(),
                this.GetMotionOptimizationAdjustmentInfo);

            // Preset rows also depend on CurrentSide and the loaded presets, so they are rebuilt
            // on every adjustment refresh.
            this.RefreshPresetEnvironments();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets the motion based optimization adjustment information for the provided fitting instrument.
        /// </summary>
        /// <param name="fi">The fitting instrument that potentially has the adjustment.</param>
        /// <returns>An AdjustmentInfo class filled with motion based optimization adjustment information.</returns>
        private AdjustmentInfo<bool> GetMotionOptimizationAdjustmentInfo(IFittingInstrument fi)
        {
            // The null-conditionals give a null adjustment when the aid or the feature is missing.
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.ImuMotionAdaptationEnabled,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.IDS_K_ENABLE_MOTION_BASED_OPTIMIZATION), false, UndoTextTypeOption.EnableDisable),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.EnableMotionBasedOptimization));
        }

        /// <summary>
        /// Gets the motion optimization adjustment for the requested side, if it is supported for said side
        /// </summary>
        /// <param name="requestedSide">Right, Left, or Both. Determines what side(s) adjustment will be pulled from.</param>
        /// <returns>The motion optimization adjustment, if it is supported for the requested side.</returns>
        private IAdjustment<bool> GetMotionOptimizationAdjustment(FittingSide requestedSide)
        {
            // For Both this returns the first ear that has the adjustment, so the left ear's value
            // may never be read when the right ear has it.
            var fittingInstruments = this.Instruments.ViewFrom(requestedSide);
            foreach (var fi in fittingInstruments)
            {
                var motionOptimizationAdjustment = fi.VirtualHearingAid?.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                    ?.ImuMotionAdaptationEnabled;
                if (motionOptimizationAdjustment != null)
                {
                    return motionOptimizationAdjustment;
                }
            }

            return null;
        }

        /// <summary>
        /// Hook for when the side changes.
        /// </summary>
        /// <param name="e">The EventArgs.</param>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            // Config says right-only, but we support both sides, so this OnPropertyChange is needed for display control that is dependent on a side change
            this.OnPropertyChanged(nameof(this.IsFastCompressorSupportedForCurrentSide));
            this.OnPropertyChanged(nameof(this.IsDirectionalitySupportedForCurrentSide));
            
            // Advanced Environment Classification options
            this.OnPropertyChanged(nameof(this.IsMotionBasedOptimizationEnabledForCurrentSide));
        }

        /// <summary>
        /// Fired when the main window or parent control is displayed.
        /// </summary>
        protected override void SetActive()
        {
            // Child classes are built before the count notifications below, because those getters
            // index into the new collections.
            this.CreateChildViewModels();
            this.OnPropertyChanged(nameof(this.ComfortClassSettingsCount));
            this.OnPropertyChanged(nameof(this.SoundEnhancementClassSettingsCount));
            this.OnPropertyChanged(nameof(this.FastCompressorClassSettingsCount));
            this.OnPropertyChanged(nameof(this.DirectionalityClassSettingsCount));

            // Config says right-only, but we support both sides, so this OnPropertyChange is needed for display control that is dependent on a side change
            this.OnPropertyChanged(nameof(this.IsFastCompressorSupportedForCurrentSide));
            this.OnPropertyChanged(nameof(this.IsDirectionalitySupportedForCurrentSide));
            
            // Advanced Environment Classification options
            this.OnPropertyChanged(nameof(this.IsMotionBasedOptimizationEnabledForCurrentSide));

            // Subscribes before base.SetActive; RefreshPresetEnvironments unsubscribes first, so
            // the handlers are not doubled.
            this.RefreshPresetEventSubscriptions(true);

            // Only ears with a virtual aid have their BestFitter hooked; SetInactive checks the
            // same condition so the two stay paired.
            if (this.RightFI.VirtualHearingAid != null)
            {
                this.RightFI.BestFitter.BestFitComplete += this.OnBestFitComplete;
            }

            if (this.LeftFI.VirtualHearingAid != null)
            {
                this.LeftFI.BestFitter.BestFitComplete += this.OnBestFitComplete;
            }

            base.SetActive();
        }

        /// <summary>
        /// Fired whenever the main window or parent control is hidden.
        /// </summary>
        protected override void SetInactive()
        {
            // Calls the base first, then deactivates the children and detaches the handlers added
            // in SetActive.
            base.SetInactive();

            // Assumes SetActive has run, because these collections are null until
            // CreateChildViewModels is called.
            foreach (var fcc in this.FastCompressorClasses)
            {
                fcc.IsActive = false;
            }

            foreach (var sec in this.SoundEnhancementClasses)
            {
                sec.IsActive = false;
            }

            foreach (var cc in this.ComfortClasses)
            {
                cc.IsActive = false;
            }

            foreach (var dc in this.DirectionalityClasses)
            {
                dc.IsActive = false;
            }

            if (this.RightFI.VirtualHearingAid != null)
            {
                this.RightFI.BestFitter.BestFitComplete -= this.OnBestFitComplete;
            }

            if (this.LeftFI.VirtualHearingAid != null)
            {
                this.LeftFI.BestFitter.BestFitComplete -= this.OnBestFitComplete;
            }

            // Unsubscribes with the current side, which must match the side used when subscribing.
            this.RefreshPresetEventSubscriptions(false);
        }

        /// <summary>
        /// Creates the child view models.
        /// </summary>
        protected void CreateChildViewModels()
        {
            // Each Create method replaces its collection, so the view rebinds to new instances.
            // Instances from earlier runs are not deactivated here.
            this.CreateSoundEnhancementClassViewModels();

            this.CreateFastCompressorClassViewModels();

            this.CreateComfortClassViewModels();

            this.CreateDirectionalityViewModels();

            // Comfort and directionality classes are activated here; sound enhancement and fast
            // compressor classes activate themselves in their own Create methods.
            if(this.ComfortClasses?.Count > 0)
            {
                foreach (var comfortClass in this.ComfortClasses)
                {
                    comfortClass.IsActive = true;
                }
            }

            if(this.DirectionalityClasses?.Count > 0)
            {
                foreach (var directionalityClass in this.DirectionalityClasses)
                {
                    directionalityClass.IsActive = true;
                }
            }
        }

        /// <summary>
        /// When the BestFit operation is complete, update the classes.
        /// </summary>
        /// <param name="sender"> The view model. </param>
        /// <param name="e"> The event args. </param>
        private void OnBestFitComplete(object sender, EventArgs e)
        {
            // Rebuilds the tiles so they show the values the best fit wrote. The preset rows are
            // not rebuilt here.
            this.CreateChildViewModels();
        }

        /// <summary>
        /// Gets a value indicating whether the requested feature is available for any of the supported sides.
        /// </summary>
        /// <typeparam name="T">Type of the feature value.</typeparam>
        /// <param name="classType">Type of sound manager tile to display.</param>
        /// <returns>true if the requested feature is available for any supported side, otherwise false.</returns>
        private bool IsFeatureAvailable<T>(AdjustmentClassType classType)
        {
            // Availability on any supported side counts, so a tile appears even when only one ear
            // has the feature.
            return this.IsFeatureAvailable<T>(classType, this.SupportedSide);
        }

        /// <summary>
        /// Gets a value indicating whether the requested feature is available for requested side.
        /// </summary>
        /// <typeparam name="T">Type of the adjustment value.</typeparam>
        /// <param name="classType">Type of sound manager tile to display.</param>
        /// <param name="sideToUse">The side to use when evaluating the feature availability.</param>
        /// <returns>true if the requested feature is available for requested side, otherwise false.</returns>
        private bool IsFeatureAvailable<T>(AdjustmentClassType classType, FittingSide sideToUse)
        {
            return sideToUse.GetSingleDormerex2SideIterator().Any(side =>
            {
                var fittingInstrument = this.GetInstrument(side);
                // Ears without a virtual aid are skipped; the adjustment is looked up in the ear's
                // current preset only.
                return fittingInstrument.VirtualHearingAid != null &&
                    AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<T>(classType, fittingInstrument.VirtualHearingAid, fittingInstrument.CurrentPresetIndex) != null;
            });
        }

        /// <summary>
        /// Sets the sound enhancemnt view model for the current instruments.
        /// </summary>
        private void CreateSoundEnhancementClassViewModels()
        {
            this.SoundEnhancementClasses = new ObservableCollection<SoundEnhancementClassViewModel>();
            
            // The order of these checks sets the tile order in the view.
            if (this.IsFeatureAvailable<bool>(AdjustmentClassType.BinauralNoiseReduction))
            {
                this.SoundEnhancementClasses.Add(new BinauralNoiseReductionClassViewModel(this.DisplayCustomMemories, this.PromptForFrequencyLoweringSettingConflict, this.WinningTranslatedSynonymProvider, this.ViewModelContext));
            }

            if (this.IsFeatureAvailable<int>(AdjustmentClassType.MonauralNoiseReduction))
            {
                this.SoundEnhancementClasses.Add(new MonauralNoiseReductionClassViewModel(this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext));
            }

            if (this.IsFeatureAvailable<int>(AdjustmentClassType.Quiet))
            {
                this.SoundEnhancementClasses.Add(new SoundEnhancementClassViewModel(AdjustmentClassType.Quiet, this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext));
            }

            if(this.SoundEnhancementClasses?.Count > 0)
            {
                foreach (var soundEnhancementClass in this.SoundEnhancementClasses)
                {
                    soundEnhancementClass.IsActive = true;
                }
            }
        }

        /// <summary>
        /// Sets the fast compressor speed view models for the current instruments.
        /// </summary>
        private void CreateFastCompressorClassViewModels()
        {
            this.FastCompressorClasses = new ObservableCollection<FastCompressorClassViewModel>();

            if (this.IsFeatureAvailable<int>(AdjustmentClassType.FastCompressorStrength))
            {
                this.FastCompressorClasses.Add(new FastCompressorClassViewModel(this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext));
            }

            if (this.FastCompressorClasses?.Count > 0)
            {
                foreach (var fastCompressorClass in this.FastCompressorClasses)
                {
                    fastCompressorClass.IsActive = true;
                }
            }
        }

        /// <summary>
        /// Sets the comfort view models for the current instruments.
        /// </summary>
        private void CreateComfortClassViewModels()
        {
            this.ComfortClasses = new ObservableCollection<ComfortClassViewModel>();

            // The trailing AdjustmentClassType arguments are passed through as given. Wind and
            // Machine have an E2E type; transient noise passes only None.
            if (this.IsFeatureAvailable<int>(AdjustmentClassType.TransientNoiseReduction))
            {
                this.ComfortClasses.Add(new SoundManagerAdjustmentClassViewModel(AdjustmentClassType.TransientNoiseReduction, this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext, AdjustmentClassType.None));
            }

            if (this.IsFeatureAvailable<int>(AdjustmentClassType.Wind))
            {
                this.ComfortClasses.Add(new ComfortClassViewModel(AdjustmentClassType.Wind, this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext, AdjustmentClassType.WindE2E, AdjustmentClassType.None));
            }

            if (this.IsFeatureAvailable<int>(AdjustmentClassType.Machine))
            {
                this.ComfortClasses.Add(new ComfortClassViewModel(AdjustmentClassType.Machine, this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext, AdjustmentClassType.MachineE2E, AdjustmentClassType.None));
            }

            if (this.IsFeatureAvailable<int>(AdjustmentClassType.Music))
            {
                this.ComfortClasses.Add(new SoundManagerAdjustmentClassViewModel(AdjustmentClassType.Music, this.DisplayCustomMemories, this.WinningTranslatedSynonymProvider, this.ViewModelContext, AdjustmentClassType.MusicE2E));
            }
        }

        /// <summary>
        /// Sets the directionality view models for the current instruments.
        /// </summary>
        private void CreateDirectionalityViewModels()
        {
            this.DirectionalityClasses = new ObservableCollection<ComfortClassViewModel>();

            // Directionality must be added first; DirectionalityClassSettingsCount reads index 0.
            if (this.IsDirectionalitySupported)
            {
                this.DirectionalityClasses.Add(new DirectionalityComfortClassViewModel(this.DisplayCustomMemories, this.PromptForFrequencyLoweringSettingConflict, this.WinningTranslatedSynonymProvider, this.ViewModelContext));
            }

            if (this.IsDnnBasedSpatialAwarenessSupported)
            {
                this.DirectionalityClasses.Add(new SpatialAwarenessClassViewModel(this.DisplayCustomMemories, this.PromptForFrequencyLoweringSettingConflict, this.WinningTranslatedSynonymProvider, this.ViewModelContext));
            }
        }

        /// <summary>
        /// Refreshes the preset environment classes.
        /// </summary>
        private void RefreshPresetEnvironments()
        {
            // Rebuilds the whole list on each call and publishes it only at the end, so bindings
            // see one change, not one per preset. When the view is inactive the list stays empty.
            var presetEnvironments = new List<PresetEnvironmentViewModel>();

            // Make sure we don't double up on subscribers
            this.RefreshPresetEventSubscriptions(false);

            // If not active, just clear out preset environments, it won't be displayed anyway
            if (this.IsActive)
            {
                var rightIncluded = this.CurrentSide.IsSideIncluded(FittingSide.Right);
                var leftIncluded = this.CurrentSide.IsSideIncluded(FittingSide.Left);

                IEnumerable<int> presetIndices = null;
                if (this.DisplayCustomMemories)
                {
                    presetIndices = FittingInstrumentUtils.GetEditablePresetIndicesForAllInstruments(rightIncluded ? this.RightFI : null, leftIncluded ? this.LeftFI : null);
                }
                else
                {
                    presetIndices = PresetUtils.GetVisiblePresetIndicesForAllInstruments(rightIncluded ? this.RightFI.VirtualHearingAid : null, leftIncluded ? this.LeftFI.VirtualHearingAid : null);
                }

                foreach (var index in presetIndices)
                {
                    // PresetIndex is shown one-based: internal index 0 becomes the text "1", index
                    // 3 becomes "4".
                    var pevm = new PresetEnvironmentViewModel
                               {
                                   CurrentSide = this.CurrentSide,
                                   PresetIndex = (index + 1).ToString(CultureInfo.CurrentCulture)
                               };

                    var cellViewModel = new AcousticAnalyzerCellViewModel
                                        {
                                            ToolTip = string.Empty,
                                            ToolTipEnabled = false,
                                            RightToolTip = string.Empty,
                                            RightToolTipEnabled = false,
                                            LeftToolTip = string.Empty,
                                            LeftToolTipEnabled = false
                                        };

                    // An excluded side keeps an empty name and counts as found, so in Both mode
                    // only a side whose preset slot is null produces a one-sided cell.
                    var rightEnvironmentName = string.Empty;
                    var rightSideFound = true;
                    if (rightIncluded)
                    {
                        var rightCurrentPreset = this.RightFI.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[index];
                        if (rightCurrentPreset != null)
                        {
                            var isCustomPreset = PresetUtils.IsCustomPreset(this.RightFI.VirtualHearingAid, index);

                            // Set by the right side first and then overwritten by the left side
                            // when both are included, so the left ear decides the custom flag for
                            // a binaural row.
                            pevm.IsCustomPreset = isCustomPreset;

                            // it is enough to check right side, because this is enforced by PresetDataValidationUtil
                            var isTransmitter = PresetUtils.GetAudioInputFeaturePreset(this.RightFI.VirtualHearingAid, index)?.Ear2EarPhoneStreamingMode?.Position ==
                                                PhoneStreamingMode.Transmitter;

                            // A custom preset shows the name of the custom program currently
                            // loaded for that ear instead of the localized environment name, so
                            // every custom slot on this ear shows the same loaded name.
                            rightEnvironmentName = isCustomPreset ? this.RightFI.CloudInformation.CurrentlyLoadedCustomPresetName : PresetUtils.GetLocalizedName(rightCurrentPreset.Environment.Position, this.RightFI.VirtualHearingAid, index, isTransmitter);
                            // OR-ed so that a preset counts as auto-streaming if either ear lists
                            // it; the left block adds to this result and does not replace it.
                            pevm.IsAutoStreamingPreset = pevm.IsAutoStreamingPreset || this.RightFI.VirtualHearingAid.PresetConfiguration.AutoStreamingPresets.Contains(index);
                        }
                        else
                        {
                            rightSideFound = false;
                        }
                    }

                    var leftEnvironmentName = string.Empty;
                    var leftSideFound = true;
                    if (leftIncluded)
                    {
                        var leftCurrentPreset = this.LeftFI.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[index];
                        if (leftCurrentPreset != null)
                        {
                            var isCustomPreset = PresetUtils.IsCustomPreset(this.LeftFI.VirtualHearingAid, index);

                            // Overwrites the value set by the right side; see the note on the
                            // right side.
                            pevm.IsCustomPreset = isCustomPreset;
                            var isTransmitter = PresetUtils.GetAudioInputFeaturePreset(this.LeftFI.VirtualHearingAid, index)?.Ear2EarPhoneStreamingMode?.Position ==
                                                PhoneStreamingMode.Transmitter;
                            leftEnvironmentName = isCustomPreset ? this.LeftFI.CloudInformation.CurrentlyLoadedCustomPresetName : PresetUtils.GetLocalizedName(leftCurrentPreset.Environment.Position, this.LeftFI.VirtualHearingAid, index, isTransmitter);
                            pevm.IsAutoStreamingPreset = pevm.IsAutoStreamingPreset || this.LeftFI.VirtualHearingAid.PresetConfiguration.AutoStreamingPresets.Contains(index);
                        }
                        else
                        {
                            leftSideFound = false;
                        }
                    }

                    // In Both mode equal names collapse into one normal cell, a slot present on
                    // one ear only shows that ear, and anything else shows both names as mixed.
                    // Two empty names count as equal and give a normal cell with empty text.
                    if (this.CurrentSide == FittingSide.Binaural)
                    {
                        if (rightEnvironmentName == leftEnvironmentName)
                        {
                            cellViewModel.ShowNormal = true;
                            cellViewModel.Text = rightEnvironmentName;
                        }
                        else if (rightSideFound && !leftSideFound)
                        {
                            cellViewModel.ShowRightOnly = true;
                            cellViewModel.RightText = rightEnvironmentName;
                        }
                        else if (!rightSideFound && leftSideFound)
                        {
                            cellViewModel.ShowLeftOnly = true;
                            cellViewModel.LeftText = leftEnvironmentName;
                        }
                        else
                        {
                            cellViewModel.ShowMixed = true;
                            cellViewModel.RightText = rightEnvironmentName;
                            cellViewModel.LeftText = leftEnvironmentName;
                        }
                    }
                    else if (this.CurrentSide == FittingSide.Right)
                    {
                        cellViewModel.ShowNormal = true;
                        cellViewModel.Text = rightEnvironmentName;
                    }
                    else if (this.CurrentSide == FittingSide.Left)
                    {
                        cellViewModel.ShowNormal = true;
                        cellViewModel.Text = leftEnvironmentName;
                    }

                    pevm.CellViewModel = cellViewModel;
                    presetEnvironments.Add(pevm);
                }

                // Subscribes again only while active, after the unsubscribe at the top, so
                // repeated refreshes keep a single handler per environment.
                this.RefreshPresetEventSubscriptions(true);
            }

            this.PresetEnvironments = presetEnvironments;
            this.OnPropertyChanged(nameof(this.PresetEnvironments));
        }

        /// <summary>
        /// Refreshs the preset event subscriptions.
        /// </summary>
        /// <param name="subscribe"> True to subscribe; false to unsubscribe. </param>
        private void RefreshPresetEventSubscriptions(bool subscribe)
        {
            // Must use the same side and index set as the matching subscribe call. If CurrentSide
            // or the editable presets change between subscribe and unsubscribe, handlers on
            // presets no longer in the set stay attached.
            var leftIncluded = this.CurrentSide.IsSideIncluded(FittingSide.Left);
            var rightIncluded = this.CurrentSide.IsSideIncluded(FittingSide.Right);

            // Always uses the editable preset indices, whatever DisplayCustomMemories is set to,
            // so the events watched can differ from the presets listed.
            var presetIndices = FittingInstrumentUtils.GetEditablePresetIndicesForAllInstruments(rightIncluded ? this.RightFI : null, leftIncluded ? this.LeftFI : null);
            foreach (var index in presetIndices)
            {
                if (rightIncluded)
                {
                    var rightCurrentPreset = this.RightFI.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[index];
                    if (rightCurrentPreset != null)
                    {
                        if (subscribe)
                        {
                            rightCurrentPreset.Environment.PositionChanged += this.Environment_PositionChanged;
                            rightCurrentPreset.Environment.EnabledChanged += this.Environment_EnabledChanged;
                        }
                        else
                        {
                            rightCurrentPreset.Environment.PositionChanged -= this.Environment_PositionChanged;
                            rightCurrentPreset.Environment.EnabledChanged -= this.Environment_EnabledChanged;
                        }
                    }
                }

                if (leftIncluded)
                {
                    var leftCurrentPreset = this.LeftFI.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[index];
                    if (leftCurrentPreset != null)
                    {
                        if (subscribe)
                        {
                            leftCurrentPreset.Environment.PositionChanged += this.Environment_PositionChanged;
                            leftCurrentPreset.Environment.EnabledChanged += this.Environment_EnabledChanged;
                        }
                        else
                        {
                            leftCurrentPreset.Environment.PositionChanged -= this.Environment_PositionChanged;
                            leftCurrentPreset.Environment.EnabledChanged -= this.Environment_EnabledChanged;
                        }
                    }
                }
            }

            // The cloud preset handler is subscribed once per call, not once per preset; removing
            // a handler that is not attached is a no-op for .NET events.
            if (subscribe)
            {
                AppController.Instance.CloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument += this.CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;
                return;
            }

            AppController.Instance.CloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument -= this.CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;
        }

        /// <summary>
        /// Update the comfort, sound enhancement, fast compressor speed, and directionality classes when a cloud
        /// preset is loaded into the current instrument.
        /// </summary>
        /// <param name="sender"> The service sending the event. </param>
        /// <param name="e"> The event args. </param>
        private void CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument(object sender, CustomPresetLoadedIntoCurrentInstrumentEventArgs e)
        {
            // Recreate each class and update so that the default values in the environments are reflected in the sound manager.
            this.CreateChildViewModels();
            this.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// When an environment is enabled or disabled, update the tiles and environments.
        /// </summary>
        /// <param name="sender"> The feature preset's environment. </param>
        /// <param name="e"> The event args. </param>
        private void Environment_EnabledChanged(object sender, EventArgs e)
        {
            // Refresh the sound enhancement classes that use this environment.
            foreach (var sec in this.SoundEnhancementClasses)
            {
                sec.RefreshForPresetEnabledChange();
            }

            // Refresh the comfort classes that use this environment.
            foreach (var comfort in this.ComfortClasses)
            {
                comfort.RefreshForPresetEnabledChange();
            }

            // Refresh the directionality classes that use this environment.
            foreach (var directionality in this.DirectionalityClasses)
            {
                directionality.RefreshForPresetEnabledChange();
            }
        }

        /// <summary>
        /// When an environment position changes, update the tiles and environments.
        /// </summary>
        /// <param name="sender"> The feature preset's environment. </param>
        /// <param name="e"> The <see cref="PositionChangedEventArgs{T}"/>. </param>
        private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // A changed environment may change names and tile values, so the sound enhancement
            // tiles and the preset rows are refreshed, but not the comfort or directionality
            // tiles.
            foreach (var sec in this.SoundEnhancementClasses)
            {
                sec.RefreshForPresetEnabledChange();
            }

            this.RefreshPresetEnvironments();
        }
        #endregion
    }
}
