/*
 * Builds up to six per-preset model curves for a fitting graph and exposes each, with its own
 * visibility flag, as a fixed property for binding. While active, it listens for memory index
 * changes, model-changing fitting data and multicurve display toggles, and each of these calls
 * RefreshPoints. RefreshPoints rebuilds both lists and raises one change notification for all
 * properties. Nothing is produced until FittingGraphViewModel has been set.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.EAModel;


namespace ProFit.Application.FittingViews.FittingGraphs
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class MulticurveViewModel : BinauralFittingViewModel
	{
		public bool OverrideShowingMulticurve;
		/// <summary>
		/// Each refresh that gets past the null check fills both lists with exactly this many
		/// entries, so the six PresetN properties can index slots 0 to 5.
		/// </summary>
		public const int _maxQtyCurves = 6;
		/// <summary>
		/// Parallel to _isCurveVisible: the slot index is the preset index, and a null entry means
		/// no curve for that preset.
		/// </summary>
		readonly List<SortedList<int, double>> _curves = new List<SortedList<int, double>>();
		readonly List<bool> _isCurveVisible = new List<bool>();

        bool _isWholeCurveHighlighted;

		[ImportingConstructor]
		public MulticurveViewModel(IFittingViewModelContext vmContext)
			: base(vmContext)
		{
		}

        [Import]
        public FittingSide Side { get; set; }
        [Import]
        public IShowingMulticurve ShowingMulticurve { get; private set; }
        [Import]
        private ICurrentMemoryIndexProvider CurrentPresetIndexProvider { get; set; }
        
        /// <summary>
        /// Treated as false when the instrument has no cloud information.
        /// </summary>
        public bool IsCustomMemoryLoaded => FittingInstrument.CloudInformation?.IsCustomPresetLoaded ?? false;

		private IFittingInstrument FittingInstrument => Instruments[Side.ForceMonaural(PRINOZO.Common.ComponentFramework.Data.Side.Left)];

		public FittingGraphViewModel FittingGraphViewModel { get; internal set; }
		List<FrequencyHighlightRange> _multiCurveHighlightRanges;
		/// <summary>
		/// Handlers are attached before the first refresh so no change is missed; SetInactive must
		/// detach the same three handlers to keep the pair balanced.
		/// </summary>
		protected override void SetActive()
		{
			base.SetActive();
			CurrentPresetIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
			FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            ShowingMulticurve.ShowingMultiCurveChanged += ShowingMulticurve_ShowingMultiCurveChanged;
			RefreshPoints();
		}

		protected override void SetInactive()
		{
			CurrentPresetIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
			FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            ShowingMulticurve.ShowingMultiCurveChanged -= ShowingMulticurve_ShowingMultiCurveChanged;
			base.SetInactive();
		}

		/// <summary>
		/// A memory switch only needs a redraw while curves are shown; when display is off, the
		/// slots are left as they were.
		/// </summary>
		private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
		{
			if (ShowingMulticurve.ShowingMultiCurve)
			{
				RefreshPoints();
			}
		}

		/// <summary>
		/// Fitting data changes that don't alter the model leave the curves untouched.
		/// </summary>
		void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
		{
			if (e.ModelChanged && ShowingMulticurve.ShowingMultiCurve)
			{
				RefreshPoints();
			}
		}

        private void ShowingMulticurve_ShowingMultiCurveChanged(object sender, EventArgs e)
        {
            RefreshPoints();
        }

		private void RefreshPoints()
		{
			// Without the graph view model there is no model input source, so the lists keep their
			// previous contents; if they are empty, every PresetN property returns null or false.
			if (FittingGraphViewModel == null)
			{
				return;
			}

			var curveIsVisible = ShowingMulticurve.ShowingMultiCurve;
			_curves.Clear();
			_isCurveVisible.Clear();
			// Updated on each refresh and announced by the same property-changed call at the end.
			CurrentPresetIndex = FittingInstrument.CurrentPresetIndex;

			// The level unit decides between gain and output spectrums; both are read through
			// their common MultispectrumSpectrums base.
			var curves = FittingInstrument.ModelAndTargetParameters.LevelUnit == LevelUnit.Gain ?
				(MultispectrumSpectrums)FittingInstrument.GetModelCurves<ModelMultispectrumGainSpectrums>(FittingGraphViewModel.GetModelInputSource(), false)
			 : (MultispectrumSpectrums)FittingInstrument.GetModelCurves<ModelMultispectrumOutputSpectrums>(FittingGraphViewModel.GetModelInputSource(), false);
			var vha = FittingInstrument.VirtualHearingAid;
			
			IEnumerable<int> fittingPresets = vha.PresetConfiguration.FittingPresets;
			// With a custom memory loaded, mobile presets join the candidate indexes.
			if (IsCustomMemoryLoaded)
			{
				fittingPresets = fittingPresets.Concat(
					vha.PresetConfiguration.MobilePresets).ToList();
			}
		
			// Missing curves, a missing preset list or display turned off all give six null,
			// hidden slots.
			if (curves == null || fittingPresets == null || !curveIsVisible)
			{
				for (int i = 0; i < _maxQtyCurves; i++)
				{
					_curves.Add(null);
					_isCurveVisible.Add(false);
				}
			} else
			{
				for (int i = 0; i < _maxQtyCurves; i++)
				{
					Spectrum curve;
					// A slot gets a curve only if its index is a candidate preset and has a
					// spectrum; for example, with presets {0,1,2}, slots 3 to 5 stay null and
					// hidden.
					if (fittingPresets.Contains(i) && curves.TryGetValue(i, out curve))
					{
						_curves.Add(curve.ToSortedList());
						// A curve can be stored yet hidden if its preset is disabled or is a
						// dedicated music preset.
						_isCurveVisible.Add(PresetUtils.IsPresetEnabled(vha, i) && !PresetUtils.IsDedicatedMusicPreset(vha, i));
					} else
					{
						_curves.Add(null);
						_isCurveVisible.Add(false);
					}
				}
			}

			// Tell those interested that one or more of the added properties below that the calculation above sets have changed.
			OnPropertyChanged(null);
		}

		public int CurrentPresetIndex { get; private set; }
		/// <summary>
		/// The check only guards against empty lists; it relies on RefreshPoints always adding all
		/// six slots at once.
		/// </summary>
		public SortedList<int, double> Preset1Curve { get { return _curves.Count > 0 ? _curves[0] : null; } }
		public SortedList<int, double> Preset2Curve { get { return _curves.Count > 0 ? _curves[1] : null; } }
		public SortedList<int, double> Preset3Curve { get { return _curves.Count > 0 ? _curves[2] : null; } }
		public SortedList<int, double> Preset4Curve { get { return _curves.Count > 0 ? _curves[3] : null; } }
		public SortedList<int, double> Preset5Curve { get { return _curves.Count > 0 ? _curves[4] : null; } }
		public SortedList<int, double> Preset6Curve { get { return _curves.Count > 0 ? _curves[5] : null; } }
		public bool Preset1CurveVisible { get { return _isCurveVisible.Count > 0 && _isCurveVisible[0]; } }
		public bool Preset2CurveVisible { get { return _isCurveVisible.Count > 0 && _isCurveVisible[1]; } }
		public bool Preset3CurveVisible { get { return _isCurveVisible.Count > 0 && _isCurveVisible[2]; } }
		public bool Preset4CurveVisible { get { return _isCurveVisible.Count > 0 && _isCurveVisible[3]; } }
		public bool Preset5CurveVisible { get { return _isCurveVisible.Count > 0 && _isCurveVisible[4]; } }
		public bool Preset6CurveVisible { get { return _isCurveVisible.Count > 0 && _isCurveVisible[5]; } }

        public bool IsWholeCurveHighlighted
        {
            get { return _isWholeCurveHighlighted; }
            set { SetProperty(ref _isWholeCurveHighlighted, value, nameof(IsWholeCurveHighlighted)); }
        }

		public List<FrequencyHighlightRange> MultiCurveHighlightRanges
		{
			get { return _multiCurveHighlightRanges; }
			set { SetProperty(ref _multiCurveHighlightRanges, value, nameof(MultiCurveHighlightRanges)); }
		}
	}
}
