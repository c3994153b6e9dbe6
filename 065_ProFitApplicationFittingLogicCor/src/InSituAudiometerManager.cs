using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Utils;
using Shared.Framework.Components;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore
{
    // Not a singleton because more information may be added for in situ modealities at a later date

    public class InSituAudiometerManager : IDisposable
    {
        private readonly IAudiometerManager _audiometerManager;
        private readonly InSituAudiogramManager _inSituAudiogramManager;
        private readonly ICurrentSideProvider _currentSideProvider;
        private int _highLightSymbolFrequency;
        private double _highLightSymbolLevel;

        private Spectrum _lowerLimitTonePresentationRange;
        private Spectrum _upperLimitTonePresentationRange;
        private readonly double _defaultUCLLevel;
        private const int REQUIRED_FREQUENCY_500HZ = 500;
        private const int REQUIRED_FREQUENCY_1000HZ = 1000;
        private const double INCREMENTDECREMENT_STEPSIZE = 5;
        private const double DEFAULT_UCL_LEVEL = 80.0;

        #region Static members

        /// <summary>
        /// This property stores a lambda function that will subscribe a provided delegate to the CreateKeyDownEvents event
        /// Because of module boundaries, InSituAudiometerManager can't see the CreateKeyDownEvents class.  A lambda function
        /// is created in FittingLogicCore where CreateKeyDownEvents is visible
        /// </summary>
        public static Action<KeyEventHandler> SubscribeToKeyDownEvent { get; set; }

        /// <summary>
        /// This property stores a lambda function that will unsubscribe a provided delegate from the CreateKeyDownEvents event
        /// Because of module boundaries, InSituAudiometerManager can't see the CreateKeyDownEvents class.  A lambda function
        /// is created in FittingLogicCore where CreateKeyDownEvents is visible
        /// </summary>
        public static Action<KeyEventHandler> UnsubscribeFromKeyDownEvent { get; set; }
        #endregion

        #region Instance members
        public Side Side { get; }
        public FittingDataManager FittingDataManager { get; }

        public InSituAudiometerManager(FittingDataManager fittingDataManager, Side side, ICurrentSideProvider currentSideProvider)
        {
            // The mode has to be set before SetInitialHighLightSymbolPosition runs below, because
            // that method reads it for the discomfort default and for the curve lookup. Bone
            // conduction is chosen when any instrument's formula uses only bone conduction.
            InSituCurveMode = fittingDataManager.Instruments.Any(i => i.ModelAndTargetParameters?.FittingFormula?.UsesBoneConductionOnly ?? false)
                ? PrimaryInSituCurveMode.BCLCurve 
                : PrimaryInSituCurveMode.ATLCurve;

            FittingDataManager = fittingDataManager;
            _currentSideProvider = currentSideProvider;
            Side = side;

            _defaultUCLLevel = DEFAULT_UCL_LEVEL;

            // The audiometer manager is fetched once and kept for the lifetime of this object.
            _audiometerManager = FittingDataManager.CommServices.GetInterface<IAudiometerServices>().GetAudiometerManager();

            _inSituAudiogramManager = FittingDataManager.InSituAudiogramManager;
            // Dispose removes these four subscriptions, so every handler added here must also be
            // removed there.
            _inSituAudiogramManager.CanBestFitChanged += InSituAudiogramManager_CanBestFitChanged;
            _inSituAudiogramManager.CanChangeTargetsChanged += InSituAudiogramManager_CanChangeTargetsChanged;
            _inSituAudiogramManager.ExternalAudiogramChange += InSituAudiogramManager_ExternalAudiogramChange;
            Instruments[side].AcousticOptionSideManager.SelectedAcousticOptionChanged += AcousticOptionSideManager_SelectedAcousticOptionChanged;

            _lowerLimitTonePresentationRange = null;
            _upperLimitTonePresentationRange = null;

            // The range must be loaded before the highlight is placed, because placement needs
            // both limits and otherwise leaves the highlight unchanged.
            GetTonePresentationRange();

            SetInitialHighLightSymbolPosition();
        }

        /// <summary>
        /// List of handlers when an event on the display presentation border changes
        /// </summary>
        public event EventHandler DisplayPresentationBorderChanged;

        /// <summary>
        /// List of handlers when an tone will be presented
        /// </summary>
        public event EventHandler TonePresented;

        /// <summary>
        /// List of handlers when an event on the Talk to patient changes
        /// </summary>
        public event EventHandler TalkToPatientChanged;

        /// <summary>
        /// List of handlers when an event on the display presentation border changes
        /// </summary>
        public event EventHandler DisplaySpeechSpectrumChanged;

        /// <summary> Gets the primary in situ curve mode. </summary>
        /// <value> The primary in situ curve mode. </value>
        public PrimaryInSituCurveMode InSituCurveMode { get; set; }

        public bool Pulsed
        {
            get
            {
                // The getter clears the stored flag whenever the side cannot generate pulsed
                // tones, so the flag stays false even after support returns, until it is set
                // again.
                if (!IsPulsedToneGenerationSupported())
                {
                    _pulsed = false;
                }
                return _pulsed;
            }
            set
            {
                if (_pulsed != value)
                {
                    _pulsed = value;
                }
            }
        }

        public bool BestFitEnabled { get { return FittingDataManager.InSituAudiogramManager.GetCanBestFit(Side); } }
        public bool ChangeTargetsEnabled { get { return FittingDataManager.InSituAudiogramManager.GetCanChangeTargets(Side); } }

        /// <summary>
        /// Display Speech Spectrum
        /// </summary>
        public bool DisplaySpeechSpectrum
        {
            get { return _displaySpeechSpectrum; }
            set
            {
                _displaySpeechSpectrum = value;
                DisplaySpeechSpectrumChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Display Presentation Border
        /// </summary>
        public bool DisplayPresentationBorder
        {
            get { return _displayPresentationBorder; }
            set
            {
                _displayPresentationBorder = value;
                DisplayPresentationBorderChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Talk To Patient flag
        /// </summary>
        public bool TalkToPatient { get; private set; }

        /// <summary>
        /// Provides the IAudiometerService.  Needed to enable IPA.
        /// </summary>
        /// <returns></returns>
        public IAudiometerManager GetAudiometerManager()
        {
            return _audiometerManager;
        }

        /// <summary>
        /// This helper method gets the list of points to represent the 
        /// speech banana on the curve
        /// </summary>
        /// <param name="mode">The speech banana mode</param>
        /// <returns>A list of point that represent the speech banana</returns>
        public List<global::System.Windows.Point> GetSpeechBananaRegion(SpeechBananaDisplayMode mode)
        {
            List<global::System.Windows.Point> listPoints = new List<global::System.Windows.Point>();

            // The high points are added left to right and the low points right to left, so the
            // list traces a closed outline that the view can fill as one polygon.
            Spectrum highPointSpectrum = CommonFittingDataFunctions.GetSpeechBananaHighPointSpectrum(mode);
            foreach (int key in highPointSpectrum.Keys)
            {
                listPoints.Add(new global::System.Windows.Point(key, highPointSpectrum[key]));
                
            }

            Spectrum lowPointSpectrum = CommonFittingDataFunctions.GetSpeechBananaLowPointSpectrum(mode);
            for (int i = lowPointSpectrum.Count - 1; i >= 0; i--)
            {
                KeyValuePair<int, double> point = lowPointSpectrum.ElementAt(i);
                listPoints.Add(new global::System.Windows.Point(point.Key, point.Value));
            }

            return listPoints;
        }

        /// <summary>
        /// This helper method gets the list of points to represent the 
        /// nevada region on the curve
        /// </summary>
        /// <returns>A list of point that represent the nevada  region on the curve</returns>
        public List<global::System.Windows.Point> GetNevadaRegion()
        {
            List<global::System.Windows.Point> listPoints = new List<global::System.Windows.Point>();
            if (_upperLimitTonePresentationRange != null && _lowerLimitTonePresentationRange != null)
            {
                // The points follow the same closed-outline order as the speech region: the upper
                // limit ascending, then the lower limit descending. The list is empty until both
                // limits exist.
                foreach (int key in _upperLimitTonePresentationRange.Keys)
                {
                    listPoints.Add(new global::System.Windows.Point(key, _upperLimitTonePresentationRange[key]));
                }

                foreach (int key in _lowerLimitTonePresentationRange.Keys.Reverse ())
                {
                    listPoints.Add(new global::System.Windows.Point(key, _lowerLimitTonePresentationRange[key]));
                }
            }

            return listPoints;
        }

        /// <summary> Fires the tone presented. </summary>
        public void FireTonePresented()
        {
            TonePresented?.Invoke(this, null);
        }

        /// <summary> Determines whether the primary curve is in-situ and contains a specific frequency and level given. </summary>
        /// <param name="freq"> The frequency to be checked. </param>
        /// <param name="level"> The level to be checked. </param>
        /// <returns> true if yes otherwise false. </returns>
        public bool PrimaryCurveContainsPoint(int freq, double level)
        {
            FittingCurve curve = GetPrimaryInSituCurve();
            // Levels are compared exactly as doubles, so only a stored value that matches exactly
            // counts.
            return curve != null && curve.ContainsKey(freq) && curve[freq] == level;
        }

        /// <summary> Updates the point on the primary in-situ curve. </summary>
        /// <param name="frequency"> The frequency. </param>
        /// <param name="level">     The level. </param>
        public void UpdatePointOnPrimaryInSituCurve(int frequency, double level)
        {
            // The curve is stored before the events are raised, so listeners read the new value.
            UpdatePointOnFittingCurve(Side, InSituCurveMode, GetPrimaryInSituCurve(), frequency, level);
            OnPointOnPrimaryInSituCurveUpdated(this, frequency, level);
            UpdateHighLightSymbolPosition(frequency, level);
            OnHighlightSymbolUpdated();
        }

        /// <summary> Deletes the point on primary in-situ curve. </summary>
        /// <param name="frequency"> The frequency. </param>
        public void DeletePointOnPrimaryInSituCurve(int frequency)
        {
            FittingCurve fittingCurve = GetPrimaryInSituCurve();
            if (fittingCurve != null && fittingCurve.ContainsKey(frequency))
            {
                // The point is removed from the curve object and then written back to the
                // audiogram for this side and mode.
                fittingCurve.Remove(frequency);
                SetPrimaryInSituCurve(Side, InSituCurveMode, fittingCurve);

                // Removing the last point resets the whole mode, which clears the curve against
                // the background audiogram and re-places the highlight.
                if (fittingCurve.Count == 0)
                {
                    HandleReset();
                }
                else
                {
                    SetNewHighLightSymbolPositionAfterDelete(frequency);
                }

                // NaN tells listeners that the point was removed or reset, not set to a level.
                OnPointOnPrimaryInSituCurveUpdated(this, frequency, double.NaN);
            }
        }

        /// <summary> Resets point on primary in-situ curve. </summary>
        /// <param name="frequency"> The frequency. </param>
        public void ResetPointOnPrimaryInSituCurve(int frequency)
        {
            FittingCurve fittingCurve = GetPrimaryInSituCurve();
            if (fittingCurve != null)
            {
                if (fittingCurve.ContainsKey(frequency))
                {
                    AudiogramSpectrum curve = GetBackgroundInSituCurve(InSituCurveMode);
                    if (curve != null && curve.ContainsKey(frequency))
                    {
                        // Background values are integers, and the restored value replaces the
                        // in-situ point at that frequency.
                        int value = curve[frequency].Value;

                        fittingCurve[frequency] = value;
                        UpdateHighLightSymbolPosition(frequency, value);
                        OnPointOnPrimaryInSituCurveUpdated(this, frequency, double.NaN);
                    }
                    else
                    {
                        // When there is no background value to restore, a reset acts as a delete.
                        DeletePointOnPrimaryInSituCurve(frequency);
                    }                    
                }
            }
        }

        /// <summary> Sets a no response point. </summary>
        /// <param name="frequency"> The frequency. </param>
        public void SetNoResponsePoint(int frequency, double level)
        {
            FittingCurve fittingCurve = GetPrimaryInSituCurve();
            if (fittingCurve != null)
            {
                // Only an existing point can be marked as no-response. It is removed and added
                // again so that its point type changes, not just its level.
                if (fittingCurve.ContainsKey(frequency))
                {
                    fittingCurve.Remove(frequency);

                    fittingCurve.Add(frequency, level, AudiogramPointType.NoResponse);

                    SetPrimaryInSituCurve(Side, InSituCurveMode, fittingCurve);

                    OnPointOnPrimaryInSituCurveUpdated(this, frequency, level);
                }
            }
        }

        /// <summary> Adds the qualifier to ATL curve. </summary>
        public void AddEstimatedPointOnATLCurve()
        {            
            // The estimate applies only to open-ear fittings that are not on the DSL v5 rule.
            if (ShouldAddEstimatedPointOnATLCurve)
            {
                PrimaryInSituCurveMode mode = PrimaryInSituCurveMode.ATLCurve;
                FittingCurve fittingCurve = GetPrimaryInSituCurve(mode);               

                // An estimated 10 dB point at 500 Hz is only added when none exists there, so a
                // measured value is never overwritten. The tooltip event is raised in either case.
                if (!fittingCurve.ContainsKey(REQUIRED_FREQUENCY_500HZ))
                {
                    UpdatePointOnFittingCurve(Side, mode, fittingCurve, REQUIRED_FREQUENCY_500HZ, 10);
                    OnPointOnATLInSituCurveUpdated(this, REQUIRED_FREQUENCY_500HZ, 10);
                }

                OnAddToolTipToEstimatedPoint();
            }
        }
       
        /// <summary>
        /// This method Gets the flag to indicate if estimated Answers should be added to the 
        /// ATL curve.
        /// </summary>
        /// <value>
        /// Flag, true if estimated responses should be added, false otherwise
        /// </value>
        public bool ShouldAddEstimatedPointOnATLCurve
        {
            get
            {
                // With no virtual hearing aid this side counts as not DSL v5, and the open-ear
                // check alone decides.
                var isDSLio5 = Instruments[Side].VirtualHearingAid != null &&
                    Instruments[Side].ModelAndTargetParameters.FittingFormula == FittingFormulaName.Dslio5Rule;
                return (Instruments[Side].AcousticOptionSideManager.IsOpenEar && !isDSLio5);
            }
        }

        /// <summary>
        /// Gets the high light symbol position
        /// </summary>
        /// <returns>A tuple with the first value as the frequency and the second value as the level</returns>
        public Tuple<int, double> GetHighLightSymbolPosition()
        {
            return new Tuple<int, double>(_highLightSymbolFrequency, _highLightSymbolLevel);
        }

        /// <summary>
        /// Gets the background in-situ curve.
        /// </summary>
        /// <param name="inSituCurveMode"> The in-situ curve mode. </param>
        /// <returns>
        /// The background in-situ curve.
        /// </returns>
        public AudiogramSpectrum GetBackgroundInSituCurve(PrimaryInSituCurveMode inSituCurveMode)
        {
            IAudiogram backgroundAudiogram = FittingDataManager.GetBackgroundAudiogramForSide(Side);
            AudiogramSpectrum curve = null;
            // Unknown yields null, so callers must handle a missing curve.
            switch (inSituCurveMode)
            {
                case PrimaryInSituCurveMode.ATLCurve:
                    curve = backgroundAudiogram.AirConductionThresholds;
                    break;
                case PrimaryInSituCurveMode.UCLCurve:
                    curve = backgroundAudiogram.UncomfortableLevel;
                    break;
                case PrimaryInSituCurveMode.BCLCurve:
                    curve = backgroundAudiogram.BoneConductionThresholds;
                    break;
                default:
                    break;
            }

            return curve;
        }

        /// <summary>
        /// Gets the primary in situ curve.
        /// </summary>
        /// <returns>The primary in situ curve.</returns>
        public FittingCurve GetPrimaryInSituCurve()
        {
            return GetPrimaryInSituCurve(InSituCurveMode);
        }

        /// <summary>
        /// Gets the in-situ audiogram fitting curve for given curve mode.
        /// </summary>
        /// <param name="inSituCurveMode">Primary in-situ curve mode.</param>
        /// <returns>
        /// The in-situ fitting curve.
        /// </returns>
        public FittingCurve GetPrimaryInSituCurve(PrimaryInSituCurveMode inSituCurveMode)
        {
            FittingAudiogram primaryInSitu = FittingDataManager.PrimaryInSituAudiogram;
            FittingCurve curve = null;
            // Unknown falls through and returns null.
            switch (inSituCurveMode)
            {
                case PrimaryInSituCurveMode.ATLCurve:
                    curve = primaryInSitu.GetATLCurve(Side);
                    break;
                case PrimaryInSituCurveMode.UCLCurve:
                    curve = primaryInSitu.GetUCLCurve(Side);
                    break;
                case InSituAudiometerManager.PrimaryInSituCurveMode.BCLCurve:
                    curve = primaryInSitu.GetBoneThresholdCurve(Side);
                    break;
            }
            return curve;
        }

        /// <summary>
        /// Sets the primary in situ curve.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="inSituCurveMode">The in-situ mode.</param>
        /// <param name="fittingCurve">The fitting curve.</param>
        public void SetPrimaryInSituCurve(Side side, PrimaryInSituCurveMode inSituCurveMode, FittingCurve fittingCurve)
        {
            FittingAudiogram primaryInSitu = FittingDataManager.PrimaryInSituAudiogram;

            // Unknown writes nothing.
            switch (inSituCurveMode)
            {
                case PrimaryInSituCurveMode.ATLCurve:
                    primaryInSitu.SetATLCurve(side, fittingCurve.Curve);
                    break;
                case PrimaryInSituCurveMode.BCLCurve:
                    primaryInSitu.SetBoneThresholdCurve(side, fittingCurve.Curve);
                    break;
                case PrimaryInSituCurveMode.UCLCurve:
                    primaryInSitu.SetUCLCurve(side, fittingCurve.Curve);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Check if the given frequency and level is Within specific Presentation range. There might be a condition when even the point is in the Presentation range, the tone should not be played such as the the ends are not the end of the curve.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <param name="level">The Level.</param>
        /// <returns> If Is Within Presentation Range</returns>
        public bool IsPointWithinPresentationRange(int frequency, double level)
        {
            if (_lowerLimitTonePresentationRange == null || _upperLimitTonePresentationRange == null)
            {
                return false;
            }

            bool isLevelInRange = true;
            // The frequency must lie within the key span of both limit spectra. A frequency inside
            // the span that is not a key of a limit skips that limit's level check and counts as
            // in range.
            if (frequency >= _lowerLimitTonePresentationRange.Keys.First() && frequency <= _lowerLimitTonePresentationRange.Keys.Last() &&
                frequency >= _upperLimitTonePresentationRange.Keys.First() && frequency <= _upperLimitTonePresentationRange.Keys.Last())
            {
                // Inside Range
                // 1. Check lower limit
                if (_lowerLimitTonePresentationRange.ContainsKey(frequency))
                {
                    // A level below the lower limit is louder-side inverted on the graph: it is
                    // drawn above the presentable area.
                    if (level < _lowerLimitTonePresentationRange[frequency])
                    {
                        isLevelInRange = false;
                    }
                }
                // 2. Check upper limit               
                if (isLevelInRange)
                {
                    if (_upperLimitTonePresentationRange.ContainsKey(frequency))
                    {
                        if (level > _upperLimitTonePresentationRange[frequency])
                        {
                            isLevelInRange = false;
                        }
                    }
                } 
            }
            else
            {
                // Outside Range
                isLevelInRange = false;
            }
            return isLevelInRange;
        }

        /// <summary>
        /// Check if the given frequency and level is Within specific Presentation range. There might be a condition when even the point is in the Presentation range, the tone should not be played such as the the ends are not the end of the curve.
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="level"></param>
        /// <param name="outsideTheRange"></param>
        /// <returns></returns>
        public bool IsPointWithinPresentationRange(int frequency, double level, out OutsideTonePresentationRange outsideTheRange)
        {
            outsideTheRange = OutsideTonePresentationRange.None;

            if (_lowerLimitTonePresentationRange == null || _upperLimitTonePresentationRange == null)
            {
                return false;

            }
            // The flags are only worked out when the point is out of range. Left and right exclude
            // each other, and AboveRange returns at once, so it is never combined with BelowRange.
            bool isLevelInRange = IsPointWithinPresentationRange(frequency, level);
            if (!isLevelInRange)
            {
                // Outside Range
                
                // Check Left and Right of Range
                if (frequency < _lowerLimitTonePresentationRange.Keys.First() || frequency < _upperLimitTonePresentationRange.Keys.First())
                {
                    outsideTheRange |= OutsideTonePresentationRange.LeftOfRange;
                }
                else if (frequency > _lowerLimitTonePresentationRange.Keys.Last() || frequency > _upperLimitTonePresentationRange.Keys.Last())
                {
                    outsideTheRange |= OutsideTonePresentationRange.RightOfRange;
                }

                // Check Above and Below Range
                if (_lowerLimitTonePresentationRange.ContainsKey(frequency))
                {
                    if (level < _lowerLimitTonePresentationRange[frequency])
                    {
                        // This early return also leaves out BelowRange when the lower limit is
                        // above the upper one at this frequency.
                        outsideTheRange |= OutsideTonePresentationRange.AboveRange;
                        return isLevelInRange;
                    }
                }

                if (_upperLimitTonePresentationRange.ContainsKey(frequency))
                {
                    if (level > _upperLimitTonePresentationRange[frequency])
                    {
                        outsideTheRange |= OutsideTonePresentationRange.BelowRange;
                    }
                }
            }

            return isLevelInRange;
        }

        /// <summary>
        /// Get the outside tone presentation range based on the current point of light symbol
        /// </summary>
        /// <returns>The outside tone presentation range</returns>
        public OutsideTonePresentationRange GetOutsideTonePresentationRange()
        {
            OutsideTonePresentationRange outsideTheRange;
            IsPointWithinPresentationRange(_highLightSymbolFrequency, _highLightSymbolLevel, out outsideTheRange);
            return outsideTheRange;
        }


        /// <summary>
        /// Get the flag that indicates if tone can be presented
        /// </summary>
        /// <returns>Flag</returns>
        public bool AllowedToPresentTone()
        {
            // The single & evaluates the range check even when the side checks fail. The side
            // checks use && and stop at the first false one.
            return IsPointWithinPresentationRange(_highLightSymbolFrequency, _highLightSymbolLevel) &
                (IsSideLiveOrSynchronousCloudFitting(_currentSideProvider.CurrentSide.ForceMonaural()) &&
                _audiometerManager.IsHearingAidAttachedWhichGeneratesTones(_currentSideProvider.CurrentSide) &&
                Instruments[_currentSideProvider.CurrentSide.ForceMonaural()].CanCommunicateWithLiveInstrument);
        }

        /// <summary> Starts playing tone asynchronous. </summary>
        /// <returns> Success </returns>
        public async Task<bool> StartPlayingToneAsync()
        {
            // The level is captured before the await and sent to the hearing aid. The curve update
            // after the await reads the fields again, so a highlight moved during the call is what
            // gets recorded.
            double highLightSymbolLevel = _highLightSymbolLevel;
            
            if (await _audiometerManager.StartPlayingToneAsync(
                                    !Instruments[Side].Source.IsLiveOrCloud(), 
                                    Side, 
                                    _highLightSymbolFrequency, 
                                    highLightSymbolLevel, 
                                    Pulsed, 
                                    AudiometerLevelUnit.HLdB))
            {
                OnHighLightBorder(true);
                // A point is only recorded after the device reports that the tone started.
                UpdatePointOnPrimaryInSituCurve(_highLightSymbolFrequency, _highLightSymbolLevel);
                return true;
            }
            return false;
        }

        /// <summary> Stop playing tone asynchronously. </summary>
        public async Task StopPlayingToneAsync()
        {
            await _audiometerManager.StopToneAsync();
            OnHighLightBorder(false);
            OnSetFocusOnGraphControl();
        }

        /// <summary>
        /// Handle talk to patient toggle
        /// </summary>
        /// <param name="buttonDepressed"></param>
        public void HandleCounselToggleButton(bool buttonDepressed)
        {
            //we have to set the mute state for the IPA.
            bool state = !buttonDepressed;
            // Muting is the inverse of the button: pressing talk-to-patient unmutes the aid for
            // this side.
            Instruments[Side].MuteSideManager.SetMuteState(state, true);

            TalkToPatient = buttonDepressed;
            TalkToPatientChanged?.Invoke(this, null);
        }

        /// <summary> Processes the up arrow key. </summary>
        /// <returns> True it is there is a change in highlight. </returns>
        public bool HandleUpArrow()
        {
            bool isUpdated = false;
            // Levels are in dB HL on an audiogram, where smaller values are drawn higher, so the
            // up arrow lowers the level by 5 dB.
            double newLevel = _highLightSymbolLevel - INCREMENTDECREMENT_STEPSIZE;
            OutsideTonePresentationRange outsideRange;
            if (IsPointWithinPresentationRange(_highLightSymbolFrequency, newLevel, out outsideRange))
            {
                UpdateHighLightSymbolLevel(newLevel);
                isUpdated = true;
            }
            else if (OutsideTonePresentationRange.BelowRange == outsideRange)
            {
                if (_upperLimitTonePresentationRange?.ContainsKey(_highLightSymbolFrequency) ?? false)
                {
                    UpdateHighLightSymbolLevel(_upperLimitTonePresentationRange[_highLightSymbolFrequency]);
                    isUpdated = true;
                }
            }

            // The curve only gets the new point when the highlight moved, so a press that hits a
            // limit records nothing.
            if (isUpdated)
            {
                UpdatePointOnPrimaryInSituCurve(_highLightSymbolFrequency, _highLightSymbolLevel);
            }
            OnSetFocusOnGraphControl();

            return isUpdated;
        }

        /// <summary> Processes the down arrow key. </summary>
        /// <returns> True it is there is a change in highlight. </returns>
        public bool HandleDownArrow()
        {
            bool isUpdated = false;
            // The down arrow raises the level by 5 dB, which is drawn lower on the graph.
            double newLevel = _highLightSymbolLevel + INCREMENTDECREMENT_STEPSIZE;
            OutsideTonePresentationRange outsideRange;
            if (IsPointWithinPresentationRange(_highLightSymbolFrequency, newLevel, out outsideRange))
            {
                UpdateHighLightSymbolLevel(newLevel);
                isUpdated = true;
            }
            else if (OutsideTonePresentationRange.AboveRange == outsideRange)
            {
                if (_lowerLimitTonePresentationRange?.ContainsKey(_highLightSymbolFrequency) ?? false)
                {
                    UpdateHighLightSymbolLevel(_lowerLimitTonePresentationRange[_highLightSymbolFrequency]);
                   isUpdated = true;
                }
            }

            if (isUpdated)
            {
                UpdatePointOnPrimaryInSituCurve(_highLightSymbolFrequency, _highLightSymbolLevel);
            }
            OnSetFocusOnGraphControl();

            return isUpdated;

        }

        /// <summary> Processes the right arrow key. </summary>
        /// <returns> True it is there is a change in highlight. </returns>
        public bool HandleRightArrow()
        {
            var returnValue = false;
            // The curve keys are searched in ascending order: the nearest higher frequency is the
            // first match, and the nearest lower one is the last match of the left-arrow search.
            List<KeyValuePair<int, AudiogramPoint>> nextPoints = GetPrimaryInSituCurve().Curve?
                .Where(x => x.Key > _highLightSymbolFrequency).ToList();
            if (nextPoints != null && nextPoints.Any())
            {
                KeyValuePair<int, AudiogramPoint> nextPoint = nextPoints.First();
                UpdateHighLightSymbolPosition(nextPoint.Value.Frequency, nextPoint.Value.Value);
                returnValue = true;
                OnHighlightSymbolUpdated();
            }
            OnSetFocusOnGraphControl();

            return returnValue;
        }

        /// <summary> Processes the left arrow key. </summary>
        /// <returns> True it is there is a change in highlight. </returns>
        public bool HandleLeftArrow()
        {
            var returnValue = false;

            List<KeyValuePair<int, AudiogramPoint>> previousPoints = GetPrimaryInSituCurve().Curve?
                .Where(x => x.Key < _highLightSymbolFrequency).ToList();
            if (previousPoints != null && previousPoints.Any())
            {
                KeyValuePair<int, AudiogramPoint> previousPoint = previousPoints.Last();
                UpdateHighLightSymbolPosition(previousPoint.Value.Frequency, previousPoint.Value.Value);
                returnValue = true;
                OnHighlightSymbolUpdated();
            }
            OnSetFocusOnGraphControl();

            return returnValue;
        }

        /// <summary>
        /// Handles the changed In Situ Curve mode.
        /// </summary>
        /// <param name="inSituCurveMode">The In Situ Curve mode.</param>
        public void HandleChangedInSituCurveMode(PrimaryInSituCurveMode inSituCurveMode)
        {
            // Changing is raised before the mode is assigned, so its listeners still see the old
            // mode and its highlight.
            OnInSituCurveModeChanging();

            InSituCurveMode = inSituCurveMode;
            SetInitialHighLightSymbolPosition();

            OnInSituCurveModeChanged();
        }

        /// <summary> Handles the reset. </summary>
        public void HandleReset()
        {
            // Each clear receives the background curve for the current mode, so the mode must not
            // change before this switch.
            switch (InSituCurveMode)
            {
                case PrimaryInSituCurveMode.ATLCurve:
                    HandleATLClear();
                    break;
                case PrimaryInSituCurveMode.UCLCurve:
                    HandleUCLClear();
                    break;
                case PrimaryInSituCurveMode.BCLCurve:
                    HandleBCLClear();
                    break;
            }

            // The highlight is placed after clearing, so it follows the restored curve.
            SetInitialHighLightSymbolPosition();
            OnResetIsClicked();
            OnSetFocusOnGraphControl();
        }

        /// <summary>
        /// Handle Changed Tone Mode
        /// </summary>
        /// <param name="pulsed"></param>
        public void HandleChangedPulseMode(bool pulsed)
        {
            Pulsed = pulsed;
        }

        /// <summary>
        /// Gets the border extent
        /// </summary>
        /// <returns></returns>
        public TonePresentationRangeExtent GetTonePresentationRangeExtent()
        {
            var tonePresentationRangeExtent = TonePresentationRangeExtent.None;
            // On the graph the lower limit is the top border and the upper limit is the bottom
            // border.
            if ((_lowerLimitTonePresentationRange?.ContainsKey(_highLightSymbolFrequency) ?? false) && 
                _lowerLimitTonePresentationRange[_highLightSymbolFrequency] == _highLightSymbolLevel)
            {
                tonePresentationRangeExtent = TonePresentationRangeExtent.TopBorder;
            }
            else if ((_upperLimitTonePresentationRange?.ContainsKey(_highLightSymbolFrequency) ?? false) && 
                     _upperLimitTonePresentationRange[_highLightSymbolFrequency] == _highLightSymbolLevel)
            {
                tonePresentationRangeExtent = TonePresentationRangeExtent.BottomBorder;
            }

            // Left and right borders are flagged only while the point is inside the range. Both
            // checks use the lower limit's keys.
            if (_lowerLimitTonePresentationRange?.Keys.First() == _highLightSymbolFrequency &&
                IsPointWithinPresentationRange(_highLightSymbolFrequency, _highLightSymbolLevel))
            {
                tonePresentationRangeExtent |= TonePresentationRangeExtent.LeftBorder;
            }
            else if (_lowerLimitTonePresentationRange?.Keys.Last() == _highLightSymbolFrequency &&
                     IsPointWithinPresentationRange(_highLightSymbolFrequency, _highLightSymbolLevel))
            {
                tonePresentationRangeExtent |= TonePresentationRangeExtent.RightBorder;
            }

            return tonePresentationRangeExtent;
        }

        /// <summary>
        /// Gets the curve extent
        /// </summary>
        /// <returns></returns>
        public CurveExtent GetCurveExtent()
        {
            var curveExtent = CurveExtent.None;

            FittingCurve curve = GetPrimaryInSituCurve();
            // A single point is both the leftmost and the rightmost one, so both flags are set.
            if (curve != null && curve.Count > 0)
            {
                KeyValuePair<int, AudiogramPoint> first = curve.Curve.First();
                KeyValuePair<int, AudiogramPoint> last = curve.Curve.Last();

                if (first.Value.Frequency == _highLightSymbolFrequency)
                {
                    curveExtent = CurveExtent.MostLeft;
                }

                if (last.Value.Frequency == _highLightSymbolFrequency)
                {
                    curveExtent |= CurveExtent.MostRight;
                }
            }
            else
            {
                // We don't have any curve yet so show the whole spectrum by setting most left and most right to true 
                curveExtent = CurveExtent.MostLeft | CurveExtent.MostRight;
            }

            return curveExtent;
        }

        /// <summary>
        /// Fires the event to evaluate if range and curve extent reached
        /// </summary>
        public void FireEventToEvaluateRangeAndCurveExtentReached()
        {
            OnEvaluateRangeAndCurveExtentReached();
        }

        /// <summary>
        /// Force the graph to set focus
        /// </summary>
        public void ForceFocusOnGraph()
        {
            OnSetFocusOnGraphControl();
        }
        
        /// <summary>
        /// Enables/disables the graph control
        /// </summary>
        /// <param name="enabled">Flag to indicate if graph control should be enabled/disabled</param>
        public void EnableGraphControl(bool enabled)
        {
            OnEnableGraphControl(enabled);
        }

        /// <summary>
        /// Determines whether side live instrument or it is cloud fitting
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>
        /// True if side live instrument or it is cloud fitting, otherwise false.
        /// </returns>
        public bool IsSideLiveOrSynchronousCloudFitting(Side side)
        {
            // This throws when the side has no virtual hearing aid. Pulsed support and tone
            // permission both depend on it.
            return IsSideLiveOrCloud(side) && Instruments[side].CanCommunicateWithLiveInstrument;
        }

        /// <summary>
        /// Determines whether pulsed tone is supported. This method has to be called only after the in-situ
        /// manager has been created
        /// </summary>
        /// <returns> True if the side is a live instrument or a synchronous cloud fitting.</returns>
        public bool IsPulsedToneGenerationSupported()
        {
            return IsSideLiveOrSynchronousCloudFitting(this.Side);
        }

 
        /// <summary> Handle the clear in situ at threshold button. </summary>
        public void HandleATLClear()
        {
            FittingDataManager.InSituAudiogramManager.HandleATLClear(Side, GetBackgroundInSituCurve(InSituCurveMode));
            OnRefreshAudiogram(Side);
        }

        /// <summary> Handle the clear the in situ at uncomfortable loudness mode. </summary>
        public void HandleUCLClear()
        {
            FittingDataManager.InSituAudiogramManager.HandleUCLClear(Side, GetBackgroundInSituCurve(InSituCurveMode));
            OnRefreshAudiogram(Side);
        }

        /// <summary> Handle the clear the in situ bone conduction mode. </summary>
        public void HandleBCLClear()
        {
            FittingDataManager.InSituAudiogramManager.HandleBCLClear(Side, GetBackgroundInSituCurve(InSituCurveMode));
            OnRefreshAudiogram(Side);
        }

        private void AcousticOptionSideManager_SelectedAcousticOptionChanged(object sender, AcousticOptionChangedArgs e)
        {
            // A new acoustic option changes the limits, so the range is reloaded before the
            // highlight is placed again.
            GetTonePresentationRange();
            SetInitialHighLightSymbolPosition();
        }

        private void InSituAudiogramManager_ExternalAudiogramChange(object sender, EventArgs e)
        {
            // Other event argument types are ignored here.
            var comp = e as SideSpecificAudiogramRefreshEventArgs;
            if (comp != null)
            {
                OnRefreshAudiogram(comp.Side.ForceMonaural(), comp.IsExternal);
            }
        }

        private void InSituAudiogramManager_CanChangeTargetsChanged(object sender, EventArgs e)
        {
            // The cast throws when the event carries anything other than SideEventArgs.
            OnChangeTargetsEnabledChanged(((SideEventArgs)e).Side);
        }

        private void InSituAudiogramManager_CanBestFitChanged(object sender, EventArgs e)
        {
            OnBestFitEnabledChanged(((SideEventArgs) e).Side);
        }

        private bool IsSideLiveOrCloud(Side side)
        {
            var ha = Instruments[side].VirtualHearingAid;
            if (ha != null)
            {
                return Instruments[side].Source.IsLiveOrCloud();
            }

            // A side without a virtual hearing aid cannot be classified, so this throws instead of
            // returning false.
            throw new Exception("Cannot check side source for null instrument");
        }

        private void UpdatePointOnFittingCurve(Side side, PrimaryInSituCurveMode mode, FittingCurve fittingCurve, int frequency, double level)
        {
            if (fittingCurve.ContainsKey(frequency))
            {
                // A masked no-response point is replaced, not overwritten, so its type goes back
                // to the default added by Add.
                if (fittingCurve.Curve[frequency].AudiogramPointType != AudiogramPointType.NoResponseMasked)
                {
                    fittingCurve[frequency] = level;
                }
                else
                {
                    fittingCurve.Remove(frequency);
                    fittingCurve.Add(frequency, level);
                }
            }
            else
            {
                fittingCurve.Add(frequency, level);
            }
            SetPrimaryInSituCurve(side, mode, fittingCurve);
        }

        private IReadOnlyPair<IFittingInstrument> Instruments
        {
            get
            {
                return FittingDataManager.Instruments;
            }
        }

        private void GetTonePresentationRange()
        {
            // Without a modelling service the previous limits stay, which are null on first
            // construction.
            IModelingResponseService modelingResponse = Instruments[Side].VirtualHearingAid?.GetComponent<IModelingResponseService>();

            if (modelingResponse != null)
            {
                (AudiogramSpectrum upperLimit, AudiogramSpectrum lowerLimit)
                    = modelingResponse.GetAudiometerLimitsHLdB();

                // The limit spectra keep the key order of the modelled audiometer limits, and the
                // First and Last calls on keys elsewhere rely on that order.
                _lowerLimitTonePresentationRange = new Spectrum(lowerLimit.ValuesList.Select(x => Convert.ToDouble(x.Value)),
                                                      new SpectrumDefinition(lowerLimit.Keys));

                _upperLimitTonePresentationRange = new Spectrum(upperLimit.ValuesList.Select(x => Convert.ToDouble(x.Value)),
                                                      new SpectrumDefinition(upperLimit.Keys));
            }
        }

        private void SetInitialHighLightSymbolPosition()
        {
            // Both limits are needed below, so without a modelling service the highlight keeps its
            // previous position, which is 0 Hz at 0 dB until a range has been loaded.
            if (_lowerLimitTonePresentationRange == null ||
               _upperLimitTonePresentationRange == null)
            {
                return;
            }

            int newFreq = _lowerLimitTonePresentationRange.Keys.First();
            double newLevel = _lowerLimitTonePresentationRange[newFreq];

            // Check whether we should start on a specific frequency i.e. has a spectrum key of 500 or 1K
            if (_lowerLimitTonePresentationRange.ContainsKey(REQUIRED_FREQUENCY_500HZ))
            {
                newFreq = REQUIRED_FREQUENCY_500HZ;
                newLevel = _lowerLimitTonePresentationRange[newFreq];
            }
            else if (_lowerLimitTonePresentationRange.ContainsKey(REQUIRED_FREQUENCY_1000HZ))
            {
                newFreq = REQUIRED_FREQUENCY_1000HZ;
                newLevel = _lowerLimitTonePresentationRange[newFreq];
            }

            // Check for the UCL mode and attempt to set 500Hz position at the UCL default level
            if (InSituCurveMode == PrimaryInSituCurveMode.UCLCurve)
            {
                double shiftedLevel;
                if (_upperLimitTonePresentationRange.TryGetValue(newFreq, out shiftedLevel))
                {
                    newLevel = Math.Min(_defaultUCLLevel, shiftedLevel);
                }
                else
                {
                    newLevel = _defaultUCLLevel;
                }
            }

            // A curve that already has points overrides the defaults, so the highlight returns to
            // measured data rather than to the range border.
            FittingCurve fittingCurve = GetPrimaryInSituCurve();
            if (fittingCurve != null)
            {
                if (fittingCurve?.Count > 0)
                {
                    bool startFreqFound = false;
                    // Keys are walked in ascending order and the flag keeps the first match, so
                    // the lowest frequency whose stored level lies within both limits wins.
                    foreach (int freq in fittingCurve.Keys)
                    {
                        double value = fittingCurve[freq];
                        double upperLimitValue;
                        double lowerLimitValue;

                        if (_lowerLimitTonePresentationRange.TryGetValue(freq, out lowerLimitValue) && lowerLimitValue <= value &&
                            _upperLimitTonePresentationRange.TryGetValue(freq, out upperLimitValue) && upperLimitValue >= value && !startFreqFound)
                        {
                            startFreqFound = true;
                            newFreq = freq;
                            newLevel = value;
                        }
                    }

                    // If no stored point is inside the range, the first curve point is still
                    // chosen, so the highlight may start outside the presentable range.
                    if (!startFreqFound)
                    {
                        KeyValuePair<int, AudiogramPoint> point = fittingCurve.Curve.First();
                        newFreq = point.Value.Frequency;
                        newLevel = point.Value.Value;
                    }
                }
            }

            UpdateHighLightSymbolPosition(newFreq, newLevel);
        }

        private void SetNewHighLightSymbolPositionAfterDelete(int frequencyDeletedPoint)
        {
            if (_lowerLimitTonePresentationRange == null)
            {
                return;
            }

            int newFreq = _lowerLimitTonePresentationRange.Keys.First();
            double newLevel = _lowerLimitTonePresentationRange[newFreq];

            // Check whether we should start on a specific frequency i.e. has a spectrum key of 500 or 1K
            if (_lowerLimitTonePresentationRange.ContainsKey(REQUIRED_FREQUENCY_500HZ))
            {
                newFreq = REQUIRED_FREQUENCY_500HZ;
                newLevel = _lowerLimitTonePresentationRange[newFreq];
            }
            else if (_lowerLimitTonePresentationRange.ContainsKey(REQUIRED_FREQUENCY_1000HZ))
            {
                newFreq = REQUIRED_FREQUENCY_1000HZ;
                newLevel = _lowerLimitTonePresentationRange[newFreq];
            }

            // This is only reached when the curve still has points. It picks the first frequency
            // above the deleted one, or the last point if none is higher. With points at 250, 1000
            // and 2000, deleting 500 moves to 1000 and deleting 4000 moves to 2000.
            FittingCurve fittingCurve = GetPrimaryInSituCurve();
            foreach (int freq in fittingCurve.Keys)
            {
                newFreq = freq;

                newLevel = fittingCurve[newFreq];
                if (newFreq > frequencyDeletedPoint)
                {
                    break;
                }
            }

            UpdateHighLightSymbolPosition(newFreq, newLevel);          
        }

        private void UpdateHighLightSymbolPosition(int frequency, double level)
        {
            // Nothing is raised when the position is unchanged, so listeners only re-evaluate
            // borders after a real move.
            if (_highLightSymbolFrequency != frequency || _highLightSymbolLevel != level)
            {
                _highLightSymbolFrequency = frequency;
                UpdateHighLightSymbolLevel(level);
            }
        }

        /// <summary>
        /// Every level change, including those from the arrow keys, re-evaluates the border and
        /// curve extents for the graph.
        /// </summary>
        private void UpdateHighLightSymbolLevel(double level)
        {
            _highLightSymbolLevel = level;
            FireEventToEvaluateRangeAndCurveExtentReached();
        }

        /// <summary>
        /// Unsubscribes from the events of the in-situ audiogram manager and the acoustic option manager.
        /// </summary>
        public void Dispose()
        {
            if (_inSituAudiogramManager != null)
            {
                _inSituAudiogramManager.CanBestFitChanged -= InSituAudiogramManager_CanBestFitChanged;
                _inSituAudiogramManager.CanChangeTargetsChanged -= InSituAudiogramManager_CanChangeTargetsChanged;
                _inSituAudiogramManager.ExternalAudiogramChange -= InSituAudiogramManager_ExternalAudiogramChange;
            }

            // Acoustic option events are subscribed on the instrument for this side, so they are
            // removed through the same side.
            if (FittingDataManager != null)
            {
                Instruments[Side].AcousticOptionSideManager.SelectedAcousticOptionChanged -= AcousticOptionSideManager_SelectedAcousticOptionChanged;
            }
        }

        /// <summary>
        /// Fires the InSituCurveModeChanging event.
        /// </summary>
        private void OnInSituCurveModeChanging()
        {
            _inSituCurveModeChanging?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires the InSituCurveModeChanged event.
        /// </summary>
        private void OnInSituCurveModeChanged()
        {
            _inSituCurveModeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires the ResetIsClicked event.
        /// </summary>
        private void OnResetIsClicked()
        {
            _resetIsClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// OnSetFocusOnGraphControl the focus on graph control.
        /// </summary>
        private void OnSetFocusOnGraphControl()
        {
            _setFocusOnGraphControl?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires the event that the point on the primary in-situ curve is updated.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="frequency"> The frequency. </param>
        /// <param name="level">     The level. </param>
        private void OnPointOnPrimaryInSituCurveUpdated(object sender, int frequency, double level)
        {
            _pointOnPrimaryInSituCurveUpdated?.Invoke(this, frequency, level);
        }

        /// <summary>
        /// Fires the event that the point on the ATL in-situ curve is updated.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="frequency"> The frequency. </param>
        /// <param name="level">     The level. </param>
        private void OnPointOnATLInSituCurveUpdated(object sender, int frequency, double level)
        {
            _pointOnAtlInSituCurveUpdated?.Invoke(this, frequency, level);
        }

        /// <summary>
        /// Fires an event HighlightSymbolUpdated.
        /// </summary>
        private void OnHighlightSymbolUpdated()
        {
            _highlightSymbolUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires an event AddToolTipToEstimatedPoint.
        /// </summary>
        private void OnAddToolTipToEstimatedPoint()
        {
            _addToolTipToEstimatedPoint?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fires an event OnEvaluateRangeAndCurveExtentReached.
        /// </summary>
        private void OnEvaluateRangeAndCurveExtentReached()
        {
            // The extents are computed only when someone listens.
            if (_evaluateRangeAndCurveExtentReached != null)
            {
                TonePresentationRangeExtent rangeExtent = GetTonePresentationRangeExtent();
                CurveExtent curveExtent = GetCurveExtent();
                OutsideTonePresentationRange outsideRange;
                IsPointWithinPresentationRange(_highLightSymbolFrequency, _highLightSymbolLevel, out outsideRange);

                EvaluateRangeAndCurveExtentReachedEventArgs e = new EvaluateRangeAndCurveExtentReachedEventArgs(rangeExtent, curveExtent, outsideRange);
                _evaluateRangeAndCurveExtentReached.Invoke(this, e);
            }

        }

        /// <summary>
        /// Fires an event OnEnabledGraphControl.
        /// </summary>
        private void OnEnableGraphControl(bool enabled)
        {
            _enableGraphControlEvent?.Invoke(this, enabled);
        }

        /// <summary>
        /// Fires an event OnHighLightBorder.
        /// </summary>
        private void OnHighLightBorder(bool startBorderHighLight)
        {
            _highLightBorderEvent?.Invoke(this, startBorderHighLight);
        }

        /// <summary>
        /// Fires an event OnRefreshAudiogram.
        /// </summary>
        private void OnRefreshAudiogram(Side side, bool isExternal = false)
        {
			_refreshAudiogram?.Invoke(this, new SideSpecificAudiogramRefreshEventArgs(side, isExternal));
		}

        /// <summary>
        /// Fires an event when the best fit enabled state changes
        /// </summary>
        private void OnBestFitEnabledChanged(FittingSide side)
        {
            _bestFitEnabledChanged?.Invoke(this, new SideEventArgs(side));
        }

        /// <summary>
        /// Fires an event when the change targets enabled state changes
        /// </summary>
        private void OnChangeTargetsEnabledChanged(FittingSide side)
        {
            _changeTargetsEnabledChanged?.Invoke(this, new SideEventArgs(side));
        }

        /// <summary>
        /// These arguments carry the side converted to a fitting side, together with whether the
        /// change came from outside this manager.
        /// </summary>
        public class SideSpecificAudiogramRefreshEventArgs : SideEventArgs
        {
            public SideSpecificAudiogramRefreshEventArgs(Side side, bool isExternal)
                : base(side.ToFittingSide())
            {
                IsExternal = isExternal;
            }

            public bool IsExternal { get; }

        }

        /// <summary> Describes the different modes as to how the primary in situ curve responds to set points. </summary>
        public enum PrimaryInSituCurveMode
        {
            /// <summary> Unknown </summary>
            Unknown,

            /// <summary> In-situ at threshold mode </summary>
            ATLCurve,

            /// <summary> In-situ at uncomfortable loudness mode. </summary>
            UCLCurve,

            /// <summary> In-situ at bone condition loudness mode. </summary>
            BCLCurve
        }

        [Flags]
        public enum CurveExtent
        {
            /// <summary>
            /// None is zero, so a test for None must compare with equality rather than with
            /// HasFlag.
            /// </summary>
            None,
            MostLeft = 0x1,
            MostRight = 0x2
        }

        [Flags]
        public enum TonePresentationRangeExtent
        {
            None,
            TopBorder = 0x1,
            BottomBorder = 0x2,
            RightBorder = 0x4,
            LeftBorder = 0x8
        }

        [Flags]
        public enum OutsideTonePresentationRange
        {
            None,
            AboveRange = 0x1,
            BelowRange = 0x2,
            RightOfRange = 0x4,
            LeftOfRange = 0x8,
            // 096 Audiometer: the shift and level limits its level commands test
            MaximalPositiveShift = 0x10,
            TriggerLevel = 0x20,
            MaximalNegativeShift = 0x40,
            StartLevel = 0x80
        }

        #region EventHandler

        public delegate void PointOnInSituCurveUpdatedEventHandler(object sender, int frequency, double level);

        public delegate void EvaluateRangeAndCurveExtentReachedEventHandler(object sender, EvaluateRangeAndCurveExtentReachedEventArgs e);

        public class EvaluateRangeAndCurveExtentReachedEventArgs : EventArgs
        {
            public readonly TonePresentationRangeExtent RangeExtent;

            public readonly CurveExtent CurveExtent;

            public readonly OutsideTonePresentationRange OutsideRange;

            internal EvaluateRangeAndCurveExtentReachedEventArgs(TonePresentationRangeExtent rangeExtent, CurveExtent curveExtent, OutsideTonePresentationRange outsideRange)
            {
                this.RangeExtent = rangeExtent;
                this.CurveExtent = curveExtent;
                this.OutsideRange = outsideRange;
            }
        }

        public delegate void EnableGraphControlEventHandler(object sender, bool enabled);

        public delegate void HighLightBorderEventHandler(object sender, bool startBorderHighLight);

        #endregion
        #endregion

        #region WeakEventHandlers
        /// <summary>
        /// Tones default to pulsed until the side is found unable to generate them.
        /// </summary>
        private bool _pulsed = true;

        /// <summary>
        /// Event fired when the in-situ audiometer mode is changing.
        /// </summary>
        [WeakEvent("_inSituCurveModeChanging")]
        public event EventHandler InSituCurveModeChanging
        {
            // Subscribers are held weakly, so a view that is collected without unsubscribing stops
            // receiving events rather than being kept alive by this manager.
            add { WeakMulticastDelegate<EventHandler>.Add(ref _inSituCurveModeChanging, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _inSituCurveModeChanging, value); }
        }
        
        /// <summary>
        /// Event fired when the in-situ audiometer mode is changed.
        /// </summary>
        [WeakEvent("_inSituCurveModeChanged")]
        public event EventHandler InSituCurveModeChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _inSituCurveModeChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _inSituCurveModeChanged, value); }
        }
        
        /// <summary>
        /// Event fired when the in-situ reset toolbar button is clicked.
        /// </summary>
        [WeakEvent("_resetIsClicked")]
        public event EventHandler ResetIsClicked
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _resetIsClicked, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _resetIsClicked, value); }
        }
        
        /// <summary>
        /// Event fired to focus on the audiogram.
        /// </summary>
        [WeakEvent("_setFocusOnGraphControl")]
        public event EventHandler SetFocusOnGraphControl
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _setFocusOnGraphControl, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _setFocusOnGraphControl, value); }
        }
        
        /// <summary>
        /// Event fired when the point on the in-situ curve is updated.
        /// </summary>
        [WeakEvent("_pointOnPrimaryInSituCurveUpdated")]
        public event PointOnInSituCurveUpdatedEventHandler PointOnPrimaryInSituCurveUpdated
        {
            add { WeakMulticastDelegate<PointOnInSituCurveUpdatedEventHandler>.Add(ref _pointOnPrimaryInSituCurveUpdated, value); }
            remove { WeakMulticastDelegate<PointOnInSituCurveUpdatedEventHandler>.Remove(ref _pointOnPrimaryInSituCurveUpdated, value); }
        }

        /// <summary>
        /// Event fired when the point on the ATL in-situ curve is updated.
        /// </summary>
        [WeakEvent("_pointOnAtlInSituCurveUpdated")]
        public event PointOnInSituCurveUpdatedEventHandler PointOnATLInSituCurveUpdated
        {
            add { WeakMulticastDelegate<PointOnInSituCurveUpdatedEventHandler>.Add(ref _pointOnAtlInSituCurveUpdated, value); }
            remove { WeakMulticastDelegate<PointOnInSituCurveUpdatedEventHandler>.Remove(ref _pointOnAtlInSituCurveUpdated, value); }
        }

        /// <summary>
        /// Event fired when the highlighted symbol is updated.
        /// </summary>
        [WeakEvent("_highlightSymbolUpdated")]
        public event EventHandler HighlightSymbolUpdated
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _highlightSymbolUpdated, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _highlightSymbolUpdated, value); }
        }
        
        /// <summary>
        /// Event fired when the estimated point is added.
        /// </summary>
        [WeakEvent("_addToolTipToEstimatedPoint")]
        public event EventHandler AddToolTipToEstimatedPoint
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _addToolTipToEstimatedPoint, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _addToolTipToEstimatedPoint, value); }
        }

        /// <summary>
        /// Event fired to evaluate the range and curve extent.
        /// </summary>
        [WeakEvent("_evaluateRangeAndCurveExtentReached")]
        public event EvaluateRangeAndCurveExtentReachedEventHandler EvaluateRangeAndCurveExtentReached
        {
            add { WeakMulticastDelegate<EvaluateRangeAndCurveExtentReachedEventHandler>.Add(ref _evaluateRangeAndCurveExtentReached, value); }
            remove { WeakMulticastDelegate<EvaluateRangeAndCurveExtentReachedEventHandler>.Remove(ref _evaluateRangeAndCurveExtentReached, value); }
        }

        /// <summary>
        /// Event fired to enable the graph control.
        /// </summary>
        [WeakEvent("_enableGraphControlEvent")]
        public event EnableGraphControlEventHandler EnableGraphControlEvent
        {
            add { WeakMulticastDelegate<EnableGraphControlEventHandler>.Add(ref _enableGraphControlEvent, value); }
            remove { WeakMulticastDelegate<EnableGraphControlEventHandler>.Remove(ref _enableGraphControlEvent, value); }
        }

        /// <summary>
        /// Event fired when the border is highlighted.
        /// </summary>
        [WeakEvent("_highLightBorderEvent")]
        public event HighLightBorderEventHandler HighLightBorderEvent
        {
            add { WeakMulticastDelegate<HighLightBorderEventHandler>.Add(ref _highLightBorderEvent, value); }
            remove { WeakMulticastDelegate<HighLightBorderEventHandler>.Remove(ref _highLightBorderEvent, value); }
        }
        
        /// <summary>
        /// Event fired to refresh the audiogram.
        /// </summary>
        [WeakEvent("_refreshAudiogram")]
        public event EventHandler RefreshAudiogram
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _refreshAudiogram, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _refreshAudiogram, value); }
        }

        /// <summary>
        /// Event fired when the 'Best Fit' enabled state changes
        /// </summary>
        [WeakEvent("_bestFitEnabledChanged")]
        public event EventHandler BestFitEnabledChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _bestFitEnabledChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _bestFitEnabledChanged, value); }
        }

        /// <summary>
        /// Event fired when the 'Change Targets' enabled state changes
        /// </summary>
        [WeakEvent("_changeTargetsEnabledChanged")]
        public event EventHandler ChangeTargetsEnabledChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _changeTargetsEnabledChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _changeTargetsEnabledChanged, value); }
        }
        
        private WeakMulticastDelegate<EventHandler> _inSituCurveModeChanging;
        private WeakMulticastDelegate<EventHandler> _inSituCurveModeChanged;
        private WeakMulticastDelegate<EventHandler> _resetIsClicked;
        private WeakMulticastDelegate<EventHandler> _setFocusOnGraphControl;
        private WeakMulticastDelegate<PointOnInSituCurveUpdatedEventHandler> _pointOnPrimaryInSituCurveUpdated;
        private WeakMulticastDelegate<PointOnInSituCurveUpdatedEventHandler> _pointOnAtlInSituCurveUpdated;
        private WeakMulticastDelegate<EventHandler> _highlightSymbolUpdated;
        private WeakMulticastDelegate<EventHandler> _addToolTipToEstimatedPoint;
        private WeakMulticastDelegate<EvaluateRangeAndCurveExtentReachedEventHandler> _evaluateRangeAndCurveExtentReached;
        private WeakMulticastDelegate<EnableGraphControlEventHandler> _enableGraphControlEvent;
        private WeakMulticastDelegate<HighLightBorderEventHandler> _highLightBorderEvent;
        private WeakMulticastDelegate<EventHandler> _refreshAudiogram;
        private WeakMulticastDelegate<EventHandler> _bestFitEnabledChanged;
        private WeakMulticastDelegate<EventHandler> _changeTargetsEnabledChanged;
        #endregion

        #region Display/Presentation Border

        private bool _displaySpeechSpectrum;

        private bool _displayPresentationBorder;

        #endregion
    }
}
