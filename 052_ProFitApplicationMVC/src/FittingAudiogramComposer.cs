/*
 * Keeps one audiogram scenario per ear and uses it to settle which audiogram the hearing aid fits
 * with: the one stored on the device, or one from the office system or the current session. The
 * composer's Start methods each build a scenario subclass and store it for the side, replacing any
 * earlier one. Later calls for that side go through the stored scenario: the conflict check,
 * reading the main audiogram or mode, and setting a new audiogram. Scenarios read and write the
 * audiogram and its source through the hearing aid's patient information feature. The fitting
 * formula decides whether an audiogram is valid and where estimated points are added.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.Collections.Generic;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.HearingAid;
using System.Linq;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Framework.Preferences;
using PRINOZO.Fitting.HearingAid;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Holds at most one scenario per side; until a Start method runs for a side, every query for
    /// that side falls back to null or NotSet, and setters do nothing.
    /// </summary>
    public class FittingAudiogramComposer : IAudiogramComposer
    {
        /// <summary>
        /// Both slots begin as null, so the null-conditional calls below are what make a side with
        /// no scenario a silent no-op.
        /// </summary>
        ProFit.Framework.Components.Pair<FittingAudiogramScenario> _scenarios = new ProFit.Framework.Components.Pair<FittingAudiogramScenario>(null, null);

        public FittingAudiogramComposer()
        {
        }

        /// <summary>
        /// Each Start method builds its scenario here, so constructors that write to the device
        /// (simulated, loaded from office system) do so at once, before the caller does anything
        /// else.
        /// </summary>
        public void StartNewLiveFittingScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IVirtualHearingAid virtualHearingAid)
        {
            AddOrEditScenarioList(side, new NewLiveFittingAudiogramScenario(side, virtualHearingAid));
        }
        public void StartFitWithCurrentViewAudiogramScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IVirtualHearingAid virtualHearingAid, PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram sessionAudiogram, AudiogramMode sessionAudiogramMode)
        {
            AddOrEditScenarioList(side, new FitWithCurrentViewAudiogramScenario(side, virtualHearingAid, sessionAudiogram, sessionAudiogramMode));
        }
        public void StartSimulatedFittingScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IHearingAidController hearingAidController)
        {
            AddOrEditScenarioList(side, new SimulatedAudiogramScenario(side, hearingAidController));
        }
        public void StartLoadedFromOfficeSystemFittingScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IVirtualHearingAid virtualHearingAid, PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram deserializedAudiogram, AudiogramMode deserializedAudiogramMode)
        {
            AddOrEditScenarioList(side, new LoadedFromOfficeSystemAudiogramScenario(side, virtualHearingAid, deserializedAudiogram, deserializedAudiogramMode));
        }

        /// <summary>
        /// The conflict check runs only on the scenario currently stored for the side; calling it
        /// before a Start method does nothing. A resolution passed in skips the dialog.
        /// </summary>
        public void CheckForAudiogramConflict(PRINOZO.Common.ComponentFramework.Data.Side side, AudiogramConflictResolution? conflictResolution)
        {
            _scenarios[side]?.CheckForAudiogramConflict(conflictResolution);
        }
        public IAudiogram GetMainAudiogram(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return _scenarios[side]?.AudiogramForThisSide;
        }
        /// <summary>
        /// With no scenario for the side the mode is AudiogramMode.NotSet, never null.
        /// </summary>
        public AudiogramMode GetMainAudiogramMode(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return _scenarios[side]?.MainAudiogramMode ?? AudiogramMode.NotSet;
        }
        /// <summary>
        /// Order matters: the audiogram and mode must both be set before the write, because the
        /// write reads AudiogramForThisSide and MainAudiogramMode to build what goes to the device.
        /// </summary>
        public void SetMainAudiogram(PRINOZO.Common.ComponentFramework.Data.Side side, IAudiogram audiogram, AudiogramMode audiogramMode)
        {
            if (_scenarios[side] != null)
            {
                _scenarios[side].AudiogramForThisSide = audiogram;
                _scenarios[side].SetMainAudiogramMode(audiogramMode);
                _scenarios[side].WriteAudiogramDataToDevice();
            }
        }
        /// <summary>
        /// Plain replacement by side; the previous scenario for that side is dropped, not merged.
        /// </summary>
        void AddOrEditScenarioList(PRINOZO.Common.ComponentFramework.Data.Side side, FittingAudiogramScenario scenario)
        {
            _scenarios[side] = scenario;
        }

        /// <summary>
        /// Base for the four scenarios; subclasses supply where the comparison audiogram comes from
        /// and where the main mode is kept, either on the device or in a field.
        /// </summary>
        private abstract class FittingAudiogramScenario
        {
            /// <summary>
            /// Starts as an empty audiogram so the write and conflict paths have a non-null object
            /// before any scenario assigns one.
            /// </summary>
            public IAudiogram AudiogramForThisSide { get; set; } = new Audiogram();
            protected IVirtualHearingAid VirtualHearingAid { get; set; }
            protected PRINOZO.Common.ComponentFramework.Data.Side Side { get; set; }
            public abstract void SetMainAudiogramMode(AudiogramMode audiogramMode);
            public abstract AudiogramMode MainAudiogramMode { get; }
            public abstract AudiogramMode ComparisonAudiogramMode { get; }
            protected abstract IAudiogram ComparisonAudiogram { get; }

            /// <summary>
            /// Maps the device's stored audiogram source for this side into an AudiogramMode,
            /// giving NotSet when the device reports no source.
            /// </summary>
            protected AudiogramMode GetAudiogramModeFromDevice()
            {
                AudiogramSource? audiogramSource = VirtualHearingAid.GetComponent<IPatientInformationFeature>().GetAudiogramSourceForSide(Side);
                if (audiogramSource == null)
                    return AudiogramMode.NotSet;
                else return audiogramSource.Value.ToAudiogramMode();
            }

            /// <summary>
            /// Writes this side's audiogram and/or source to the patient information feature. If
            /// both flags are true, audiogramOnly wins, because it is tested first.
            /// </summary>
            internal void WriteAudiogramDataToDevice(bool audiogramOnly = false, bool audiogramModeOnly = false)
            {
                // The held audiogram is kept as is; only the value sent to the device gets
                // estimated points when it fails the formula's validity check.
                IAudiogram acceptedAudiogram = AudiogramForThisSide;
                FittingFormulaName fittingFormula = VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().FittingFormula.Position;

                // Add estimated thresholds when the audiogram is not valid for the fitting formula.
                if (!AudiogramForThisSide.IsValid(fittingFormula))
                {
                    acceptedAudiogram = AudiogramForThisSide.AddEstimatedPoints(fittingFormula);
                }

                var patientInfo = VirtualHearingAid.GetComponent<IPatientInformationFeature>();
                // Audiogram-only writes always mark the source as Manual, whatever
                // MainAudiogramMode is.
                if (audiogramOnly)
                {
                    patientInfo.SetAudiogramForSide(Side, acceptedAudiogram, AudiogramSource.Manual);
                }
                else if (audiogramModeOnly)
                {
                    if (Side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
                    {
                        patientInfo.LeftAudiogramSource = MainAudiogramMode.ToAudiogramSource();
                    }
                    else
                    {
                        patientInfo.RightAudiogramSource = MainAudiogramMode.ToAudiogramSource();
                    }
                }
                else
                {
                    // Default path: the audiogram and a source derived from the current main mode
                    // are written together.
                    patientInfo.SetAudiogramForSide(Side, acceptedAudiogram, MainAudiogramMode.ToAudiogramSource());
                }               
            }

            /// <summary>
            /// Compares the device's audiogram with the scenario's comparison audiogram, both
            /// stripped of estimated points, and picks one by checking each for validity under the
            /// current fitting formula. A valid audiogram wins over an invalid one. When both are
            /// valid, or neither is but both hold thresholds, the choice goes to
            /// PromptForAudiogramConflict.
            /// </summary>
            public virtual void CheckForAudiogramConflict(AudiogramConflictResolution? conflictResolution)
            {
                var patientInfo = VirtualHearingAid.GetComponent<IPatientInformationFeature>();
                AudiogramSource? haDeviceAudiogramSource = patientInfo.GetAudiogramSourceForSide(Side);
                // A null source compares unequal to InSitu, so a device with no recorded source
                // counts as not in situ for the dialog.
                var isHADeviceAudiogramInSitu = haDeviceAudiogramSource == AudiogramSource.InSitu;
                var fittingConfiguration = VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
                string currentFittingFormulaString = fittingConfiguration.FittingFormula.GetCatLabelForCurrentPosition();
                FittingFormulaName currentFittingFormula = fittingConfiguration.FittingFormula.Position;
                // Estimated points are removed from both sides so that validity and equality are
                // judged on entered thresholds only.
                IAudiogram hearingAidAudiogram = patientInfo.GetAudiogramForSide(Side).RemoveEstimatedPoints();
                IAudiogram comparisonAudiogram = ComparisonAudiogram.RemoveEstimatedPoints();
               // We don't bother with conflict resolution for CROS because it is inadequate to detect conditions for which a CROS device can be fit.
                if (VirtualHearingAid.HearingAidConfiguration.CrosDeviceType != PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.CrosReceiver)
                {
                    // Device valid, comparison invalid: the device's three spectra are taken into
                    // a fresh Audiogram. Nothing is written back, since the device already holds
                    // this data.
                    if (hearingAidAudiogram.IsValid(currentFittingFormula) &&
                        !comparisonAudiogram.IsValid(currentFittingFormula))
                    {
                        var newAudiogram = new Audiogram
                        {
                            AirConductionThresholds = hearingAidAudiogram.AirConductionThresholds,
                            BoneConductionThresholds = hearingAidAudiogram.BoneConductionThresholds,
                            UncomfortableLevel = hearingAidAudiogram.UncomfortableLevel
                        };
                        AudiogramForThisSide = newAudiogram;
                    }
                    else if (!hearingAidAudiogram.IsValid(currentFittingFormula) &&
                             comparisonAudiogram.IsValid(currentFittingFormula))
                    {
                        AudiogramForThisSide = new Audiogram(comparisonAudiogram);
                        SetMainAudiogramMode(AudiogramMode.OfficeSystem);
                        WriteAudiogramDataToDevice();
                    }
                    else if (hearingAidAudiogram.IsValid(currentFittingFormula) &&
                             comparisonAudiogram.IsValid(currentFittingFormula))
                    {
                        PromptForAudiogramConflict(hearingAidAudiogram, comparisonAudiogram, Side, conflictResolution, currentFittingFormula, currentFittingFormulaString, isHADeviceAudiogramInSitu, (Audiogram)AudiogramForThisSide, false);
                    }
                    else
                    {
                        // Neither valid: only the spectrum the formula relies on is inspected,
                        // bone conduction when the formula uses bone conduction only, otherwise
                        // air conduction.
                        var hearingAidSideGain = currentFittingFormula.UsesBoneConductionOnly ? hearingAidAudiogram?.BoneConductionThresholds : hearingAidAudiogram?.AirConductionThresholds;
                        var comparisonAudiogramSideGain = currentFittingFormula.UsesBoneConductionOnly ? comparisonAudiogram?.BoneConductionThresholds : comparisonAudiogram?.AirConductionThresholds;

                        // Both sides have at least one point in that spectrum, so the user still
                        // has to choose. The prompt adds estimated points to the chosen audiogram
                        // and does its own writing, which is why this branch returns before the
                        // write below.
                        if (hearingAidSideGain?.Any() == true && comparisonAudiogramSideGain?.Any() == true)
                        {
                            PromptForAudiogramConflict(hearingAidAudiogram, comparisonAudiogram, Side, conflictResolution, currentFittingFormula, currentFittingFormulaString, isHADeviceAudiogramInSitu, (Audiogram)AudiogramForThisSide, true);
                            return;
                        }
                        else if (comparisonAudiogramSideGain?.Any() == true)
                        {
                            AudiogramForThisSide = comparisonAudiogram.AddEstimatedPoints(currentFittingFormula);
                        }
                        else
                        {
                            AudiogramForThisSide = hearingAidAudiogram.AddEstimatedPoints(currentFittingFormula);
                        }
                        
                        // Writes the audiogram only, so the device source becomes Manual for these
                        // filled-in audiograms.
                        WriteAudiogramDataToDevice(audiogramOnly: true);
                    }
                }
            }

            /// <summary>
            /// Resolves a conflict between two audiograms. audiogramForThisSide is the object
            /// AudiogramForThisSide held when the caller cast it, so the caller's cast throws if
            /// that value is not a concrete Audiogram. processAudiogram says whether estimated
            /// points must be added to whichever audiogram is chosen.
            /// </summary>
            void PromptForAudiogramConflict(IAudiogram hearingAidAudiogram, IAudiogram comparisonAudiogram, PRINOZO.Common.ComponentFramework.Data.Side side, AudiogramConflictResolution? conflictResolution, FittingFormulaName haFittingFormula, string haFittingFormulaString, bool isHAAudiogramInSitu, Audiogram audiogramForThisSide, bool processAudiogram)
            {
                // Equal audiograms need no choice and skip the dialog; the else branch at the end
                // handles them.
                if (!AudiogramsAreEqualForConflictResolution(hearingAidAudiogram, comparisonAudiogram))
                {
                    AudiogramConflictResolution resolution;
                    // Order of precedence: a resolution passed in by the caller, then the
                    // DoNotPersonalizeAidWhenReading app setting, which forces the device
                    // audiogram, then a user dialog.
                    if (conflictResolution != null)
                        resolution = conflictResolution.Value;
                    else
                    {
                        if (AppConfigSettings.GetAppSettingBool("DoNotPersonalizeAidWhenReading") == true)
                        {
                            BasicLogManager.GetLogger(GetType()).Info("Skipping audiogram conflict dialog: DoNotPersonalizeAidWhenReading is set. Using hearing aid audiogram.");
                            resolution = AudiogramConflictResolution.UseAudiogramOnDevice;
                        }
                        else
                            resolution = AppController.Instance.GeneralDialogService.PromptToResolveAudiogramConflict(hearingAidAudiogram, comparisonAudiogram, haFittingFormulaString, isHAAudiogramInSitu, side);
                    }

                    // Any resolution other than the two handled values, such as a cancelled
                    // dialog, throws CancelException, and nothing is changed or written.
                    switch (resolution)
                    {
                        case AudiogramConflictResolution.UseAudiogramOnDevice:
                            BasicLogManager.GetLogger(GetType()).Info("Using hearing aid audiogram");

                            //Need to add predicted thresholds
                            if (processAudiogram)
                            {
                                hearingAidAudiogram = hearingAidAudiogram.AddEstimatedPoints(haFittingFormula);
                            }
                            BasicLogManager.GetLogger(GetType()).Info(BasicLogManager.GetLogger(GetType()).MakeSummaryString($"Audiogram - InSitu ({side})"));
                            BasicLogManager.GetLogger(GetType()).Info($"AC: {hearingAidAudiogram.AirConductionThresholds}");
                            BasicLogManager.GetLogger(GetType()).Info($"BC: {hearingAidAudiogram.BoneConductionThresholds}");
                            BasicLogManager.GetLogger(GetType()).Info($"UCL: {hearingAidAudiogram.UncomfortableLevel}");

                            // The device audiogram is copied into the existing object spectrum by
                            // spectrum rather than by reassigning the property, so the instance
                            // the scenario held stays the one in use.
                            audiogramForThisSide.AirConductionThresholds = hearingAidAudiogram.AirConductionThresholds;
                            audiogramForThisSide.BoneConductionThresholds = hearingAidAudiogram.BoneConductionThresholds;
                            audiogramForThisSide.UncomfortableLevel = hearingAidAudiogram.UncomfortableLevel;

                            // The mode is re-read from the device's own source, and only that
                            // source is written back. The device's audiogram data is left as it
                            // was.
                            SetMainAudiogramMode(GetAudiogramModeFromDevice());
                            WriteAudiogramDataToDevice(audiogramModeOnly: true);
                            break;
                        case AudiogramConflictResolution.UseOfficeSystemAudiogram:
                            BasicLogManager.GetLogger(GetType()).Info("Using office system audiogram");
                            //Need to add predicted thresholds
                            if (processAudiogram)
                            {
                                comparisonAudiogram = comparisonAudiogram.AddEstimatedPoints(haFittingFormula);
                            }
                            BasicLogManager.GetLogger(GetType()).Info(BasicLogManager.GetLogger(GetType()).MakeSummaryString($"Audiogram ({side})"));
                            BasicLogManager.GetLogger(GetType()).Info($"AC: {comparisonAudiogram.AirConductionThresholds}");
                            BasicLogManager.GetLogger(GetType()).Info($"BC: {comparisonAudiogram.BoneConductionThresholds}");
                            BasicLogManager.GetLogger(GetType()).Info($"UCL: {comparisonAudiogram.UncomfortableLevel}");

                            // The comparison audiogram replaces the scenario's audiogram, and its
                            // mode comes from the subclass. A full write then pushes both
                            // audiogram and source to the device.
                            AudiogramForThisSide = comparisonAudiogram;
                            SetMainAudiogramMode(ComparisonAudiogramMode);
                            WriteAudiogramDataToDevice();
                            break;
                        default:
                            throw new CancelException();
                    }
                }
                else
                {
                    BasicLogManager.GetLogger(GetType()).Info("Using hearing aid audiogram - Because both are equal");
                    // When the two are equal, the device audiogram, without estimated points,
                    // becomes this side's audiogram. The mode is left alone and nothing is written
                    // to the device.
                    AudiogramForThisSide = new Audiogram(hearingAidAudiogram);
                    BasicLogManager.GetLogger(GetType()).Info(BasicLogManager.GetLogger(GetType()).MakeSummaryString($"Audiogram ({side})"));
                    BasicLogManager.GetLogger(GetType()).Info($"AC: {AudiogramForThisSide.AirConductionThresholds}");
                    BasicLogManager.GetLogger(GetType()).Info($"BC: {AudiogramForThisSide.BoneConductionThresholds}");
                    BasicLogManager.GetLogger(GetType()).Info($"UCL: {AudiogramForThisSide.UncomfortableLevel}");
                }
            }

        }

        /// <summary>
        /// New live fitting: compares against the office system's current audiogram for this side.
        /// The main mode is not stored here; it is read from and written to the device's audiogram
        /// source each time.
        /// </summary>
        private class NewLiveFittingAudiogramScenario : FittingAudiogramScenario
        {
            public NewLiveFittingAudiogramScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IVirtualHearingAid virtualHearingAid)
            {
                Side = side;
                VirtualHearingAid = virtualHearingAid;
            }

            protected override IAudiogram ComparisonAudiogram => AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side);

            public override AudiogramMode ComparisonAudiogramMode => AudiogramMode.OfficeSystem;

            /// <summary>
            /// Setting the mode writes the device source straight away, so it is immediately
            /// visible through MainAudiogramMode.
            /// </summary>
            public override void SetMainAudiogramMode(AudiogramMode audiogramMode)
            {
                var patientInfo = VirtualHearingAid.GetComponent<IPatientInformationFeature>();
                if (Side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
                {
                    patientInfo.LeftAudiogramSource = audiogramMode.ToAudiogramSource();
                }
                else
                {
                    patientInfo.RightAudiogramSource = audiogramMode.ToAudiogramSource();
                }
            }

            public override AudiogramMode MainAudiogramMode => GetAudiogramModeFromDevice();
        }

        /// <summary>
        /// Simulated fitting: the constructor takes the office system audiograms, chooses a default
        /// fitting formula from both ears, fills in estimated points, and applies the formula and
        /// the acoustic option recommendations. The mode is kept in a field, starting at
        /// OfficeSystem.
        /// </summary>
        private class SimulatedAudiogramScenario : FittingAudiogramScenario
        {
            AudiogramMode _mainAudiogramMode;
            public SimulatedAudiogramScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IHearingAidController hearingAidController)
            {
                Side = side;
                VirtualHearingAid = hearingAidController.VirtualHearingAid;
                // Both ears' office system audiograms are fetched because the default formula
                // choice below needs the left and right audiograms together.
                var currentDeviceAudiogram = new Pair<IAudiogram>(AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Left), AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Right));
                AudiogramForThisSide = currentDeviceAudiogram[side];
                // The patient age group is set on the device before the formula is chosen, because
                // the formula lookup receives the patient information feature.
                PatientAgeGroup ageGroup = BirthDateManager.OfficeSystemPediatricGroup;
                var patientInfo = VirtualHearingAid.GetComponent<IPatientInformationFeature>();
                patientInfo.PatientAgeGroup = ageGroup;

                IFittingConfigurationFeature fittingConfiguration = VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
                FittingFormulaName fittingFormulaBasedOnAudiogramAndSpeakerPosition = ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.GetDefaultFittingFormula(patientInfo, fittingConfiguration, currentDeviceAudiogram.Left, currentDeviceAudiogram.Right);
                _mainAudiogramMode = AudiogramMode.OfficeSystem;
                // Only a real office system audiogram is written to the device at this point. A
                // missing one is replaced by an empty audiogram filled with estimated points and
                // is kept in memory only.
                if (AudiogramForThisSide != null)
                {
                    AudiogramForThisSide = AudiogramForThisSide.AddEstimatedPoints(fittingFormulaBasedOnAudiogramAndSpeakerPosition);
                    // Send the adjusted simulated audiogram to the hearing aid.
                    WriteAudiogramDataToDevice();
                }
                else
                {
                    AudiogramForThisSide = new Audiogram().AddEstimatedPoints(fittingFormulaBasedOnAudiogramAndSpeakerPosition);
                }
                // The chosen formula is set on the device after the audiogram write above, so that
                // write's validity check used the formula the device already had.
                fittingConfiguration.FittingFormula.Position = fittingFormulaBasedOnAudiogramAndSpeakerPosition;
                // The recommendation service is optional; if the controller has none, this step is
                // skipped.
                hearingAidController.GetComponent<IAcousticOptionRecommendationService>()?.SetAcousticOptionsToRecommendations(false, false);
            }

            protected override IAudiogram ComparisonAudiogram => AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side);

            public override AudiogramMode ComparisonAudiogramMode => AudiogramMode.OfficeSystem;

            public override AudiogramMode MainAudiogramMode => _mainAudiogramMode;

            public override void SetMainAudiogramMode(AudiogramMode mainAudiogramMode)
            {
                _mainAudiogramMode = mainAudiogramMode;
            }

            /// <summary>
            /// Overridden so the base conflict check never runs for simulated fittings; no dialog
            /// and no device writes happen here.
            /// </summary>
            public override void CheckForAudiogramConflict(AudiogramConflictResolution? resolution)
            {
                // Do nothing - no conflict requires resolution.
            }
        }

        /// <summary>
        /// Fit with the current view: compares against the audiogram from the current session.
        /// AudiogramForThisSide stays the default empty audiogram until a conflict check or
        /// SetMainAudiogram replaces it, and nothing is written to the device on construction.
        /// </summary>
        private class FitWithCurrentViewAudiogramScenario : FittingAudiogramScenario
        {
            IAudiogram _sessionAudiogram;
            AudiogramMode _mainAudiogramMode;
            public FitWithCurrentViewAudiogramScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IVirtualHearingAid virtualHearingAid, IAudiogram sessionAudiogram, AudiogramMode sessionAudiogramMode)
            {
                Side = side;
                VirtualHearingAid = virtualHearingAid;
                _sessionAudiogram = sessionAudiogram;
                SetMainAudiogramMode(sessionAudiogramMode);
            }

            protected override IAudiogram ComparisonAudiogram => _sessionAudiogram;

            /// <summary>
            /// Comparison mode equals the current main mode, so choosing the session audiogram in
            /// the prompt leaves the mode unchanged before the full write.
            /// </summary>
            public override AudiogramMode ComparisonAudiogramMode => MainAudiogramMode;

            public override void SetMainAudiogramMode(AudiogramMode audiogramMode)
            {
                _mainAudiogramMode = audiogramMode;
            }

            public override AudiogramMode MainAudiogramMode => _mainAudiogramMode;            
        }

        /// <summary>
        /// Loaded from the office system: the deserialized audiogram becomes this side's audiogram
        /// and is written to the device at once. The conflict check is turned off for this
        /// scenario.
        /// </summary>
        private class LoadedFromOfficeSystemAudiogramScenario : FittingAudiogramScenario
        {
            AudiogramMode _mainAudiogramMode;
            public LoadedFromOfficeSystemAudiogramScenario(PRINOZO.Common.ComponentFramework.Data.Side side, IVirtualHearingAid virtualHearingAid, IAudiogram sessionAudiogram, AudiogramMode sessionAudiogramMode)
            {
                Side = side;
                VirtualHearingAid = virtualHearingAid;
                AudiogramForThisSide = sessionAudiogram;
                SetMainAudiogramMode(sessionAudiogramMode);
                // Uses audiogramOnly, so the device source is recorded as Manual, while the stored
                // main mode keeps the deserialized mode.
                WriteAudiogramDataToDevice(true);
            }

            protected override IAudiogram ComparisonAudiogram => AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side);

            public override AudiogramMode ComparisonAudiogramMode => MainAudiogramMode;

            public override void CheckForAudiogramConflict(AudiogramConflictResolution? resolution)
            {
                // Do nothing - this audiogram was just loaded from the office system.
            }

            public override AudiogramMode MainAudiogramMode => _mainAudiogramMode;

            public override void SetMainAudiogramMode(AudiogramMode mainAudiogramMode)
            {
                _mainAudiogramMode = mainAudiogramMode;
            }
        }

        /// <summary>
        /// Equal means the air conduction, bone conduction and uncomfortable level spectra all
        /// match under the rules in AudiogramSpectrumsAreEqualForConflictResolution. Before the
        /// comparison, the uncomfortable level points are rebuilt from frequency and value only, so
        /// their point types cannot cause a mismatch.
        /// </summary>
        private static bool AudiogramsAreEqualForConflictResolution(IAudiogram audiogram1, IAudiogram audiogram2)
        {
            // UCL point types are not compared
            var ha1 = new Audiogram(audiogram1);
            var ha2 = new Audiogram(audiogram2);
            // The rebuilt uncomfortable level spectra are assigned to the new Audiogram instances,
            // leaving the arguments' own properties untouched.
            ha1.UncomfortableLevel = SetAudiogramPointTypesToNormal(ha1.UncomfortableLevel);
            ha2.UncomfortableLevel = SetAudiogramPointTypesToNormal(ha2.UncomfortableLevel);
            return AudiogramSpectrumsAreEqualForConflictResolution(ha1.AirConductionThresholds, ha2.AirConductionThresholds) &&
                AudiogramSpectrumsAreEqualForConflictResolution(ha1.BoneConductionThresholds, ha2.BoneConductionThresholds) &&
                AudiogramSpectrumsAreEqualForConflictResolution(ha1.UncomfortableLevel, ha2.UncomfortableLevel);
        }

        /// <summary>
        /// Builds a new spectrum holding only the frequency and value of each point, in the order
        /// of spectrum.Values, so every point gets the type the two-argument AudiogramPoint
        /// constructor assigns. A null spectrum stays null.
        /// </summary>
        private static AudiogramSpectrum SetAudiogramPointTypesToNormal(AudiogramSpectrum spectrum)
        {
            if (spectrum == null)
            {
                return null;
            }
            var spectrumList = new List<AudiogramPoint>();
            foreach (var value in spectrum.Values)
            {
                spectrumList.Add(new AudiogramPoint(value.Frequency, value.Value));
            }

            return new AudiogramSpectrum(spectrumList);
        }

        /// <summary>
        /// Compares two spectra point by point in list order: two nulls are equal, exactly one null
        /// is unequal, and a difference in count is unequal.
        /// </summary>
        private static bool AudiogramSpectrumsAreEqualForConflictResolution(AudiogramSpectrum spectrum1, AudiogramSpectrum spectrum2)
        {
            bool spectrum1IsNull = spectrum1 == null;
            bool spectrum2IsNull = spectrum2 == null;
            if (spectrum1IsNull && spectrum2IsNull)
            {
                return true;
            }
            if (spectrum1IsNull)
            {
                return false;
            }
            if (spectrum2IsNull)
            {
                return false;
            }
            if (spectrum1.Count != spectrum2.Count)
            {
                return false;
            }
            for (int idx = 0; idx < spectrum1.Count; idx++)
            {
                // Frequencies must line up index by index; the same points in a different order
                // count as different.
                if (spectrum1.ValuesList[idx].Frequency != spectrum2.ValuesList[idx].Frequency)
                {
                    return false;
                }
                // A pair where both points are Estimated is skipped, whatever their values. For
                // example, points at 1000 Hz of 30 and 45, both Estimated, still match. If either
                // point is not Estimated, the whole points must be Equal.
                if (spectrum1.ValuesList[idx].AudiogramPointType != AudiogramPointType.Estimated ||
                    spectrum2.ValuesList[idx].AudiogramPointType != AudiogramPointType.Estimated)
                {
                    if (!spectrum1.ValuesList[idx].Equals(spectrum2.ValuesList[idx]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
