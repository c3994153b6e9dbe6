/*
 * Collects one tool's automatic real-ear measurement state and turns it into three views. Callers
 * fill the per-level measurement dictionaries and the spectrum and target properties, then call
 * one of the export methods. The technical-toolbox export builds a dictionary of labelled spectra
 * for every input level. The data-tracking export keeps only Moderate-level curves, resampled to a
 * common grid. The office-system export builds a RemTargetMatchModel and stamps one shared UTC
 * time and the tool name on every model that has no time and no source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar
{
    /// <summary>
    /// Tracker for one tool's measurement session; it only stores what callers assign and reads it
    /// back in the export methods, so every property must be set before the matching export is
    /// called.
    /// </summary>
    internal class AutoRealEarMeasurementTracker
    {
        /// <summary>
        /// Used only when target spectra are converted to display curves for the office-system
        /// export.
        /// </summary>
        private readonly bool _isOpenEar;
        /// <summary>
        /// When given, its hash and its three automatic measurement lists replace the freshly built
        /// ones in the office-system export.
        /// </summary>
        private readonly RemTargetMatchModel _previousModel;

        /// <summary>
        /// Keyed by input level, so each category holds at most one curve set per stage; a later
        /// assignment to the same key replaces the earlier set.
        /// </summary>
        public Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> PreAdjustmentResponseMeasurements { get; } = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>();
        public Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> PostAdjustmentResponseMeasurements { get; } = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>();
        public Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> ManualAdjustValidationResponseMeasurements { get; } = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>();
        public Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> PostAdjustmentSpeechRegions { get; } = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>();
        public Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> ManualAdjustSpeechRegions { get; } = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>();

        public AutoRealEarMeasurementTracker(
            string toolName,
            ReadOnlyDictionary<InputLevelCategory, int> toolInputLevels,
            Dictionary<InputLevelCategory, SortedList<int, double>> toolTargetCurves,
            bool usesHighVocalEffortForLoudInput,
            bool isOpenEar,
            RemTargetMatchModel previousModel = null)
        {
            Tool = toolName;
            ToolInputLevels = toolInputLevels;
            ToolTargetCurves = toolTargetCurves;
            ToolUsesHighVocalEffortForLoudInput = usesHighVocalEffortForLoudInput;
            _isOpenEar = isOpenEar;
            _previousModel = previousModel;
        }

        public string Tool { get; }
        /// <summary>
        /// Indexed directly by the export methods, so it must contain every category for which a
        /// target or the raw model error is reported, or the lookup throws KeyNotFoundException.
        /// </summary>
        public ReadOnlyDictionary<InputLevelCategory, int> ToolInputLevels { get; private set; }
        public Dictionary<InputLevelCategory, SortedList<int, double>> ToolTargetCurves { get; }
        public bool ToolUsesHighVocalEffortForLoudInput { get; }

        public Spectrum AverageRealEarUnaidedGain { get; set; }
        public Spectrum RawRealEarUnaidedGain { get; set; }
        public Spectrum MeasuredAndSmoothedRealEarUnaidedGain { get; set; }
        public Spectrum RawMeasuredModelError { get; set; }
        public Spectrum MeasuredModelError { get; set; }
        public ITarget PreRealEarUnaidedGainTargets { get; set; }
        public ITarget PreRealEarAidedResponseTargets { get; set; }
        public ITarget PostRealEarAidedResponseTargets { get; set; }
        
        
        /// <summary>
        /// Labels include the level category, its dB level, the stage and the tool name, because
        /// Dictionary.Add throws ArgumentException on a duplicate label.
        /// </summary>
        public Dictionary<string, Spectrum> GetAutoRealEarMeasurementDataForTechnicalToolbox()
        {
            // Adds up to three measured curves for one category (pre-adjustment, post-adjustment
            // and manual validation), each only if that stage has an entry for the category.
            void AddMeasurements(Dictionary<string, Spectrum> curves, InputLevelCategory inputLevelCategory)
            {
                if (PreAdjustmentResponseMeasurements.TryGetValue(inputLevelCategory, out var preAdjustmentResponseMeasurement))
                {
                    curves.Add($"{inputLevelCategory} REAR {preAdjustmentResponseMeasurement.Level} dB ({Tool} Pre-Adjustment)",
                        GetSpectrum(preAdjustmentResponseMeasurement.Curve));
                }

                if (PostAdjustmentResponseMeasurements.TryGetValue(inputLevelCategory, out var postAdjustmentResponseMeasurement))
                {
                    // MPO sweep curves get their own "MPO Sweep" label instead of the "REAR" label
                    // used for speech levels.
                    if (inputLevelCategory == InputLevelCategory.MPOSweep)
                    {
                        curves.Add($"MPO Sweep {postAdjustmentResponseMeasurement.Level} dB ({Tool} Post-Adjustment)",
                            GetSpectrum(postAdjustmentResponseMeasurement.Curve));
                    }
                    else
                    {
                        curves.Add($"{inputLevelCategory} REAR {postAdjustmentResponseMeasurement.Level} dB ({Tool} Post-Adjustment)",
                            GetSpectrum(postAdjustmentResponseMeasurement.Curve));
                    }
                }
                
                if (ManualAdjustValidationResponseMeasurements.TryGetValue(inputLevelCategory, out var manualAdjustValidationResponseMeasurement))
                {
                    if (inputLevelCategory == InputLevelCategory.MPOSweep)
                    {
                        curves.Add($"MPO Sweep {manualAdjustValidationResponseMeasurement.Level} dB ({Tool} Manual Adjust Validation)",
                            GetSpectrum(manualAdjustValidationResponseMeasurement.Curve));
                    }
                    else
                    {
                        // For speech levels the manual validation entry shows the last curve of
                        // its curve set rather than the Curve value used in the MPO branch.
                        curves.Add($"{inputLevelCategory} REAR {manualAdjustValidationResponseMeasurement.Level} dB ({Tool} Manual Adjust Validation)",
                            GetSpectrum(manualAdjustValidationResponseMeasurement.Curves.Last()));
                    }
                }
            }
            
            var curves = new Dictionary<string, Spectrum>();
            if (RawRealEarUnaidedGain != null)
            {
                curves.Add("Raw Real Ear Unaided Gain (" + Tool + ")", RawRealEarUnaidedGain);
            }
            
            if (RawMeasuredModelError != null)
            {
                // Labelled with the Moderate input level, so ToolInputLevels must hold Moderate
                // whenever a raw model error is set.
                curves.Add($"Raw Model Error {ToolInputLevels[InputLevelCategory.Moderate]} dB ({Tool})", RawMeasuredModelError);
            }

            // The fixed order Soft, Moderate, Loud, MPOSweep sets the insertion order of the
            // returned dictionary, so targets and measurements for one level are added before
            // those of the next.
            var inputLevelCategories = new[]
            {
                InputLevelCategory.Soft, InputLevelCategory.Moderate, InputLevelCategory.Loud, InputLevelCategory.MPOSweep
            };
            foreach (var inputLevelCategory in inputLevelCategories)
            {
                // MPOSweep has no targets, so only its measured curves are added.
                if (inputLevelCategory != InputLevelCategory.MPOSweep)
                {
                    // Pre-REUG targets are listed only when a raw unaided gain exists alongside
                    // them.
                    if (RawRealEarUnaidedGain != null)
                    {
                        // The null-conditional call with "== true" treats a missing target set the
                        // same as a missing key.
                        if (PreRealEarUnaidedGainTargets?.ContainsKey(inputLevelCategory) == true)
                        {
                            curves.Add($"{inputLevelCategory} Target {ToolInputLevels[inputLevelCategory]} dB (Pre-REUG)",
                                PreRealEarUnaidedGainTargets[inputLevelCategory].GetOutputSpectrum(Bandwidth.Broadband));
                        }
                    }
                    
                    if (PreRealEarAidedResponseTargets?.ContainsKey(inputLevelCategory) == true)
                    {
                        curves.Add($"{inputLevelCategory} Target {ToolInputLevels[inputLevelCategory]} dB (Pre-REAR)",
                            PreRealEarAidedResponseTargets[inputLevelCategory].GetOutputSpectrum(Bandwidth.Broadband));
                    }
            
                    if (PostRealEarAidedResponseTargets?.ContainsKey(inputLevelCategory) == true)
                    {
                        curves.Add($"{inputLevelCategory} Target {ToolInputLevels[inputLevelCategory]} dB (Post-REAR)",
                            PostRealEarAidedResponseTargets[inputLevelCategory].GetOutputSpectrum(Bandwidth.Broadband));
                    }
                    
                    if (ToolTargetCurves?.ContainsKey(inputLevelCategory) == true)
                    {
                        curves.Add($"{inputLevelCategory} Target {ToolInputLevels[inputLevelCategory]} dB (" + Tool + ")",
                            GetSpectrum(ToolTargetCurves[inputLevelCategory]));
                    }
                }

                AddMeasurements(curves, inputLevelCategory);
            }
            
            return curves;
        }

        /// <summary>
        /// Every field reports the Moderate level only; a curve that is absent stays null instead
        /// of causing an error.
        /// </summary>
        public AutoRealEarMeasurementData GetAutoRealEarMeasurementDataForDataTracking()
        {
            Spectrum preMeasuredRealEarUnaidedGain = null;
            if (PreRealEarUnaidedGainTargets?.TryGetValue(InputLevelCategory.Moderate, out var preRealEarUnaidedGainTarget) == true)
            {
                preMeasuredRealEarUnaidedGain = preRealEarUnaidedGainTarget.InputSpectrum;
            }

            Spectrum postMeasuredRealEarAidedResponse = null;
            // The tool's own Moderate target curve takes priority; the input spectrum of the
            // pre-REAR target is used only when the tool supplied no Moderate curve.
            if (ToolTargetCurves?.TryGetValue(InputLevelCategory.Moderate, out var toolTargetCurvesModerate) == true)
            {
                postMeasuredRealEarAidedResponse = GetSpectrum(toolTargetCurvesModerate);
            }
            else if (PreRealEarAidedResponseTargets?.TryGetValue(InputLevelCategory.Moderate, out var preRealEarAidedResponseTarget) == true)
            {
                postMeasuredRealEarAidedResponse = preRealEarAidedResponseTarget.InputSpectrum;
            }

            Spectrum postRealEarAidedResponseTargets = null;
            if (PostRealEarAidedResponseTargets?.TryGetValue(InputLevelCategory.Moderate, out var postRealEarAidedResponseTarget) == true)
            {
                postRealEarAidedResponseTargets = postRealEarAidedResponseTarget.InputSpectrum;
            }

            Spectrum preAdjustmentRealEarAidedResponse = null;
            // The measurement dictionaries are created by their initializers and never reassigned,
            // so the null-conditional here only repeats the TryGetValue check.
            if (PreAdjustmentResponseMeasurements?.TryGetValue(InputLevelCategory.Moderate, out var preAdjustmentResponseMeasurementModerate) == true)
            {
                preAdjustmentRealEarAidedResponse = GetSpectrum(preAdjustmentResponseMeasurementModerate.Curve);
            }
            
            Spectrum postAdjustmentRealEarAidedResponse = null;
            if (PostAdjustmentResponseMeasurements?.TryGetValue(InputLevelCategory.Moderate, out var postAdjustmentResponseMeasurementModerate) == true)
            {
                postAdjustmentRealEarAidedResponse = GetSpectrum(postAdjustmentResponseMeasurementModerate.Curve);
            }

            Spectrum manualAdjustValidationRealEarAidedResponse = null;
            if (ManualAdjustValidationResponseMeasurements?.TryGetValue(InputLevelCategory.Moderate, out var manualAdjustValidationResponseMeasurementModerate) == true)
            {
                manualAdjustValidationRealEarAidedResponse = GetSpectrum(manualAdjustValidationResponseMeasurementModerate.Curve);
            }
            
            // Each spectrum is interpolated onto the Broadband24 frequency grid before being
            // turned into a sorted list, so all tracked curves share one frequency set no matter
            // how they were measured.
            return new AutoRealEarMeasurementData
            {
                AverageRealEarUnaidedGain = AverageRealEarUnaidedGain?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                RawRealEarUnaidedGain = RawRealEarUnaidedGain?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                MeasuredRealEarUnaidedGain = MeasuredAndSmoothedRealEarUnaidedGain?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                MeasuredModelError = MeasuredModelError?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                ModerateTargetPreMeasuredRealEarUnaidedGain = preMeasuredRealEarUnaidedGain?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                ModerateTargetPostMeasuredRealEarUnaidedGain = postMeasuredRealEarAidedResponse?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                ModerateTargetPostRealEarAidedResponse = postRealEarAidedResponseTargets?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                ModeratePreAdjustmentRealEarAidedResponse = preAdjustmentRealEarAidedResponse?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                ModeratePostAdjustmentRealEarAidedResponse = postAdjustmentRealEarAidedResponse?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList(),
                ModerateManualAdjustValidationResponse = manualAdjustValidationRealEarAidedResponse?.AdaptWithInterpolation(SpectrumDefinition.Broadband24).ToSortedList()
            }; 
        }

        /// <summary>
        /// Stamps the threshold and UCL models passed in, as well as the tracker's own curve sets,
        /// before wrapping them in the returned model.
        /// </summary>
        public RemTargetMatchModel GetAutoRealEarMeasurementDataForOfficeSystem(CurveSetModel<int, double> airConductionThresholdModel,
            UncomfortableLevelModel uncomfortableLevelModel)
        {
            // A single timestamp shared by every model stamped in this call, so all data from one
            // export carries an identical time.
            var timestamp = DateTime.UtcNow;
            
            var postMeasuredRealEarAidedResponseTargets = new List<LevelCurveSetModel<int, double>>();
            // Post-adjustment targets are preferred; pre-adjustment targets are used only when no
            // post targets exist, and with neither the target list ends up empty.
            var reamTargetCurves = PostRealEarAidedResponseTargets ?? PreRealEarAidedResponseTargets;
            var realEarAidedResponseTargetSpectrums = reamTargetCurves != null
                ? CommonFittingDataFunctions.GetDisplaySpectrumsFromTarget(reamTargetCurves, _isOpenEar)
                : new Dictionary<InputLevelCategory, SortedList<int, double>>();
            foreach (var target in realEarAidedResponseTargetSpectrums)
            {
                var environment = target.Key;
                // Only the three speech levels become targets; any other category in the display
                // spectra, such as MPOSweep, is dropped.
                if (environment == InputLevelCategory.Soft ||
                    environment == InputLevelCategory.Moderate ||
                    environment == InputLevelCategory.Loud)
                {
                    // Each target is wrapped as a curve set holding one curve at the tool's input
                    // level for that category, for example Moderate at whatever level
                    // ToolInputLevels maps Moderate to.
                    var fittingEnvironment =
                        new LevelCurveSetModel<int, double>(environment, ToolInputLevels[environment], new[]
                        {
                            target.Value
                        });
                    postMeasuredRealEarAidedResponseTargets.Add(fittingEnvironment);
                }
            }

            // These lists are taken from the dictionaries' values in enumeration order and hold
            // the same curve set objects.
            var preRealEarAidedResponseTargets = PreAdjustmentResponseMeasurements
                .Select(x => x.Value)
                .ToList();
            var postRealEarAidedResponseTargets = PostAdjustmentResponseMeasurements
                .Select(x => x.Value)
                .ToList();
            var realEarAidedResponseValidationTargets = ManualAdjustValidationResponseMeasurements
                .Select(x => x.Value)
                .ToList();
            var postMeasuredSpeechRegions = PostAdjustmentSpeechRegions
                .Select(x => x.Value)
                .ToList();
            var realEarAidedResponseValidationSpeechRegions =
                ManualAdjustSpeechRegions.Select(x => x.Value).ToList();

            // Apply timestamp when applicable to differentiate measurements done for gain finalization from coupler
            // adjustment and ensure these values end up in office system.
            ApplyTimestampAndSourceIfNecessary(postMeasuredRealEarAidedResponseTargets, timestamp);
            ApplyTimestampAndSourceIfNecessary(airConductionThresholdModel, timestamp);
            ApplyTimestampAndSourceIfNecessary(uncomfortableLevelModel?.Data, timestamp);
            // Stamped even when the previous model's automatic lists will be returned in place of
            // these.
            ApplyTimestampAndSourceIfNecessary(preRealEarAidedResponseTargets, timestamp);
            ApplyTimestampAndSourceIfNecessary(postRealEarAidedResponseTargets, timestamp);
            ApplyTimestampAndSourceIfNecessary(realEarAidedResponseValidationTargets, timestamp);
            ApplyTimestampAndSourceIfNecessary(postMeasuredSpeechRegions, timestamp);
            ApplyTimestampAndSourceIfNecessary(realEarAidedResponseValidationSpeechRegions, timestamp);

            return new RemTargetMatchModel
            {
                Hash = _previousModel?.Hash ?? AutoRealEarHash.ComputeHashV1(MeasuredModelError, MeasuredAndSmoothedRealEarUnaidedGain),
                
                // Existing data structures that could be re-used to keep things consistent
                AutomaticInitialMeasurements = _previousModel?.AutomaticInitialMeasurements ?? preRealEarAidedResponseTargets,
                AutomaticValidationMeasurements = _previousModel?.AutomaticValidationMeasurements ?? postRealEarAidedResponseTargets,
                AutomaticValidationSpeechRegions = _previousModel?.AutomaticValidationSpeechRegions ?? postMeasuredSpeechRegions,
                Targets = postMeasuredRealEarAidedResponseTargets,
                AirConductionThreshold = airConductionThresholdModel,
                UncomfortableLevel = uncomfortableLevelModel,
                
                // New data structures
                ManualAdjustValidationMeasurements = realEarAidedResponseValidationTargets,
                ManualAdjustValidationSpeechRegions = realEarAidedResponseValidationSpeechRegions,
            };
        }

        /// <summary>
        /// Applies the single-model overload to each model in the list; a null list would throw
        /// when enumerated.
        /// </summary>
        private void ApplyTimestampAndSourceIfNecessary<XType, YType>(IReadOnlyList<CurveSetModel<XType, YType>> models, DateTime timestamp)
            where XType : INumber<XType> where YType : INumber<YType>
        {
            foreach (var model in models)
            {
                ApplyTimestampAndSourceIfNecessary(model, timestamp);
            }
        }

        /// <summary>
        /// A model is stamped only if it is non-null, has no timestamp and has an empty source, so
        /// models that already carry a source keep their original time and origin.
        /// </summary>
        private void ApplyTimestampAndSourceIfNecessary<YType, XType>(CurveSetModel<XType, YType> model, DateTime timestamp) where YType : INumber<YType> where XType : INumber<XType>
        {
            if (model != null && (!model.Timestamp.HasValue || !model.Timestamp.HasValue) && string.IsNullOrEmpty(model.Source))
            {
                model.Timestamp = timestamp;
                // The tool name is used as the source, which tells the office system which tool
                // produced the data.
                model.Source = Tool;
            }
        }

        /// <summary>
        /// Frequencies come from the keys and amplitudes from the values, so the spectrum follows
        /// the ascending key order that SortedList keeps.
        /// </summary>
        public static Spectrum GetSpectrum(SortedList<int, double> curve)
        {
            return new Spectrum(curve.Values, new SpectrumDefinition(curve.Keys));
        }

        /// <summary>
        /// X values become the frequency definition and Y values the amplitudes, in list order;
        /// unlike the SortedList overload, nothing sorts the points here.
        /// </summary>
        public static Spectrum GetSpectrum(List<CurvePoint<int, double>> points)
        {
            return new Spectrum(points.Select(x => x.Y), new SpectrumDefinition(points.Select(x => x.X)));
        }
    }

    /// <summary>
    /// Immutable pair of generic-math numbers; the init accessors let an object initializer set X
    /// and Y, while the struct stays read-only afterwards.
    /// </summary>
    public readonly struct CurvePoint<XType, YType> where XType : INumber<XType> where YType : INumber<YType>
    {
        public CurvePoint(XType x, YType y)
        {
            X = x;
            Y = y;
        }

        public XType X { get; init; }
        public YType Y { get; init; }
    }
}
