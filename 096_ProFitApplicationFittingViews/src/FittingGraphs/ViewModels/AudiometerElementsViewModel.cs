using ProFit.Application.FittingLogicCore;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.ComponentModel.Composition;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using static PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramPointType;
using ProFit.Controls.General.WPF;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.Services;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;
using ProFit.Controls.CustomMessageCore;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
    /// <summary>
    /// A new instance is created for each import, so every graph side gets its own view model and
    /// its own event subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class AudiometerElementsViewModel : BinauralFittingViewModel
    {
        #region Constructors

        [ImportingConstructor]
        public AudiometerElementsViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // Commands are created in the constructor because the properties are get-only. Their
            // CanExecute checks run before any manager is bound, so they must tolerate a null
            // manager.
            PresentToneCommand = new DelegateCommand(ExecutePresentTone, CanPresentTone);
            DeletePointCommand = new DelegateCommand(ExecuteDeletePoint, CanDeletePoint);
            ResetPointCommand = new DelegateCommand(ExecuteResetPoint, CanResetPoint);
            ResetCurveCommand = new DelegateCommand(ExecuteResetCurve, CanResetCurve);
            SetNoResponseCommand = new DelegateCommand(ExecuteSetNoResponse, CanSetNoResponse);
        }

        #endregion

        #region Field Members

        /// <summary>
        /// Both managers stay null until BindToAudiometerManager runs. Every getter uses
        /// null-conditional access, so the graph binds to empty curves until then.
        /// </summary>
        private InSituAudiometerManager _inSituAudiometerManager;
        private InSituAudiometerManager _oppositeInSituAudiometerManager;
        private ProFit.Application.FittingLogicCore.InSituAudiometerManager.PrimaryInSituCurveMode _primaryInSituCurveMode;
        #endregion
        #region Initialization

        /// <summary>
        /// This view is initialized/shown/hidden by the viewmodel managing this view.  We need to bind the view
        /// and the view model at that time, hence the need to expose this method.
        /// </summary>
        internal void BindToAudiometerManager(FittingSide side)
        {
            //store the model
            Side = side;
            // Side has a private setter and raises no notification of its own, so the change is
            // announced here by name.
            OnPropertyChanged("Side");

            //hook to the points selection manager
            _inSituAudiometerManager = FittingGraphViewModel.InSituAudiometerManager;
            // The opposite manager is only used to mirror delete and reset actions when a CROS
            // transmitter is present. It is never subscribed to.
            _oppositeInSituAudiometerManager = FittingGraphViewModel.OppositeInSituAudiometerManager;

            //The in situ audiometer could be unavailable (in situ audiometry not supported/enabled ang measurements not started).
            if (_inSituAudiometerManager != null)
            {
                _inSituAudiometerManager.DisplaySpeechSpectrumChanged += _inSituAudiometerManager_DisplaySpeechSpectrumChanged;
                _inSituAudiometerManager.DisplayPresentationBorderChanged += _inSituAudiometerManager_DisplayPresentationBorderChanged;
                _inSituAudiometerManager.PointOnPrimaryInSituCurveUpdated += _inSituAudiometerManager_PointOnPrimaryInSituCurveUpdated;
                _inSituAudiometerManager.HighlightSymbolUpdated += _inSituAudiometerManager_HighlightSymbolUpdated;
                _inSituAudiometerManager.InSituCurveModeChanged += _inSituAudiometerManager_InSituCurveModeChanged;
                _inSituAudiometerManager.ResetIsClicked += _inSituAudiometerManager_ResetIsClicked;
                _inSituAudiometerManager.TalkToPatientChanged += _inSituAudiometerManager_TalkToPatientChanged;
                _inSituAudiometerManager.RefreshAudiogram += _inSituAudiometerManager_RefreshAudiogram;
            }

            //update all the properties
            RefreshProperties();
        }

        /// <summary>
        /// This view is initialized/shown/hidden by the viewmodel managing this view.  We need to unbind the view
        /// and the view model at that time, hence the need to expose this method.
        /// </summary>
        internal void UnbindFromAudiometerManager()
        {
            // The managers are read again from the graph view model rather than taken from the
            // fields. If the graph has swapped managers since binding, the handlers attached to
            // the earlier instance stay attached.
            _inSituAudiometerManager = FittingGraphViewModel.InSituAudiometerManager;
            _oppositeInSituAudiometerManager = FittingGraphViewModel.OppositeInSituAudiometerManager;

            //unhook to the points selection manager
            if (_inSituAudiometerManager != null)
            {
                _inSituAudiometerManager.DisplaySpeechSpectrumChanged -= _inSituAudiometerManager_DisplaySpeechSpectrumChanged;
                _inSituAudiometerManager.DisplayPresentationBorderChanged -= _inSituAudiometerManager_DisplayPresentationBorderChanged;
                _inSituAudiometerManager.PointOnPrimaryInSituCurveUpdated -= _inSituAudiometerManager_PointOnPrimaryInSituCurveUpdated;
                _inSituAudiometerManager.HighlightSymbolUpdated -= _inSituAudiometerManager_HighlightSymbolUpdated;
                _inSituAudiometerManager.InSituCurveModeChanged -= _inSituAudiometerManager_InSituCurveModeChanged;
                _inSituAudiometerManager.ResetIsClicked -= _inSituAudiometerManager_ResetIsClicked;
                _inSituAudiometerManager.TalkToPatientChanged -= _inSituAudiometerManager_TalkToPatientChanged;
                _inSituAudiometerManager.RefreshAudiogram -= _inSituAudiometerManager_RefreshAudiogram;
            }
        }

        #endregion

        #region FittingGraphViewModel

        public FittingGraphViewModel FittingGraphViewModel { get; set; }
        #endregion

        public FittingSide Side { get; private set; }

        #region Properties

        #region Wired to GainSymbolsView

        #region Communication View Calls

        /// <summary>
        /// Raises change notifications for every curve and region, so each getter rebuilds its
        /// collection on every refresh. A newly added curve property must be listed here, or it
        /// will not redraw.
        /// </summary>
        private void RefreshProperties()
        {
            OnPropertyChanged("SpeechSpectrumRegion");
            OnPropertyChanged("NevadaRegion");
            OnPropertyChanged("BackgroundACCurve");
            OnPropertyChanged("BackgroundACCurveNoResponse");
            OnPropertyChanged("BackgroundUCLCurve");
            OnPropertyChanged("BackgroundUCLCurveNoResponse");
            OnPropertyChanged("BackgroundBCCurve");
            OnPropertyChanged("BackgroundBCCurveNoResponse");
            OnPropertyChanged("PrimaryACCurve");
            OnPropertyChanged("PrimaryACCurveNoResponse");
            OnPropertyChanged("PrimaryBCCurve");
            OnPropertyChanged("PrimaryUCLCurve");
            OnPropertyChanged("PrimaryUCLCurveNoResponse");
            OnPropertyChanged("HighlightedPoint");
            if (_inSituAudiometerManager != null)
            {
                // The mode is copied into a field, so the three Is...CurveMode flags only change
                // when this refresh runs with a bound manager.
                _primaryInSituCurveMode = _inSituAudiometerManager.InSituCurveMode;
                OnPropertyChanged("IsATLCurveMode");
                OnPropertyChanged("IsUCLCurveMode");
                OnPropertyChanged("IsBCLCurveMode");
                // Present tone asks the manager, so it is re-checked only while one is bound.
                ((DelegateCommand)PresentToneCommand).FireCanExecuteChanged();
            }
            ((DelegateCommand)DeletePointCommand).FireCanExecuteChanged();
            ((DelegateCommand)ResetPointCommand).FireCanExecuteChanged();
            ((DelegateCommand)ResetCurveCommand).FireCanExecuteChanged();
            ((DelegateCommand)SetNoResponseCommand).FireCanExecuteChanged();
        }
        #endregion

        #region commands

        /// <summary>
        /// The command to play the active frequency and level.
        /// </summary>
        public ICommand PresentToneCommand { get; }

        /// <summary>
        /// The command to delete the point at the active regulator position.
        /// </summary>
        public ICommand DeletePointCommand { get; }

        /// <summary>
        /// The command to reset the point at the active regulator position.
        /// </summary>
        public ICommand ResetPointCommand { get; }

        /// <summary>
        /// The command to reset the curve on the graph.
        /// </summary>
        public ICommand ResetCurveCommand { get; }

        /// <summary>
        /// Command to toggle NoResponse indication for point at the active regulator position
        /// </summary>
        public ICommand SetNoResponseCommand { get; }

        #endregion

        #region speech spectrum

        public bool DisplaySpeechSpectrum => _inSituAudiometerManager?.DisplaySpeechSpectrum ?? false;

        public PointCollection SpeechSpectrumRegion
        {
            get
            {
                PointCollection pointCollection = new PointCollection();

                // The PATIENT display mode is always requested here. A null result gives an empty
                // collection rather than null, so the binding always receives a drawable value.
                List<Point> points = _inSituAudiometerManager?.GetSpeechBananaRegion(SpeechBananaDisplayMode.dbHL);
                if (points != null)
                {
                    pointCollection = new PointCollection(points);
                }
                return pointCollection;
            }
        }

        #endregion

        #region eval speech fit
        public PointCollection NevadaRegion
        {
            get
            {
                PointCollection pointCollection = new PointCollection();
                List<Point> points = _inSituAudiometerManager?.GetNevadaRegion();
                if (points != null)
                {
                    pointCollection = new PointCollection(points);
                }
                return pointCollection;
            }
        }
        #endregion

        #region presentation border

        public bool DisplayPresentationBorder => _inSituAudiometerManager?.DisplayPresentationBorder ?? false;

        #endregion

        #region location of highlight symbol

        /// <summary>
        /// Item1 is the frequency and Item2 is the level. The tuple is null when no manager is
        /// bound.
        /// </summary>
        public Tuple<int, double> HighlightedPoint => _inSituAudiometerManager?.GetHighLightSymbolPosition();

        #endregion

        #region background curves

        /// <summary>
        /// Each curve is filtered by point type, so measured and no-response points for the same
        /// audiogram go to separate properties and are drawn with different symbols.
        /// </summary>
        public SortedList<int, double> BackgroundACCurve
            => ConvertCurveToSortedList(GetBackgroundAudiogram(Side)?.AirConductionThresholds, Normal);

        public SortedList<int, double> BackgroundACCurveNoResponse
            => ConvertCurveToSortedList(GetBackgroundAudiogram(Side)?.AirConductionThresholds, NoResponse);

        public SortedList<int, double> BackgroundUCLCurve
            => ConvertCurveToSortedList(GetBackgroundAudiogram(Side)?.UncomfortableLevel, Normal);

        public SortedList<int, double> BackgroundUCLCurveNoResponse
            => ConvertCurveToSortedList(GetBackgroundAudiogram(Side)?.UncomfortableLevel, NoResponse);

        public SortedList<int, double> BackgroundBCCurve
            => ConvertCurveToSortedList(GetBackgroundAudiogram(Side)?.BoneConductionThresholds, Normal);

        public SortedList<int, double> BackgroundBCCurveNoResponse
            => ConvertCurveToSortedList(GetBackgroundAudiogram(Side)?.BoneConductionThresholds, NoResponse);

        #endregion
        #region primary curves

        /// <summary>
        /// If GetPrimaryAudiogram returns null, the chain stops and the curve is empty.
        /// AudiogramForSide itself is not null-guarded.
        /// </summary>
        public SortedList<int, double> PrimaryACCurve => ConvertCurveToSortedList(GetPrimaryAudiogram()?.AudiogramForSide(Side.ToSide()).AirConductionThresholds, Normal);

        public SortedList<int, double> PrimaryACCurveNoResponse => ConvertCurveToSortedList(GetPrimaryAudiogram()?.AudiogramForSide(Side.ToSide()).AirConductionThresholds, NoResponse);

        public SortedList<int, double> PrimaryBCCurve => ConvertCurveToSortedList(GetPrimaryAudiogram()?.AudiogramForSide(Side.ToSide()).BoneConductionThresholds, Normal);

        public SortedList<int, double> PrimaryUCLCurve => ConvertCurveToSortedList(GetPrimaryAudiogram()?.AudiogramForSide(Side.ToSide()).UncomfortableLevel, Normal);

        public SortedList<int, double> PrimaryUCLCurveNoResponse => ConvertCurveToSortedList(GetPrimaryAudiogram()?.AudiogramForSide(Side.ToSide()).UncomfortableLevel, NoResponse);

        #endregion
        #region mode

        public bool IsATLCurveMode => _primaryInSituCurveMode == InSituAudiometerManager.PrimaryInSituCurveMode.ATLCurve;

        public bool IsUCLCurveMode => _primaryInSituCurveMode == InSituAudiometerManager.PrimaryInSituCurveMode.UCLCurve;

        public bool IsBCLCurveMode => _primaryInSituCurveMode == InSituAudiometerManager.PrimaryInSituCurveMode.BCLCurve;

        #endregion

        private IAudiogram GetBackgroundAudiogram(FittingSide side) => _inSituAudiometerManager?.FittingDataManager?.GetBackgroundAudiogramForSide(side.ToSide());

        private FittingAudiogram GetPrimaryAudiogram() => _inSituAudiometerManager?.FittingDataManager?.PrimaryInSituAudiogram;

        /// <summary>
        /// Returns a new empty list for a null curve or when no points match. SortedList.Add throws
        /// on a duplicate frequency, so the source must hold at most one point per key and type.
        /// </summary>
        private SortedList<int, double> ConvertCurveToSortedList(AudiogramSpectrum curve, AudiogramPointType pointType)
        {
            var convertedCurve = new SortedList<int, double>();
            curve?.Where(p => p.Value.AudiogramPointType == pointType)
                .ForEach(p => convertedCurve.Add(p.Key, (double)p.Value.Value));

            return convertedCurve;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handler for changes to the display speech spectrum flag.  Show or hide the speech spectrum.
        /// </summary>
        private void _inSituAudiometerManager_DisplaySpeechSpectrumChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("DisplaySpeechSpectrum");
        }

        private void _inSituAudiometerManager_DisplayPresentationBorderChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("DisplayPresentationBorder");
        }

        private void _inSituAudiometerManager_RefreshAudiogram(object sender, EventArgs e)
        {
            // Only a refresh flagged as external first resets this side's curve, and the opposite
            // side's curve under CROS, before redrawing. Any other event args, or a missing flag,
            // count as internal.
            var sourceId = (e as InSituAudiometerManager.SideSpecificAudiogramRefreshEventArgs)?.IsExternal ?? false;
            if (sourceId)
            {
                ExecuteResetCurve(EventArgs.Empty);
            }
            RefreshProperties();
        }

        /// <summary>
        /// Handler for changes to the in situ point.  Reset the background and primary audiogram curves and the location of the highlight symbol.
        /// </summary>
        private void _inSituAudiometerManager_PointOnPrimaryInSituCurveUpdated(object sender, int frequency, double level)
        {
            RefreshProperties();
        }

        /// <summary>
        /// Handler for change to location of highlight symbol
        /// </summary>
        private void _inSituAudiometerManager_HighlightSymbolUpdated(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        /// <summary>
        /// Handler for changed to in situ curve mode.  Refresh all curves and update the mode type flags.
        /// </summary>
        private void _inSituAudiometerManager_InSituCurveModeChanged(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        private void _inSituAudiometerManager_ResetIsClicked(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        private void _inSituAudiometerManager_TalkToPatientChanged(object sender, EventArgs e)
        {
            // TalkToPatient gates every command. Its notification is raised before the full
            // refresh so the flag is current when CanExecute is queried again.
            OnPropertyChanged("TalkToPatient");
            RefreshProperties();
        }
        #endregion
        #region commands

        private bool CanPresentTone(object arg)
        {
            // With a null manager the TalkToPatient check passes, and the tone is reported as not
            // allowed.
            return !TalkToPatient && (_inSituAudiometerManager?.AllowedToPresentTone() ?? false);
        }

        public void ExecutePresentTone(object arg)
        {
            _inSituAudiometerManager.FireTonePresented();
        }

        private bool CanDeletePoint(object arg) => _inSituAudiometerManager != null && !TalkToPatient;

        /// <summary>
        /// The target frequency comes from the highlight position, so the command acts on the
        /// highlighted column and ignores its argument.
        /// </summary>
        public void ExecuteDeletePoint(object arg)
        {
            //get the frequency of the point to delete
            int targetFrequency = _inSituAudiometerManager.GetHighLightSymbolPosition().Item1;

            //delete the point on this fitting's primary curve
            _inSituAudiometerManager.DeletePointOnPrimaryInSituCurve(targetFrequency);

            //If cros, also delete on the primary opposite side
            if (CrosTransmitterSide != FittingSide.None)
            {
                _oppositeInSituAudiometerManager?.DeletePointOnPrimaryInSituCurve(targetFrequency);
            }

            //force update on the highlighted point
            RefreshProperties();
        }

        private bool CanResetPoint(object arg) => _inSituAudiometerManager != null && !TalkToPatient;

        public void ExecuteResetPoint(object arg)
        {
            //get the frequency of the point to reset
            int targetFrequency = _inSituAudiometerManager.GetHighLightSymbolPosition().Item1;

            //reset the point on this fitting's primary curve to the background curve
            _inSituAudiometerManager.ResetPointOnPrimaryInSituCurve(targetFrequency);

            //If cros, also reset the point on the primary opposite side
            if (CrosTransmitterSide != FittingSide.None)
            {
                _oppositeInSituAudiometerManager?.ResetPointOnPrimaryInSituCurve(targetFrequency);
            }

            //force update on the highlighted point
            RefreshProperties();
        }

        private bool CanResetCurve(object arg) => _inSituAudiometerManager != null && !TalkToPatient;

        public void ExecuteResetCurve(object arg)
        {
            _inSituAudiometerManager.HandleReset();

            //If cros, also reset the in situ curve on the primary opposite side
            if (CrosTransmitterSide != FittingSide.None)
            {
                _oppositeInSituAudiometerManager?.HandleReset();
            }

            //force update on the highlighted point
            RefreshProperties();
        }

        private bool CanSetNoResponse(object arg) => _inSituAudiometerManager != null && !TalkToPatient;

        /// <summary>
        /// This marks the point at both the highlighted frequency and the highlighted level. It
        /// does not refresh here, so the redraw relies on the manager raising one of the update
        /// events.
        /// </summary>
        public void ExecuteSetNoResponse(object arg)
        {
            Tuple<int, double> highlightedPoint = _inSituAudiometerManager.GetHighLightSymbolPosition();
            _inSituAudiometerManager.SetNoResponsePoint(highlightedPoint.Item1, highlightedPoint.Item2);
        }

        #endregion

        #region minimum in-situ points

        public bool TalkToPatient => _inSituAudiometerManager != null && _inSituAudiometerManager.TalkToPatient;


        #endregion

        #region Opear ear property

        /// <summary>
        /// The tooltip appears only when the manager wants an estimated point on the ATL curve. It
        /// is null otherwise, and also when no manager is bound.
        /// </summary>
        public string OpenEarToolTip => _inSituAudiometerManager?.ShouldAddEstimatedPointOnATLCurve ?? false
            ? UITranslator.GetString(ProFitStringKeys.RecallUserToInstructionManual) + Environment.NewLine + Environment.NewLine +  UITranslator.GetString(ProFitStringKeys.RemoveMarkerTooltip)
            : null; 

        #endregion

        #endregion

        #region [36361 - Hide, Deprecated in GraphBy333Constants]


        /// <summary>
        /// These values are fixed: UCL symbols are always shown and BC symbols are always hidden,
        /// on both sides.
        /// </summary>
        public bool? ShowUCLSymbolsLeft => true;

        public bool? ShowUCLSymbolsRight => true;

        public bool? ShowBCSymbolsLeft => false;

        public bool? ShowBCSymbolsRight => false;

        #endregion
    }
}
