/*
 * Keeps the four response-curve view models (Soft, Average, Loud, MaxOutput) for one fitting side
 * in step with that instrument's model. After MEF imports, OnImportsSatisfied gives each curve its
 * input level, the adjustable channel frequencies, model input levels and two callbacks that build
 * the adjustment proxies for the curve's selected indices. While active, the view model listens
 * for fitting-data and multicurve changes, owns a visibility manager, and recomputes curve points
 * from the instrument's model spectrums for the input source chosen by the attached
 * FittingGraphViewModel. SetActive and SetInactive must be called in pairs, because SetInactive
 * releases what SetActive created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Collections.Concurrent;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;


namespace ProFit.Application.FittingViews.FittingGraphs
{    
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ResponseCurveViewModel : BinauralFittingViewModel, IResponseCurvesVisibilityUpdatesClient, IPartImportsSatisfiedNotification, ISupportMemorySpecificReports
    {               
        private IResponseCurvesVisibilityManager _visibilityManager;
        private FittingGraphViewModel _fittingGraphViewModel;        
        private bool _showingMultiCurve;
        
        private List<IUpDownAdjustment> _upDownAdjustments;

        [ImportingConstructor]
        public ResponseCurveViewModel(IFittingViewModelContext vmContext) : base(vmContext) {}

        #region Imported properties                
        [Import]
        public FittingSide Side { get; set; }
        
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        [Import]
        public IShowingMulticurve ShowingMulticurveService { get; set; }

        [Import]
        public IVisibilityManagerFactory VisibilityManagerFactory { get; set; }

        [Import]
        public CurveViewModel Soft { get; set; }

        [Import]
        public CurveViewModel Average { get; set; }

        [Import]
        public CurveViewModel Loud { get; set; }

        [Import]
        public CurveViewModel MaxOutput { get; set; }

        /// <summary>
        /// The setter passes the graph view model on to all four curves, so the imported curve
        /// properties must already be set when it is assigned.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel
        {
            get { return _fittingGraphViewModel; }
            set
            {
                _fittingGraphViewModel = value;
                Soft.FittingGraphViewModel = value;
                Average.FittingGraphViewModel = value;
                Loud.FittingGraphViewModel = value;
                MaxOutput.FittingGraphViewModel = value;
            }
        }
        #endregion

        /// <summary>
        /// Invoked When MEF imports have been processed
        /// </summary>
        public virtual void OnImportsSatisfied()
        {            
            // Each curve is initialized before the hearing-aid check, so all four get their input
            // level even when no virtual hearing aid exists; the steps after the early return are
            // then skipped.
            Soft.Initialize(CurveInputLevel.Soft);
            Average.Initialize(CurveInputLevel.Average);
            Loud.Initialize(CurveInputLevel.Loud);
            MaxOutput.Initialize(CurveInputLevel.MaxOutput);

            if (FittingInstrument.VirtualHearingAid == null)
            {
                return;
            }

            // One display centre frequency is collected per product channel, in channel order; for
            // example, three channels at 500, 1000 and 2000 give the list [500, 1000, 2000].
            var gainControls = FittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels;
            var adjustableFrequencies = new List<int>();

            foreach (var channel in gainControls)
            {
                adjustableFrequencies.Add(channel.DisplayCenterFrequency);
            }

            // All four curves receive the same list instance.
            ForEachCurveViewModel(curve => curve.AdjustableFrequencies = adjustableFrequencies);
            ForEachCurveViewModel(curve =>
            {
                // These delegates let each curve ask this view model for adjustment proxies for
                // its own input level and the channel indices it passes in.
                curve.GetMinMaxAdjustmentOnCurrentMemory = GetMinMaxAdjustmentOnCurrentMemory;
                curve.GetUpDownAdjustmentsOnCurrentMemory = GetUpDownAdjustmentsOnCurrentMemory;
            });            
            
            SetModelInputLevelsForAllCurves();
        }        

        #region Helpers        
        public IFittingInstrument FittingInstrument
        {
            get { return Instruments[Side]; }
        }
        /// <summary>
        /// Maps an input level to its curve view model and returns null for any value outside the
        /// four cases.
        /// </summary>
        public CurveViewModel GetCurveViewModel(CurveInputLevel lvl)
        {
            switch (lvl)
            {
                case CurveInputLevel.Soft:
                    return Soft;
                case CurveInputLevel.Average:
                    return Average;
                case CurveInputLevel.Loud:
                    return Loud;
                case CurveInputLevel.MaxOutput:
                    return MaxOutput;                
                default:
                    return null;
            }
        }
        
        #endregion

        #region Updates
        /// <summary>
        /// Calls the action on the four curves in the fixed order Soft, Average, Loud, MaxOutput; a
        /// null action does nothing.
        /// </summary>
        public void ForEachCurveViewModel(Action<CurveViewModel> action)
        {
            if (action == null)
            {
                return;
            }

            action(Soft);
            action(Average);
            action(Loud);
            action(MaxOutput);
        }

        /// <summary>
        /// When no virtual hearing aid exists, nothing is assigned and each curve keeps whatever
        /// model input level it already had.
        /// </summary>
        private void SetModelInputLevelsForAllCurves()
        {
            // Fixed input level for MaxOutput.
            if (FittingInstrument.VirtualHearingAid != null)
            {
                Soft.ModelInputLevel = FittingInstrument.ModelAndTargetParameters.SoftInputLevel;
                Average.ModelInputLevel = FittingInstrument.ModelAndTargetParameters.AverageInputLevel;
                Loud.ModelInputLevel = FittingInstrument.ModelAndTargetParameters.LoudInputLevel;
                MaxOutput.ModelInputLevel = 200;
            }
        }

        /// <summary>
        /// Does nothing until a FittingGraphViewModel is attached, because the input source for the
        /// model comes from it. With maxOutputOnly set, only the MaxOutput curve is recomputed.
        /// </summary>
        protected void RefreshPoints(bool maxOutputOnly = false)
        {
            var fittingInstrument = FittingInstrument;

            if (FittingGraphViewModel == null)
            {
                return;
            }

            MecoModelInputSource source = FittingGraphViewModel.GetModelInputSource();

            int? inputPreset = source.ToOptionalPresetIndex();
            // A dedicated music preset leaves the existing curve points as they are.
            if (inputPreset.HasValue && PresetUtils.IsDedicatedMusicPreset(fittingInstrument.VirtualHearingAid, inputPreset.Value))
            {
                return;
            }
            IResponseSpectrums modelSpectrums;
            // With SPL level units the model output spectrums are plotted; with any other unit the
            // gain spectrums are plotted.
            if (fittingInstrument.ModelAndTargetParameters.LevelUnit == LevelUnit.SPL)
            {
                modelSpectrums = fittingInstrument.GetModelCurves<ModelOutputSpectrums>(source, false);
            }
            else
            {
                modelSpectrums = fittingInstrument.GetModelCurves<ModelGainSpectrums>(source, false);
            }
            if (modelSpectrums == null)
            {
                return;
            }

            if (!maxOutputOnly)
            {
                // Each spectrum is turned into a sorted list before it is assigned to the curve.
                Soft.Curve = modelSpectrums.SoftSpectrum.ToSortedList();
                Average.Curve = modelSpectrums.MediumSpectrum.ToSortedList();
                Loud.Curve = modelSpectrums.LoudSpectrum.ToSortedList();
            }

            MaxOutput.Curve = modelSpectrums.MaxSpectrum.ToSortedList();

            if (!maxOutputOnly)
            {
                // MaxOutput has no counterpart without the auto-acc offsets, so only the three
                // level curves receive the second series.
                Soft.Curve_AutoAccOffsetsExcluded = modelSpectrums.SoftSpectrum_IgnoreAutoAccOffsets.ToSortedList();
                Average.Curve_AutoAccOffsetsExcluded = modelSpectrums.MediumSpectrum_IgnoreAutoAccOffsets.ToSortedList();
                Loud.Curve_AutoAccOffsetsExcluded = modelSpectrums.LoudSpectrum_IgnoreAutoAccOffsets.ToSortedList();
            }
        }        
        #endregion

        #region Active/Inactive

        protected override void SetActive()
        {
            base.SetActive();                        

            // Both handlers are removed again in SetInactive; every SetActive needs a matching
            // SetInactive so the handlers are not attached twice.
            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            ShowingMulticurveService.ShowingMultiCurveChanged += ShowingMulticurve_ShowingMultiCurveChanged;
            // The current flag is copied here, because changes made while inactive were not
            // observed.
            ShowingMultiCurve = ShowingMulticurveService.ShowingMultiCurve;

            // This view model is passed as the client of the new visibility manager; the manager
            // is disposed and cleared in SetInactive.
            _visibilityManager = VisibilityManagerFactory.CreateResponseCurveVisibilityManager(this, Side);
            // The points are recomputed on activation, since model changes made while inactive
            // were not handled.
            RefreshPoints();
        }
        protected override void SetInactive()
        {
            // Assumes SetActive ran first; otherwise _visibilityManager is null.
            _visibilityManager.Dispose();
            _visibilityManager = null;

            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            ShowingMulticurveService.ShowingMultiCurveChanged -= ShowingMulticurve_ShowingMultiCurveChanged;            

            base.SetInactive();
        }
        #endregion

        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (e.ModelChanged && FittingGraphViewModel != null)
            {
                // Only the graph type currently on screen is recomputed; for any other type the
                // model change causes no refresh here. The response curves and the max output share
                // the standard graph (MaxOutput and ResponseCurve name it), so all four are recomputed.
                switch (FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType())
                {
                    case FittingGraphType.ResponseCurve:
                        RefreshPoints();
                        break;
                }
            }

            // Changed targets can change the soft, average and loud input levels in the model
            // parameters, so those levels are reassigned.
            if (e.TargetsChanged)
            {
                SetModelInputLevelsForAllCurves();                
            }
            
            if (e.ModelChanged || e.TargetsChanged)
            {                
                // The min/max region of each curve is rebuilt after any model or target change,
                // even when the points were not recomputed.
                ForEachCurveViewModel(curveVM => curveVM.SetMinMaxRegion());
            }
        }

        private void ShowingMulticurve_ShowingMultiCurveChanged(object sender, EventArgs e)
        {
            ShowingMultiCurve = ShowingMulticurveService.ShowingMultiCurve;
        }

        public bool ShowingMultiCurve
        {
            get { return _showingMultiCurve; }
            set
            {
                SetProperty(ref _showingMultiCurve, value);
            }
        }
        /// <summary>
        /// The text is looked up through the translator on every read.
        /// </summary>
        public string MaxOutputLegendText
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.id_MaxOutput);
            }
        }
        /// <summary>
        /// Called as a visibility-manager client; the points are recomputed in full, MaxOutput
        /// included.
        /// </summary>
        public void GraphVisibilityChanged()
        {
            RefreshPoints();
        }
        public void SetLoudVisibility(bool visible)
        {
            Loud.SetVisibilityPerVisibilityManager(visible);
        }
        public void SetSoftVisibility(bool visible)
        {
            Soft.SetVisibilityPerVisibilityManager(visible);
        }
        public void SetAverageVisibility(bool visible)
        {
            Average.SetVisibilityPerVisibilityManager(visible);
        }
        public void SetMaxOutputVisibility(bool visible)
        {
            MaxOutput.SetVisibilityPerVisibilityManager(visible);
        }

        // We don't want symbols.
        // ReSharper disable UnusedParameter.Local
        public void SetSoftCurveSymbolsVisibility(bool visible) {}
        public void SetAverageCurveSymbolsVisibility(bool visible) {}
        public void SetLoudCurveSymbolsVisibility(bool visible) {}
        public void SetMaxOutputCurveSymbolsVisibility(bool visible) {}
        // ReSharper restore UnusedParameter.Local

        public void ClearGraphicalAdjustments()
        {
            // Clearing the adjustments resets all four curves in the same way setup does.
            Cleanup();                        
        }
        public void SetupGraphicalAdjustments(IWpfGraphicalAdjustmentsMediatorService service)
        {
            // The old adjustment state is removed from every curve before the new service is given
            // to them.
            Cleanup();

            ForEachCurveViewModel(curve => curve.WpfGraphicalAdjustmentsService = service);            
        }
        private void Cleanup()
        {
            ForEachCurveViewModel(curve =>
                {
                    // Every argument is passed as false or null, which clears each curve's
                    // selected adjustments before its service reference is dropped.
                    curve.OnSelectedAdjustmentsChanged(false, null, null, null, null, false, false);
                    curve.WpfGraphicalAdjustmentsService = null;
                });
        }

        /// <summary>
        /// Returns null when no graph view model or no virtual hearing aid is present; otherwise it
        /// fetches the controls for the graph's current model input source.
        /// </summary>
        private IMecoControls GetMecoControls()
        {
            var vha = FittingInstrument.VirtualHearingAid;
            if (FittingGraphViewModel == null || vha == null)
            {
                return null;
            }

            return FittingInstrument.GetMecoControls(FittingGraphViewModel.GetModelInputSource());
        }

        /// <summary>
        /// Builds one proxy per index, in index order; for example, Loud with indices [0, 2] gives
        /// proxies around GainLoud[0] and GainLoud[2]. Returns an empty list when there is no
        /// virtual hearing aid or no controls, and nothing is added for an input level outside the
        /// four cases.
        /// </summary>
        private List<IMinMaxMeasurableAdjustment> GetMinMaxAdjustmentOnCurrentMemory(CurveInputLevel cil, List<int> indices)
        {
            var minMaxAdjustment = new List<IMinMaxMeasurableAdjustment>();
            if (FittingInstrument.VirtualHearingAid == null)
            {
                return minMaxAdjustment;
            }
            
            var mecoControls = GetMecoControls();
            if (mecoControls == null)
            {
                return minMaxAdjustment;
            }
            
            foreach (var index in indices)
            {                 
                switch (cil)
                {                    
                    case CurveInputLevel.Soft:
                        minMaxAdjustment.Add(new FittingAdjustmentProxy<int>(mecoControls.GainSoft[index]));
                        break;
                    case CurveInputLevel.Average:
                        // Any exception raised while reading GainModerate[index] is replaced by a
                        // new Exception with this fixed message, so the original exception is not
                        // attached.
                        try
                        {
                            minMaxAdjustment.Add(new FittingAdjustmentProxy<int>(mecoControls.GainModerate[index]));
                        }
                        catch
                        {
                            throw new Exception("Instrument supports DualCompressionRatios but channel does not implement IDualCompressionChannel.");
                        }
                        break;
                    case CurveInputLevel.Loud:
                        minMaxAdjustment.Add(new FittingAdjustmentProxy<int>(mecoControls.GainLoud[index]));
                        break;
                    case CurveInputLevel.MaxOutput:
                        minMaxAdjustment.Add(new FittingAdjustmentProxy<int>(mecoControls.MaxOutput[index]));
                        break;                    
                }
            }

            return minMaxAdjustment;
        }

        /// <summary>
        /// Only the latest list is kept in _upDownAdjustments. Each call first disposes the
        /// NGFineTuningFittingAdjustmentProxy entries of the previous list, so a list returned
        /// earlier holds disposed proxies after the next call.
        /// </summary>
        internal List<IUpDownAdjustment> GetUpDownAdjustmentsOnCurrentMemory(CurveInputLevel cil, IFittingInstrument fi, List<int> indices)
        {                        
            if(_upDownAdjustments != null)
            {
                foreach (var adjustment in _upDownAdjustments)
                {
                    (adjustment as NGFineTuningFittingAdjustmentProxy)?.Dispose();
                }                
            }

            _upDownAdjustments = new List<IUpDownAdjustment>();
            // The hearing-aid check uses the fi argument, but the controls come from
            // GetMecoControls, which reads this view model's own FittingInstrument.
            if (fi.VirtualHearingAid == null)
            {
                return _upDownAdjustments;
            }

            var mecoControls = GetMecoControls();

            if (mecoControls != null)
            {
                foreach (var index in indices)
                {
                    switch (cil)
                    {
                        case CurveInputLevel.Soft:
                            // Soft, Average and Loud use the unconstrained gain controls, while
                            // MaxOutput uses the same MaxOutput control as the min/max path.
                            _upDownAdjustments.Add(new NGFineTuningFittingAdjustmentProxy(mecoControls.UnconstrainedGainSoft[index]));
                            break;
                        case CurveInputLevel.Average:
                            _upDownAdjustments.Add(new NGFineTuningFittingAdjustmentProxy(mecoControls.UnconstrainedGainModerate[index]));
                            break;
                        case CurveInputLevel.Loud:
                            _upDownAdjustments.Add(new NGFineTuningFittingAdjustmentProxy(mecoControls.UnconstrainedGainLoud[index]));
                            break;
                        case CurveInputLevel.MaxOutput:
                            _upDownAdjustments.Add(new NGFineTuningFittingAdjustmentProxy(mecoControls.MaxOutput[index]));
                            break;
                    }
                }
            }
            
            return _upDownAdjustments;
        }
    }
}
