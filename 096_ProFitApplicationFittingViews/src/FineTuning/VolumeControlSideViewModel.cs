/*
 * Backs one hearing-aid side of the volume control fine-tuning view. It exposes the gain, reserve
 * gain, attenuation limit and step size adjustments of the instrument's volume control feature as
 * bindable values, tick lists and commands. The constructor only captures references; event
 * handlers are attached in SetActive and removed in SetInactive, which run when Active changes.
 * Adjustment change events lead into refresh methods that rebuild the up/down gain context
 * tooltips, the reserve gain thermometer step list and the dual-slider option lists, and then
 * raise property change notifications. The parent view model supplies the binaural other side and
 * the left/right option adjustment view models that RefreshSideAdjustments reads.
 */
using Nito.AsyncEx;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProFit.Application.FittingViews.FineTuning
{
    /// <summary>
    /// The Active flag gates both the event subscriptions and the reported adjustment type, so
    /// AvailableVolumeControlAdjustmentTypes reads None until the parent activates this side.
    /// </summary>
    public class VolumeControlSideViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Set once by the constructor. The parent provides the fitting side, the other side's view
        /// model and the paired left/right option adjustments used by
        /// GetReserveGainAdjustmentContext and RefreshSideAdjustments.
        /// </summary>
        public VolumeControlViewModel Parent
        {
            get { return _parent; }
            private set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Backs VCStepSizeAvailable and starts true until a caller or binding sets it.
        /// </summary>
        private bool _vcStepSizeAvailable = true;

        /// <summary>
        /// These are the step size positions the small and large toggle commands select;
        /// IsStepSizeSmall, IsStepSizeLarge and IsSmallStepSize compare against them.
        /// </summary>
        private const int SmallStepSizeValue = 2;
        private const int LargeStepSizeValue = 4;

        private readonly IFittingInstrument _fittingInstrument;
        private readonly IVolumeControlFeature _volumeControlFeature;
        /// <summary>
        /// This and the other adjustment fields stay null when the instrument has no virtual
        /// hearing aid, which is why most members test them before use.
        /// </summary>
        private readonly IAdjustment<int> _GainAdjustment;
        /// <summary>
        /// Reserve gain is wrapped in a FittingAdjustmentProxy; its PositionChanged and position
        /// map events drive thermometer refreshes.
        /// </summary>
        private readonly FittingAdjustmentProxy<int> _RGAdjustment;
        private readonly IAdjustment<int> _AttenuationLimitAdjustment;
        private readonly IAdjustment<int> _VCStepSizeAdjustment;
        /// <summary>
        /// Stays null when the user controls feature has no rotate gesture, because TryGetValue
        /// writes the default on a miss. IsRotaryVCSupported relies on that.
        /// </summary>
        private readonly IGestureAdjustment _RotaryUserControlAdjustment;
        /// <summary>
        /// Null when the hearing aid has no touch-tone-on-demand feature, through the ?. in the
        /// constructor; IsRemoteProgrammingEnabled then reports false.
        /// </summary>
        private readonly IAdjustment<bool> _RemoteProgrammingEnabled;

        private VolumeControlViewModel _parent;
        /// <summary>
        /// Holds only an UpDownAdjustmentViewModel&lt;int&gt;. The public setter casts with as, so
        /// any other object is stored as null.
        /// </summary>
        private UpDownAdjustmentViewModel<int> _UpDownAdjustmentContext;
        private bool _Active;
        /// <summary>
        /// The option view models and tick lists below are rebuilt together by
        /// RefreshSideAdjustments. Each pair is set to null together when the parent has no
        /// matching adjustment.
        /// </summary>
        private NGIOptionAdjustmentViewModel<int> _reserveGainOptionAdjustmentViewModel;
        private List<DualSliderTickData> _reserveGainOptions = null;
        private IOptionAdjustmentViewModel _attenuationLimitOptionAdjustmentViewModel;
        private List<DualSliderTickData> _attenuationOptions = null;
        private NGIOptionAdjustmentViewModel<int> _stepSizeOptionAdjustmentViewModel;
        /// <summary>
        /// Each command is created on its first get and reused after that, so CanExecute
        /// notifications always reach the same instance the view bound to.
        /// </summary>
        private DelegateCommand _reserveGainValueChangedCommand = null;
        private DelegateCommand _attenuationValueChangedCommand = null;
        private DelegateCommand _stepSizeSmallCommand = null;
        private DelegateCommand _stepSizeLargeCommand = null;

        /// <summary>
        /// Captures references only and subscribes to no events. If the virtual hearing aid is
        /// null, every feature and adjustment field keeps its null default.
        /// </summary>
        public VolumeControlSideViewModel(IFittingInstrument nextGenFI, VolumeControlViewModel parent)
        {
            _fittingInstrument = nextGenFI;
            Parent = parent;
            IVirtualHearingAid heaAid = nextGenFI.VirtualHearingAid;
            if (heaAid != null)
            {
                _volumeControlFeature = heaAid.GetComponent<IVolumeControlFeature>();
                _GainAdjustment = _volumeControlFeature.Gain;
                _RGAdjustment = new FittingAdjustmentProxy<int>(_volumeControlFeature.ReserveGain);
                _AttenuationLimitAdjustment = _volumeControlFeature.AttenuationLimit;
                _VCStepSizeAdjustment = _volumeControlFeature.StepSize;
                _RemoteProgrammingEnabled = heaAid.GetComponent<ITouchToneOnDemandFeature>()?.IsTouchToneOnDemandEnabled;
                heaAid.GetComponent<IUserControlsFeature>().Gestures.TryGetValue(UserControlGesture.GestureRotate, out _RotaryUserControlAdjustment);
            }
        }

        /// <summary>
        /// Subscribed only while active. IsStarNormalMemoryActive compares the current preset
        /// index, so a preset switch has to re-notify it.
        /// </summary>
        private void FI_CurrentPresetChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsStarNormalMemoryActive");
        }

        /// <summary>
        /// Builds the up/down gain context around this side's gain adjustment and returns null when
        /// there is none. In a binaural fitting where IsThisAnE2eFitting is false, the other side's
        /// gain is added when both sides agree on IsVCRangeAdjustable, so one increment moves both
        /// ears. If they differ, each side stays on its own.
        /// </summary>
        private IUpDownAdjustmentViewModel GetReserveGainAdjustmentContext()
        {
            if (_GainAdjustment == null)
            {
                return null;
            }
            var loGainAdjustments = new List<AdjustmentInfo<int>> { new AdjustmentInfo<int>(_GainAdjustment, string.Empty) };
            if (Parent.CurrentSide == FittingSide.Binaural && !Parent.IsThisAnE2eFitting())
            {
                VolumeControlSideViewModel otherSideVC = Parent.GetOtherSideViewModel(this);
                // IsVCRangeAdjustable reads each side's current adjustment type, which is None
                // while that side is inactive. An inactive other side therefore reports false and
                // is not linked to an adjustable side.
                if (IsVCRangeAdjustable == otherSideVC.IsVCRangeAdjustable)
                {
                    loGainAdjustments.Add(new AdjustmentInfo<int>(otherSideVC._GainAdjustment, string.Empty));
                }
            }
            // The environments adjustment of the star normal preset goes to the factory along with
            // the gain list; the tooltip base is empty and the other optional argument is null.
            var starNormalPresetIndex = _fittingInstrument.VirtualHearingAid.GetStarNormalPresetIndex();
            var environmentsAdjustment = _fittingInstrument.VirtualHearingAid.GetEnvironmentsAdjustment(starNormalPresetIndex);
            return new UpDownAdjustmentViewModelFactory<int>().CreateUpDownAdjustmentViewModel(_fittingInstrument, loGainAdjustments, toolTipBase: string.Empty, null, environmentsAdjustment);
        }

        public object UpDownAdjustmentContext
        {
            get { return _UpDownAdjustmentContext; }
            // Assigning here does not dispose the previous context; UpdateUpDownAdjustmentContext
            // disposes it before assigning.
            set
            {
                _UpDownAdjustmentContext = value as UpDownAdjustmentViewModel<int>;
                OnPropertyChanged("UpDownAdjustmentContext");
            }
        }

        public bool VCStepSizeAvailable
        {
            get { return _vcStepSizeAvailable; }
            set
            {
                _vcStepSizeAvailable = value;
                OnPropertyChanged("VCStepSizeAvailable");
            }
        }

        /// <summary>
        /// True only when a rotate gesture exists and its position map offers Volume. The == true
        /// turns a null result from the ?. chain into false.
        /// </summary>
        private bool IsRotaryVCSupported =>
            _RotaryUserControlAdjustment?.PositionMap.ContainsPosition(UserControlFunction.Volume) == true;

        public bool IsStarNormalMemoryActive
        {
            // Re-read on every get. FI_CurrentPresetChanged and SetActive raise its change
            // notification.
            get { return _fittingInstrument.CurrentPresetIndex == _fittingInstrument.VirtualHearingAid.GetStarNormalPresetIndex(); }
        }

        /// <summary>
        /// Step size can be toggled only when the adjustment exists, is enabled and its map offers
        /// more than one position. A single-position map makes both toggle commands unexecutable.
        /// </summary>
        public bool IsStepSizeEnabled
        {
            get
            {
                if (_VCStepSizeAdjustment?.Enabled == true)
                {
                    return _VCStepSizeAdjustment?.PositionMap.Count > 1;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Of the values this class's AvailableVolumeControlAdjustmentTypes getter returns, only
        /// None makes this false. It decides whether the two binaural sides share one gain context.
        /// </summary>
        internal bool IsVCRangeAdjustable =>
                AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.DigitalGainAndRange
                || AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.ReserveGainAndStepSize
                || AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain
                || AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain_LockStep;

        /// <summary>
        /// The same set as IsVCRangeAdjustable without DigitalGainAndRange. SetActive uses it to
        /// decide whether to build the thermometer steps once more.
        /// </summary>
        internal bool IsReserveGainAndStepSizeAvailable =>
            AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.ReserveGainAndStepSize
                || AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain
                || AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain_LockStep;

        internal bool IsRotaryVCEnabled
        {
            get
            {
                // Reads true only when the rotate gesture supports Volume and its current position
                // counts as a volume control function according to IsVolumeControl.
                return IsRotaryVCSupported
                    && _RotaryUserControlAdjustment.Position.IsVolumeControl();
            }
            // The assigned value is not read. Any assignment moves the rotary gesture to Volume
            // when it is supported and does nothing otherwise.
            set
            {
                if (IsRotaryVCSupported)
                {
                    _RotaryUserControlAdjustment.Position = UserControlFunction.Volume;
                }
            }
        }

        /// <summary>
        /// Raised from RotaryVCEnabledAdjustment_PositionChanged, so listeners hear about rotary
        /// changes only while this side is active.
        /// </summary>
        internal event EventHandler IsRotaryVCEnabledChanged;
        internal bool IsRemoteProgrammingEnabled
        {
            get => _RemoteProgrammingEnabled?.Position ?? false;
        }

        /// <summary>
        /// Assigning the current value again is ignored, so handlers are never attached twice.
        /// _Active is updated before SetActive or SetInactive runs, which matters because
        /// AvailableVolumeControlAdjustmentTypes reads Active during their refresh calls.
        /// </summary>
        public bool Active
        {
            get { return _Active; }
            set
            {
                if (_Active != value)
                {
                    _Active = value;
                    if (_Active)
                    {
                        SetActive();
                    }
                    else
                    {
                        SetInactive();
                    }
                }
            }
        }

        /// <summary>
        /// The up/down context is rebuilt first so the tooltip refresh targets the new instance.
        /// Handlers are then attached, and RefreshAvailableVolumeControlAdjustmentTypes recomputes
        /// tooltips, thermometer and command states with Active already true.
        /// </summary>
        private void SetActive()
        {
            UpdateUpDownAdjustmentContext();
            if (UpDownAdjustmentContext != null)
            {
                RefreshUpDownAdjustmentToolTips();
            }

            if (_RotaryUserControlAdjustment is not null)
            {
                _RotaryUserControlAdjustment.PositionChanged += RotaryVCEnabledAdjustment_PositionChanged;
            }

            if (_volumeControlFeature != null)
            {
                _volumeControlFeature.CanAnythingControlVolumeChanged += VolumeControlFeature_CanAnythingControlVolumeChanged;
            }

            if (_GainAdjustment != null)
            {
                _GainAdjustment.PositionChanged += VCAdjustment_PositionChangeAttempted;
                _GainAdjustment.PositionMap.AnyPositionItemChanged += VCTaper_EnabledStateChanged;
            }

            if (_RGAdjustment != null)
            {
                _RGAdjustment.PositionChanged += RGAdjustment_PositionChanged;
                // When an attenuation limit exists, taper changes on the reserve gain map are not
                // handled here; attenuation limit position changes rebuild the thermometer
                // instead.
                if (_AttenuationLimitAdjustment == null) //if no attenuation limits
                {
                    _RGAdjustment.PositionMap.AnyPositionItemChanged += RGAdjustment_TaperChanged;
                }
            }

            if (_AttenuationLimitAdjustment != null)
            {
                _AttenuationLimitAdjustment.PositionChanged += _AttenuationLimitAdjustment_PositionChangeAttempted;
            }

            if (_VCStepSizeAdjustment != null)
            {
                _VCStepSizeAdjustment.PositionChanged += VCStepSizeAdjustment_PositionChangeAttempted;
                _VCStepSizeAdjustment.EnabledChanged += VCStepSizeAdjustment_EnabledChanged;
            }

            RefreshAvailableVolumeControlAdjustmentTypes();
            _fittingInstrument.CurrentPresetChanged += FI_CurrentPresetChanged;
            OnPropertyChanged("IsStarNormalMemoryActive");

            // For types that include reserve gain, the thermometer list is rebuilt a second time
            // here, after RefreshAvailableVolumeControlAdjustmentTypes has already built it once.
            if (IsReserveGainAndStepSizeAvailable)
            {
                RefreshReserveGainThermometerStepsList();
            }
        }

        /// <summary>
        /// Undoes the subscriptions SetActive made. _Active is already false here, so the refresh
        /// sees None and RefreshUpDownAdjustmentToolTips sets the default increment and decrement
        /// texts before the context is disposed.
        /// </summary>
        private void SetInactive()
        {
            if (_RotaryUserControlAdjustment is not null)
            {
                _RotaryUserControlAdjustment.PositionChanged -= RotaryVCEnabledAdjustment_PositionChanged;
            }

            if (_volumeControlFeature != null)
            {
                _volumeControlFeature.CanAnythingControlVolumeChanged -= VolumeControlFeature_CanAnythingControlVolumeChanged;
            }

            if (_GainAdjustment != null)
            {
                _GainAdjustment.PositionChanged -= VCAdjustment_PositionChangeAttempted;
                _GainAdjustment.PositionMap.AnyPositionItemChanged -= VCTaper_EnabledStateChanged;
            }

            if (_RGAdjustment != null)
            {
                _RGAdjustment.PositionChanged -= RGAdjustment_PositionChanged;
                _RGAdjustment.PositionMap.AnyPositionItemChanged -= RGAdjustment_TaperChanged;
            }

            if (_AttenuationLimitAdjustment != null)
            {
                _AttenuationLimitAdjustment.PositionChanged -= _AttenuationLimitAdjustment_PositionChangeAttempted;
            }

            if (_VCStepSizeAdjustment != null)
            {
                _VCStepSizeAdjustment.PositionChanged -= VCStepSizeAdjustment_PositionChangeAttempted;
                _VCStepSizeAdjustment.EnabledChanged -= VCStepSizeAdjustment_EnabledChanged;
            }

            RefreshAvailableVolumeControlAdjustmentTypes();
            // The context is disposed but the field keeps its reference; the next SetActive
            // replaces it through UpdateUpDownAdjustmentContext.
            UpDownAdjustmentContext.AttemptDispose();
            _fittingInstrument.CurrentPresetChanged -= FI_CurrentPresetChanged;
        }

        private void RotaryVCEnabledAdjustment_PositionChanged(object sender, EventArgs e)
        {
            IsRotaryVCEnabledChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// CanAnythingControlVolume feeds AvailableVolumeControlAdjustmentTypes, so everything
        /// derived from the type is refreshed.
        /// </summary>
        private void VolumeControlFeature_CanAnythingControlVolumeChanged(object sender, EventArgs e)
        {
            RefreshAvailableVolumeControlAdjustmentTypes();
        }

        /// <summary>
        /// A gain position change alters the remaining reserve gain shown in the analog-only
        /// tooltips, the slider Value and the digital range tooltip.
        /// </summary>
        private void VCAdjustment_PositionChangeAttempted(object sender, PositionChangedEventArgs<int> e)
        {
            RefreshUpDownAdjustmentToolTips();
            OnPropertyChanged("Value");
            OnPropertyChanged("DigitalToolTip");
        }

        /// <summary>
        /// The thermometer list is rebuilt at once. The extra notification is queued with
        /// BeginInvoke on the current thread's dispatcher and runs after this handler returns.
        /// </summary>
        private void RGAdjustment_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            RefreshReserveGainThermometerStepsList();
            Dispatcher.CurrentDispatcher.BeginInvoke(() =>
            {
                OnPropertyChanged();
            }, Array.Empty<object>());
        }

        /// <summary>
        /// Attached only when there is no attenuation limit, so in that setup reserve gain taper
        /// changes update the thermometer.
        /// </summary>
        private void RGAdjustment_TaperChanged(object sender, EventArgs e)
        {
            RefreshReserveGainThermometerStepsList();
        }

        private void _AttenuationLimitAdjustment_PositionChangeAttempted(object sender, PositionChangedEventArgs<int> e)
        {
            RefreshReserveGainThermometerStepsList();
            Dispatcher.CurrentDispatcher.BeginInvoke(() =>
            {
                OnPropertyChanged();
            }, Array.Empty<object>());
        }

        /// <summary>
        /// The thermometer height depends on IsSmallStepSize, so a step size change rebuilds the
        /// steps and re-notifies the height.
        /// </summary>
        private void VCStepSizeAdjustment_PositionChangeAttempted(object sender, PositionChangedEventArgs<int> e)
        {
            RefreshReserveGainThermometerStepsList();
        }

        /// <summary>
        /// Enabling or disabling step size changes IsStepSizeEnabled, which is the CanExecute of
        /// both toggle commands.
        /// </summary>
        private void VCStepSizeAdjustment_EnabledChanged(object sender, EventArgs e)
        {
            FireStepSizeTogglePropertyChangeNotifications();
        }

        /// <summary>
        /// Taper changes enable or disable gain positions, which moves the enabled minimum and
        /// maximum and can change the digital tooltip.
        /// </summary>
        private void VCTaper_EnabledStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("CurrentMaximum");
            OnPropertyChanged("CurrentMinimum");
            OnPropertyChanged("DigitalToolTip");
        }

        /// <summary>
        /// Common refresh after Active or the feature's control availability changes. It updates
        /// tooltips and the thermometer, raises a parameterless change notification and re-queries
        /// both step size commands.
        /// </summary>
        private void RefreshAvailableVolumeControlAdjustmentTypes()
        {
            RefreshUpDownAdjustmentToolTips();
            RefreshReserveGainThermometerStepsList();
            OnPropertyChanged();
            FireStepSizeTogglePropertyChangeNotifications();
        }

        /// <summary>
        /// Does nothing until a context of the expected type exists. Only AnalogGainOnly gets
        /// tooltips that embed the remaining reserve gain; every other type, None included, gets
        /// the default texts.
        /// </summary>
        private void RefreshUpDownAdjustmentToolTips()
        {
            if (UpDownAdjustmentContext is not UpDownAdjustmentViewModel<int> upDownAdj)
            {
                return;
            }

            if (AvailableVolumeControlAdjustmentTypes == AvailableVolumeControlAdjustmentTypes.AnalogGainOnly)
            {
                var remainingReserveGain = _volumeControlFeature.RemainingReserveGain;
                upDownAdj.IncrementCommand.ToolTip =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringKeys.VC_TIP_ANALOG_ONLY_INCREMENT),
                        remainingReserveGain);
                upDownAdj.DecrementCommand.ToolTip =
                    string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringKeys.VC_TIP_ANALOG_ONLY_DECREMENT),
                        remainingReserveGain);
            }
            else
            {
                upDownAdj.IncrementCommand.ToolTip = UITranslator.GetString(ProFitStringKeys.VC_TIP_DEFAULT_INCREMENT);
                upDownAdj.DecrementCommand.ToolTip = UITranslator.GetString(ProFitStringKeys.VC_TIP_DEFAULT_DECREMENT);
            }
        }

        public FittingSide Side
        {
            // Converts the instrument's side each time it is read.
            get { return _fittingInstrument.Side.ToFittingSide(); }
        }

        //the current available adjustment type for this side at this moment
        public AvailableVolumeControlAdjustmentTypes AvailableVolumeControlAdjustmentTypes
        {
            // The checks run in priority order and the first match wins. Inactive or no volume
            // control gives None, then a fixed range gives the lock-step type, then an attenuation
            // limit, then reserve gain support, and otherwise DigitalGainAndRange. Example: an
            // active side with both a fixed range and an attenuation limit reports the lock-step
            // type.
            get
            {
                if (!Active)
                {
                    return AvailableVolumeControlAdjustmentTypes.None;
                }

                if (!_volumeControlFeature.CanAnythingControlVolume)
                {
                    return AvailableVolumeControlAdjustmentTypes.None;
                }

                if (_volumeControlFeature.HasFixedVolumeControlRange)
                {
                    return AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain_LockStep;
                }

                if (_volumeControlFeature.AttenuationLimit != null)
                {
                    return AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain;
                }

                if (_volumeControlFeature.AllowsReserveGainAdjustment)
                {
                    return AvailableVolumeControlAdjustmentTypes.ReserveGainAndStepSize;
                }

                return AvailableVolumeControlAdjustmentTypes.DigitalGainAndRange;
            }
        }

        //the current available adjustment type for this side if it were active
        public AvailableVolumeControlAdjustmentTypes AlwaysAvailableVolumeControlAdjustmentTypes
        {
            // Uses the same order as AvailableVolumeControlAdjustmentTypes but ignores Active and
            // CanAnythingControlVolume. It returns None only when the side has no volume control
            // feature.
            get
            {
                if (_volumeControlFeature == null)
                {
                    return AvailableVolumeControlAdjustmentTypes.None;
                }

                if (_volumeControlFeature.HasFixedVolumeControlRange)
                {
                    return AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain_LockStep;
                }

                if (_volumeControlFeature.AttenuationLimit != null)
                {
                    return AvailableVolumeControlAdjustmentTypes.AdjustableAttenuationAndReserveGain;
                }

                if (_volumeControlFeature.AllowsReserveGainAdjustment)
                {
                    return AvailableVolumeControlAdjustmentTypes.ReserveGainAndStepSize;
                }

                return AvailableVolumeControlAdjustmentTypes.DigitalGainAndRange;
            }
        }

        #region Multi-Adjustment Slider Bindings

        public double Value
        {
            // The slider bindings fall back to 0 when there is no gain adjustment.
            get { return _GainAdjustment?.Position ?? 0; }
        }

        public double CurrentMaximum
        {
            // Uses only enabled positions, so taper limits can narrow this below TotalMaximum.
            // VCTaper_EnabledStateChanged re-notifies it.
            get { return _GainAdjustment?.PositionMap.FindMaxEnabledPosition() ?? 0; }
        }

        public double CurrentMinimum
        {
            get { return _GainAdjustment?.PositionMap.FindMinEnabledPosition() ?? 0; }
        }

        public double TotalMaximum
        {
            // Uses the full ordered map whatever the enabled state. First and Last throw on an
            // empty sequence, so the map is expected to hold positions.
            get { return _GainAdjustment?.PositionMap.OrderedPositions.Last() ?? 0; }
        }

        public double TotalMinimum
        {
            get { return _GainAdjustment?.PositionMap.OrderedPositions.First() ?? 0; }
        }

        public string DigitalToolTip
        {
            // The range in each direction is the usable step count times the current step size.
            // Example: 3 steps up and 2 down at step size 2 format as 6 and 4. Both fields come
            // from the same constructor branch, so the feature is present whenever the gain
            // adjustment is.
            get
            {
                if (_GainAdjustment != null)
                {
                    return
                    String.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringKeys.VC_DIGITAL_TOOL_TIP),
                        _volumeControlFeature.NumberOfUsableStepsUpward * _volumeControlFeature.CurrentStepSize,
                        _volumeControlFeature.NumberOfUsableStepsDownward * _volumeControlFeature.CurrentStepSize);
                }
                return string.Empty;
            }
        }

        public bool IsSmallStepSize
        {
            // Reads the feature's current step size, unlike IsStepSizeSmall, which reads the step
            // size adjustment's position. The thermometer height uses this one.
            get { return _volumeControlFeature.CurrentStepSize == SmallStepSizeValue; }
        }

        #endregion

        #region Reserve Gain Thermometer

        /// <summary>
        /// Disposes the previous context if it is IDisposable, then builds a new one; the setter's
        /// notification lets bindings pick up the new instance. The new context is null when this
        /// side has no gain adjustment.
        /// </summary>
        public void UpdateUpDownAdjustmentContext()
        {
            var disposeContext = UpDownAdjustmentContext as IDisposable;
            disposeContext?.Dispose();

            UpDownAdjustmentContext = GetReserveGainAdjustmentContext();
        }

        /// <summary>
        /// Replaced with a new instance on every refresh rather than changed in place, so bindings
        /// see a new reference.
        /// </summary>
        public ReserveGainThermometerSteps ReserveGainThermometerStepsList
        {
            get;
            private set;
        }

        /// <summary>
        /// ThermometerHeightPercentage is notified too because it depends on the same step counts.
        /// </summary>
        public void RefreshReserveGainThermometerStepsList()
        {
            ReserveGainThermometerStepsList = new ReserveGainThermometerSteps(_fittingInstrument);
            ReserveGainThermometerStepsList.Refresh();
            OnPropertyChanged("ReserveGainThermometerStepsList");
            OnPropertyChanged("ThermometerHeightPercentage");
        }
        public double ThermometerHeightPercentage
        {
            // Height is the total usable steps over TOTAL_VC_RANGE, scaled by 0.66 for the small
            // step size. Example: 2 steps up plus 4 down give 6 / 6.0 = 1.0, or 0.66 with small
            // steps; 3 steps give 0.5, or 0.33. Dividing the int by a double constant keeps the
            // fraction.
            get
            {
                //determines the height of the thermometer
                const double TOTAL_VC_RANGE = 6.0;
                var hearingAid = _fittingInstrument.VirtualHearingAid;
                // Looks the feature up again instead of using _volumeControlFeature.
                var volumeControlFeature = hearingAid.GetComponent<IVolumeControlFeature>();
                int totalSteps = volumeControlFeature.NumberOfUsableStepsUpward + volumeControlFeature.NumberOfUsableStepsDownward;

                var heightPercentage = totalSteps / TOTAL_VC_RANGE;
                if (IsSmallStepSize)
                {
                    heightPercentage *= 0.66;
                }

                return heightPercentage;
            }
        }

        /// <summary>
        /// Subtracted from a reserve gain position to form each tick's range minimum label.
        /// RefreshSideAdjustments sets it to 20 when the volume control range is fixed.
        /// </summary>
        public double RangeMinOffset { get; set; }

        /// <summary>
        /// Example: with RangeMinOffset at 20, a choice at position 30 gets a label formatted from
        /// 10; with an offset of 0 it is formatted from 30.
        /// </summary>
        string CreateRangeMinLabel(double currentRangeMax)
        {
            return string.Format(CultureInfo.CurrentCulture,
                         UITranslator.GetString(ProFitStringKeys.VC_RANGE_DB_VALUE), currentRangeMax - RangeMinOffset);
        }

        /// <summary>
        /// Rebuilds this side's option view models and slider tick lists from the parent's paired
        /// adjustments, choosing the left or right one by the instrument side. A missing parent
        /// adjustment or a failed cast clears the matching fields. Both notification groups fire
        /// even when this side has no volume control feature.
        /// </summary>
        internal void RefreshSideAdjustments()
        {
            if (_volumeControlFeature != null)
            {
                if (Parent.ReserveGainAdjustment != null)
                {
                    _reserveGainOptionAdjustmentViewModel =
                (_fittingInstrument.Side == PRINOZO.Common.ComponentFramework.Data.Side.Left ? Parent.ReserveGainAdjustment.LeftAdjustment : Parent.ReserveGainAdjustment.RightAdjustment) as NGIOptionAdjustmentViewModel<int>;

                    // Sets the offset only when the range is fixed; otherwise it keeps whatever
                    // value it had before.
                    if (_volumeControlFeature?.HasFixedVolumeControlRange ?? false)
                    { RangeMinOffset = 20; }

                    if (_reserveGainOptionAdjustmentViewModel != null)
                    {
                        _reserveGainOptions = new List<DualSliderTickData>();
                        // Only enabled choices become ticks.
                        foreach (var choice in _reserveGainOptionAdjustmentViewModel.AvailableChoices.Where(choice => choice.IsEnabled))
                        {
                            // The threshold is computed from the Meco feature's lowest remaining
                            // noticeable gain across enabled presets, and is recomputed for each
                            // choice from the same input.
                            var maxReserveGainWithoutAffectingResponse = _volumeControlFeature.GetMaximumReserveGainPositionNotAffectingResponse(
                                                _fittingInstrument.VirtualHearingAid.GetComponent<IMecoFeature>().LowestRemainingNoticeableGainFromMaximumForEnabledPresets);
                            // Ticks above the threshold use the alternate template as a visual
                            // cue. Example: with a threshold of 10, choices at 10 and below draw
                            // normally and one at 15 draws with the alternate template.
                            bool enableVisualCue = (choice.Position > maxReserveGainWithoutAffectingResponse);
                            _reserveGainOptions.Add(new DualSliderTickData
                            {
                                Label = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.VC_RANGE_DB_VALUE), choice.Name),
                                RangeMinLabel = CreateRangeMinLabel(choice.Position),
                                Selected = choice.IsSelected,
                                Param = choice,
                                SelectOnDragReleaseOnly = true,
                                UseAlternateTickTemplate = enableVisualCue,
                            });
                        }
                    }
                    else
                    {
                        _reserveGainOptionAdjustmentViewModel = null;
                        _reserveGainOptions = null;
                    }
                }
                else
                {
                    _reserveGainOptionAdjustmentViewModel = null;
                    _reserveGainOptions = null;
                }
                if (Parent.AttenuationLimitAdjustment != null)
                {
                    // The attenuation view model is used through its interface without a cast,
                    // unlike the reserve gain and step size view models.
                    _attenuationLimitOptionAdjustmentViewModel =
                    _fittingInstrument.Side == PRINOZO.Common.ComponentFramework.Data.Side.Left ? Parent.AttenuationLimitAdjustment.LeftAdjustment : Parent.AttenuationLimitAdjustment.RightAdjustment;

                    if (_attenuationLimitOptionAdjustmentViewModel != null)
                    {
                        _attenuationOptions = new List<DualSliderTickData>();
                        // Attenuation ticks carry no range minimum label and no visual cue.
                        foreach (var choice in _attenuationLimitOptionAdjustmentViewModel.AvailableChoices.Where(choice => choice.IsEnabled))
                        {
                            _attenuationOptions.Add(new DualSliderTickData
                            {
                                Label = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.VC_RANGE_DB_VALUE), choice.Name),
                                Selected = choice.IsSelected,
                                Param = choice,
                                SelectOnDragReleaseOnly = true,
                            });
                        }
                    }
                    else
                    {
                        _attenuationLimitOptionAdjustmentViewModel = null;
                        _attenuationOptions = null;
                    }
                }
                else
                {
                    _attenuationLimitOptionAdjustmentViewModel = null;
                    _attenuationOptions = null;
                }
                if (Parent.VCStepSizeAdjustment != null)
                {
                    // The cast yields null unless the step size view model is an
                    // NGIOptionAdjustmentViewModel<int>, and then the toggle commands select
                    // nothing.
                    _stepSizeOptionAdjustmentViewModel =
                (_fittingInstrument.Side == PRINOZO.Common.ComponentFramework.Data.Side.Left ? Parent.VCStepSizeAdjustment.LeftAdjustment : Parent.VCStepSizeAdjustment.RightAdjustment) as NGIOptionAdjustmentViewModel<int>;
                }
                else
                {
                    _stepSizeOptionAdjustmentViewModel = null;
                }
            }

            // Fired outside the feature check, so bindings re-read even when nothing was rebuilt.
            FireDualSliderPropertyChangeNotifications();
            FireStepSizeTogglePropertyChangeNotifications();
        }

        /// <summary>
        /// Covers the dual-slider and toggle properties that RefreshSideAdjustments or a step size
        /// change can affect.
        /// </summary>
        internal void FireDualSliderPropertyChangeNotifications()
        {
            OnPropertyChanged("ReserveGainOptions");
            OnPropertyChanged("AttenuationOptions");
            OnPropertyChanged("GapBetweenTicks");
            OnPropertyChanged("LowerRangeTicks");
            OnPropertyChanged("RangeLabel");
            OnPropertyChanged("IsStepSizeSmall");
            OnPropertyChanged("IsStepSizeLarge");
        }

        internal void FireStepSizeTogglePropertyChangeNotifications()
        {
            // Makes bound controls re-query IsStepSizeEnabled for both toggle commands; reading
            // the properties creates the commands if they don't exist yet.
            StepSizeSmallCommand.FireCanExecuteChanged();
            StepSizeLargeCommand.FireCanExecuteChanged();
        }

        public List<DualSliderTickData> ReserveGainOptions
        {
            get { return _reserveGainOptions; }
        }

        public List<DualSliderTickData> AttenuationOptions
        {
            get { return _attenuationOptions; }
        }

        public string RangeLabel
        {
            // Returns empty only when both option view models are missing. The selected
            // attenuation choice's Name is parsed as a whole number; a name that doesn't parse, or
            // a missing attenuation view model, passes null. Without a reserve gain view model its
            // position is passed as null too.
            get
            {
                int? attenVal = null;

                if (_reserveGainOptionAdjustmentViewModel == null &&
                    _attenuationLimitOptionAdjustmentViewModel == null)
                {
                    return string.Empty;
                }
                else
                {
                    if (int.TryParse(_attenuationLimitOptionAdjustmentViewModel?.AvailableChoices.FirstOrDefault(choice => choice.IsSelected).Name,
                                out int attenuationValDB))
                    {
                        attenVal = attenuationValDB;
                    }

                    return _volumeControlFeature.GetVolumeControlRangeString(
                        ProFitStringKeys.VC_RANGE_TITLE,
                        _reserveGainOptionAdjustmentViewModel?.AvailableChoices.FirstOrDefault(choice => choice.IsSelected).Position,
                        attenVal);

                }
            }
        }

        public double GapBetweenTicks
        {
            // Position 2 equals SmallStepSizeValue. Small steps give a gap of 5.0, any other
            // position gives 10.0, and no step size adjustment gives 5.0.
            get
            {
                return
                (_VCStepSizeAdjustment != null) ? (_VCStepSizeAdjustment.Position == 2 ? 5.0 : 10.0) : 5.0;
            }
        }
        public double LowerRangeTicks
        {
            // The inverse of GapBetweenTicks: small steps give 10.0, other positions 5.0, and no
            // adjustment 5.0.
            get
            {
                return
                (_VCStepSizeAdjustment != null) ? (_VCStepSizeAdjustment.Position == 2 ? 10.00 : 5.0) : 5.0;
            }
        }

        public DelegateCommand ReserveGainValueChangedCommand
        {
            get
            {
                // The parameter is expected to be a DualSliderTickData whose Param is the reserve
                // gain choice; null is ignored. Selecting an already selected choice does nothing;
                // otherwise RefreshSideAdjustments rebuilds the ticks so their Selected flags
                // follow.
                return (_reserveGainValueChangedCommand ?? (_reserveGainValueChangedCommand = new DelegateCommand((o) =>
                {
                    if (o == null) { return; }
                    var choice = (NGIOptionAdjustmentChoice<int>)((DualSliderTickData)o).Param;
                    if (choice != default(NGIOptionAdjustmentChoice<int>))
                    {
                        if (!choice.IsSelected)
                        {
                            choice.IsSelected = true;
                            RefreshSideAdjustments();
                        }
                    }
                })));
            }
        }

        public DelegateCommand AttenuationValueChangedCommand
        {
            get
            {
                return (_attenuationValueChangedCommand ?? (_attenuationValueChangedCommand = new DelegateCommand((o) =>
                {
                    // Unlike the reserve gain command, this one selects an already selected choice
                    // again and rebuilds the lists.
                    var choice = (o as DualSliderTickData).Param as IOptionAdjustmentChoice;
                    if (choice != default(IOptionAdjustmentChoice))
                    {
                        choice.IsSelected = true;
                        RefreshSideAdjustments();
                    }
                })));
            }
        }

        public bool IsStepSizeSmall
        {
            // The lifted comparison with a null position is false, so this is false when there is
            // no step size adjustment.
            get { return _VCStepSizeAdjustment?.Position == SmallStepSizeValue; }
        }
        public bool IsStepSizeLarge
        {
            get { return _VCStepSizeAdjustment?.Position == LargeStepSizeValue; }
        }

        public DelegateCommand StepSizeSmallCommand
        {
            get
            {
                // Execution selects the choice at SmallStepSizeValue, and FirstOrDefault yields
                // null when no such choice exists. CanExecute follows IsStepSizeEnabled and is
                // re-queried by FireStepSizeTogglePropertyChangeNotifications.
                return _stepSizeSmallCommand ??
                    (_stepSizeSmallCommand = new DelegateCommand(
                        (o) =>
                        {
                            if (_stepSizeOptionAdjustmentViewModel != null)
                            {
                                _stepSizeOptionAdjustmentViewModel.SelectedChoice = _stepSizeOptionAdjustmentViewModel.AvailableChoices.FirstOrDefault(c => c.Position == SmallStepSizeValue);
                            }
                        },
                        _ => IsStepSizeEnabled));
            }
        }

        public DelegateCommand StepSizeLargeCommand
        {
            get
            {
                // Works like StepSizeSmallCommand but selects the choice at LargeStepSizeValue.
                return _stepSizeLargeCommand ??
                    (_stepSizeLargeCommand = new DelegateCommand(
                        (o) =>
                        {
                            if (_stepSizeOptionAdjustmentViewModel != null)
                            {
                                _stepSizeOptionAdjustmentViewModel.SelectedChoice = _stepSizeOptionAdjustmentViewModel.AvailableChoices.FirstOrDefault(c => c.Position == LargeStepSizeValue);
                            }
                        },
                        _ => IsStepSizeEnabled));
            }
        }
        #endregion

        //data container for each step in the rg thermometer
        public class ReserveGainThermometerStep
        {
            /// <summary>
            /// The values are fixed at construction; Side tags the step with the fitting side for
            /// the view.
            /// </summary>
            public ReserveGainThermometerStep(FittingSide side, bool isCurrentPosition, bool isLastStep)
            {
                Side = side;
                IsCurrentPosition = isCurrentPosition;
                IsLastStep = isLastStep;
            }

            public FittingSide Side { get; private set; }
            public bool IsCurrentPosition { get; private set; }
            public bool IsLastStep { get; private set; }
        }

        /// <summary>
        /// Refresh appends without clearing, and the view model calls it once on each new instance.
        /// </summary>
        public class ReserveGainThermometerSteps : List<ReserveGainThermometerStep>
        {
            //the instrument which is currently fitting - provides access to the VC info
            IFittingInstrument fittingInstrument;

            public ReserveGainThermometerSteps(IFittingInstrument instrument)
            {
                fittingInstrument = instrument;
            }

            /// <summary>
            /// Adds one step for each usable step, downward plus upward. The step whose index
            /// equals the upward count is marked current and the final one is marked last. Example:
            /// 2 up and 3 down make 5 steps, with index 2 current and index 4 last. With no
            /// downward steps no step is current, and with no steps nothing is added.
            /// </summary>
            public void Refresh()
            {
                if (fittingInstrument != null)
                {
                    var hearingAid = fittingInstrument.VirtualHearingAid;
                    var volumeControlFeature = hearingAid.GetComponent<IVolumeControlFeature>();
                    int totalSteps = volumeControlFeature.NumberOfUsableStepsUpward + volumeControlFeature.NumberOfUsableStepsDownward;

                    int currentStepPosition = 0;

                    while (totalSteps > 0)
                    {
                        var lastStep = (totalSteps == 1);
                        var currentPosition = currentStepPosition == volumeControlFeature.NumberOfUsableStepsUpward;

                        Add(new ReserveGainThermometerStep(fittingInstrument.Side.ToFittingSide(), currentPosition, lastStep));

                        totalSteps--;
                        currentStepPosition++;
                    }
                }
            }
        }
    }
}
