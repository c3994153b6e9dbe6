using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using PRINOZO.App.HearingAid.Services;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels.REM;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    /// <summary>
    /// ViewModel for the Auto Real Ear view of the application.
    /// </summary>
    /// <seealso cref="ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFittingViewModel" />
    public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
    {
        #region BZBUG 27982 (testing usercontrol)
        /// <summary>
        /// Handles the MeasurementComplete event of the RemTool control for validation measurements. (BZ27982)
        /// </summary>
        /// <param name="sender">The class that raised the event.</param>
        /// <param name="side">Side we are currently doing measurement for.</param>
        /// <param name="inputLevelCategory">Category of input level that we are doing measurements at.</param>
        /// <param name="measurementType">The type of measurement used for populating the compare graphs</param>
        /// <returns><code>true</code> if the test should continue, otherwise <code>false</code>.</returns>
        /// <exception cref="NotImplementedException"></exception>
        private bool RemTool_AidedOperation_MeasurementComplete(IRemOperation sender,
            FittingSide side,
            InputLevelCategory inputLevelCategory,
            MeasurementType measurementType = MeasurementType.AutomaticInitialMeasurement)
        {
            // Called from a thread other than the UI thread: the body is queued through
            // _beginInvoke and this thread blocks on returnSignal until the queued work has set
            // returnValue. If this were ever called on the thread that _beginInvoke dispatches to,
            // WaitOne would never return.
            bool returnValue = false;
            var returnSignal = new ManualResetEvent(false);

            _beginInvoke.BeginInvoke((Action)(() =>
            {
                try
                {
                    bool someSideMissingMeasurement = false;

                    // A side of Both is split into single sides, so each side's missing data is
                    // logged separately and any one missing side marks the whole step.
                    foreach (var instrumentSide in side.GetSingleDormerex2SideIterator())
                    {
                        var compositeMeasurements = FittingGraphViewModels[instrumentSide].CompositeMeasurements;

                        // Determine which measured response dictionary to add this new response to based on the measurement type passed in.
                        IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>> measuredResponseDict =
                            measurementType switch
                            {
                                MeasurementType.AutomaticInitialMeasurement => _measuredResponsesAfterFirstMeasurement[instrumentSide],
                                MeasurementType.AutomaticValidationMeasurement => _measuredResponsesAfterSecondMeasurement[instrumentSide],
                                MeasurementType.ManualAdjustValidationMeasurement => _measuredResponsesAfterManualAdjustments[instrumentSide],
                                _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to a response dictionary."),
                            };

                        // At each input level, we add a speech region for the average curve.  
                        // If we did a composite measurement then the speech region was measured at the average input level.
                        // Otherwise, we determine the input level based on the category.
                        IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>? speechRegions =
                                measurementType switch
                                {
                                    // AutomaticInitialMeasurements do not measure speech regions.
                                    // Speech regions are only measured after validation measurements.
                                    MeasurementType.AutomaticInitialMeasurement => null,
                                    MeasurementType.AutomaticValidationMeasurement => _speechRegionsAfterSecondMeasurement[instrumentSide],
                                    MeasurementType.ManualAdjustValidationMeasurement => _speechRegionsAfterManualAdjustments[instrumentSide],
                                    _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to a speech region dictionary."),
                                };

                        // Add the curve for the appropriate input level
                        switch (inputLevelCategory)
                        {
                            case InputLevelCategory.Soft:
                                var softCurveViewModel =
                                    measurementType switch
                                    {
                                        MeasurementType.AutomaticInitialMeasurement => compositeMeasurements.SoftCurve,
                                        MeasurementType.AutomaticValidationMeasurement => compositeMeasurements.SoftValidationCurve,
                                        MeasurementType.ManualAdjustValidationMeasurement => compositeMeasurements.SoftManualAdjustCurve,
                                        _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to {InputLevelCategory.Soft} curve."),
                                    };

                                if (softCurveViewModel is not null)
                                {
                                    // Dictionary.Add throws on a duplicate key, so a second
                                    // completion for the same side, category and measurement type
                                    // lands in the catch and stops the operation. The dictionaries
                                    // are replaced with empty ones before each pass to keep this
                                    // from happening in normal use.
                                    measuredResponseDict.Add(InputLevelCategory.Soft, softCurveViewModel.GetCurveSet());
                                }

                                break;
                            case InputLevelCategory.Average:
                                var averageCurveViewModel =
                                    measurementType switch
                                    {
                                        MeasurementType.AutomaticInitialMeasurement => compositeMeasurements.AverageCurve,
                                        MeasurementType.AutomaticValidationMeasurement => compositeMeasurements.AverageValidationCurve,
                                        MeasurementType.ManualAdjustValidationMeasurement => compositeMeasurements.AverageManualAdjustCurve,
                                        _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to {InputLevelCategory.Average} curve."),
                                    };

                                if (averageCurveViewModel is not null)
                                {
                                    measuredResponseDict.Add(InputLevelCategory.Average, averageCurveViewModel.GetCurveSet());
                                }

                                var averageSpeechRegionViewModel =
                                    measurementType switch
                                    {
                                        MeasurementType.AutomaticInitialMeasurement => null,
                                        MeasurementType.AutomaticValidationMeasurement => compositeMeasurements.AverageSpeechRegion,
                                        MeasurementType.ManualAdjustValidationMeasurement => compositeMeasurements.AverageManualAdjustSpeechRegion,
                                        _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to {InputLevelCategory.Average} speech region."),
                                    };

                                // There was a bug that was introduced in the initial awesome integration, that would result in the speech region dictionary being null after a validation.
                                // This was fixed, but when adding speech regions to the graph, just for safety, I would also make sure the speech region graph dictionary is not null.
                                if (speechRegions is not null && averageSpeechRegionViewModel is not null)
                                {
                                    // Only the Average category records a speech region; Soft,
                                    // Loud and MPO add curves only.
                                    speechRegions.Add(InputLevelCategory.Average, averageSpeechRegionViewModel.GetCurveSet());
                                }
                                break;
                            case InputLevelCategory.Loud:
                                var loudCurveViewModel =
                                    measurementType switch
                                    {
                                        MeasurementType.AutomaticInitialMeasurement => compositeMeasurements.LoudCurve,
                                        MeasurementType.AutomaticValidationMeasurement => compositeMeasurements.LoudValidationCurve,
                                        MeasurementType.ManualAdjustValidationMeasurement => compositeMeasurements.LoudManualAdjustCurve,
                                        _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to {InputLevelCategory.Loud} curve."),
                                    };

                                if (loudCurveViewModel is not null)
                                {
                                    measuredResponseDict.Add(InputLevelCategory.Loud, loudCurveViewModel.GetCurveSet());
                                }
                                break;
                            // MPO has no AutomaticInitialMeasurement arm, so an MPO completion for
                            // an initial measurement throws NotImplementedException and is handled
                            // by the catch as an unexpected error.
                            case InputLevelCategory.MPO:
                                var mpoCurveViewModel =
                                    measurementType switch
                                    {
                                        // AutomaticInitialMeasurements do not pass MPO level data.
                                        // MPO is obtained through automatic validation measurements.
                                        MeasurementType.AutomaticValidationMeasurement => compositeMeasurements.MPOValidationCurve,
                                        MeasurementType.ManualAdjustValidationMeasurement => compositeMeasurements.MPOManualAdjustCurve,
                                        _ => throw new NotImplementedException($"Unhandled {nameof(MeasurementType)}: {measurementType} is not mapped to {InputLevelCategory.MPO} curve."),
                                    };

                                if (mpoCurveViewModel is not null)
                                {
                                    measuredResponseDict.Add(InputLevelCategory.MPO, mpoCurveViewModel.GetCurveSet());
                                }
                                break;
                        }

                        // Also true when the category matched no case in the switch, so an
                        // unlisted category is reported as missing data rather than ignored.
                        if (!measuredResponseDict.ContainsKey(inputLevelCategory))
                        {
                            AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(AutoRealEarViewModel)}.{nameof(RemTool_AidedOperation_MeasurementComplete)}: {inputLevelCategory} measurement completed but no data received for {instrumentSide} side."));
                            someSideMissingMeasurement = true;
                        }
                    }

                    // A missing side only aborts the remaining measurements when results are to be
                    // written to the devices; otherwise the run continues with whatever data
                    // arrived.
                    if (someSideMissingMeasurement && ApplyMeasurementsToAids)
                    {
                        AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(AutoRealEarViewModel)}.{nameof(RemTool_AidedOperation_MeasurementComplete)}: Aborting remaining measurements."));
                        returnValue = false;
                        return;
                    }

                    returnValue = true;
                    return;
                }
                catch (Exception e)
                {
                    AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(AutoRealEarViewModel)}.{nameof(RemTool_AidedOperation_MeasurementComplete)}: Unexpected error; stopping operation:\r\n{e}"));
                    returnValue = false;
                    return;
                }
                finally
                {
                    // Set in finally so that every exit path, including the early returns and the
                    // catch, releases the waiting caller; without it an exception would leave the
                    // measuring thread blocked forever.
                    returnSignal.Set();
                }
            }));
            // returnValue is only read after the signal, so the write made on the dispatched
            // thread is complete before it is returned.
            returnSignal.WaitOne();
            return returnValue;
        }

        /// <summary>
        /// Checks the resulting measurements against the target and the rules programming limits (example: frequency range, tolerance, etc).
        /// </summary>
        /// <param name="sender">The class that raised the event.</param>
        /// <returns><code>true</code> if the test should continue, otherwise <code>false</code>.</returns>
        private bool RemTool_AidedOperation_AreMeasurementsWithinTolerance(IRemOperation sender)
        {
            bool returnValue = false;
            var returnSignal = new ManualResetEvent(false);

            _beginInvoke.BeginInvoke((Action)(() =>
            {
                try
                {
                    // Stays empty when measurements are not applied to the aids, so the tolerance
                    // prompt is skipped and the run goes straight to resetting the validation
                    // dictionaries.
                    SideHelper badSides = new();

                    if (ApplyMeasurementsToAids)
                    {
                        foreach (var side in base.CurrentSide.GetSingleDormerex2SideIterator())
                        {
                            var instrument = base.GetInstrument(side);

                            // Only the first (initial) measurements are checked here; validation
                            // results are not part of this tolerance test.
                            if (!instrument.AutoRealEarMeasurementDataManager.IsMeasuredModelErrorWithinTolerance(_measuredResponsesAfterFirstMeasurement[side]))
                            {
                                badSides.Add(side);
                            }
                        }
                    }

                    if (!badSides.IsNone)
                    {
                        AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(AutoRealEarViewModel)}.{nameof(RemTool_AidedOperation_AreMeasurementsWithinTolerance)}: Sides outside tolerance: {badSides}."));
                        // (PROFIT-9011) Prompt the user about the sides that are out of tolerance.
                        string dialogResult = SimpleCustomWpfMessageBox.Show(
                            badSides.Side == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.AUTO_REAL_EAR_MODEL_ERROR_TOLERANCE_EXCEEDED_MESSAGE) : string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.AUTO_REAL_EAR_MODEL_ERROR_TOLERANCE_EXCEEDED_SIDE_MESSAGE), CommonFittingDataFunctions.GetSideText(badSides.Side)),
                            UITranslator.GetString(ProFitStringKeys.CONFIRM_SAVE_TITLE),
                            MessageBoxButtons.YesNo,
                            CustomMessageBoxIcon.Warning);

                        // Checked after the dialog returns, because the user may take a while to
                        // answer and a critical error can arrive during that time. Returning here
                        // leaves returnValue false and skips SaveMeasuredModelError.
                        if (HasCriticalError)
                        {
                            // Sometimes a critical error occurs at the last moment, just after the tolerance check has been run.
                            // In this case we need to catch the critical error to stop it from saving NaN's to the REM, which may
                            // corrupt the instrument and kill it dead!
                            return;
                        }

                        // Yes means discard: the initial measurements and the graph curves are
                        // cleared and false stops the operation. Any other answer falls through
                        // and saves the out-of-tolerance results.
                        if (dialogResult == CustomMessageBoxResult.Yes)
                        {
                            // Clear the initial measurements.
                            _measuredResponsesAfterFirstMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
                            // Both sides' graphs are cleared even if only one side was out of
                            // tolerance, matching the reset of both dictionaries above.
                            FittingGraphViewModels.ForEach(vm =>
                            {
                                vm.CompositeMeasurements.ClearMeasurements();

                                // REM 2.0 PROFIT-27201
                                SetResponseAndTargetCurveVisibility(vm);
                            });

                            returnValue = false;
                            return;
                        }
                        // Else, the changes need to be saved to the aid even though they are out of tolerance, so the operation will continue along normally.
                    }

                    // Saving happens only after the tolerance decision, so a discarded or
                    // critically failed run never writes a model error to the instruments.
                    if (ApplyMeasurementsToAids)
                    {
                        foreach (var side in base.CurrentSide.GetSingleDormerex2SideIterator())
                        {
                            base.Instruments[side].AutoRealEarMeasurementDataManager.SaveMeasuredModelError();
                        }
                    }

                    // Reset the measured responses dictionary to store the new validation.
                    _measuredResponsesAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                        new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                        new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
                    // New, empty dictionaries are needed because the validation pass fills them
                    // with Add, which would throw on keys left from an earlier pass.
                    _speechRegionsAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                        new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                        new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

                    returnValue = true;
                    return;
                }
                catch (Exception e)
                {
                    AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(AutoRealEarViewModel)}.{nameof(RemTool_AidedOperation_AreMeasurementsWithinTolerance)}: Unexpected error; stopping operation:\r\n{e}"));
                    // Unlike the measurement-complete handler, an exception here also stops the
                    // sender directly; returnValue stays false.
                    sender.Stop();
                    return;
                }
                finally
                {
                    returnSignal.Set();
                }
            }));
            returnSignal.WaitOne();
            return returnValue;
        }
        #endregion BZBUG 27982 (testing usercontrol)

        /// <summary>
        /// Returns true only when the user chose to abort at the tolerance prompt. Every other path
        /// returns false, including the critical-error paths and the normal path that saves the
        /// gain, so false alone does not mean success.
        /// </summary>
        private bool ProcessREUGCurves()
        {
            // Initialize Real Ear Unaided Gain (REUG) spectra for each side
            Spectrum? rightSpectrum = null, leftSpectrum = null;

            // Initialize a container for which side(s) are out of tolerance
            SideHelper outOfToleranceSides = new();

            // Use the current side
            SideHelper sides = new(CurrentSide);

            // If we have a right device and are measuring it
            if (HasRightDevice && sides.IsSideIncluded(FittingSide.Right))
            {
                // Check that we have unaided data points
                if (RightUnaidedPoints is null || !RightUnaidedPoints.Any())
                {
                    // Something went wrong - we should not be receiving no unaided data points
                    AutoRealEarHelper.LogMessage($"{nameof(AutoRealEarViewModel)}.{nameof(ProcessREUGCurves)}: UNEXPECTED ERROR - No unaided data points received for right side.");
                    // Reported as a critical tool error so the normal critical-error handling
                    // runs; the spectra are not saved for either side.
                    RemTool_ToolError(SelectedTool, new RemToolError(RemToolErrorType.Critical));
                    // This error is non-recoverable, so abort the process of measuring and saving the REUG
                    return false;
                }
                // Create a right spectrum using the frequincies and associated gain levels
                rightSpectrum = new Spectrum(RightUnaidedPoints.Values,
                    new SpectrumDefinition(RightUnaidedPoints.Keys));
                // Both sides are checked before either is saved, so a single prompt can cover both
                // sides and nothing is written if the user aborts.
                if (!RightFI.AutoRealEarMeasurementDataManager.IsMeasuredRealEarUnaidedGainWithinTolerance(rightSpectrum))
                {
                    // Add right to the list of out of tolerance sides
                    outOfToleranceSides.Add(FittingSide.Right);
                }
            }

            // If we have a left device and are measuring it
            if (HasLeftDevice && sides.IsSideIncluded(FittingSide.Left))
            {
                // Check that we have unaided data points
                if (LeftUnaidedPoints is null || !LeftUnaidedPoints.Any())
                {
                    // Something went wrong - we should not be receiving no unaided data points
                    AutoRealEarHelper.LogMessage($"{nameof(AutoRealEarViewModel)}.{nameof(ProcessREUGCurves)}: UNEXPECTED ERROR - No unaided data points received for left side.");
                    // Reached after the right side may already have been checked, but nothing has
                    // been saved yet, so returning here leaves both devices unchanged.
                    RemTool_ToolError(SelectedTool, new RemToolError(RemToolErrorType.Critical));
                    // This error is non-recoverable, so abort the process of measuring and saving the REUG
                    return false;
                }
                // Create a left spectrum using the frequincies and associated gain levels
                leftSpectrum = new Spectrum(LeftUnaidedPoints.Values,
                    new SpectrumDefinition(LeftUnaidedPoints.Keys));

                if (!LeftFI.AutoRealEarMeasurementDataManager.IsMeasuredRealEarUnaidedGainWithinTolerance(leftSpectrum))
                {
                    // Add left to the list of out of tolerance sides
                    outOfToleranceSides.Add(FittingSide.Left);
                }
            }


            // Handle processing results for any sides that are out of tolerance
            if (!outOfToleranceSides.IsNone)
            {
                // Prompt the user to continue processing or abort measurements
                string dialogResult = SimpleCustomWpfMessageBox.Show(outOfToleranceSides.Side == FittingSide.Binaural ?
                                                                     UITranslator.GetString(ProFitStringKeys.AUTO_REAL_EAR_MODEL_ERROR_TOLERANCE_EXCEEDED_MESSAGE) :
                                                                     string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.AUTO_REAL_EAR_MODEL_ERROR_TOLERANCE_EXCEEDED_SIDE_MESSAGE), CommonFittingDataFunctions.GetSideText(outOfToleranceSides.Side)),
                                                                     UITranslator.GetString(ProFitStringKeys.CONFIRM_SAVE_TITLE),
                                                                     MessageBoxButtons.YesNo,
                                                                     CustomMessageBoxIcon.Warning);

                // Rechecked after the dialog because an error can arrive while it is open;
                // returning stops the unaided gain from being saved.
                if (HasCriticalError)
                {
                    // Sometimes a critical error occurs at the last moment, just after the measurement validation. 
                    // In this case we need to catch the critical error to stop it from saving NaN's to the REM, which may
                    // corrupt the instrument and kill it dead!
                    return false;
                }

                if (dialogResult == CustomMessageBoxResult.Yes)
                {
                    // If the user wants to abort the process of measurement, return true
                    return true;
                }
            }

            // The same conditions as above hold here, so rightSpectrum was assigned for this side
            // and is not null.
            if (HasRightDevice && sides.IsSideIncluded(FittingSide.Right))
            {
                // Process Right Real Ear Unaided Gain
                RightFI.AutoRealEarMeasurementDataManager.ProcessAndSaveRealEarUnaidedGain(rightSpectrum);
            }

            // The same holds for the left side: leftSpectrum was built and checked above under
            // this condition.
            if (HasLeftDevice && sides.IsSideIncluded(FittingSide.Left))
            {
                // Process Left Real Ear Unaided Gain
                LeftFI.AutoRealEarMeasurementDataManager.ProcessAndSaveRealEarUnaidedGain(leftSpectrum);
            }

            return false;
        }

        /// <summary>
        /// Mutes/Unmutes the hearing instruments.
        /// </summary>
        /// <param name="mute">Whether or not to mute the instruments.</param>
        /// <param name="fittingSide">Whether left, right or both are affected</param>
        private void MuteHearingAids(bool mute, FittingSide fittingSide)
        {
            // The log line is written even when fittingSide includes neither side and no mute
            // state changes.
            AutoRealEarHelper.LogMessage(mute ? "MuteHearingAids: Muting the hearing aids." : "MuteHearingAids: Un-muting the hearing aids.");

            if (fittingSide.IsSideIncluded(FittingSide.Right))
            {
                // suppressEvents is false so listeners on the mute manager see the change.
                RightMuteSideManager.SetMuteState(mute);
            }

            if (fittingSide.IsSideIncluded(FittingSide.Left))
            {
                LeftMuteSideManager.SetMuteState(mute);
            }
        }

        /// <summary>
        /// If there is any AutoRealEarMeasurement Data in the FittingInstrument, do some curve loading
        /// </summary>
        private void LoadExistingMeasurementData()
        {
            // Reset the measured human responses.
            // Important: This resets the the responses required for rem 1.0 and 2.0
            _measuredResponsesAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
            // All four collections are replaced before loading, so a side with no stored model
            // keeps empty dictionaries instead of the results of the previous session.
            _speechRegionsAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
            _measuredResponsesAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
            _speechRegionsAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

            // The null-conditional lets an instrument without a measurement data manager pass null
            // through Convert; which sides count as supported comes from the pair that Convert
            // returns.
            var initialMatchModels = base.Instruments.Convert(x => x.AutoRealEarMeasurementDataManager?.GetPreviousAutoRealEarMeasurementDataModel());

            // Set before the per-side loop so that CurrentSide matches the sides whose stored data
            // is loaded below.
            this.CurrentSide = initialMatchModels.SupportedSide;

            // These are true if either side has stored loud or soft measurements, so both sides
            // measure the same categories.
            this.MeasureLoud = initialMatchModels.Any(x => x.HasAnyLoudMeasurements);
            this.MeasureSoft = initialMatchModels.Any(x => x.HasAnySoftMeasurements);

            // Takes the MPO level from the first model that has MPO measurements; -1 is used when
            // no model has any.
            SelectedMPOSweepLevel = initialMatchModels.FirstOrDefault(x => x.HasAnyMPOMeasurements)?.MPOLevel ?? -1; // MPO Sweep feature PROFIT-24150

            foreach (var side in initialMatchModels.SupportedSide.GetSingleDormerex2SideIterator())
            {
                var hiFi = GetInstrument(side);
                var remTargetMatchModel = initialMatchModels[side];
                var fittingGraphViewModel = FittingGraphViewModels[side];

                // These assignments replace the empty dictionaries created above with the stored
                // collections for this side, so later Add calls write into those collections.
                this._measuredResponsesAfterSecondMeasurement[side] = remTargetMatchModel.MostRecentAutomaticValidationMeasurements;
                this._measuredResponsesAfterManualAdjustments[side] = remTargetMatchModel.MostRecentManualAdjustValidationMeasurements;

                this._speechRegionsAfterSecondMeasurement[side] = remTargetMatchModel.MostRecentAutomaticValidationSpeechRegions;
                this._speechRegionsAfterManualAdjustments[side] = remTargetMatchModel.MostRecentManualAdjustValidationSpeechRegions;

                // updateIntermediate is false, so only the stored results are loaded into the
                // graph and no intermediate state is rebuilt.
                fittingGraphViewModel.CompositeMeasurements.LoadRemTargetMatchModel(remTargetMatchModel);

                // MP-4542 (a3df7f1b)
                fittingGraphViewModel.FrequencyTranslationCurves.SetVisibility(false);
            }

            // Built from both sides' most recent timestamps, so each side shows its own
            // last-measured time.
            MeasurementTimestampViewModel = new BinauralTimestampViewModel(
                initialMatchModels.Convert(x => x.MostRecentTimestampUtc),
                UITranslator.GetString(ProFitStringKeys.LAST_MEASURED_LABEL));
        }

        /// <summary>
        /// Called when the current side changed or is re-entered.
        /// </summary>
        /// <param name="e">
        /// The <see cref="System.EventArgs"/> instance containing the event data.
        /// </param>
        protected override void OnSideChanged(EventArgs e)
        {
            // The tool parameters depend on the side, so they are rebuilt only while still on the
            // setup step and never during a measurement. This happens before the base handler
            // runs.
            if (State == SetupStep)
            {
                // BZBUG 27982 (10/07/2021)
                InitializeToolParameters(SelectedTool);
            }

            base.OnSideChanged(e);
        }
    }
}
