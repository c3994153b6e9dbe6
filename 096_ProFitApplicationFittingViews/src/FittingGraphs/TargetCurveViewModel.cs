/*
 * Shows the soft, average and loud target curves for one fitting side. The curves come either from
 * a target curve provider set from outside, or from the instrument's target for the current
 * memory, or from its streaming target when an override selects streaming. The curves are cleared
 * when multicurve display is on, when the input source is a dedicated music preset, or when no
 * target data is available. While active, target changes, multicurve toggles and source overrides
 * all recompute the points, and the owned visibility manager sets the three visibility flags
 * through the client interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TargetCurveViewModel : BinauralFittingViewModel, ITargetCurvesVisibilityUpdatesClient, ISupportMemorySpecificReports
    {
        private ITargetCurvesVisibilityManager _visibilityManager;
        /// <summary>
        /// Null means the input source follows the current memory index; any value set through
        /// OverrideModelInputSource takes its place.
        /// </summary>
        private MecoModelInputSource? _overrideInputSource;

        private SortedList<int, double> _softCurve;
        private SortedList<int, double> _averageCurve;
        private SortedList<int, double> _loudCurve;

        private ITargetCurveProvider _targetCurveProvider;

        private bool _isLoudCurveVisible;
        private bool _isAverageCurveVisible;
        private bool _isSoftCurveVisible;

        [ImportingConstructor]
        public TargetCurveViewModel(IFittingViewModelContext vmContext):base(vmContext){}

        #region Imported properties        
        [Import]
        public FittingSide Side { get; set; }
        [Import]
        public IShowingMulticurve ShowingMulticurve { get; set; }
        [Import]
        public IVisibilityManagerFactory VisibilityManagerFactory { get; set; }
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }        
        #endregion

        #region Helpers        
        public IFittingInstrument FittingInstrument
        {
            get { return Instruments[Side]; }
        }                
        #endregion
        
        /// <summary>
        /// Only valid while active, because the visibility manager exists only between SetActive
        /// and SetInactive.
        /// </summary>
        public void RefreshVisibility()
        {  
            _visibilityManager.RefreshVisibility();
        }

        #region Active/Inactive
        protected override void SetActive()
        {
            base.SetActive();

            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            ShowingMulticurve.ShowingMultiCurveChanged += ShowingMulticurve_ShowingMultiCurveChanged;
            
            _visibilityManager = VisibilityManagerFactory.CreateTargetCurveVisibilityManager(this, Side);
            RefreshPoints();
        }
        protected override void SetInactive()
        {
            _visibilityManager.Dispose();
            _visibilityManager = null;

            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            ShowingMulticurve.ShowingMultiCurveChanged -= ShowingMulticurve_ShowingMultiCurveChanged;
            base.SetInactive();
        }
        #endregion

        #region Updating
        /// <summary>
        /// Only target changes matter here; model-only changes leave the target curves as they are.
        /// </summary>
        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (e.TargetsChanged)
            {
                RefreshPoints();
            }
        }
        private void ShowingMulticurve_ShowingMultiCurveChanged(object sender, EventArgs e)
        {
            // Either direction of the multicurve toggle recomputes the points, so turning
            // multicurve on clears the curves and turning it off restores them.
            RefreshPoints();
        }       
        public void OverrideModelInputSource(MecoModelInputSource? inputSource)
        {
            _overrideInputSource = inputSource;

            RefreshPoints();
        }
        private bool IsStreamingTarget => _overrideInputSource == MecoModelInputSource.Streaming;

        private MecoModelInputSource GetModelInputSource()
        {
            // With no override, the current memory index is converted to its input source; an
            // override of Streaming returns Streaming no matter which memory is current.
            return _overrideInputSource ?? CurrentMemoryIndexProvider.CurrentMemoryIndex.ToMecoModelInputSource();
        }

        private ITarget GetTarget(bool forceRefresh)
        {
            if (!IsStreamingTarget)
            {
                // forceRefresh fetches the target for the current memory again, while the default
                // path reads the instrument's Target property.
                return forceRefresh ? FittingInstrument.GetTarget(CurrentMemoryIndexProvider.CurrentMemoryIndex) : FittingInstrument.Target;
            }

            return FittingInstrument.GetStreamingTarget();
        }

        private ITarget GetTargetForReport()
        {
            // The report variant always uses GetTarget for the current memory, the same as a
            // forced refresh, unless the target is the streaming one.
            return IsStreamingTarget ? FittingInstrument.GetStreamingTarget() : FittingInstrument.GetTarget(CurrentMemoryIndexProvider.CurrentMemoryIndex);
        }

        private void RefreshPoints(bool forceRefresh = false)
        {
            if (ShowingMulticurve.ShowingMultiCurve)
            {
                ClearCurves();
                return;
            }

            var inputSource = GetModelInputSource();
            int? inputPreset = inputSource.ToOptionalPresetIndex();
            if (inputPreset.HasValue && PresetUtils.IsDedicatedMusicPreset(FittingInstrument.VirtualHearingAid, inputPreset.Value))
            {
                ClearCurves();
                return;
            }

            Dictionary<InputLevelCategory, SortedList<int, double>> dict = null;

            // A provider, once set, takes precedence: the instrument's target is not consulted,
            // and forceRefresh has no effect.
            if (_targetCurveProvider != null)
            {
                dict = _targetCurveProvider.TargetCurvesForDisplay;
            }
            else
            {
                // Both the normal and the report getter are handed to GetData, which decides which
                // one supplies the target.
                ITarget target = this.GetData(() => this.GetTarget(forceRefresh), this.GetTargetForReport);
                if(target != null)
                {
                    dict = CommonFittingDataFunctions.GetDisplaySpectrumsFromTarget(
                        target,
                        FittingInstrument.AcousticOptionSideManager.IsOpenEar);
                }
            }
            
            if (dict == null)
            {
                ClearCurves();
                return;
            }

            // The dictionary indexer throws KeyNotFoundException if any of the three categories is
            // missing; Medium feeds AverageCurve.
            SoftCurve = dict[InputLevelCategory.Soft];
            AverageCurve = dict[InputLevelCategory.Medium];
            LoudCurve = dict[InputLevelCategory.Loud];
        }
                
        private void ClearCurves()
        {
            SoftCurve = null;
            AverageCurve = null;
            LoudCurve = null;
        }
        
        public SortedList<int, double> SoftCurve
        {
            get { return _softCurve; }
            private set { SetProperty(ref _softCurve, value); }
        }
        public SortedList<int, double> AverageCurve
        {
            get { return _averageCurve; }
            private set { SetProperty(ref _averageCurve, value); }
        }
        public SortedList<int, double> LoudCurve
        {
            get { return _loudCurve; }
            private set { SetProperty(ref _loudCurve, value); }
        }        
        #endregion

        /// <summary>
        /// Setting the provider does not refresh the points; it takes effect at the next
        /// RefreshPoints.
        /// </summary>
        public void SetTargetCurveProvider(ITargetCurveProvider provider)
        {
            _targetCurveProvider = provider;
        }

        #region Visibility
        public bool IsLoudCurveVisible
        {
            get { return _isLoudCurveVisible; }
            private set { SetProperty(ref _isLoudCurveVisible, value); }
        }
        public bool IsAverageCurveVisible
        {
            get { return _isAverageCurveVisible; }
            private set { SetProperty(ref _isAverageCurveVisible, value); }
        }
        public bool IsSoftCurveVisible
        {
            get { return _isSoftCurveVisible; }
            private set { SetProperty(ref _isSoftCurveVisible, value); }
        }
        
        /// <summary>
        /// These setters only update the visibility flags and do not recompute any points.
        /// </summary>
        public void SetLoudVisibility(bool visible)
        {
            IsLoudCurveVisible = visible;            
        }

        public void SetSoftVisibility(bool visible)
        {
            IsSoftCurveVisible = visible;            
        }

        public void SetAverageVisibility(bool visible)
        {
            IsAverageCurveVisible = visible;            
        }
        #endregion


        /// <summary>
        /// Forces a plot point update
        /// </summary>
        public void ForceRefreshPoints()
        {
            // A forced refresh fetches the target for the current memory again instead of reading
            // the instrument's Target property.
            RefreshPoints(true);
        }
    }
}
