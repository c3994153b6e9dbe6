/*
 * Drives a reference-test-gain screen for the left and right fitted instruments. It lets the user
 * pick a preset (omni, directional, telecoil, or telecoil with microphone) and maps that preset to
 * a memory index. It sets 1:1 or 3:1 gain compression by moving the Meco soft, moderate and loud
 * gains, and it exposes gain and RTG labels for binding. Choosing a preset goes through
 * SelectedPresetType to UpdateValuesAssociatedWithPresetType, which may force 1:1 compression and
 * switches the current memory. When the instrument has fewer than four presets, it also changes
 * directionality, environment or microphone attenuation in the target memory. SetActive and
 * SetInactive add and remove the memory-change and gain-position handlers as a pair, and every
 * state change raises its property notifications by hand so bound controls stay in step.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PositionChangedEventArgs = PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<int>;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// Owns the ReferenceTestGainAdjustmentViewModel it builds, so Dispose must be called to
    /// release the last instance.
    /// </summary>
    public class ReferenceTestGainViewModel : AdjustmentFittingViewModel, IDisposable
    {
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; }
        /// <summary>
        /// The last compression applied per side, starting at 1:1 on both. Setters compare against
        /// it to skip sides that already hold the requested ratio.
        /// </summary>
        private readonly Pair<ReferenceGainCompression> _referenceGainCompressionMap = new Pair<ReferenceGainCompression>();

        private ReferenceTestGainPresetType _selectedPresetType;
        /// <summary>
        /// Per-side reference test gain values shown by the RTG labels; replaced as a whole by
        /// SetReferenceTestGains.
        /// </summary>
        private Pair<double> _referenceTestGainMap = new Pair<double>();

        public ReferenceTestGainViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider) : base(context)
        {
            CurrentMemoryIndexProvider = currentMemoryIndexProvider;

            // Sets initial compression
            _referenceGainCompressionMap.Left = ReferenceGainCompression.OneToOne;
            _referenceGainCompressionMap.Right = ReferenceGainCompression.OneToOne;

            // Sets number of presets (4 for omni, directional, telecoil, and autocoil)
            NumberOfPresets = Math.Min(4, GetACurrentFittingInstrument().VirtualHearingAid.PresetConfiguration.FittingPresets.Count);

            // Sets default reference preset setting
            _selectedPresetType = ReferenceTestGainPresetType.Omni;

            // Applying the default Omni preset runs the full preset path. With zero presets it
            // throws InvalidOperationException, and otherwise it may switch the current memory to
            // index 0.
            UpdateValuesAssociatedWithPresetType(_selectedPresetType);
        }

        /// <summary>
        /// Overridden to hook into gain adjustment controls for both sides
        /// </summary>
        protected override void SetActive()
        {
            // Each += here is matched by a -= in SetInactive, so repeated activations do not stack
            // duplicate handlers.
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            var leftGainAdj = GetGainAdjustment(Side.Left);
            if (leftGainAdj != null)
            {
                // Every position change on the left gain adjustment refreshes LeftGainText and
                // forces a model-curve event on the left instrument.
                leftGainAdj.PositionChanged += leftGainAdj_PositionChangeAttempted;
            }

            var rightGainAdj = GetGainAdjustment(Side.Right);
            if (rightGainAdj != null)
            {
                rightGainAdj.PositionChanged += rightGainAdj_PositionChangeAttempted;
            }

            // The adjustment view model is rebuilt and compression flags are re-raised before
            // base.SetActive, so bindings read current values for the current side and memory.
            RefreshAdjustmentViewModels();            
            RefreshCompressionProperties();

            base.SetActive();
        }

        protected override void SetInactive()
        {
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            var leftGainAdj = GetGainAdjustment(Side.Left);
            if (leftGainAdj != null)
            {
                // Handlers are removed from whatever adjustments GetGainAdjustment returns now,
                // which must be the same objects that SetActive subscribed to.
                leftGainAdj.PositionChanged -= leftGainAdj_PositionChangeAttempted;
            }

            var rightGainAdj = GetGainAdjustment(Side.Right);
            if (rightGainAdj != null)
            {
                rightGainAdj.PositionChanged -= rightGainAdj_PositionChangeAttempted;
            }
            base.SetInactive();
        }

        /// <summary>
        /// Refreshes the adjustment view models
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // Off the UI thread, the method re-enters itself through InvokeNow and returns, so the
            // disposal and replacement below always run on the UI thread.
            if (AppController.Instance.BeginInvoke.InvokeRequired)
            {
                AppController.Instance.BeginInvoke.InvokeNow(RefreshAdjustmentViewModels);
                return;
            }

            // The previous instance is disposed before it is replaced, because the new one is
            // built for the current side and memory index and the old one would otherwise stay
            // alive.
            GainAdjustmentViewModel?.Dispose();
            GainAdjustmentViewModel = ReferenceTestGainAdjustmentViewModel.CreateVM(LeftFI, RightFI, CurrentSide, CurrentMemoryIndexProvider.CurrentMemoryIndex, ViewModelContext.EventTransactionManager);
            OnPropertyChanged(nameof(GainAdjustmentViewModel));
        }

        protected override void OnSideChanged(EventArgs e)
        {
            // Compression checks, the adjustment view model and the enabled flags all read
            // CurrentSide, so each is refreshed when the side changes.
            RefreshCompressionProperties();
            RefreshAdjustmentViewModels();
            OnPropertyChanged(nameof(IsOmniEnabled));
            OnPropertyChanged(nameof(IsDirectionalEnabled));
            OnPropertyChanged(nameof(IsTelecoilEnabled));
            OnPropertyChanged(nameof(IsTelecoilMTEnabled));
            base.OnSideChanged(e);
        }

        public string LeftGainText => GetGainLabel(Side.Left);
        public string RightGainText => GetGainLabel(Side.Right);

        public string LeftRTGLabel => GetRTGLabel(Side.Left);
        public string RightRTGLabel => GetRTGLabel(Side.Right);

        private string GetGainLabel(Side side)
        {
            var gainAdj = GetGainAdjustment(side);
            if (gainAdj != null)
            {
                // Joins the category label of the adjustment's current position and the translated
                // streaming-volume text with a space.
                return ProFit.Framework.Utils.AdjustmentExtensions.GetCatLabelForCurrentPosition(gainAdj) + " " + NGTranslationUtils.GetDormerex2String(PRINOZO.Resources.DORMEREX2StringKeys.ID_StreamingVolume);
            }
            return string.Empty;
        }

        private IAdjustment<int> GetGainAdjustment(Side side)
        {
            // A missing instrument passes null to the static lookup; GetGainLabel treats a null
            // result as an empty label.
            return ReferenceTestGainAdjustmentViewModel.GetGainAdjustment(GetInstrument(side)?.VirtualHearingAid);
        }

        private string GetRTGLabel(Side side)
        {
            if(GetInstrument(side) != null)
            {
                string rtg = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ReferenceTestGain);
                // The "0" format rounds to a whole number in the current culture, so 92.6 shows as
                // "93" in a label such as "<RTG text>: 93 <dB SPL text>".
                string rtgValue = _referenceTestGainMap[side].ToString("0",System.Globalization.CultureInfo.CurrentCulture);
                string spl = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.dBSPLIEC);
                return rtg + ": " + rtgValue + " " + spl;
            }
            return string.Empty;
        }

        internal void SetReferenceTestGains(Pair<double> referenceTestGains)
        {
            // The passed pair is stored as is, and both RTG labels are re-raised so the new values
            // appear.
            _referenceTestGainMap = referenceTestGains;
            RefreshRTG();
        }

        public void RefreshRTG()
        {
            OnPropertyChanged(nameof(RightRTGLabel));
            OnPropertyChanged(nameof(LeftRTGLabel));
        }

        #region Gain Compression 

        public ReferenceGainCompression LeftCompression
        {
            get => _referenceGainCompressionMap.Left;
            set
            {
                // The new value is applied through SetReferenceGainCompression to every side
                // CurrentSide iterates over, not only the left, and then all compression bindings
                // are re-raised.
                if (_referenceGainCompressionMap.Left != value)
                {
                    SetReferenceGainCompression(CurrentSide, value);
                    RefreshCompressionProperties();
                }
            }
        }

        public ReferenceGainCompression RightCompression
        {
            get => _referenceGainCompressionMap.Right;
            set
            {
                if (_referenceGainCompressionMap.Right != value)
                {
                    SetReferenceGainCompression(CurrentSide, value);
                    RefreshCompressionProperties();
                }
            }
        }

        public bool IsOneToOneChecked
        {
            // For a single side, this is true only when that side is 1:1. Binaurally, it is true
            // when either side is 1:1, so both this and IsThreeToOneChecked can read true when the
            // sides differ.
            get => CurrentSide != FittingSide.Binaural ? _referenceGainCompressionMap[CurrentSide] == ReferenceGainCompression.OneToOne : (_referenceGainCompressionMap.Left == ReferenceGainCompression.OneToOne || _referenceGainCompressionMap.Right == ReferenceGainCompression.OneToOne);
            set
            {
                // Assigning either true or false applies 1:1 to the current side or sides.
                SetReferenceGainCompression(CurrentSide, ReferenceGainCompression.OneToOne);
                RefreshCompressionProperties();
            }
        }
        public bool IsThreeToOneChecked
        {
            get => CurrentSide != FittingSide.Binaural ? _referenceGainCompressionMap[CurrentSide] == ReferenceGainCompression.ThreeToOne : (_referenceGainCompressionMap.Left == ReferenceGainCompression.ThreeToOne || _referenceGainCompressionMap.Right == ReferenceGainCompression.ThreeToOne);
            set
            {
                SetReferenceGainCompression(CurrentSide, ReferenceGainCompression.ThreeToOne);
                RefreshCompressionProperties();
            }
        }

        public bool IsMemoryOneCurrentMemory
        {
            // True when the current memory is index 0; raised again from the memory-change
            // handler.
            get => CurrentMemoryIndexProvider.CurrentMemoryIndex == 0;
        }

        private void RefreshCompressionProperties()
        {
            OnPropertyChanged(nameof(RightCompression));
            OnPropertyChanged(nameof(LeftCompression));
            OnPropertyChanged(nameof(IsOneToOneChecked));
            OnPropertyChanged(nameof(IsThreeToOneChecked));
        }

        private void SetReferenceGainCompression(FittingSide side,ReferenceGainCompression compression)
        {
            // Runs once per single side of CurrentSide; binaural covers both left and right.
            foreach (var sideCheck in CurrentSide.GetSingleDormerex2SideIterator())
            {
                //If the compression is already set for a side,
                //skip it
                if (_referenceGainCompressionMap[sideCheck] == compression)
                {
                    // A side that already holds the ratio is skipped entirely, so its instrument
                    // gains are not written again.
                    continue;
                }

                // The stored ratio is updated even when the side has no instrument, so later
                // checks treat that side as already set.
                _referenceGainCompressionMap[sideCheck] = compression;
                var fi = GetInstrument(sideCheck);

                if (fi != null)
                {
                    // All gain writes for one side are grouped inside one event transaction on
                    // that instrument.
                    using(fi.CreateEventTransaction())
                    {
                        // Only the first Meco feature preset is changed, and the loop runs over as
                        // many indices as GainLoud has.
                        var mecoFeaturePreset = fi.VirtualHearingAid.GetComponent<IMecoFeature>().FeaturePresets[0];

                        for (var gainIndx = 0; gainIndx < mecoFeaturePreset.GainLoud.Count; gainIndx++)
                        {
                            var softGain = mecoFeaturePreset.GainSoft[gainIndx];
                            var moderateGain = mecoFeaturePreset.GainModerate[gainIndx];
                            var loudGain = mecoFeaturePreset.GainLoud[gainIndx];
                            if (compression == ReferenceGainCompression.OneToOne)
                            {
                                // Loud is moved to moderate, then moderate to soft, then loud to
                                // the new moderate. For example, soft 10, moderate 14, loud 18
                                // gives loud 14, then moderate 10, then loud 10, so all three end
                                // equal if every TrySetPosition succeeds.
                                loudGain.TrySetPosition(moderateGain.Position);
                                moderateGain.TrySetPosition(softGain.Position);
                                loudGain.TrySetPosition(moderateGain.Position);
                            }
                            else
                            {
                                // For 3:1, loud and moderate are driven to the lowest enabled
                                // position of their own maps. Loud is set again after moderate
                                // moves in case the first attempt was refused.
                                loudGain.TrySetPosition(loudGain.PositionMap.FindMinEnabledPosition());
                                moderateGain.TrySetPosition(moderateGain.PositionMap.FindMinEnabledPosition());
                                loudGain.TrySetPosition(loudGain.PositionMap.FindMinEnabledPosition());
                            }
                        }
                    }
                }
            }            
        }

        #endregion

        #region Reference Test Gain Presets


        public bool IsOmniChecked
        {
            get => SelectedPresetType == ReferenceTestGainPresetType.Omni;
            set
            {
                // A false assignment, as sent when another radio button takes over, is ignored;
                // only true selects this preset.
                if (value)
                {
                    SelectedPresetType = ReferenceTestGainPresetType.Omni;
                }
            }
        }

        /// <summary>
        /// Omni is always selectable because every supported preset count maps Omni to index 0.
        /// </summary>
        public bool IsOmniEnabled => true;

        public bool IsDirectionalChecked
        {
            get => SelectedPresetType == ReferenceTestGainPresetType.Directional;
            set
            {
                if (value)
                {
                    SelectedPresetType = ReferenceTestGainPresetType.Directional;
                }
            }
        }

        /// <summary>
        /// True when any current side supports the directionality feature.
        /// </summary>
        public bool IsDirectionalEnabled => IsDirectionalSupported();

        public bool IsTelecoilChecked
        {
            get => SelectedPresetType == ReferenceTestGainPresetType.Telecoil;
            set
            {
                if (value)
                {
                    SelectedPresetType = ReferenceTestGainPresetType.Telecoil;
                }
            }
        }

        /// <summary>
        /// The telecoil and telecoil-with-microphone buttons share one rule: enabled when autocoil
        /// or telecoil support is found.
        /// </summary>
        public bool IsTelecoilEnabled => IsAutocoilSupported() || IsTelecoilSupported();

        public bool IsTelecoilMTChecked
        {
            get => SelectedPresetType == ReferenceTestGainPresetType.TelecoilMT;
            set
            {
                if (value)
                {
                    SelectedPresetType = ReferenceTestGainPresetType.TelecoilMT;
                }
            }
        }
        public bool IsTelecoilMTEnabled => IsAutocoilSupported() || IsTelecoilSupported();

        private ReferenceTestGainPresetType SelectedPresetType
        {
            get => _selectedPresetType;
            set
            {
                // Re-selecting the same preset does nothing. A change re-raises all four radio
                // states and then applies the preset.
                if (_selectedPresetType != value)
                {
                    _selectedPresetType = value;

                    // Update radio button bind values
                    OnPropertyChanged(nameof(IsOmniChecked));
                    OnPropertyChanged(nameof(IsDirectionalChecked));
                    OnPropertyChanged(nameof(IsTelecoilChecked));
                    OnPropertyChanged(nameof(IsTelecoilMTChecked));
                    UpdateValuesAssociatedWithPresetType(_selectedPresetType);
                }
            }
        }

        public void UpdateValuesAssociatedWithPresetType(ReferenceTestGainPresetType presetType)
        {
            // Setting compression to 1:1 by default when not using Omni preset, as it was default when it was only possible to do Omni.
            if (presetType != ReferenceTestGainPresetType.Omni)
            {
                // These go through the public setters, so they write instrument gains and raise
                // notifications; a side already at 1:1 is left untouched.
                RightCompression = ReferenceGainCompression.OneToOne;
                LeftCompression = ReferenceGainCompression.OneToOne;
            }

            int presetIndex;
            bool mapping = false;

            // With four presets, each type has its own memory, and mapping stays false, so no
            // extra feature settings are changed.
            if (NumberOfPresets == 4)
            {
                // Preset values are Omni = 0, Directional = 1, Telecoil = 2, AutoCoil = 3
                presetIndex = presetType switch
                {
                    ReferenceTestGainPresetType.Omni => 0,
                    ReferenceTestGainPresetType.Directional => 1,
                    ReferenceTestGainPresetType.Telecoil => 2,
                    ReferenceTestGainPresetType.TelecoilMT => 3,
                    _ => throw new ArgumentOutOfRangeException(nameof(presetType), presetType, null)
                };
            }
            else if (NumberOfPresets == 3)
            {
                // Preset values are Omni = 0, Directional = 1, Telecoil = 2
                (presetIndex, mapping) = presetType switch
                {
                    ReferenceTestGainPresetType.Omni => (0, false),
                    ReferenceTestGainPresetType.Directional => (1, false),
                    ReferenceTestGainPresetType.Telecoil => (2, true),
                    ReferenceTestGainPresetType.TelecoilMT => (2, true),
                    _ => throw new ArgumentOutOfRangeException(nameof(presetType), presetType, null)
                };
            }
            else if (NumberOfPresets == 2)
            {
                // Preset values are Omni = 0, Telecoil = 1
                mapping = true;
                // With two presets, Omni and Directional share memory 0 and both telecoil types
                // share memory 1. The mapping step then sets the mode inside that shared memory.
                presetIndex = presetType switch
                {
                    ReferenceTestGainPresetType.Omni => 0,
                    ReferenceTestGainPresetType.Directional => 0,
                    ReferenceTestGainPresetType.Telecoil => 1,
                    ReferenceTestGainPresetType.TelecoilMT => 1,
                    _ => throw new ArgumentOutOfRangeException(nameof(presetType), presetType, null)
                };
            }
            else if (NumberOfPresets == 1)
            {
                // Preset values are Omni = 0
                mapping = true;
                // With one preset, only Omni and Directional are accepted; either telecoil type
                // throws ArgumentOutOfRangeException.
                presetIndex = presetType switch
                {
                    ReferenceTestGainPresetType.Omni => 0,
                    ReferenceTestGainPresetType.Directional => 0,
                    _ => throw new ArgumentOutOfRangeException(nameof(presetType), presetType, null)
                };
            }
            else
            {
                // NumberOfPresets is capped at 4, so only a count of 0 reaches this branch.
                throw new InvalidOperationException($"Unexpected number of presets: {NumberOfPresets}");
            }

            // The memory switch runs before the mapping step, but that step addresses the preset
            // by index rather than through the current memory.
            SetReferenceGainMemory(presetIndex);

            // Mapping is set only where memories are shared: both telecoil types with three
            // presets, and every type with one or two presets. Telecoil turns the microphone off,
            // while TelecoilMT keeps it on at 0 dB, in the same memory.
            if (mapping)
            {
                if (presetType == ReferenceTestGainPresetType.Omni)
                {
                    SetDirectionalityAdjustmentPosition(presetIndex, DirectionalityMode.Omni);
                }
                else if (presetType == ReferenceTestGainPresetType.Directional)
                {
                    SetDirectionalityAdjustmentPosition(presetIndex, DirectionalityMode.Directional);
                }
                else if (presetType == ReferenceTestGainPresetType.Telecoil)
                {
                    SetReferenceGainMemoryEnvironmentToInductionCoil(presetIndex);
                    SetAudioInputFeatureMicrophone(presetIndex, TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff);
                }
                else if (presetType == ReferenceTestGainPresetType.TelecoilMT)
                {
                    SetReferenceGainMemoryEnvironmentToInductionCoil(presetIndex);
                    SetAudioInputFeatureMicrophone(presetIndex, TelecoilAndMicrophoneAttenuationLevel.MicrophoneOnWith0dB);
                }
            }
        }

        //Resets the preset
        public void ResetPreset()
        {
            // Goes through the radio setter, so with another preset selected this also switches
            // memory before both sides are set to 1:1.
            IsOmniChecked = true;
            LeftCompression = ReferenceGainCompression.OneToOne;
            RightCompression = ReferenceGainCompression.OneToOne;
        }

        // Sets the reference test gain memory
        public void SetReferenceGainMemory(int memoryIndex)
        {
            // Early Exit
            if(memoryIndex == CurrentMemoryIndexProvider.CurrentMemoryIndex)
            {
                // Nothing is called when the memory is already current. Otherwise the mediated
                // switch is started but its task is not awaited, so this method can return before
                // the switch completes; CurrentSide is saved and restored around it.
                return;
            }

            // Save side from being changed when shifting presets
            var tempSide = CurrentSide;

            // Set the reference gain memory
            CurrentMemoryIndexProvider.SetCurrentMemoryIndexWithMediationAsync(memoryIndex).ConfigureAwait(true);
            
            // Restore current side
            CurrentSide = tempSide;
        }

        /// <summary>
        /// Writes the directionality mode into the given memory of each current side.
        /// </summary>
        public void SetDirectionalityAdjustmentPosition(int memoryIndex, DirectionalityMode position)
        {
            foreach(var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fi = GetInstrument(side);

                // A side whose hearing aid has no directionality adjustment for that memory is
                // left unchanged.
                var adj = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<DirectionalityMode>(AdjustmentClassType.Directionality, fi.VirtualHearingAid, memoryIndex);
                if(adj != null)
                {
                    adj.Position = position;
                }
            }
        }

        /// <summary>
        /// Selects an induction-coil environment in the given memory for each current side.
        /// </summary>
        public void SetReferenceGainMemoryEnvironmentToInductionCoil(int memoryIndex)
        {
            foreach(var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var preset = GetInstrument(side).VirtualHearingAid?.GetComponent<IEnvironmentsFeature>().FeaturePresets[memoryIndex];
                if (preset != null)
                {
                    // Telecoil is tried first and AutomaticTelecoil only if the map has no
                    // Telecoil item. The item found is selected as the environment.
                    if (preset.Environment.PositionMap.TryGetPositionItem(EnvironmentName.Telecoil, out var positionItem))
                    {
                        preset.Environment.Position = EnvironmentName.Telecoil;
                    }
                    else if (preset.Environment.PositionMap.TryGetPositionItem(EnvironmentName.AutomaticTelecoil, out positionItem))
                    {
                        preset.Environment.Position = EnvironmentName.AutomaticTelecoil;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the microphone attenuation used with coil and phone streaming in the given preset.
        /// Sides without the audio input feature or that preset are skipped.
        /// </summary>
        private void SetAudioInputFeatureMicrophone(int presetIndex, TelecoilAndMicrophoneAttenuationLevel level)
        {
            foreach(var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var audioInputFeature = GetInstrument(side).VirtualHearingAid.GetComponent<IAudioInputFeature>();
                if (audioInputFeature != null)
                {
                    var preset = audioInputFeature.FeaturePresets[presetIndex];
                    if (preset != null)
                    {
                        preset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position = level;
                    }
                }
            }
        }

        private bool IsAutocoilSupported()
        {
            foreach(var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var fi = GetInstrument(side);
                // The first side with exactly two presets decides the result from its preset 1. If
                // no side has two presets, the result is false.
                if (fi.VirtualHearingAid.PresetConfiguration.Count == 2)
                {
                    fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[1].Environment.PositionMap.TryGetPositionItem(EnvironmentName.AutomaticTelecoil, out IPositionItem ap);
                    // The out value is checked for null as well as Enabled, so a missing autocoil
                    // item counts as unsupported.
                    return ap != null && ap.Enabled;
                }
            }
            return false;            
        }

        private bool IsTelecoilSupported()
        {
            foreach(var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var fi = GetInstrument(side);
                // As with autocoil, the first side with more than two presets decides, this time
                // by an enabled Telecoil item in preset 1.
                if (fi.VirtualHearingAid.PresetConfiguration.Count > 2)
                {
                    fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[1].Environment.PositionMap.TryGetPositionItem(EnvironmentName.Telecoil, out IPositionItem p);
                    return p != null && p.Enabled;
                }
            }
            return false;
        }

        private bool IsDirectionalSupported()
        {
            foreach(var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                // One supporting side is enough to enable the directional button.
                if (GetInstrument(side).VirtualHearingAid.IsComponentSupported<IDirectionalityFeature>(false))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Reference Test Gain Presets

        /// <summary>
        /// Set once in the constructor to the fitting-preset count capped at 4.
        /// </summary>
        public int NumberOfPresets { get; private set; }

        /// <summary>
        /// Replaced and disposed by RefreshAdjustmentViewModels, which raises its change
        /// notification.
        /// </summary>
        public ReferenceTestGainAdjustmentViewModel GainAdjustmentViewModel { get; set; }

        // For testing purposes
        internal void SetCompressionMap(ReferenceGainCompression referenceGainCompression)
        {
            // Writes both sides directly, without touching instruments or raising notifications,
            // so later setters compare against these values.
            _referenceGainCompressionMap.Left = referenceGainCompression;
            _referenceGainCompressionMap.Right = referenceGainCompression;
        }

        #region Event Handlers

        private void leftGainAdj_PositionChangeAttempted(object sender, PositionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(LeftGainText));
            // Forcing the model-curve event after every gain step notifies listeners of the left
            // instrument's curves.
            LeftFI.ForceModelCurvesChangedEvent();
        }
        private void rightGainAdj_PositionChangeAttempted(object sender, PositionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(RightGainText));
            RightFI.ForceModelCurvesChangedEvent();
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // The adjustment view model is tied to one memory index, so it is rebuilt on every
            // memory change.
            RefreshAdjustmentViewModels();
            OnPropertyChanged(nameof(IsMemoryOneCurrentMemory));
        }

        #endregion

        public void Dispose()
        {
            // Event handlers are removed in SetInactive, not here.
            GainAdjustmentViewModel?.Dispose();
        }
    }
}
