/*
 * Generic base for frequency-range fitting screens, where the view type T is built through its
 * parameterless constructor. CreateLowerContent creates the view, Show applies a frequency-fitting
 * adjustment decorator and Hide removes it. On activation, the controller's stored range selection
 * for the current monaural side is restored into each range mapping of the view model that
 * contains all of its ranges; otherwise all ranges are selected. _Container is never assigned
 * here; subclasses set it and this class disposes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main.Directors
{
    public abstract class FrequencyFittingPanelDirector<T> : FittingMainDirector where T : System.Windows.Controls.UserControl, new()
    {
        #region Members

        /// <summary>
        /// Created by CreateLowerContent; activation and deactivation both require it.
        /// </summary>
        protected T _MainPanel = null;
        protected CompositionContainer _Container;
        /// <summary>
        /// Created on the first Show and reused afterwards.
        /// </summary>
        private IDecorator _AdjustmentDecorator;

        #endregion

        #region Constructors
        protected FrequencyFittingPanelDirector(ProFitFittingController controller)
            : base(controller)
        {
        }
        #endregion

        #region Protected Methods

        protected override System.Windows.FrameworkElement CreateLowerContent()
        {
            _MainPanel = new T();

            // NaN means Auto size in WPF, so the view stretches to its host instead of keeping a
            // fixed size.
            _MainPanel.Width = double.NaN;
            _MainPanel.Height = double.NaN;

            return _MainPanel;
        }

        public override void Show()
        {
            if (_AdjustmentDecorator == null)
            {
                _AdjustmentDecorator = _MainGraphDecorator.CreateFrequencyFittingPanelAdjustmentDecorator(VisualCuesMediatorManager);
            }

            _AdjustmentDecorator.Decorate();

            base.Show();
        }

        public override void Hide()
        {
            base.Hide();

            // Hide expects an earlier Show, since only Show creates the decorator; the base Hide
            // runs first.
            _AdjustmentDecorator.UnDecorate();
        }

        public override void Dispose()
        {
            if (_Container != null)
            {
                _Container.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Protected so subclasses can read the typed view model; null for other view model types.
        /// </summary>
        protected FrequencyRangeFittingViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as FrequencyRangeFittingViewModel;
            }
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                // Stored selections are looked up for the current monaural side.
                Side monoSide = GetCurrentMonauralSide();

                //Data needed from the controller
                List<FrequencyRange> selectedFrequencyRange = Controller.RetrieveSelectedFrequencyRanges(monoSide);

                foreach (FrequencyRangeMapping frequencyRangeMapping in CurrentViewModel.FrequencyRangeMappingPair)
                {
                    // A null or empty stored selection, or one with a range this mapping lacks,
                    // falls back to selecting all ranges.
                    if (selectedFrequencyRange != null && selectedFrequencyRange.Any() && AreFrequencyRangesCompatible(selectedFrequencyRange, frequencyRangeMapping.FrequencyRanges))
                    {
                        frequencyRangeMapping.SelectFrequencyRanges(selectedFrequencyRange);
                    }
                    else
                    {
                        //We select the base ranges since we have no reason to believe we reference the user's custom settings
                        frequencyRangeMapping.AllFrequencyRanges.IsSelected = true;
                    }
                }

                CurrentViewModel.IsActive = true;
            }

            _MainPanel.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        /// <summary>
        /// Compares ranges by Min, Max and Center through anonymous types, which are equal by
        /// value, so separate instances with the same bounds match. Intersect removes duplicates: a
        /// subset listing one range twice counts 1 against 2 and is judged incompatible. Example:
        /// all ranges (250,500,375) and (500,1000,750) with subset (500,1000,750) gives 1 match for
        /// a subset count of 1, so the result is true.
        /// </summary>
        private bool AreFrequencyRangesCompatible(IEnumerable<FrequencyRange> rangeSubset, IEnumerable<FrequencyRange> allRanges)
        {

            var matchedRanges =
                        allRanges
                            .Select(range => new { range.Min, range.Max, range.Center })
                            .Intersect(rangeSubset.Select(subRange => new { subRange.Min, subRange.Max, subRange.Center }))
                            .Count();

            return matchedRanges == rangeSubset.Count();
        } 

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }

            // Deactivation clears IsActive but keeps the view bound to the same view model, and
            // does not call the base deactivation.
            _MainPanel.DataContext = CurrentViewModel;
        }
        #endregion
    }
}
