namespace ProFit.Application.FittingViews.Memories
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Meco;
    using PRINOZO.VirtualFitting.Features.RemoteProgramming;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Application.FittingViews.CommonViewModels;
    using ProFit.Application.MVC;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    /// <summary>
    /// ViewModel used to control and display the memory adjustments.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MemoryStandardViewModel : AdjustmentFittingViewModel
    {
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
        private bool _isShowingCurrentEnvironmentOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryStandardViewModel" /> class.
        /// </summary>
        /// <param name="displayServices">The display services.</param>
        /// <param name="currentMemoryIndexProvider">The provider which provides indices for what memory is current.</param>
        /// <param name="context">The view model context.</param>
        [ImportingConstructor]
        public MemoryStandardViewModel(IDisplayServices displayServices, ICurrentMemoryIndexProvider currentMemoryIndexProvider, IFittingViewModelContext context)
            : base(context)
        {
            // Streaming flags are read from a single current instrument and then applied to the
            // memories of both ears.
            IVirtualHearingAid? vha = this.GetACurrentFittingInstrument().VirtualHearingAid;

            // First create a list of all editable presets for all fitting instruments
            var indices = PresetUtils.GetAllEditablePresetsForAllInstruments(false, LeftFI.VirtualHearingAid, false, RightFI.VirtualHearingAid).ToList();
            var envs = new ObservableCollection<MemoryEnvironmentViewModel>();
            var baseEnvs = new ObservableCollection<MemoryEnvironmentViewModel>();

            // Iterate over the list, creating a MemEnvVM for each.
            foreach (var i in indices)
            {
                var env = new MemoryEnvironmentViewModel(i, displayServices, currentMemoryIndexProvider, context);

                // Add the memory state to streaming/tracking memories
                if (FeatureUtils.HasVisibleAutoStreamingMemory(vha))
                {
                    env.IsAutoStreamingMemory = vha.PresetConfiguration.AutoStreamingPresets.Contains(i);
                    // Only preset index 5 can be flagged as auto-switch, and only when it is also
                    // an auto-streaming preset.
                    env.IsAutoSwitchMemory = vha.PresetConfiguration.AutoStreamingPresets.Contains(i) && (i == 5);
                }

                envs.Add(env);
                // Indices 0 to 3 form the base set; higher indices are kept only in the full list.
                if (i < 4)
                {
                    // The last 2 memories (phone, loop) shouldn't be shown in the time freezer. Only in the MemoryLinkedToolPage.
                    baseEnvs.Add(env);
                }
            }

            this.MemoryEnvironmentViewModels = envs;
            this.BaseMemoryEnvironmentViewModels = baseEnvs;

            // A custom cloud memory needs three things on the same instrument: mobile presets,
            // remote programming support and cloud information.
            bool Predicate(IFittingInstrument i, Side s)
            {
                var dormerex = i.VirtualHearingAid;
                if (dormerex?.PresetConfiguration.MobilePresets.Any() is true)
                {
                    if (i.VirtualHearingAid?.IsComponentSupported<IRemoteProgrammingFeature>() is true)
                    {
                        return i.CloudInformation != null;
                    }
                }

                return false;
            }

            var customMemoryAvailable = Instruments.Either(Predicate);
            this.IsRemoteCloudProgrammingSupportedAndEnabled = AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingEnabled ?? false;
            this.CustomMemoryIsAvailable = customMemoryAvailable;

            // The custom memory view model exists only when the cloud feature is enabled and at
            // least one ear can hold a custom memory; otherwise it stays null, and later code
            // checks for that.
            if (this.IsRemoteCloudProgrammingSupportedAndEnabled && this.CustomMemoryIsAvailable)
            {
                this.CustomMemoryViewModel = new CustomMemoryViewModel(currentMemoryIndexProvider, context);
            }

            this.LinkedMemoryButtonViewModel = new LinkedMemoryButtonViewModel(context);
            this._currentMemoryIndexProvider = currentMemoryIndexProvider;
        }

        /// <summary>
        /// Gets a value indicating whether remote cloud programming is supported and enabled.
        /// </summary>
        public bool IsRemoteCloudProgrammingSupportedAndEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether a custom memory is supported.
        /// </summary>
        public bool CustomMemoryIsAvailable { get; }

        /// <summary>
        /// Gets the custom memory location view model.
        /// </summary>
        public CustomMemoryViewModel? CustomMemoryViewModel { get; }

        /// <summary>
        /// Sets the active.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            // Every subscription made here is removed in SetInactive, which walks the same sides
            // and presets so that no handler is left attached.
            this._currentMemoryIndexProvider.CurrentMemoryIndexChanged += this.HandleCurrentMemoryIndexChanged;

            for (int i = 0; i < this.MemoryEnvironmentViewModels.Count; i++)
            {
                this.MemoryEnvironmentViewModels[i].IsActive = this.IsActive;
            }

            this.LinkedMemoryButtonViewModel.IsActive = this.IsActive;

            if (this.CustomMemoryViewModel != null)
            {
                this.CustomMemoryViewModel.IsActive = this.IsActive;
            }

            var sideHelper = new SideHelper(this.SupportedSide);
            // SetInactive unsubscribes by walking this same side and preset set; if the presets
            // change while the view is active, some handlers may not be matched and removed.
            foreach (Side side in sideHelper.SingleDormerex2SideIterator)
            {
                var fi = this.GetInstrument(side);
                var presets = fi.GetAllEditablePresets();
                foreach (var preset in presets)
                {
                    var envAdj = PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, preset);
                    envAdj.PositionChanged += this.EnvAdj_PositionChanged;
                }
            }
        }

        /// <summary>
        /// Sets the inactive.
        /// </summary>
        protected override void SetInactive()
        {
            this._currentMemoryIndexProvider.CurrentMemoryIndexChanged -= this.HandleCurrentMemoryIndexChanged;

            for (int i = 0; i < this.MemoryEnvironmentViewModels.Count; i++)
            {
                this.MemoryEnvironmentViewModels[i].IsActive = this.IsActive;
            }

            this.LinkedMemoryButtonViewModel.IsActive = this.IsActive;

            if (this.CustomMemoryViewModel != null)
            {
                this.CustomMemoryViewModel.IsActive = this.IsActive;
            }

            var sideHelper = new SideHelper(this.SupportedSide);
            foreach (Side side in sideHelper.SingleDormerex2SideIterator)
            {
                var fi = this.GetInstrument(side);
                var presets = fi.GetAllEditablePresets();
                foreach (var preset in presets)
                {
                    var envAdj = PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, preset);
                    envAdj.PositionChanged -= this.EnvAdj_PositionChanged;
                }
            }

            // The base class is deactivated last, after this view model's own handlers and child
            // states have been cleared.
            base.SetInactive();
        }

        /// <summary>
        /// This gets called when side, binaural preset display and/or bilateral changes
        /// and it's the job of this method to make sure the adjustment view models and any
        /// items in a collection are updated accordingly.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Set all memories not visible
            bool[] infoArray = new bool[this.MemoryEnvironmentViewModels.Count];
            for (int i = 0; i < infoArray.Length; i++)
            {
                infoArray[i] = false;
            }

            // A memory becomes visible if any of the viewed instruments has it as an editable
            // preset; the results from both ears are OR-ed together.
            foreach (var fi in this.Instruments.ViewFrom(this.CurrentSide))
            {
                var vha = fi.VirtualHearingAid;
                var indices = fi.GetAllEditablePresets();
                if (vha != null)
                {
                    for (var i = 0; i < this.MemoryEnvironmentViewModels.Count; i++)
                    {
                        if (indices.Contains(this.MemoryEnvironmentViewModels[i].PresetIndex))
                        {
                            infoArray[i] = true;
                        }
                    }
                }
            }

            // Set all the boolean models accordingly
            for (int i = 0; i < this.MemoryEnvironmentViewModels.Count; i++)
            {
                this.MemoryEnvironmentViewModels[i].IsVisible = infoArray[i];
            }
            var vhaA = this.GetACurrentFittingInstrument().VirtualHearingAid;
            // AlwaysOn Adaptive
            this.MemoryEnvironmentViewModels[0].IsAlwaysOnAdaptiveTuningProgram = vhaA.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning?.Position ?? false;

            this.OnPropertyChanged(nameof(this.CircuitsAreDifferent));
            this.OnPropertyChanged(nameof(this.IsSingleMemory));
            this.OnPropertyChanged(nameof(this.CantFit));
            this.OnPropertyChanged(nameof(this.HasPhoneOrLoopOptions));
            this.OnPropertyChanged(nameof(this.MemoryEnvironmentViewModels));
        }

        /// <summary>
        /// Gets the memory environment view models.
        /// </summary>
        /// <value>
        /// The memory view models.
        /// </value>
        public ObservableCollection<MemoryEnvironmentViewModel> MemoryEnvironmentViewModels { get; }

        /// <summary>
        /// Gets the base memory environment view models.
        /// </summary>
        public ObservableCollection<MemoryEnvironmentViewModel> BaseMemoryEnvironmentViewModels { get; }

        /// <summary>
        /// Gets the linked memory button view model. Used to override binaural is selected state.
        /// </summary>
        public LinkedMemoryButtonViewModel LinkedMemoryButtonViewModel { get; }

        /// <summary>
        /// Gets or sets the value that determines if we should show the current environment or show neutral all the time.
        /// </summary>
        public bool IsShowingCurrentEnvironmentOnly
        {
            get => this._isShowingCurrentEnvironmentOnly;
            set
            {
                if (this._isShowingCurrentEnvironmentOnly != value)
                {
                    this._isShowingCurrentEnvironmentOnly = value;
                    foreach (MemoryEnvironmentViewModel envVm in this.MemoryEnvironmentViewModels)
                    {
                        envVm.IsShowingCurrentEnvironmentOnly = this._isShowingCurrentEnvironmentOnly;
                    }

                    this.RaisePropertyChanged(nameof(this.MemoryEnvironmentViewModels));
                }
            }
        }

        /// <summary>
        /// Read only property that tells us if memory streaming should be fit. .
        /// </summary>
        public bool IsSingleMemory
        {
            get
            {
                if (this.CurrentSide != FittingSide.Binaural)
                {
                    return this.InstrumentIsSinglePreset(this.GetInstrument(this.CurrentSide.ToPrinozo()));
                }

                // In binaural view the result is single-memory only when both ears have exactly
                // one fitting preset.
                return this.InstrumentIsSinglePreset(this.RightFI) && this.InstrumentIsSinglePreset(this.LeftFI);
            }
        }

        /// <summary>
        /// Read only property to check if the circuits are different.
        /// </summary>
        public bool CircuitsAreDifferent
        {
            get
            {
                // In binaural view the circuits differ when exactly one ear is a single-preset
                // device.
                return this.CurrentSide == FittingSide.Binaural && this.InstrumentIsSinglePreset(this.RightFI) != this.InstrumentIsSinglePreset(this.LeftFI);
            }
        }

        private bool InstrumentIsSinglePreset(IFittingInstrument? fi)
        {
            // A missing instrument or hearing aid compares as null, so it is never treated as
            // single-preset.
            return fi?.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 1;
        }

        /// <summary>
        /// Gets a value indicating whether streaming can't be fit.
        /// </summary>
        public bool CantFit => this.CircuitsAreDifferent || this.IsSingleMemory;

        /// <summary>
        /// Gets a value indicating whether the phone or loop options enabled.
        /// </summary>
        public bool HasPhoneOrLoopOptions
        {
            get
            {
                // The scan stops at the first visible preset whose environment is telecoil, phone
                // or loop.
                foreach (Side side in this.CurrentSide.GetSingleDormerex2SideIterator())
                {
                    var vha = this.GetInstrument(side).VirtualHearingAid;
                    var presets = PresetUtils.GetVisiblePresetIndicesForInstrument(vha);
                    foreach (var preset in presets)
                    {
                        var envAdj = ProFit.Framework.Utils.PresetUtils.GetEnvironmentsAdjustment(vha, preset);
                        if (envAdj.Position.IsTelecoilEnvironment || envAdj.Position.EnvironmentType == EnvironmentType.Phone || envAdj.Position.EnvironmentType == EnvironmentType.LoopIn)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        private void EnvAdj_PositionChanged(object? sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            // An environment can change into or out of phone or loop at any time, so the flag is
            // recomputed on every position change.
            this.OnPropertyChanged(nameof(this.HasPhoneOrLoopOptions));
        }

        private void HandleCurrentMemoryIndexChanged(object? sender, EventArgs e)
        {
            foreach (MemoryEnvironmentViewModel memory in this.MemoryEnvironmentViewModels)
            {
                // Exactly the memory whose preset index matches the current index is marked as
                // selected; all others are cleared.
                memory.Attributes.IsSelected = this._currentMemoryIndexProvider.CurrentMemoryIndex == memory.PresetIndex;
            }

            if (this.CustomMemoryIsAvailable && this.CustomMemoryViewModel != null)
            {
                this.CustomMemoryViewModel.IsSelected = this._currentMemoryIndexProvider.CurrentMemoryIndex == this.CustomMemoryViewModel.MemoryIndex;
            }
        }
    }
}
