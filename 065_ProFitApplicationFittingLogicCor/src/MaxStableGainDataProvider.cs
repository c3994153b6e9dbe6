using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.Common.EAModel.Inputs;
using Shared.Framework.Components;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// This class provides data for the Max Stable Gain Editor
    /// </summary>
    public class MaxStableGainDataProvider
    {
        private MaxStableGainDirectionality _currentDirectionalityModeForDisplay;
    
        private WeakMulticastDelegate<EventHandler> _maxStableGainSpectrumsChanged;
        private WeakMulticastDelegate<EventHandler> _fullOnGainSpectrumChanged;
        private WeakMulticastDelegate<EventHandler> _feedbackRegionsChanged;
        private WeakMulticastDelegate<EventHandler> _directionalStatusChanged;

        private readonly IFittingInstrument _fittingInstrument;
        private IVirtualHearingAid _boundVirtualHearingAid = null;
        private IMaxStableGainService _maxStableGainService = null;
        private IPotentialFeedbackService _potentialFeedbackService = null;
        private IFeedbackCancellationFeature _feedbackCancellerFeature = null;
        private int _currentPresetIndex;

        private int _eventGuardReferenceCount = 0;
        private readonly List<WeakMulticastDelegate<EventHandler>> _eventsOnHold = new List<WeakMulticastDelegate<EventHandler>>();
        private readonly object _eventLock = new object();
        private int _modelChangedReferenceCount;

        private IMaxStableGainDataProviderFeatureTemplate _maxStableGainDataProviderFeatureTemplate = null;
        private IFeedbackCancellationFeaturePreset _feedbackCancellerPreset = null;

        public MaxStableGainDataProvider(IFittingInstrument fi)
        {
            _fittingInstrument = fi;
        }

        /// <summary>
        /// Gets whether all of the MaxStableGain spectrums are available.
        /// </summary>
        public bool AreMaxStableGainSpectrumsAvailable => _maxStableGainService?.AreSpectrumsAvailable() ?? false;

        /// <summary>
        /// The currently masked directionality mode, used for display.
        /// </summary>
        public MaxStableGainDirectionality CurrentDirectionalityModeForDisplay
        {
            get
            {
                // NotApplicable acts as an "unset" marker: the first read after a reset resolves
                // it lazily to the type with the highest feedback potential.
                if (_currentDirectionalityModeForDisplay == MaxStableGainDirectionality.NotApplicable)
                {
                    _currentDirectionalityModeForDisplay = GetDirectionalityTypeWithHighestFeedbackPotential();
                }

                return _currentDirectionalityModeForDisplay;
            }
            set
            {
                _currentDirectionalityModeForDisplay = value;
                // Every assignment queues a spectrum notice, even when the value is unchanged.
                CurrentDirectionalityModeForDisplay_Changed(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Checks if there are any applicable MSG spectrums for the current preset.  If not,
        /// resets the current directionality mode.
        /// </summary>
        private void UpdateCurrentDirectionalityModeIfUnsupported()
        {
            var applicableMsgTypes = _maxStableGainService.GetApplicableMaxStableGainTypes(CurrentPresetIndex);

            // With no applicable types the mode is set to NotApplicable. The containment check
            // below then still runs and falls back to the highest-feedback type, which itself may
            // be NotApplicable.
            if (!applicableMsgTypes.Any())
            {
                CurrentDirectionalityModeForDisplay = MaxStableGainDirectionality.NotApplicable;
            }

            var directionalityModes = applicableMsgTypes.Select(x => x.MicSource).ToArray();

            // This reads the property getter, which replaces NotApplicable with the
            // highest-feedback type before the check is made.
            if (!directionalityModes.Contains(CurrentDirectionalityModeForDisplay))
            {
                CurrentDirectionalityModeForDisplay = GetDirectionalityTypeWithHighestFeedbackPotential();
            }
        }

        #region exposed data getters
        /// <summary>
        /// Gets the full-on gain limited spectrum
        /// </summary>
        /// <returns></returns>
        public Spectrum GetFullOnGainSpectrum(CouplerMode coupler)
        {
            if (_maxStableGainService != null)
            {
                // The sentry suspends this provider's FittingDataChanged subscription during the
                // read. No event transaction is created because this path only reads.
                using (new ModelChangedSentry(this, false))
                {
                    // Always reads from memory 0, not CurrentPresetIndex.
                    return _maxStableGainService.GetFullOnGainSpectrum(0, coupler, null);
                }
            }
            else
            {
                // Before binding, a zero-filled broadband spectrum is returned instead of null, so
                // callers can draw it directly.
                return new Spectrum(SpectrumDefinition.Broadband100);
            }
        }
        
        /// <summary>
        /// Gets the current masked MSG spectrum for the current preset.
        /// </summary>
        /// <returns></returns>
        public Spectrum GetCurrentMaxStableGainSpectrum(CouplerMode coupler)
        {
            // The display mode is brought up to date first, so the spectrum requested matches a
            // type that applies to the current memory.
            UpdateCurrentDirectionalityModeIfUnsupported();

            return _maxStableGainService.GetMaxStableGainSpectrumForMode(
                CurrentDirectionalityModeForDisplay, true, CurrentPresetIndex, coupler);
        }

        /// <summary>
        /// Gets the feedback potential spectrum for the desired mode
        /// </summary>
        /// <param name="directionalityMode"></param>
        /// <returns></returns>
        public Spectrum GetFeedbackPotentialSpectrumForMode(MaxStableGainDirectionality directionalityMode)
        {
            if (directionalityMode == MaxStableGainDirectionality.NotApplicable)
            {
                return null;
            }
            return _potentialFeedbackService.GetFeedbackPotentialSpectrumForMode(directionalityMode, CurrentPresetIndex);
        }

        /// <summary>
        /// Gets the highest applicable feedback potential MSG spectrum for the current preset.
        /// </summary>
        public Spectrum GetHighestApplicableFeedbackPotentialSpectrum()
        {
            return _potentialFeedbackService.GetHighestFeedbackPotentialSpectrum(CurrentPresetIndex);
        }

        /// <summary>
        /// Gets the directionality type (omni, dir) with the highest feedback potential (that the hearing aid supports) for the given preset
        /// </summary>
        public MaxStableGainDirectionality GetDirectionalityTypeWithHighestFeedbackPotential()
        {
            return _potentialFeedbackService.GetMaxStableGainTypeWithHighestFeedbackPotential(CurrentPresetIndex)?.MicSource 
                   ?? MaxStableGainDirectionality.NotApplicable;
        }

        public IEnumerable<MaxStableGainDirectionality> GetPossibleMaxStableGainDirectionalityModes()
        {
            if (IsOmni)
            {
                yield return MaxStableGainDirectionality.Omni;
            }
            if (IsDirectional)
            {
                yield return MaxStableGainDirectionality.Dir;
            }
        }
        
        /// <summary>
        /// Gets the peak of the added stable gain spectrum selected directionality modes. The directionality modes available were OMNI and DIR,
        /// however, when binaural fields were added we can now also have left and right ear directionality modes. Support binaural fields by checking for both
        /// the concatenated.
        /// </summary>
        /// <param name="directionalityModes"></param>
        /// <returns></returns>
        public double GetPeakAddedStableGainForModes(IEnumerable<MaxStableGainDirectionality> directionalityModes)
        {
            // -1 is the result when no mode yields a pair of spectra. Any real difference larger
            // than -1 replaces it.
            double peakAddedStableGain = -1;

            foreach (var directionality in directionalityModes)
            {
                if (directionality != MaxStableGainDirectionality.NotApplicable)
                {
                    // Both spectra use the 2cc coupler and are limited by full-on gain, so the
                    // difference compares like with like.
                    Spectrum bitesFbcOnMaxStableGain = GetMaxStableGainSpectrum(MaxStableGainType.GetType(directionality, true), CouplerMode.TwoCc, true);
                    Spectrum bitesFbcOffMaxStableGain = GetMaxStableGainSpectrum(MaxStableGainType.GetType(directionality, false), CouplerMode.TwoCc, true);
                    if (bitesFbcOnMaxStableGain != null && bitesFbcOffMaxStableGain != null)
                    {
                        foreach (int freq in bitesFbcOnMaxStableGain.Keys)
                        {
                            double msgFbcOn, msgFbcOff;
                            // A frequency counts only if both spectra contain it. The comparison
                            // uses the unrounded difference, but the rounded value is stored.
                            if (bitesFbcOnMaxStableGain.TryGetValue(freq, out msgFbcOn) && 
                                bitesFbcOffMaxStableGain.TryGetValue(freq, out msgFbcOff) &&
                                msgFbcOn - msgFbcOff > peakAddedStableGain)
                            {
                                // Rounds half away from zero. Example: FBC-on 38.5 and FBC-off
                                // 30.0 give 8.5, which is stored as 9. A later frequency then
                                // needs a difference above 9 to replace it.
                                peakAddedStableGain = Math.Round(msgFbcOn - msgFbcOff, 0, MidpointRounding.AwayFromZero);
                            }
                        }
                    }                    
                }
            }
            return peakAddedStableGain;
        }

        /// <summary>
        /// Returns whether the current preset has any feedback potential at all (in any directionality).
        /// </summary>
        public bool DoesFeedbackPotentialExistForCurrentPreset => DoesFeedbackExistForPreset(CurrentPresetIndex);

        /// <summary>
        /// Returns whether the preset has any feedback potential at all (in any directionality).
        /// </summary>
        public bool DoesFeedbackExistForPreset(int presetIndex) => _potentialFeedbackService?.DoesFeedbackPotentialExistForPreset(presetIndex) ?? false;

        /// <summary>
        /// Returns whether the 'mid frequency management' control should be enabled
        /// for a specific preset.  Takes into account whether the given preset is
        /// masked, and whether feedback exists in spectrums other than the currently
        /// displayed MSG.
        /// </summary>
        public bool ShouldEnableMidFrequencyManagementForCurrentPreset => ShouldEnableMidFrequencyManagementForPreset(CurrentPresetIndex);

        /// <summary>
        /// Returns whether the 'mid frequency management' control should be enabled
        /// for a specific preset.  Takes into account whether the given preset is
        /// masked, and whether feedback exists in spectrums other than the currently
        /// displayed MSG.
        /// </summary>
        public bool ShouldEnableMidFrequencyManagementForPreset(int presetIndex) => _potentialFeedbackService?.ShouldEnableMidFrequencyManagementForPreset(presetIndex) ?? false;

        /// <summary>
        /// Get the current preset index, where 'Preset index' is used to refer
        /// to the hearing aid preset number as shown to users (1..7).
        /// </summary>
        public int CurrentPresetIndex => _currentPresetIndex;

        /// <summary>
        /// Set the preset index, updating the cached FeedbackCancellerPreset accordingly.
        /// </summary>
        private void SetCurrentPresetIndex(int presetIndex)
        {
            // HandleMemoryChanged runs only on an actual change. The feedback preset subscription
            // is still refreshed on every call, including the first bind with an unchanged index.
            if (_currentPresetIndex != presetIndex)
            {
                _currentPresetIndex = presetIndex;
                HandleMemoryChanged();
            }

            if (_feedbackCancellerPreset != null)
            {
                // The handler is detached from the previous memory's preset before the new one is
                // attached, so only one memory's mid-frequency setting raises notices.
                _feedbackCancellerPreset.MidFrequencyManagementEnabled.PositionChanged -= MidFrequencyManagementEnabled_PositionChanged;
            }

            // This assumes _feedbackCancellerFeature is not null and has a preset at this index.
            _feedbackCancellerPreset = _feedbackCancellerFeature.FeaturePresets[_currentPresetIndex];

            _feedbackCancellerPreset.MidFrequencyManagementEnabled.PositionChanged += MidFrequencyManagementEnabled_PositionChanged;
        }

        /// <summary>
        /// Checks whether the currently selected memory is enabled or disabled
        /// </summary>
        public bool IsPresetEnabled => _fittingInstrument.IsPresetEnabled(CurrentPresetIndex);

        /// <summary>
        /// Gets whether the current preset is phone related and mic is off.
        /// </summary>
        public bool IsPhoneRelatedPresetWithNoMic
        {
            // This is a slightly simplified version of this method in AppSettingsManager.
            get
            {
                // Returns false for disabled memories, so their microphone state never hides an
                // MSG curve.
                if (_boundVirtualHearingAid == null || !IsPresetEnabled)
                    return false;

                // Reads the instrument's current memory index, not the cached CurrentPresetIndex.
                var memoryIndex = _fittingInstrument.CurrentPresetIndex;

                var currentEnvironment = _boundVirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[memoryIndex].Environment.Position;

                if (!currentEnvironment.IsNonAcousticEnvironmentWithNoMicrophone)
                    return false;

                // For a telecoil environment, a microphone-off attenuation is enough to count.
                if (currentEnvironment.IsTelecoilEnvironment)
                {
                    var ear2EarCoilAndPhoneStreamingMicrophoneAttenuation = _boundVirtualHearingAid
                        .GetComponent<IAudioInputFeature>()?.FeaturePresets[memoryIndex]?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Position;

                    if (ear2EarCoilAndPhoneStreamingMicrophoneAttenuation == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff)
                        return true;
                }

                if (currentEnvironment.IsReceiveStreaming)
                {
                    var preset1 = _boundVirtualHearingAid.GetComponent<IAudioInputFeature>()?.FeaturePresets[memoryIndex];
                    var receiverMicMode = preset1?.Ear2EarPhoneStreamingMode;
                    var telecoilAndMicAttenuationLevel = preset1?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;

                    // For a receive-streaming environment, the receiver microphone and the
                    // attenuation must both be off.
                    if (receiverMicMode?.Position == PhoneStreamingMode.ReceiverMicrophoneOff &&
                        telecoilAndMicAttenuationLevel?.Position == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets whether Tinnitus gen is on while the mic is off.
        /// </summary>
        public bool IsTinnitusEnabledAndMicrophoneOff
        {
            get
            {
                if (_boundVirtualHearingAid?.GetComponent<ITinnitusFeature>() != null)
                {
                    var tinnitusPreset = _boundVirtualHearingAid.GetComponent<ITinnitusFeature>().FeaturePresets[CurrentPresetIndex];
                    return (tinnitusPreset.IsStimulusEnabled() && tinnitusPreset.IsMicrophoneMuted.Position);
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the connection type adjustment from the current memory's FeedbackCancellerPreset.
        /// </summary>
        public IAdjustment<FeedbackCancellationMode> FeedbackCancellationMemoryAdjustment =>
            _boundVirtualHearingAid.GetComponent<IFeedbackCancellationFeature>().FeaturePresets[CurrentPresetIndex].FeedbackCancellationMode;

        /// <summary>
        /// Directional only means basically "directional is the only mode" (no omni)
        /// Returns true if Applicable MSG types for the current preset only contains Directional Max Stable Gain.
        /// </summary>
        public bool IsDirectionalOnly => CurrentDirectionalityMode == DirectionalityMode.Directional;

        /// <summary>
        /// Directional only means basically "directional is the only mode" (no omni)
        /// Returns true if Applicable MSG types for any memory only contains Directional Max Stable Gain.
        /// return null if directionality is not present. 
        /// </summary>
        public bool? IsAnyMemoryDirectionalOnly => _boundVirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets.Any(x => x.DirectionalityMode?.Position == DirectionalityMode.Directional);

        /// <summary>
        /// Directional only means basically "directional is the only mode" (no omni)
        /// Returns true if Applicable MSG types for the Input program only contains Directional Max Stable Gain.
        /// </summary>
        public bool IsDirectionalOnlyForProgram(int programIndex)
        {
            if (_boundVirtualHearingAid != null)
            {
                if (_boundVirtualHearingAid?.GetComponent<IDirectionalityFeature>() != null)
                {
                    return _boundVirtualHearingAid
                               .GetComponent<IDirectionalityFeature>()?.FeaturePresets[programIndex]
                               .DirectionalityMode?.Position == DirectionalityMode.Directional;

                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether or not it is applicable to display the Directional max stable gain spectrum.
        /// </summary>
        public bool IsDirectional
        {
            get
            {
                // Dir counts only when directionality is active, the microphone is not switched
                // off by phone or tinnitus settings, and the service lists a Dir type for this
                // memory.
                if (IsDirectionalActive && !IsPhoneRelatedPresetWithNoMic && !IsTinnitusEnabledAndMicrophoneOff)
                {
                    return _maxStableGainService.GetApplicableMaxStableGainTypes(CurrentPresetIndex).Any(x => x.MicSource == MaxStableGainDirectionality.Dir);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns whether or not the current preset has an Omni directionality.
        /// </summary>
        public bool IsOmniActive => _boundVirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets[CurrentPresetIndex].DirectionalityMode?.Position != DirectionalityMode.Directional && CurrentDirectionalityMode != null;

        /// <summary>
        /// Returns whether or not it is applicable to display the Omni max stable gain spectrum.
        /// </summary>
        public bool IsOmni
        {
            get
            {
                // The same microphone-off exclusions apply as for IsDirectional. The memory's mode
                // must also be something other than Directional and be defined.
                if (IsOmniActive && (!IsPhoneRelatedPresetWithNoMic && !IsTinnitusEnabledAndMicrophoneOff))
                {
                    return _maxStableGainService.GetApplicableMaxStableGainTypes(CurrentPresetIndex).Any(x => x.MicSource == MaxStableGainDirectionality.Omni);
                }

                return false;
            }
        }

        public bool IsDirectionalActive => CurrentDirectionalityMode?.IsAnyOf(DirectionalityMode.Directional, DirectionalityMode.Dynamic, DirectionalityMode.Adaptive) == true;

        /// <summary>
        /// Gets whether the hearing aid is fit to CROS on this preset.
        /// </summary>
        public bool IsCrosFittingWithReceiverMicOff
        {
            get
            {
                var crosFeature = _boundVirtualHearingAid.GetComponent<ICrosFeature>();
                if (crosFeature != null)
                {
                    var adjustment = crosFeature.FeaturePresets[CurrentPresetIndex].CrosBiCrosMode;
                    return adjustment?.Position == CrosBiCrosMode.Cros;
                }

                return false;
            }
        }

        #endregion

        [WeakEvent("_MaxStableGainSpectrumsChanged")]
        public event EventHandler MaxStableGainSpectrumsChanged
        {
            add   { WeakMulticastDelegate<EventHandler>.Add(ref _maxStableGainSpectrumsChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _maxStableGainSpectrumsChanged, value); }
        }

        [WeakEvent("_FOGSpectrumChanged")]
        public event EventHandler FOGSpectrumChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _fullOnGainSpectrumChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _fullOnGainSpectrumChanged, value); }
        }

        [WeakEvent("_FeedbackRegionsChanged")]
        public event EventHandler FeedbackRegionsChanged
        {
            add   { WeakMulticastDelegate<EventHandler>.Add(ref _feedbackRegionsChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _feedbackRegionsChanged, value); }
        }

        [WeakEvent("_DirectionalStatusChanged")]
        public event EventHandler DirectionalStatusChanged
        {
            add   { WeakMulticastDelegate<EventHandler>.Add(ref _directionalStatusChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _directionalStatusChanged, value); }
        }

        /// <summary>
        /// Binds the hearing aid to be modified.
        /// <remarks>If the hearing aid is null, remove the binding</remarks>
        /// </summary>
        public void BindToInstrument(IVirtualHearingAid virtualHearingAid)
        {
            // The old hearing aid's handlers are detached first. Rebinding therefore never leaves
            // duplicate subscriptions on the previous instrument.
            UnbindFromCurrentInstrument();
            _boundVirtualHearingAid = virtualHearingAid;

            if (_boundVirtualHearingAid != null)
            {
                _maxStableGainService = _boundVirtualHearingAid.GetComponent<IMaxStableGainService>();
                _potentialFeedbackService = _boundVirtualHearingAid.GetComponent<IPotentialFeedbackService>();
                _feedbackCancellerFeature = _boundVirtualHearingAid.GetComponent<IFeedbackCancellationFeature>();

                // The template caches data from the previous hearing aid. Setting it to null makes
                // the getter create a fresh one lazily for the new binding.
                MaxStableGainDataProviderFeatureTemplate = null;  // Reset
                BindToFittingDataChanged();
                var modelInputFBCMaxStableGain = virtualHearingAid.GetComponent<IModelInputFBCMaxStableGain>();
                if (modelInputFBCMaxStableGain != null)
                {
                    modelInputFBCMaxStableGain.ModelChanged += ModelInputFBCMaxStableGain_ModelChanged;
                }

                // Every memory's directionality adjustment is watched, not only the current one.
                // The same set must be detached in UnbindFromCurrentInstrument.
                var directionalityPresets = _boundVirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets;
                if (directionalityPresets != null)
                {
                    foreach (var preset in directionalityPresets)
                    {
                        if (preset.DirectionalityMode != null)
                        {
                            preset.DirectionalityMode.PositionChanged += MaxStableGainDataProvider_DirectionalityPositionChangeAttempted;
                        }
                    }
                }

                _fittingInstrument.FittingDataManager.FBCInitializationManager.TalnomexCompleted += FBCInitializationManager_TalnomexCompleted;
                _fittingInstrument.CurrentPresetChanged += FittingInstrument_CurrentPresetChanged;
                // This must run after _feedbackCancellerFeature is assigned, because it indexes
                // that feature's presets. It also attaches the mid-frequency management handler
                // for the current memory.
                SetCurrentPresetIndex(_fittingInstrument.CurrentPresetIndex);
            }

            // The guard is cleared before the four notices are raised directly. This happens even
            // when binding to null, so listeners refresh to the empty state.
            ClearEventFiringGuard();
            FireChangedEvent(_maxStableGainSpectrumsChanged);
            FireChangedEvent(_fullOnGainSpectrumChanged);
            FireChangedEvent(_feedbackRegionsChanged);
            FireChangedEvent(_directionalStatusChanged);
        }

        /// <summary>
        /// Releases references to the bound hearing aid.
        /// </summary>
        internal void UnbindFromCurrentInstrument()
        {
            // The services are cleared before the bound hearing aid is checked. Getters that use
            // the null-conditional operator then fall back to false or a broadband spectrum.
            _maxStableGainService = null;
            _potentialFeedbackService = null;

            if (_boundVirtualHearingAid != null)
            {
                UnBindFromFittingDataChanged();

                var modelInputFBCMaxStableGain = _boundVirtualHearingAid.GetComponent<IModelInputFBCMaxStableGain>();
                if (modelInputFBCMaxStableGain != null)
                {
                    modelInputFBCMaxStableGain.ModelChanged -= ModelInputFBCMaxStableGain_ModelChanged;
                }

                var directionalityPresets = _boundVirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets;
                if (directionalityPresets != null)
                {
                    foreach (var preset in directionalityPresets)
                    {
                        if (preset.DirectionalityMode != null)
                        {
                            preset.DirectionalityMode.PositionChanged -= MaxStableGainDataProvider_DirectionalityPositionChangeAttempted;
                        }
                    }
                }

                _fittingInstrument.FittingDataManager.FBCInitializationManager.TalnomexCompleted -= FBCInitializationManager_TalnomexCompleted;
            }

            // The preset-level handler is detached here because the preset is cached separately
            // from the bound hearing aid.
            if (_feedbackCancellerPreset != null)
            {
                _feedbackCancellerPreset.MidFrequencyManagementEnabled.PositionChanged -= MidFrequencyManagementEnabled_PositionChanged;
                _feedbackCancellerPreset = null;
            }
            // Detached regardless of binding state. Removing a handler that was never attached has
            // no effect.
            _fittingInstrument.CurrentPresetChanged -= FittingInstrument_CurrentPresetChanged;
        }

        /// <summary>
        /// Using the current 'gain margin by channel' spectrum and current FBC setting, attempts to move any channels
        /// that we detect we can move to lower frequencies (see algorithm in VirtualFitting.Services.ModeledOutput).
        /// </summary>
        public void MoveFeedbackBandsBelowMaxStableGain()
        {
            MoveFeedbackBandsBelowMaxStableGainForPreset(CurrentPresetIndex);
        }

        /// <summary>
        /// Using the current 'gain margin by channel' spectrum and current FBC setting, attempts to move any channels
        /// that we detect we can move to lower frequencies in a given preset (see algorithm in VirtualFitting.Services.ModeledOutput).
        /// </summary>
        public void MoveFeedbackBandsBelowMaxStableGainForPreset(int presetIndex)
        {
            if (_boundVirtualHearingAid == null || !_fittingInstrument.IsPresetEnabled(presetIndex))
            {
                return;
            }

            // The guard is used only for the current memory. Moving channels in another memory
            // queues nothing unless other handlers fire.
            var eventGuardEntered = false;
            if (presetIndex == CurrentPresetIndex)
            {
                eventGuardEntered = true;
                EnterEventFiringGuard();
            }
            // The sentry detaches this provider from FittingDataChanged and opens an event
            // transaction. The many adjustment writes from moving channels therefore do not each
            // trigger a refresh.
            using (new ModelChangedSentry(this, true))
            {
                // -1 is logged when no potential-feedback service is bound.
                var movedChannelCount = _potentialFeedbackService?.MoveChannelsBelowMaxStableGain(presetIndex) ?? -1;
                BasicLogManager.GetLogger(GetType()).Info("MSG TK counter = " + movedChannelCount.ToString(CultureInfo.InvariantCulture), null);
            }

            // If the move throws, the guard stays entered and later notices remain queued until
            // the next ClearEventFiringGuard.
            if (eventGuardEntered)
            {
                ExitEventFiringGuard();
            }
        }

        #region private exposed data getters

        /// <summary>
        /// Current directionality mode name.
        /// Returns null if undefined.
        /// </summary>
        private DirectionalityMode CurrentDirectionalityMode => GetDirectionalityModeForMemory(CurrentPresetIndex);

        /// <summary>
        /// Gets the DirectionalityMode setting for a memory.
        /// Returns null if undefined.
        /// </summary>
        private DirectionalityMode GetDirectionalityModeForMemory(int memoryIndex)
        {
            // The editable-preset check uses CurrentPresetIndex even when a different memoryIndex
            // is passed. Returns null when that memory is not editable.
            if (_boundVirtualHearingAid == null ||
                !PresetUtils.GetAllEditablePresets(_fittingInstrument.IsCustomPresetLoaded(), _boundVirtualHearingAid).Contains(CurrentPresetIndex))
            {
                return null;
            }

            // Some Hearing Aids do not have directionality
            if (_boundVirtualHearingAid.GetComponent<IDirectionalityFeature>() == null)
            {
                return DirectionalityMode.Omni;
            }

            return _boundVirtualHearingAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[memoryIndex].DirectionalityMode?.Position;
        }

        internal IVirtualHearingAid BoundInstrument => _boundVirtualHearingAid;

        internal IFittingInstrument FittingInstrument => _fittingInstrument;

        private IMaxStableGainDataProviderFeatureTemplate MaxStableGainDataProviderFeatureTemplate
        {
            get
            {
                // Created only while a hearing aid is bound. Before that the getter returns null,
                // so callers that call Reset need a binding.
                if (_maxStableGainDataProviderFeatureTemplate == null && _boundVirtualHearingAid != null)
                {
                    _maxStableGainDataProviderFeatureTemplate = new MaxStableGainDataProviderAdvancedFeatureTemplate(this);
                }
                return _maxStableGainDataProviderFeatureTemplate;
            }
            set => _maxStableGainDataProviderFeatureTemplate = value;
        }

        #endregion

        #region event firing guard

        /// <summary>
        /// The event firing guard is a mechanism to organize event delegates
        /// so that they are fired in the correct order and only once all of
        /// the forward declarations have been made.
        /// </summary>
        private void EnterEventFiringGuard()
        {
            // The guard is reference counted, so nested Enter/Exit pairs raise queued notices only
            // once, when the outermost Exit brings the count back to zero.
            _eventGuardReferenceCount++;
        }

        private void ExitEventFiringGuard()
        {
            // Every Enter must be matched by exactly one Exit. An extra Exit drives the count
            // negative, and queued notices would then never be raised until ClearEventFiringGuard
            // resets it.
            _eventGuardReferenceCount--;

            if (_eventGuardReferenceCount == 0)
            {
                WeakMulticastDelegate<EventHandler>[] events;

                // The queue is copied and cleared under the lock, and handlers run outside it. A
                // handler that queues a notice again therefore does not change the list being
                // iterated.
                lock (_eventLock)
                {
                    events = _eventsOnHold.ToArray();
                    _eventsOnHold.Clear();
                }

                foreach (var eventHandler in events)
                {
                    FireChangedEvent(eventHandler);
                }
            }
        }

        /// <summary>
        /// Notices are raised in the order they were first queued.
        /// </summary>
        private void AddGuardedEvent(WeakMulticastDelegate<EventHandler> eventHandler)
        {
            lock (_eventLock)
            {
                // Each notice is queued at most once per guard span. Example: the current mode
                // changing inside HandleMemoryChanged and the explicit enqueue together still
                // raise MaxStableGainSpectrumsChanged once.
                if (!_eventsOnHold.Contains(eventHandler))
                {
                    _eventsOnHold.Add(eventHandler);
                }
            }
        }

        private void ClearEventFiringGuard()
        {
            // Drops any pending notices and forces the count to zero. BindToInstrument calls this
            // so a guard left open from a previous binding cannot suppress notices for the new
            // one.
            lock (_eventLock)
            {
                _eventsOnHold.Clear();
            }

            _eventGuardReferenceCount = 0;
        }

        #endregion

        #region event firing

        private void FireChangedEvent(WeakMulticastDelegate<EventHandler> eventHandler)
        {
            // A null delegate means no subscriber has ever been added. The field is only passed by
            // value here, so the queue holds the delegate instance that existed at the moment the
            // notice was queued.
            if (eventHandler != null)
                eventHandler.Invoke.Invoke(this, EventArgs.Empty);
        }


        #region event handling

        private void HandleMemoryChanged()
        {
            // The guard is entered first. The directionality update below can set
            // CurrentDirectionalityModeForDisplay, and that change must be merged with the notices
            // queued here instead of firing on its own.
            EnterEventFiringGuard();
            // The template is reset before the directionality mode is re-evaluated, so the
            // re-evaluation does not read cached data from the previous memory.
            MaxStableGainDataProviderFeatureTemplate.Reset();

            UpdateCurrentDirectionalityModeIfUnsupported();
           
            AddGuardedEvent(_maxStableGainSpectrumsChanged);
            // Some feedback frequencies have greater significance than others in regards to the SOG/FOG spectrums, like the SMD.
            // We need to reset the mutated feedback buffer from the SOG/FOG spectrums every time the memory is changed.
            // Although the Unmute Microphone SMD applies only in certain memories, its behavior expectations can extend to all memories, such as a shared phone streaming audio input. 
            // Therefore, we must reset the mutated feedback buffer, ensuring that the BiteS is updated in accordance with all SMDs.
            AddGuardedEvent(_feedbackRegionsChanged); 
            AddGuardedEvent(_directionalStatusChanged);
          
            ExitEventFiringGuard();
        }

        private void FBCInitializationManager_TalnomexCompleted(object sender, EventArgs e)
        {
            EnterEventFiringGuard();
            AddGuardedEvent(_maxStableGainSpectrumsChanged);
            AddGuardedEvent(_fullOnGainSpectrumChanged);
            AddGuardedEvent(_feedbackRegionsChanged);
            AddGuardedEvent(_directionalStatusChanged);
            ExitEventFiringGuard();
        }

        private void MidFrequencyManagementEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            EnterEventFiringGuard();
            AddGuardedEvent(_maxStableGainSpectrumsChanged);
            ExitEventFiringGuard();
        }

        private void CurrentDirectionalityModeForDisplay_Changed(object sender, EventArgs e)
        {
            EnterEventFiringGuard();
            AddGuardedEvent(_maxStableGainSpectrumsChanged);
            ExitEventFiringGuard();
        }

        private void HandleMaxStableGainSpectrumsChanged()
        {
            // While FBC initialization is in progress the template is not reset and no notices are
            // queued. TalnomexCompleted covers that case afterwards.
            if (!_fittingInstrument.FittingDataManager.FBCInitializationManager.TalnoMexInProgress)
            {
                EnterEventFiringGuard();
                MaxStableGainDataProviderFeatureTemplate.Reset();
                AddGuardedEvent(_maxStableGainSpectrumsChanged);
                AddGuardedEvent(_feedbackRegionsChanged);
                ExitEventFiringGuard();
            }
        }
        private Spectrum GetMaxStableGainSpectrum(MaxStableGainType msgType, CouplerMode couplerMode, bool fullOnGainLimit = true)
        {
            return _maxStableGainService?.GetSpectrum(msgType, fullOnGainLimit, CurrentPresetIndex, couplerMode);
        }

        #endregion

        #endregion

        #region IModelControllable implementation

        internal bool BindToFittingDataChanged()
        {
            // The FittingDataChanged handler is attached only on the transition from 0 to 1.
            // Further calls just raise the count, so the handler is never added twice. Returns
            // true only when it was actually attached.
            _modelChangedReferenceCount++;
            if (_modelChangedReferenceCount == 1)
            {
                FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
                return true;
            }
            return false;
        }

        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only model changes are handled. They are ignored while FBC initialization runs,
            // because TalnomexCompleted raises every change notice once it finishes.
            if (e.ModelChanged && !_fittingInstrument.FittingDataManager.FBCInitializationManager.TalnoMexInProgress)
            {
                FittingInstrument_FittingDataChanged();
            }
        }

        internal bool UnBindFromFittingDataChanged()
        {
            // Never drops below zero. The handler is detached only when the count reaches 0.
            // Example: with the count at 2, one call takes it to 1, leaves the subscription in
            // place and returns false.
            if (_modelChangedReferenceCount > 0)
            {
                _modelChangedReferenceCount--;
                if (_modelChangedReferenceCount == 0)
                {
                    FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
                    return true;
                }
            }
            return false;
        }

        #endregion

        private void FittingInstrument_CurrentPresetChanged(object sender, ValueChangedEventArgs<int> e)
        {
            SetCurrentPresetIndex(e.NewValue);
        }

        internal void Dispose()
        {
            UnbindFromCurrentInstrument();
        }

        private void MaxStableGainDataProvider_DirectionalityPositionChangeAttempted(object sender, PositionChangedEventArgs<DirectionalityMode> e)
        {
            UpdateCurrentDirectionalityModeIfUnsupported();

            // Raised directly, not through the guard, so it fires even while a guarded span is
            // open.
            FireChangedEvent(_directionalStatusChanged);
        }

        private void FittingInstrument_FittingDataChanged()
        {
            EnterEventFiringGuard();
            AddGuardedEvent(_maxStableGainSpectrumsChanged);
            AddGuardedEvent(_feedbackRegionsChanged);
            ExitEventFiringGuard();
        }

        private void ModelInputFBCMaxStableGain_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            HandleMaxStableGainSpectrumsChanged();
        }

        private void Model_MaxStableGainSpectrumsChanged(object sender, EventArgs e)
        {
            HandleMaxStableGainSpectrumsChanged();
        }

        public IEnumerable<SpectrumCalculation> GetNamedMaxStableGainSpectrumCalculations()
        {
            // Entries are evaluated eagerly when enumeration starts, all against the current
            // memory.
            var typesAndNames = new List<(Spectrum, string)>
            {
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOff     , CouplerMode.TwoCc    , true )  , "Max Stable Gain (2cc Coupler) - Omni Off"),
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOff     , CouplerMode.Insertion, true )  , "Max Stable Gain (Insertion) - Omni Off"),
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOn      , CouplerMode.TwoCc    , true )  , "Max Stable Gain (2cc Coupler) - Omni On"),
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOn      , CouplerMode.Insertion, true )  , "Max Stable Gain (Insertion) - Omni On"),

                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOff     , CouplerMode.TwoCc    , false)  , "Max Stable Gain (2cc coupler) - Omni Off (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOff     , CouplerMode.Insertion, false)  , "Max Stable Gain (Insertion) - Omni Off (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOn      , CouplerMode.TwoCc    , false)  , "Max Stable Gain (2cc coupler) - Omni On (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.OmniFbcOn      , CouplerMode.Insertion, false)  , "Max Stable Gain (Insertion) - Omni On (Unconstrained by FOG)"),

                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOff  , CouplerMode.TwoCc    , true )  , "Max Stable Gain (2cc coupler) - Directional Off"),
                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOff  , CouplerMode.Insertion, true )  , "Max Stable Gain (Insertion) - Directional Off"),
                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOn   , CouplerMode.TwoCc    , true )  , "Max Stable Gain (2cc coupler) - Directional On"),
                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOn   , CouplerMode.Insertion, true )  , "Max Stable Gain (Insertion) - Directional On"),

                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOff  , CouplerMode.TwoCc    , false)  , "Max Stable Gain (2cc coupler) - Directional Off (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOff  , CouplerMode.Insertion, false)  , "Max Stable Gain (Insertion) - Directional Off (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOn   , CouplerMode.TwoCc    , false)  , "Max Stable Gain (2cc coupler) - Directional On (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.DirectionalFbcOn   , CouplerMode.Insertion, false)  , "Max Stable Gain (Insertion) - Directional On (Unconstrained by FOG)"),

                (GetMaxStableGainSpectrum(MaxStableGainType.HfDirectionalFbcOff   , CouplerMode.TwoCc    , false)  , "Max Stable Gain (2cc coupler) - HF Directional Off (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.HfDirectionalFbcOff   , CouplerMode.Insertion, false)  , "Max Stable Gain (Insertion) - HF Directional Off (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.HfDirectionalFbcOn    , CouplerMode.TwoCc    , false)  , "Max Stable Gain (2cc coupler) - HF Directional On (Unconstrained by FOG)"),
                (GetMaxStableGainSpectrum(MaxStableGainType.HfDirectionalFbcOn    , CouplerMode.Insertion, false)  , "Max Stable Gain (Insertion) - HF Directional On (Unconstrained by FOG)"),

                (GetGainMarginSpectrum(MaxStableGainType.OmniFbcOff), "Gain Margin by Channel - Omni Off"),
                (GetGainMarginSpectrum(MaxStableGainType.OmniFbcOn), "Gain Margin by Channel - Omni On"),
                (GetGainMarginSpectrum(MaxStableGainType.DirectionalFbcOff), "Gain Margin by Channel - Directional Off"),
                (GetGainMarginSpectrum(MaxStableGainType.DirectionalFbcOn), "Gain Margin by Channel - Directional On"),
            };

            // Spectra the service cannot supply come back null and are left out of the result
            // instead of being listed empty.
            foreach (var (spectrum, name) in typesAndNames)
            {
                if (spectrum != null)
                {
                    yield return new SpectrumCalculation(spectrum, name);
                }
            }
        }

        private Spectrum GetGainMarginSpectrum(MaxStableGainType msgType)
        {
            return _potentialFeedbackService.GetFeedbackPotentialSpectrumForType(msgType, CurrentPresetIndex);
        }
        
        /// <summary>
        /// Helper class that providess an enclosing scope to avoid triggering
        /// a model change event for changes to MSG.
        /// </summary>
        private class ModelChangedSentry : IDisposable
        {
            private readonly bool _unboundFromModelChangedMaxStableGainDP;
            private readonly IDisposable _fittingInstrumentTransaction;
            private readonly MaxStableGainDataProvider _maxStableGainDataProvider;

            public ModelChangedSentry(MaxStableGainDataProvider maxStableGainDataProvider, bool createEventTransaction)
            {
                _maxStableGainDataProvider = maxStableGainDataProvider;
                // Unbinding from FittingDataChanged only succeeds when this provider holds exactly
                // one binding. The returned flag records whether Dispose must bind again, so the
                // reference count returns to its value on entry.
                _unboundFromModelChangedMaxStableGainDP = _maxStableGainDataProvider.UnBindFromFittingDataChanged();
                if (createEventTransaction)
                {
                    // Wraps the channel move in one fitting-instrument event transaction, so the
                    // instrument's own change events are held back until this sentry is disposed.
                    _fittingInstrumentTransaction = _maxStableGainDataProvider.FittingInstrument.CreateEventTransaction();
                }
            }

            #region IDisposable implementation

            public void Dispose()
            {
                // The transaction is disposed before FittingDataChanged is rebound. Events
                // released by ending the transaction are therefore not seen by this provider's own
                // handler.
                if (_fittingInstrumentTransaction != null)
                {
                    _fittingInstrumentTransaction.Dispose();
                }

                // Rebinds only if the constructor removed the handler. With nested sentries, only
                // the outermost one that actually unbound restores the subscription.
                if (_unboundFromModelChangedMaxStableGainDP)
                {
                    _maxStableGainDataProvider.BindToFittingDataChanged();
                }
            }

            #endregion

        }

        public class FeedbackBand
        {
            public IChannel Channel;
            public double FeedbackPotential;

            public FeedbackBand(IChannel channel, double feedbackPotential)
            {
                Channel = channel;
                FeedbackPotential = feedbackPotential;
            }
        }
    }
}
