/*
 * Receives the results of a scan for real-ear measurement tools, follows the state changes of a
 * tool's launch operation, and saves the soft-level measured model error. HandleToolsScanned adds
 * the found tools to Tools in sorted order, ends the scanning flag and picks a selected tool. The
 * launch handler sets the setup flags from the operation state and shows an error only when it is
 * new or more urgent than the error in _lastToolError. On success it reports setup, probe-tube
 * verification and the MPO sweep level choices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using DialogResult = Shared.Framework.MVVM.DialogResult;

namespace ProFit.Application.FittingViews.AutoRealEar;

// ReSharper disable once InconsistentlySynchronizedField
public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
{
    /// <summary>
    /// Needs SelectedTool to be set and to have a Soft input level, because that level labels the
    /// curve built below.
    /// </summary>
    private void SaveSoftMeasuredModelError(IFittingInstrument instrument)
    {
        // Takes the soft-input target spectrum from the measurement data manager and converts its
        // third-octave output levels into a frequency-sorted list.
        SortedList<int, double> outputLevels = ((SpectrumBase<double>)((IReadOnlyDictionary<InputLevelCategory, FittingSpectrum>)instrument.AutoRealEarMeasurementDataManager.Target)[InputLevelCategory.Soft].GetOutputSpectrum(Bandwidth.ThirdOctave)).ToSortedList<double>();
        LevelCurveSetModel<int, double> item = new(InputLevelCategory.Soft, SelectedTool.InputLevels[InputLevelCategory.Soft], new SortedList<int, double>[1]
        {
            outputLevels
        });
        Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> dic = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>();
        dic[InputLevelCategory.Soft] = item;
        // The boolean result of the tolerance check is ignored; the check runs on the one-entry
        // soft dictionary just before the error is saved.
        instrument.AutoRealEarMeasurementDataManager.IsMeasuredModelErrorWithinTolerance(dic);
        instrument.AutoRealEarMeasurementDataManager.SaveMeasuredModelError();
    }

    /// <summary>
    /// Tools is not cleared here, so any tools already in it stay and the new ones are appended
    /// after them.
    /// </summary>
    private void HandleToolsScanned(IEnumerable<RemTool> foundTools, string selectedTool)
    {
        // Sorted by display name with a culture-aware, case-insensitive comparison.
        foreach (var tool in foundTools.OrderBy(t => t.DisplayName, StringComparer.CurrentCultureIgnoreCase))
        {
            Tools.Add(tool);
        }

        IsScanningTools = false;
        // HasTools and HasMultipleTools are derived from Tools, so bindings must be told to
        // re-read them after the additions.
        OnPropertyChanged(nameof(HasTools));
        OnPropertyChanged(nameof(HasMultipleTools));

        // try and select last used tool
        if (!string.IsNullOrWhiteSpace(selectedTool))
        {
            // Ids match case-insensitively; if none matches, SelectedTool becomes null and the
            // fallback below applies.
            SelectedTool = Tools.FirstOrDefault(t => t.Id.Equals(selectedTool, StringComparison.OrdinalIgnoreCase));
        }

        //if we didn't find our last tool, try selecting the first one
        if (SelectedTool == null && HasTools)
        {
            // The fallback is the first tool in sorted display-name order.
            SelectedTool = Tools.First();
        }
    }

    private void ToolOperation_RemTool_LaunchOperation_StateUpdated(IRemOperation operation)
    {
        // All three flags become true only when the state is Complete; any other state, including
        // Executing and Error, clears them.
        HasToolBeenLaunched = IsSystemPrepared = SetupSuccessful = operation.State == RemOperationState.Complete;

        //if we already have an error from the tool that is at least as urgent
        //as this one, there is nothing new to display
        if (_lastToolError == null || operation.State != RemOperationState.Error ||
            (_lastToolError.Type != RemToolErrorType.Critical && operation.Error.Type == RemToolErrorType.Critical))
        {
            // Reached when no error is stored, when the state is not Error, or when a critical
            // error follows a non-critical one. For example, a second critical error after a
            // critical one skips this block, so no second message box appears.
            if (operation.State == RemOperationState.Error)
            {
                AutoRealEarHelper.LogMessage("AutoRealEarViewModel.RemTool_LaunchOperation_StateUpdated: Processing error - " +
                    operation.Error.Type + " (" + operation.Error.Error + ")");
                // Stored so that later errors can be compared against it for urgency.
                _lastToolError = operation.Error;
                var warningText = GetErrorMessage(operation.Error);
                SetupStatus = warningText;
                SimpleCustomWpfMessageBox.Show(warningText, UITranslator.GetString(ProFitStringKeys.ERROR_DISPLAY_TITLE),
                    MessageBoxButtons.OK, CustomMessageBoxIcon.Error, "", null);
            }
            else
            {
                SetupStatus = UITranslator.GetString(ProFitStringKeys.AUTOREALEAR_SETUP_COMPLETED);
                // A tool that only verifies calibration, and has done so for the current side,
                // counts as a successful probe-tube calibration.
                if (_remTool.CalibrationCapability == RemToolCalibrationCapability.Verification && new SideHelper(_remTool.SidesCalibrated).IsSideIncluded(CurrentSide))
                {
                    CalibrationStatus = UITranslator.GetString(ProFitStringKeys.AUTOREALEAR_PROBETUBE_VERIFICATION_COMPLETED);
                    ProbeTubeCalibrationHasWarning = false;
                    ProbeTubeCalibrationSuccessful = true;
                }

                if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.RemMpoSweep))
                {
                    // Keeps only levels that the tool reports and that RemTool allows; it is null
                    // when the tool reports no levels.
                    var supportedLevels = _remTool.SupportedMPOSweepLevels?.Intersect(RemTool.AllowedMPOSweepLevels);

                    if (supportedLevels == null || !supportedLevels.Any())
                    {
                        _mpoSweepLevels = null;
                        // -1 is the value of the "target value" entry, so the selection falls back
                        // to that entry.
                        _selectedMPOSweepLevel = -1;
                    }
                    else
                    {
                        // The first entry always stands for the target value and carries -1, the
                        // same marker used for the selection.
                        _mpoSweepLevels = new List<Tuple<string, int>>
                        {
                            new Tuple<string, int>(UITranslator.GetString(
                                ProFitStringKeys.AUTOREALEAR_MPO_SWEEP_LEVEL_TARGET_VALUE), -1)
                        };
                        var dbSPL = UITranslator.GetString(ProFitStringKeys.AUTOREALEAR_MPO_SWEEP_LEVEL_DBSPL);

                        foreach (var level in supportedLevels)
                        {
                            // Each label is the level followed by the translated dB SPL unit, for
                            // example 90 followed by that unit.
                            _mpoSweepLevels.Add(new Tuple<string, int>(
                                string.Format(CultureInfo.CurrentCulture, "{0} {1}", level, dbSPL), level));
                        }

                        //if the array of levels has changed, we need to refresh the MPO Sweep Level
                        if (_selectedMPOSweepLevel != -1)
                        {
                            // Moves a previously chosen level to the nearest supported one; for
                            // example, 95 with supported levels 85 and 100 becomes 100, a distance
                            // of 5 rather than 10.
                            _selectedMPOSweepLevel = supportedLevels.MinBy(x => Math.Abs(x - _selectedMPOSweepLevel));
                        }
                    }

                    OnPropertyChanged(nameof(MPOSweepLevels));
                    OnPropertyChanged(nameof(SelectedMPOSweepLevel));

                    // Refreshes curve visibility on every graph now that the MPO sweep options may
                    // have changed.
                    FittingGraphViewModels.ForEach(SetResponseAndTargetCurveVisibility);
                }
                RaisePropertyChanged(nameof(ToolSupportsMaxSoundLevel));
            }
        }

        // Runs for every state update, including errors that were not displayed.
        ApplicationCursorManager.RestoreFromCursor(ApplicationCursorManager.CurrentCursor);
    }
}
