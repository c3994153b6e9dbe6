/*
 * Keeps per-side audiograms for an audiogram view in step with the office system and, during a
 * fitting session, with the connected hearing instruments. Initialize subscribes once to the
 * patient and audiogram change events. Each of those events runs UpdateAudiograms, which fills the
 * raw pair and the source labels, refreshes the per-side fitting formulas, then fills the display
 * pair with estimated points and calls the overridable UpdateUIProperties. Derived view models
 * read curves through GetAudiogramSpectrum and GetAudiogramCurveAsSortedList and check validity
 * with GetIsAudiogramInvalid. The same instance also serves as a dialog's data context, and its OK
 * and Cancel commands close the window that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;

namespace ProFit.Application.GlobalViews
{
    public class AudiogramViewModelBase : PropertyChangedViewModel, IDisposable
    {
        /// <summary>
        /// Supplies the fitting-session flag; while this field or its proxy is null, every check
        /// here takes the outside-session path and no instrument is consulted.
        /// </summary>
        protected CommunicationsViewModel _communicationsViewModel;

        /// <summary>
        /// Display labels for where a side's audiogram came from; the two translated strings are
        /// looked up once, when the struct's static fields are initialised.
        /// </summary>
        protected struct AudiogramSourceType
        {
            internal static readonly String OfficeSystem = ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.AudiogramSourceType_OfficeSystem);
            internal static readonly String HearingAid = ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.AudiogramSourceType_HearingAid);
            internal static readonly String None = String.Empty;
        }

        /// <summary>
        /// Guards Initialize so the event handlers are attached only once per instance.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Curve selectors accepted by GetAudiogramSpectrum; any other string makes it throw.
        /// </summary>
        protected struct AudiogramCurveType
        {
            internal const String AC = "AC";
            internal const String BC = "BC";
            internal const String UCL = "UCL";
        }

        /// <summary>
        /// Written only by the raw pass of UpdateAudiograms, each holds one of the
        /// AudiogramSourceType labels.
        /// </summary>
        protected string _leftAudiogramSource;
        protected string _rightAudiogramSource;

        /// <summary>
        /// Display audiograms, with estimated points added for the side's fitting formula.
        /// </summary>
        protected Pair<IAudiogram> _audiograms = new Pair<IAudiogram>();
        /// <summary>
        /// Audiograms stripped of estimated points; the validity checks are based on these.
        /// </summary>
        protected Pair<IAudiogram> _audiogramsWithoutEstimatedPoints = new Pair<IAudiogram>();
        /// <summary>
        /// Patient information feature of each side's instrument, stored by GetAudiogram whenever
        /// that side has an instrument.
        /// </summary>
        protected Pair<IPatientInformationFeature> _patientInformationFeatures = new Pair<IPatientInformationFeature>();
        /// <summary>
        /// Formula per side, refreshed by UpdateFittingFormulas and used both to add estimated
        /// points and to judge validity.
        /// </summary>
        protected Pair<FittingFormulaName> _fittingFormulas = new Pair<FittingFormulaName>();

        #region Constructors

        public AudiogramViewModelBase()
        {
        }

        #endregion

        #region Initialization and Disposal

        /// <summary>
        /// Nothing in this class calls it, so until a derived class does, no change event reaches
        /// UpdateAudiograms; a second call does nothing.
        /// </summary>
        protected void Initialize()
        {
            if (_initialized)
                return;
            
            SubscribeToEvents();
            _initialized = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Removing handlers that were never added leaves a C# event unchanged, so this also works
        /// when Initialize never ran.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeFromEvents();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Added, updated and removed audiograms share one handler because each case needs the same
        /// full recomputation.
        /// </summary>
        protected void SubscribeToEvents()
        {
            OfficeSystemRoot.Instance.PatientChanged += OfficeSystemRoot_PatientChanged;
            AudiogramManager.Instance.AudiogramAdded += AudiogramManager_OfficeSystemAudiogramUpdated;
            AudiogramManager.Instance.AudiogramUpdated += AudiogramManager_OfficeSystemAudiogramUpdated;
            AudiogramManager.Instance.AudiogramRemoved += AudiogramManager_OfficeSystemAudiogramUpdated;
        }

        protected virtual void UnsubscribeFromEvents()
        {
            OfficeSystemRoot.Instance.PatientChanged -= OfficeSystemRoot_PatientChanged;
            AudiogramManager.Instance.AudiogramAdded -= AudiogramManager_OfficeSystemAudiogramUpdated;
            AudiogramManager.Instance.AudiogramUpdated -= AudiogramManager_OfficeSystemAudiogramUpdated;
            AudiogramManager.Instance.AudiogramRemoved -= AudiogramManager_OfficeSystemAudiogramUpdated;
        }

        /// <summary>
        /// A patient switch replaces the office-system audiograms that both sides are built from,
        /// so everything is recomputed.
        /// </summary>
        private void OfficeSystemRoot_PatientChanged(object sender, EventArgs e)
        {
            UpdateAudiograms();
        }

        private void AudiogramManager_OfficeSystemAudiogramUpdated(object sender, AudiogramEventArgs e)
        {
            UpdateAudiograms();
        }

        #endregion

        /// <summary>
        /// Hook for derived classes to push the freshly computed audiograms to bound properties; it
        /// runs at the end of each update.
        /// </summary>
        public virtual void UpdateUIProperties()
        {
        }

        /// <summary>
        /// Returns the chosen curve of the display audiogram, so estimated points are included, or
        /// null when the side has none, as before the first update or after
        /// UpdateAudiogramsUsingOfficeSystem found no office audiogram.
        /// </summary>
        protected AudiogramSpectrum GetAudiogramSpectrum(FittingSide side, String curveType)
        {
            var audiogram = _audiograms[side];

            if (audiogram == null)
            {
                return null;
            }

            if (curveType == AudiogramCurveType.AC)
            {
                return audiogram.AirConductionThresholds;
            }

            if (curveType == AudiogramCurveType.BC)
            {
                return audiogram.BoneConductionThresholds;
            }

            if (curveType == AudiogramCurveType.UCL)
            {
                return audiogram.UncomfortableLevel;
            }

            throw new ArgumentException("Unexpected curveType argument");
        }

        /// <summary>
        /// Builds frequency-to-threshold pairs sorted by frequency from the points whose type
        /// equals pointType, plus Estimated points when includeEstimated is set. Example: a
        /// pointType point at 1000 and an Estimated point at 500 give {500, 1000} with
        /// includeEstimated true and only {1000} with false. A missing audiogram or curve gives an
        /// empty list, and two accepted points at the same frequency make SortedList.Add throw.
        /// </summary>
        protected SortedList<int, double> GetAudiogramCurveAsSortedList(FittingSide side, String curveType, AudiogramPointType pointType, Boolean includeEstimated)
        {
            var values = new SortedList<int, double>();
            var spectrum = GetAudiogramSpectrum(side, curveType);

            if (spectrum == null)
            {
                return values;
            }

            for (var index = 0; index < spectrum.Count; index++)
            {
                var freqValue = spectrum.ValuesList[index].Frequency;
                var audiogramPoint = spectrum.ValuesList[index];
                var thresholdValue = audiogramPoint.Value;

                if (audiogramPoint.AudiogramPointType == pointType ||
                    (includeEstimated && audiogramPoint.AudiogramPointType == AudiogramPointType.Estimated))
                {
                    values.Add(freqValue, thresholdValue);
                }
            }

            return values;
        }

        /// <summary>
        /// Order matters: the raw pass records the source labels, UpdateFittingFormulas then reads
        /// the current instruments and office audiograms, and only the second pass adds estimated
        /// points with those fresh formulas. The second pass discards its source output, so the
        /// labels always come from the stripped comparison.
        /// </summary>
        protected virtual void UpdateAudiograms()
        {
            _audiogramsWithoutEstimatedPoints.Left = GetAudiogram(Side.Left, out _leftAudiogramSource, false);
            _audiogramsWithoutEstimatedPoints.Right = GetAudiogram(Side.Right, out _rightAudiogramSource, false);

            UpdateFittingFormulas();

            _audiograms.Left = GetAudiogram(Side.Left, out _, true);
            _audiograms.Right = GetAudiogram(Side.Right, out _, true);
            UpdateUIProperties();
        }

        /// <summary>
        /// Shows the office-system audiograms as stored, without estimated-point processing, and
        /// leaves the raw pair, the source labels and the formulas as they were.
        /// </summary>
        protected void UpdateAudiogramsUsingOfficeSystem()
        {
            _audiograms.Left = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Left);
            _audiograms.Right = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Right);
            UpdateUIProperties();
        }

        /// <summary>
        /// In a fitting session only sides that have an instrument are checked, and a DIRECT CROS
        /// side is skipped, so a side without an instrument counts as valid. Outside a session each
        /// included side is checked. Example: in a session with both sides requested, a DIRECT left
        /// and a right side whose raw audiogram is invalid give true; if only the left were invalid
        /// the result would be false.
        /// </summary>
        protected Boolean GetIsAudiogramInvalid(FittingSide sideToCheck)
        {
            var isInvalid = false;

            if (_communicationsViewModel?.CommunicationsFittingProxy?.IsInFittingSession == true)
            {
                var instrumentLeft = sideToCheck.IsSideIncluded(FittingSide.Left) ? GetInstrumentForSideOrNull(Side.Left) : null;
                var instrumentRight = sideToCheck.IsSideIncluded(FittingSide.Right) ? GetInstrumentForSideOrNull(Side.Right) : null;

                if (instrumentLeft != null && instrumentLeft.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.DIRECT)
                {
                    isInvalid |= IsRawAudiogramInvalid(FittingSide.Left);
                }
                if (instrumentRight != null && instrumentRight.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.DIRECT)
                {
                    isInvalid |= IsRawAudiogramInvalid(FittingSide.Right);
                }
            }
            else
            {
                // && binds tighter than ||, so each side is checked only when it is included, and
                // the right side is not checked once the left is found invalid.
                isInvalid = sideToCheck.IsSideIncluded(FittingSide.Left) && IsRawAudiogramInvalid(FittingSide.Left) ||
                            sideToCheck.IsSideIncluded(FittingSide.Right) && IsRawAudiogramInvalid(FittingSide.Right);
            }

            return isInvalid;
        }

        /// <summary>
        /// Judges the audiogram without estimated points against the side's formula; a null
        /// audiogram, as before the first update, counts as invalid.
        /// </summary>
        private bool IsRawAudiogramInvalid(FittingSide side)
        {
            var rawAudiogram = _audiogramsWithoutEstimatedPoints[side];
            var fittingFormula = _fittingFormulas[side];

            if (rawAudiogram == null)
            {
                return true;
            }

            return !rawAudiogram.IsValid(fittingFormula);
        }

        private void UpdateFittingFormulas()
        {
            _fittingFormulas.Left = GetFittingFormula(Side.Left);
            _fittingFormulas.Right = GetFittingFormula(Side.Right);
        }

        /// <summary>
        /// Inside a session the instrument's configured formula is used; otherwise a default is
        /// picked from the office system's pediatric group and both sides' office audiograms, so
        /// outside a session both sides get the same inputs.
        /// </summary>
        private FittingFormulaName GetFittingFormula(Side side)
        {
            var instrument = GetInstrumentForSideOrNull(side);

            if (instrument != null)
            {
                return instrument.GetComponent<IFittingConfigurationFeature>().FittingFormula.Position;
            }

            var patientAgeGroup = BirthDateManager.OfficeSystemPediatricGroup;
            var leftAudiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Left);
            var rightAudiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Right);
            return FittingFormulaListManager.Instance.GetDefaultFittingFormulaOutsideFitting(patientAgeGroup, leftAudiogram, rightAudiogram);
        }

        /// <summary>
        /// Walks from the app's session controller to the side's instrument; returns null outside a
        /// session or when any link in that chain is null.
        /// </summary>
        protected IVirtualHearingAid GetInstrumentForSideOrNull(Side side)
        {
            if (_communicationsViewModel?.CommunicationsFittingProxy?.IsInFittingSession == true)
            {
                var fittingController = AppController.Instance?.SessionController?.FittingController;
                var instrument = fittingController?.Model?.FittingDataManager?.Instruments[side];
                return instrument?.VirtualHearingAid;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Starts from the office-system audiogram with estimated points added or removed as
        /// useEstimatedPoints asks, then decides by the side's instrument. A DIRECT CROS device
        /// uses the office data. Another instrument that holds its own audiogram returns that one,
        /// labelled OfficeSystem when its curves match the office data and HearingAid otherwise. In
        /// every other case the office audiogram is returned, labelled OfficeSystem only if some
        /// curve has points and None otherwise.
        /// </summary>
        private IAudiogram GetAudiogram(Side singleSide, out string audiogramSource, bool useEstimatedPoints)
        {
            var audiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(singleSide);
            var fittingFormula = _fittingFormulas[singleSide];

            if (audiogram != null)
            {
                audiogram = useEstimatedPoints ? audiogram.AddEstimatedPoints(fittingFormula) : audiogram.RemoveEstimatedPoints();
            }

            var instrument = GetInstrumentForSideOrNull(singleSide);

            if (instrument != null && instrument.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.DIRECT)
            {
                audiogramSource = AudiogramSourceType.OfficeSystem;
                // With no office audiogram, an empty one with estimated points is returned here
                // even in the raw pass.
                return audiogram ?? new Audiogram().AddEstimatedPoints(fittingFormula);
            }

            if (instrument != null)
            {
                _patientInformationFeatures[singleSide] = instrument.GetComponent<IPatientInformationFeature>();

                var hearingAidAudiogram = _patientInformationFeatures[singleSide].GetAudiogramForSide(singleSide);

                if (hearingAidAudiogram != null)
                {
                    // Estimated points are stripped first, so in the raw pass, where the office
                    // data is also stripped, the comparison looks only at entered points.
                    var cleanHAAudiogram = hearingAidAudiogram.RemoveEstimatedPoints();
                    audiogramSource = AreAudiogramCurvesEqual(cleanHAAudiogram, audiogram)
                        ? AudiogramSourceType.OfficeSystem
                        : AudiogramSourceType.HearingAid;
                    return useEstimatedPoints ? cleanHAAudiogram.AddEstimatedPoints(fittingFormula) : cleanHAAudiogram;
                }
            }

            // Counts as entered when any of the three curves has at least one point; a null curve
            // counts as empty.
            bool audiogramHadBeenEntered = audiogram?.AirConductionThresholds?.Any() == true ||
                                           audiogram?.BoneConductionThresholds?.Any() == true ||
                                           audiogram?.UncomfortableLevel?.Any() == true;

            audiogramSource = audiogramHadBeenEntered
                ? AudiogramSourceType.OfficeSystem
                : AudiogramSourceType.None;

            // A side with no office audiogram gets an empty one, so this branch never returns
            // null.
            if (audiogram == null)
            {
                audiogram = new Audiogram();

                if (useEstimatedPoints)
                {
                    audiogram = audiogram.AddEstimatedPoints(fittingFormula);
                }
            }

            return audiogram;
        }

        /// <summary>
        /// Either audiogram being null counts as unequal, which makes GetAudiogram label a
        /// hearing-aid audiogram as HearingAid.
        /// </summary>
        private Boolean AreAudiogramCurvesEqual(IAudiogram A, IAudiogram B)
        {
            if ((A == null) || (B == null))
            {
                return false;
            }

            Boolean ret = AreCurvesEqual(A.AirConductionThresholds, B.AirConductionThresholds) &&
                          AreCurvesEqual(A.BoneConductionThresholds, B.BoneConductionThresholds) &&
                          AreCurvesEqual(A.UncomfortableLevel, B.UncomfortableLevel);
            return ret;
        }

        /// <summary>
        /// Compares point by point in list order on frequency, value and point type. The same
        /// points in another order, or a null curve on either side (even on both), count as
        /// different. Example: two curves with points at 500 and 1000 and equal values and types
        /// are equal; one extra point makes them differ on count alone.
        /// </summary>
        private Boolean AreCurvesEqual(AudiogramSpectrum curveA, AudiogramSpectrum curveB)
        {
            if ((curveA == null) || (curveB == null) || (curveA.Count != curveB.Count))
            {
                return false;
            }

            for (Int32 i = 0; i < curveA.Count; i++)
            {
                if (curveA.ValuesList[i].Frequency != curveB.ValuesList[i].Frequency)
                {
                    return false;
                }
                if (curveA.ValuesList[i].Value != curveB.ValuesList[i].Value)
                {
                    return false;
                }
                if (curveA.ValuesList[i].AudiogramPointType != curveB.ValuesList[i].AudiogramPointType)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Created on first access by the command properties below.
        /// </summary>
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// OK of the dialog that shows this view model: when PerformOkAction returns true, the
        /// window whose data context this is closes with DialogResult true.
        /// </summary>
        public DelegateCommand OkCommand => _okCommand ??= new DelegateCommand(
            _ => { if (PerformOkAction()) CloseDialog(true); }, _ => CanPerformOkAction());

        /// <summary>
        /// Cancel of the dialog that shows this view model: when PerformCancelAction returns true,
        /// the window closes with DialogResult false.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(
            _ => { if (PerformCancelAction()) CloseDialog(false); });

        /// <summary>
        /// Re-checks OK after its state changed; a command not made yet is checked when first bound.
        /// </summary>
        protected void RecheckOkAction()
        {
            _okCommand?.FireCanExecuteChanged();
        }

        /// <summary>
        /// Override to disable OK; after its inputs change, call RecheckOkAction so the bound
        /// button updates.
        /// </summary>
        protected virtual bool CanPerformOkAction()
        {
            return true;
        }

        /// <summary>
        /// Returning false keeps the dialog open; the base accepts.
        /// </summary>
        protected virtual bool PerformOkAction()
        {
            return true;
        }

        /// <summary>
        /// Returning false keeps the dialog open on Cancel; the base accepts.
        /// </summary>
        protected virtual bool PerformCancelAction()
        {
            return true;
        }

        /// <summary>
        /// Uses the first open window whose data context is this instance; with no such window, or
        /// no WPF application, nothing happens.
        /// </summary>
        private void CloseDialog(bool dialogResult)
        {
            var window = System.Windows.Application.Current?.Windows.OfType<System.Windows.Window>()
                .FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                ProFit.Application.GlobalViews.AudiogramEditor.AudiogramDialogCloser.SetDialogResult(window, dialogResult);
            }
        }
    }
}
