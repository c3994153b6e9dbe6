/*
 * Keeps the model and target settings for one side's fitting instrument: input stimulus, coupler
 * mode, level unit, target input levels, fitting formula, binaural and air-bone gap corrections,
 * and DSL v5 formula options. The constructor only subscribes to target preference changes.
 * BindToInstrument must run before most members work, because it fetches the fitting configuration
 * and patient information components, hooks the formula position and birth date events, and pushes
 * corrections, age group, stimulus and view defaults. Changes are announced by asking the
 * instrument to raise its targets-changed or model-and-targets-changed event. Preference, birth
 * date and formula handlers feed the same refresh paths, and Dispose removes every subscription.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Resources;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged;
using ProFit.Framework.Preferences.UserPreferences;
using TransducerType = PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged.DslioManagedWrapper.TransducerType;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Side, hearing aid, best fitter, event transactions and change events all come from the
    /// supplied instrument; this class keeps only view state and the target preference object it
    /// hands to the hearing aid.
    /// </summary>
    public class ModelAndTargetParameters : IDisposable, IModelAndTargetParameters
    {
        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Null until BindToInstrument runs; members that dereference it directly throw before
        /// binding, while the FittingFormula getter and the hash code property return null instead.
        /// </summary>
        private IFittingConfigurationFeature _fittingConfiguration = null;
        /// <summary>
        /// Set in BindToInstrument; SetBirthdate and PatientAgeGroup dereference it, so birth date
        /// handling needs a prior bind.
        /// </summary>
        private IPatientInformationFeature _patientInformation = null;
        private readonly Side _side;
        /// <summary>
        /// Created on the first RefreshTargetCorrections call and then reused; the correction
        /// getters dereference it, so they throw before that call.
        /// </summary>
        private NotifyingTargetPreferences _targetPreferences;
        public const int MAX_LEVEL = 200;
        private InputStimulusType _inputStimulus;
        /// <summary>
        /// Every InputStimulus assignment stores its value here. RefreshFromInstrument prefers this
        /// value over the stored preference and then restores what was here before, so a
        /// preference-derived assignment does not turn into a lasting override.
        /// </summary>
        private InputStimulusType? _inputStimulusOverride = null;
        private CouplerMode _coupler = CouplerMode.CouplerGain;
        /// <summary>
        /// Set by the Coupler setter; once true, ChooseDefaultViewModeAndCoupler keeps the current
        /// coupler instead of deriving one from the default graphical view.
        /// </summary>
        private bool _CouplerChangedExplicitly = false;
        private LevelUnit _levelUnit;
        /// <summary>
        /// Set by the LevelUnit setter; once true, ChooseDefaultViewModeAndCoupler keeps the
        /// current level unit instead of the default view's unit.
        /// </summary>
        private bool _ViewModeChangedExplicitly = false;
        /// <summary>
        /// Per-instance preference facade; its FittingTargetsChanged subscription is made in the
        /// constructor and removed in Dispose.
        /// </summary>
        private readonly FittingTargetUserPreferencesFacade _fittingTargetPrefs = new FittingTargetUserPreferencesFacade();

        public ModelAndTargetParameters(IFittingInstrument fittingInstrument)
        {
            _side = fittingInstrument.Side;
            _fittingInstrument = fittingInstrument;

            _fittingTargetPrefs.FittingTargetsChanged += FittingTargetPrefs_FittingTargetsChanged;
        }
        
        /// <summary>
        /// Can be called again for a new hearing aid: the old configuration's formula handler is
        /// removed first. The patient information component has to be set before
        /// RefreshFromInstrument, because that refresh writes the age group into it.
        /// </summary>
        public void BindToInstrument(IVirtualHearingAid vha)
        {
            if (_fittingConfiguration != null)
            {
                _fittingConfiguration.FittingFormula.PositionChanged -= FittingFormula_PositionChanged;
            }
            _fittingConfiguration = vha.GetComponent<IFittingConfigurationFeature>();
            _patientInformation = vha.GetComponent<IPatientInformationFeature>();
            _fittingConfiguration.FittingFormula.PositionChanged += FittingFormula_PositionChanged;
            // Removing before adding keeps exactly one handler on this event however many times
            // binding is repeated.
            BirthDateManager.BirthDateChanged -= BirthDateManager_BirthDateChanged;
            BirthDateManager.BirthDateChanged += BirthDateManager_BirthDateChanged;

            // Must handle updating of target corrections yourself
            RefreshTargetCorrections();
            RefreshFromInstrument();
        }

        #region UserPreferences
        private void FittingTargetPrefs_FittingTargetsChanged()
        {
            // Each preference group is checked separately, so one notification can trigger several
            // refreshes.
            RefreshFromUserPreferences();
        }


        /// <summary>
        /// Targets-only notification; used after age group and binaural correction changes.
        /// </summary>
        private void OnTargetParametersChanged()
        {
            _fittingInstrument.ForceTargetsChangedEvent();
        }

        /// <summary>
        /// Broader notification covering model and targets; used for stimulus, view, level and
        /// air-bone gap changes.
        /// </summary>
        private void OnModelAndTargetParametersChanged()
        {
            _fittingInstrument.ForceModelAndTargetsChangedEvent();
        }
        private void RefreshFromUserPreferences()
        {
            // RefreshTargetCorrections also applies the DSL v5 preferences, so when both this
            // group and the transducer group changed, ApplyDSLv5Preferences runs twice.
            if (_fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.BinauralCorrection) || _fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.BinauralCorrectionOn))
            {
                RefreshTargetCorrections();
            }

            if (_fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.TargetLevelLoud)
             || _fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.TargetLevelMedium)
             || _fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.TargetLevelSoft))
            {
                OnModelAndTargetParametersChanged();
            }

            // Transducer or ABR unit changes only reach the formula options through
            // ApplyDSLv5Preferences; see the initialization check there.
            if (_fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.ABR_Use_nHL)
             || _fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.DSLv5_Left_TransducerID)
             || _fittingTargetPrefs.HasUserPreferenceChanged(UserPreference.DSLv5_Right_TransducerID))
            {
                ApplyDSLv5Preferences(_fittingInstrument);
            }
        }
        #endregion

        private void RefreshFromInstrument()
        {
            // Needs _patientInformation, so it is only valid after BindToInstrument.
            RefreshBirthdateWithoutPrompt();
            var inputStimulusOverride = _inputStimulusOverride;
            // The setter always records its value as the override. For example, with no override
            // the preference value is assigned, briefly stored as an override, and then reset to
            // null on the next line.
            InputStimulus = inputStimulusOverride ?? _fittingTargetPrefs.TargetPrefs.TargetInputStimulus;
            _inputStimulusOverride = inputStimulusOverride;
            ChooseDefaultViewModeAndCoupler();
        }

        /// <summary>
        /// Sets the default view mode and coupler, from the default preferences.
        /// Typically called when the fitting configuration document is loaded.
        /// </summary>
        private void ChooseDefaultViewModeAndCoupler()
        {
            // While measured real-ear data is active, the default view is ignored and the real-ear
            // coupler with ear SPL is forced.
            if (ForcesRealEarResponse)
            {
                SwitchToRealEarResponse();
                return;
            }

            var generalAccessUserPrefs = new GeneralAccessUserPreferencesFacade();

            // Assigning through the setters sets both explicit flags, so after the first run later
            // calls keep the current values. With a default view of HlPlGain, the level unit
            // becomes HearingLevel and the coupler becomes CouplerGain.
            LevelUnit = (_ViewModeChangedExplicitly) ? _levelUnit : GetLevelUnitFromGraphicalDisplay(generalAccessUserPrefs.DefaultGraphicalViewAsEnum);
            // Even when the current coupler is kept, it is reassigned, which raises the
            // model-and-targets notification again.
            Coupler = (_CouplerChangedExplicitly) ? Coupler : GetCouplerFromGraphicalDisplay(generalAccessUserPrefs.DefaultGraphicalViewAsEnum);
        }

        /// <summary>
        /// A stored value of zero or less falls back to 50; for example, 0 gives 50 and 55 gives
        /// 55. The average and loud levels use the same rule with 65 and 80.
        /// </summary>
        public int SoftInputLevel
        {
            get
            {
                if (_fittingTargetPrefs.TargetPrefs.TargetLevelSoft <= 0)
                {
                    return 50;
                }
                return _fittingTargetPrefs.TargetPrefs.TargetLevelSoft;
            }
        }

        public int AverageInputLevel
        {
            get
            {
                if (_fittingTargetPrefs.TargetPrefs.TargetLevelMedium <= 0)
                {
                    return 65;
                }
                return _fittingTargetPrefs.TargetPrefs.TargetLevelMedium;
            }
        }

        public int LoudInputLevel
        {
            get
            {
                if (_fittingTargetPrefs.TargetPrefs.TargetLevelLoud <= 0)
                {
                    return 80;
                }
                return _fittingTargetPrefs.TargetPrefs.TargetLevelLoud;
            }
        }

        /// <summary>
        /// Fixed upper bound taken from MAX_LEVEL; it does not come from preferences.
        /// </summary>
        public int MaxLevel
        {
            get
            {
                return MAX_LEVEL;
            }
        }

        public InputStimulusType InputStimulus
        {
            get {return _inputStimulus;}
            // No equality check: each assignment, even of the same value, records an override and
            // raises the model-and-targets notification.
            set
            { 
                _inputStimulusOverride = value;
                _inputStimulus = value;
                OnModelAndTargetParametersChanged();
            }
        }

        public void ClearInputStimulusOverride()
        {
            // The preference value is assigned through the setter, and the override it records
            // is then cleared.
            InputStimulus = _fittingTargetPrefs.TargetPrefs.TargetInputStimulus;
            _inputStimulusOverride = null;
        }

        public CouplerMode Coupler
        {
            get 
            {
                return _coupler;
            }
            // Every assignment marks the coupler as explicitly chosen and notifies, including
            // assignments made by ChooseDefaultViewModeAndCoupler and SwitchToRealEarResponse.
            set
            {
                _coupler  = value;
                _CouplerChangedExplicitly = true;
                OnModelAndTargetParametersChanged();
            }
        }

        /// <summary>
        /// Only the gain or HL part of the view decides the coupler: gain views map to CouplerGain
        /// and HL views to RealEarResponse. Any other view value throws.
        /// </summary>
        private static CouplerMode GetCouplerFromGraphicalDisplay(GraphicalViewType view)
        {
            switch (view)
            {
                case GraphicalViewType.EarSplGain:
                case GraphicalViewType.HlPlGain:
                    return CouplerMode.CouplerGain;
                case GraphicalViewType.EarSplHl:
                case GraphicalViewType.HlPlHl:
                    return CouplerMode.RealEarResponse;
                default:
                    throw new ArgumentException("Unknown GraphicalViewType " + view.ToString());
            }
        }

        public LevelUnit LevelUnit
        {
            get
            {
                return _levelUnit;
            }
            // Marks the level unit as explicitly chosen before storing it, so later default
            // choosing keeps it.
            set
            {
                _ViewModeChangedExplicitly = true;
                _levelUnit  = value;
                OnModelAndTargetParametersChanged();
            }
        }

        /// <summary>
        /// Only the EarSpl or HlPl prefix decides the unit, whatever the gain or HL suffix is.
        /// Unlisted values throw.
        /// </summary>
        private static LevelUnit GetLevelUnitFromGraphicalDisplay(GraphicalViewType view)
        {
            switch (view)
            {
                case GraphicalViewType.EarSplGain:
                case GraphicalViewType.EarSplHl:
                    return LevelUnit.EarSPL;
                case GraphicalViewType.HlPlGain:
                case GraphicalViewType.HlPlHl:
                    return LevelUnit.HearingLevel;
                default:
                    throw new ArgumentException("Unknown GraphicalViewType " + view.ToString());
            }
        }

        #region Help menu (Set birth date)
        private void BirthDateManager_BirthDateChanged(object sender, EventArgs e)
        {
            RefreshBirthdateWithoutPrompt();
        }

        private void RefreshBirthdateWithoutPrompt()
        {
            // Passes false here, while the formula path in SetFittingFormulaWithoutUndoTransaction
            // passes true for formulas that need a birthday.
            SetBirthdate(BirthDateManager.GetBirthDate(false));
        }

        private void SetBirthdate(DateTime birthDate)
        {
            // The age group derived from the birth date is written into the bound patient
            // information component, which the PatientAgeGroup property reads back.
            _patientInformation.PatientAgeGroup = BirthDateManager.PatientAgeGroupFromBirthDate(birthDate);
            OnTargetParametersChanged();
        }

        public PatientAgeGroup PatientAgeGroup
        {
            get
            {
                return _patientInformation.PatientAgeGroup;
            }
        }
        #endregion

        #region Fitting formula (e.g. DSLv5)
        /// <summary>
        /// Gets or sets the fitting formula.
        /// </summary>
        public FittingFormulaName FittingFormula
        {
            get
            {
                // Null-conditional access lets callers read this before binding; it then returns
                // null rather than throwing.
                return _fittingConfiguration?.FittingFormula?.Position;
            }

            set
            {
                // The formula handler is detached so the Position assignment inside does not raise
                // FittingFormulaChanged through FittingFormula_PositionChanged, because
                // SetFittingFormulaWithoutUndoTransaction raises it itself. The finally block ends
                // the undo transaction and reattaches the handler even when the change throws.
                try
                {
                    // Unsubscribe from event to avoud recursive behaviors
                    _fittingConfiguration.FittingFormula.PositionChanged -= FittingFormula_PositionChanged;

                    // The undo transaction text is built from the new formula, and the whole
                    // change, including estimated audiogram data, is recorded inside this one
                    // transaction.
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(CommonFittingDataFunctions.GetFittingFormulaUndoText(value));
                    SetFittingFormulaWithoutUndoTransaction(value);
                }
                finally
                {
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
                    // Resubscribe
                    _fittingConfiguration.FittingFormula.PositionChanged += FittingFormula_PositionChanged;
                }
            }
        }

        /// <summary>
        /// This method will provide the hashcode for the current FittingFormula.
        /// This hashcode along with the side will uniquely identify a FittingFormulaAdjustment in a fitting instrument.
        /// NOTE: this will not track changes to the value of the formula. Subscribe to the FittingFormulaChanged event to be notified of changes.
        /// </summary>
        public int? FittingFormulaAdjustmentHashCode
        {
            get
            {
                // Hashes the formula adjustment object itself, not its current position, so the
                // value stays the same when the formula changes.
                return _fittingConfiguration?.FittingFormula?.GetHashCode();
            }
        }

        /// <summary>
        /// Raised from two paths: the FittingFormula setter, and position changes made elsewhere,
        /// which arrive through FittingFormula_PositionChanged.
        /// </summary>
        public event EventHandler<FittingFormulaChangedEventArgs> FittingFormulaChanged;

        /// <summary>
        /// In this method, begin and end undo transactions must be called by the calling code. This is to 
        /// allow batch processing of multiple sides when changing formulas as well as allowing other calculations
        /// to occur in the undo transaction block (ie defaults affected by the fitting formula selection)
        /// </summary>
        /// <param name="value"></param>
        private void SetFittingFormulaWithoutUndoTransaction(FittingFormulaName value, bool isBinding = false)
        {
            // The event transaction wraps the position change, the forced notification and the
            // birth date update, so the instrument can group the events they raise.
            using (_fittingInstrument.CreateEventTransaction())
            {
                // Captured before anything changes, so the event can report the previous formula.
                var oldFittingFormula = FittingFormula;

                // When switching away from DSLv5, fill in estimated audiogram data if needed
                UpdateEstimatedAudiogramDataForFittingFormula(value);

                _fittingConfiguration.FittingFormula.Position = value;
                //Must force to update HL since we may have changed how HL is calculated
                _fittingInstrument.ForceModelAndTargetsChangedEvent();

                // Dslio5Rule, NalNl2 and Estat need the patient age group, so the birth date is
                // fetched again with the true argument.
                if (FittingFormulaRequiresBirthday(value))
                {
                    SetBirthdate(BirthDateManager.GetBirthDate(true));
                }

                //Don't publish the event when binding to instrument; the event only indicates a change made by the user
                if (!isBinding)
                {
                    FittingFormulaChanged?.Invoke(this, new FittingFormulaChangedEventArgs(_side, oldFittingFormula, FittingFormula));
                }
            }
        }

        private void UpdateEstimatedAudiogramDataForFittingFormula(FittingFormulaName newFittingFormula)
        {
            // Skipped when no hearing aid is bound and for transmitter-only CROS devices.
            if (_fittingInstrument.VirtualHearingAid != null
                && _fittingInstrument.CrosDeviceType != CrosDeviceType.TransmitterOnly)
            {
                var side = _side;
                var correspondingAudiogram = _fittingInstrument.VirtualHearingAid.GetComponent<IPatientInformationFeature>().GetAudiogramForSide(side);
                // if leaving DSLv5 and the audiogram is not valid for the newFittingFormula,
                // then populate with estimated information
                if (!correspondingAudiogram.RemoveEstimatedPoints().IsValid(newFittingFormula) &&
                    FittingFormula == FittingFormulaName.Dslio5Rule && newFittingFormula != FittingFormulaName.Dslio5Rule)
                {
                    var activeAudiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(side);

                    // The same office audiogram is passed as both audiogram arguments, and only
                    // this side's formula is set. For a left instrument switching to NalNl2, the
                    // right formula argument is Undefined and the left one is NalNl2.
                    AudiogramManager.Instance.AddEstimatedAudiogramData(
                        side.ToFittingSide(),
                        activeAudiogram,
                        activeAudiogram,
                        side == Side.Right ? newFittingFormula : FittingFormulaName.Undefined,
                        side == Side.Left ? newFittingFormula : FittingFormulaName.Undefined);
                }
            }
        }

        /// <summary>
        /// The set of formulas that trigger a birth date refresh when selected.
        /// </summary>
        public static bool FittingFormulaRequiresBirthday(FittingFormulaName ff)
        {
            return ff == FittingFormulaName.Dslio5Rule
                        || ff == FittingFormulaName.NalNl2
                        || ff == FittingFormulaName.Estat;
        }

        private void FittingFormula_PositionChanged(object sender, PositionChangedEventArgs<FittingFormulaName> e)
        {
            // Forwards position changes made outside this class; it does not run during the
            // setter's own change because the handler is detached then.
            FittingFormulaChanged?.Invoke(this, new FittingFormulaChangedEventArgs(_side, e.OldPosition, e.NewPosition));
        }
        #endregion

        #region Targets (Correction Factors)
        private void RefreshTargetCorrections()
        {
            var binCorrection = 0;
            // The binaural correction preference only applies to binaural fittings; otherwise 0 is
            // used.
            if (_fittingInstrument.FittingDataManager.SupportedSide == FittingSide.Binaural)
            {
                binCorrection = _fittingTargetPrefs.TargetPrefs.BinauralCorrection;
            }

            // The first call creates the preference object and hands it to the hearing aid, if one
            // is present. Later calls go through the property setters, which skip unchanged values
            // and trigger notifications and best fitting.
            if (_targetPreferences == null)
            {
                _targetPreferences = new NotifyingTargetPreferences(binCorrection, _fittingTargetPrefs.TargetPrefs.AirboneGapCorrection);
                _fittingInstrument.VirtualHearingAid?.SetTargetPreferences(_targetPreferences);
            }
            else
            {
                // Air-bone gap is set before binaural correction, so the air-bone gap change is
                // already in the target preferences when binaural correction triggers best
                // fitting.
                AirBoneGapCorrectionPercentage = _fittingTargetPrefs.TargetPrefs.AirboneGapCorrection;
                BinauralCorrection = binCorrection;
            }

            ApplyDSLv5Preferences(_fittingInstrument);
        }

        /// <summary>
        /// Static so it can be applied to any instrument; it does nothing when the instrument or
        /// its hearing aid is missing.
        /// </summary>
        public static void ApplyDSLv5Preferences(IFittingInstrument fittingInstrument)
        {
            if (fittingInstrument?.VirtualHearingAid != null)
            {
                var dslv5UserPrefs = new DSLv5AccessUserPreferencesFacade();
                if (dslv5UserPrefs != null)
                {
                    var options = fittingInstrument.VirtualHearingAid.GetComponent<IFittingFormulaOptions>();

                    //Transform normalized HL to estimated HL
                    Dictionary<int, string> normalHLtoEstimatedHLList;
                    // Conversion strings are keyed by frequency in hertz, 250 to 8000; any side
                    // other than Left uses the right-ear preferences.
                    if (fittingInstrument.Side == Side.Left)
                    {
                        normalHLtoEstimatedHLList = new Dictionary<int, string>
                    {
                        {250, dslv5UserPrefs.nHLeHLConversionLeft250},
                        {500, dslv5UserPrefs.nHLeHLConversionLeft500},
                        {750, dslv5UserPrefs.nHLeHLConversionLeft750},
                        {1000, dslv5UserPrefs.nHLeHLConversionLeft1K},
                        {1500, dslv5UserPrefs.nHLeHLConversionLeft1K5},
                        {2000, dslv5UserPrefs.nHLeHLConversionLeft2K},
                        {3000, dslv5UserPrefs.nHLeHLConversionLeft3K},
                        {4000, dslv5UserPrefs.nHLeHLConversionLeft4K},
                        {6000, dslv5UserPrefs.nHLeHLConversionLeft6K},
                        {8000, dslv5UserPrefs.nHLeHLConversionLeft8K}
                    };
                    }
                    else
                    {
                        normalHLtoEstimatedHLList = new Dictionary<int, string>
                    {
                        {250, dslv5UserPrefs.nHLeHLConversionRight250},
                        {500, dslv5UserPrefs.nHLeHLConversionRight500},
                        {750, dslv5UserPrefs.nHLeHLConversionRight750},
                        {1000, dslv5UserPrefs.nHLeHLConversionRight1K},
                        {1500, dslv5UserPrefs.nHLeHLConversionRight1K5},
                        {2000, dslv5UserPrefs.nHLeHLConversionRight2K},
                        {3000, dslv5UserPrefs.nHLeHLConversionRight3K},
                        {4000, dslv5UserPrefs.nHLeHLConversionRight4K},
                        {6000, dslv5UserPrefs.nHLeHLConversionRight6K},
                        {8000, dslv5UserPrefs.nHLeHLConversionRight8K}
                    };
                    }

                    // Audiometry type and ABR settings are only seeded from preferences while
                    // uninitialized. After that, later transducer preference changes leave them as
                    // they are, and only the conversion transform on the last step is refreshed.
                    if (!options.IsAudiometryTypeInitialized) //DSLv5 transducer ids not initialized: set them from the preferences
                    {
                        AudiometryType audiometryType;
                        bool enableABR = false;
                        // ABR is enabled only for Headphone and Insert. Invalid maps to Inserts
                        // without ABR, and NotDefined or any unlisted value maps to Headphone.
                        switch (dslv5UserPrefs.TransducerTypeEnum)
                        {
                            case TransducerType.Headphone:
                                audiometryType = AudiometryType.Headphone;
                                enableABR = true;
                                break;
                            case TransducerType.Insert:
                                audiometryType = AudiometryType.Inserts;
                                enableABR = true;
                                break;
                            case TransducerType.Invalid:
                                audiometryType = AudiometryType.Inserts;
                                break;
                            case TransducerType.WindowsSoundOut:
                                audiometryType = AudiometryType.WindowsSoundOut;
                                break;
                            case TransducerType.AudioMasterHouseEarphone:
                                audiometryType = AudiometryType.AudioMasterHouseEarphone;
                                break;
                            case TransducerType.AudioMasterHouseReceiver:
                                audiometryType = AudiometryType.AudioMasterHouseReceiver;
                                break;
                            case TransducerType.AudioMasterHouseInserts:
                                audiometryType = AudiometryType.AudioMasterHouseInserts;
                                break;
                            case TransducerType.ForceFieldStereoSpeakers:
                                audiometryType = AudiometryType.ForceFieldStereoSpeakers;
                                break;
                            case TransducerType.NotDefined:
                            default:
                                audiometryType = AudiometryType.Headphone;
                                break;
                        }
                        options.AudiometryType = audiometryType;
                        options.IsAuditoryBrainstemResponseEnabled = enableABR;
                        if (enableABR)
                        {
                            // The ABR_Use_nHL preference picks normalized rather than estimated
                            // hearing loss, and it is only read when ABR was enabled just above.
                            options.AuditoryBrainstemResponseType = (dslv5UserPrefs.ABR_Use_nHL) ? AuditoryBrainstemResponseType.NormalizedHearingLoss : AuditoryBrainstemResponseType.EstimatedHearingLoss;
                        }
                    }

                    // Rebuilt on every call, whether or not the audiometry type was initialized
                    // here.
                    options.NormalizedHearingLossToEstimatedHearingLossTransform = CreateSpectrum(normalHLtoEstimatedHLList);
                }
            }
        }

        /// <summary>
        /// Entries that are empty or do not parse as double (current culture) are skipped, so
        /// frequencies and values stay paired. For example, {250:"5", 500:"", 750:"x", 1000:"-2.5"}
        /// gives frequencies [250, 1000] and values [5, -2.5]; if every entry is empty, the
        /// spectrum is empty.
        /// </summary>
        private static Spectrum CreateSpectrum(Dictionary<int, string> values)
        {
            var freqs = new List<int>();
            var spls = new List<double>();
            foreach (var freq in values.Keys)
            {
                var val = values[freq];
                if (!string.IsNullOrEmpty(val))
                {
                    if (Double.TryParse(val, out double hl))
                    {
                        freqs.Add(freq);
                        spls.Add(hl);
                    }
                }
            }
            var def = new SpectrumDefinition(freqs);
            return new Spectrum(spls, def);
        }

        public int BinauralCorrection
        {
            // Throws before RefreshTargetCorrections has created _targetPreferences.
            get { return _targetPreferences.BinauralCorrection; }
            set
            {
                // Without a hearing aid, or when the value is unchanged, nothing is stored,
                // notified or best-fitted.
                if (_fittingInstrument.VirtualHearingAid == null)
                {
                    return;
                }
                if (_targetPreferences.BinauralCorrection == value)
                {
                    return;
                }

                // The Target Parameter needs to be set before best fitting as those results are used when compressions are created.
                _targetPreferences.BinauralCorrection = value;
                _fittingInstrument.VirtualHearingAid.SetTargetPreferences(_targetPreferences);

                OnTargetParametersChanged();
                
                // In a binaural fitting both sides are re-best-fitted and receive the same Guid;
                // otherwise only this side is re-fitted.
                if (_fittingInstrument.FittingDataManager.SupportedSide == FittingSide.Binaural)
                {
                    var undoTransGuid = Guid.NewGuid();
                    _fittingInstrument.BestFitter.BestFitAll(true,undoTransGuid);
                    _fittingInstrument.GetOtherSideInstrument().BestFitter.BestFitAll(true, undoTransGuid);
                }
                else
                {
                    _fittingInstrument.BestFitter.BestFitAll(true);
                }
            }
        }

        /// <summary>
        /// Same guards as BinauralCorrection, but no best fitting follows; it raises the broader
        /// model-and-targets notification instead.
        /// </summary>
        public int AirBoneGapCorrectionPercentage
        {
            get
            {
                return _targetPreferences.AirBoneGapCorrectionPercentage;
            }
            set
            {
                if (_fittingInstrument.VirtualHearingAid == null)
                {
                    return;
                }
                if (_targetPreferences.AirBoneGapCorrectionPercentage == value)
                {
                    return;
                }
                _targetPreferences.AirBoneGapCorrectionPercentage = value;
                _fittingInstrument.VirtualHearingAid.SetTargetPreferences(_targetPreferences);
                OnModelAndTargetParametersChanged();
            }
        }
        #endregion

        #region Real ear switching
        /// <summary>
        /// Raised after the coupler and level unit have been switched, inside the same event
        /// transaction.
        /// </summary>
        public event EventHandler SwitchedToRealEarResponse;

        /// <summary>
        /// This will set the graphical display to the Real Ear values (RE) for targets and output gain.
        /// </summary>
        internal void SwitchToRealEarResponse()
        {
            // Both assignments go through the setters, so the real-ear coupler and ear SPL unit
            // count as explicitly chosen and survive later default choosing.
            using (_fittingInstrument.CreateEventTransaction())
            {
                // Switch to RE view settings
                Coupler = CouplerMode.RealEarResponse;
                LevelUnit = LevelUnit.EarSPL;

                SwitchedToRealEarResponse?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ForcesRealEarResponse
        {
            get
            {
                // Read from the instrument each time, so this reflects the current measurement
                // state rather than a cached value.
                return _fittingInstrument.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActive;
            }
        }
        #endregion

        /// <summary>
        /// Mirrors the subscriptions made in the constructor and BindToInstrument. Nulling the
        /// configuration stops a repeated call from detaching its handler again.
        /// </summary>
        public void Dispose()
        {
            // Unbind from instrument
            if (_fittingConfiguration != null)
            {
                _fittingConfiguration.FittingFormula.PositionChanged -= FittingFormula_PositionChanged;
                _fittingConfiguration = null;
            }
            BirthDateManager.BirthDateChanged -= BirthDateManager_BirthDateChanged;

            // Unsubscribe from the preferences event
            _fittingTargetPrefs.FittingTargetsChanged -= FittingTargetPrefs_FittingTargetsChanged;
        }

    }

    /// <summary>
    /// Carries the side and both formula values; both the setter path and the forwarded
    /// position-change path build it the same way.
    /// </summary>
    public class FittingFormulaChangedEventArgs : EventArgs
    {
        public FittingFormulaChangedEventArgs(Side side, FittingFormulaName previousFittingFormula, FittingFormulaName newFittingFormula)
        {
            Side = side;
            PreviousFittingFormula = previousFittingFormula;
            NewFittingFormula = newFittingFormula;
        }
        // NOTE - if this is not the currently selected instrument and the side, depending on the fitting formula affects the adjacent ear, then the viewable formulas will be
        // wrong so it is best to set this FittingFormula parameter before getting the adjacent set of results.
        public Side Side { get; }
        public FittingFormulaName PreviousFittingFormula { get; }
        public FittingFormulaName NewFittingFormula { get;}
    }
}
