/*
 * Backs a shared dialog that shows left and right acoustic-model graphs with their target curves
 * and asks whether to apply target matching. SetActive hooks each graph's Loaded event and turns
 * on both graph view models with only the average target curve visible. When a graph loads, the
 * legend is rebuilt and the graph's GraphControl is watched for legend changes; SetInactive undoes
 * these hooks. The two commands only raise CloseRequested with true or false, so closing and
 * applying the match are left to whoever handles the event. Message picks its text from
 * SidesWithRecommendation, which, like the graph properties, is set from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Export with CreationPolicy.Shared makes MEF hand out one instance per container, so values
    /// set on the graph properties and SidesWithRecommendation stay until they are overwritten.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AcousticModelUpdatedViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// RefreshLegendItems clears and refills this collection in place, so bindings on
        /// LegendItems keep the same collection instance.
        /// </summary>
        private readonly ObservableCollection<LegendItemWrapper> _legendItems = new ObservableCollection<LegendItemWrapper>();

        [ImportingConstructor]
        public AcousticModelUpdatedViewModel(IFittingViewModelContext context) : base(context)
        {
            TargetMatchCommand = new DelegateCommand(ExecuteTargetMatchCommand);
            DoNotTargetMatchCommand = new DelegateCommand(ExecuteDoNotTargetMatchCommandCommand);
        }

        /// <summary>
        /// Raised by the two commands; if nobody has subscribed, executing a command does nothing.
        /// </summary>
        public event EventHandler<CloseAcousticModelUpdatedRequestedEventArgs> CloseRequested;

        public AcousticModelUpdatedGraph RightGraph { get; set; }
        public AcousticModelUpdatedGraph LeftGraph { get; set; }
        public FittingGraphViewModel RightFittingGraphViewModel { get; set; }
        public FittingGraphViewModel LeftFittingGraphViewModel { get; set; }

        public FittingSide SidesWithRecommendation { get; set; }

        public IEnumerable<LegendItemWrapper> LegendItems
        {
            get { return _legendItems; }
        }

        public ICommand TargetMatchCommand { get; }
        public ICommand DoNotTargetMatchCommand { get; }

        private void ExecuteTargetMatchCommand(object parameter)
        {
            CloseRequested?.Invoke(this, new CloseAcousticModelUpdatedRequestedEventArgs(true));
        }

        private void ExecuteDoNotTargetMatchCommandCommand(object parameter)
        {
            CloseRequested?.Invoke(this, new CloseAcousticModelUpdatedRequestedEventArgs(false));
        }

        public string Message
        {
            get
            {
                // Left selects one single-side key and Right another; any other value, such as
                // Binaural, falls through to the general reason text.
                return SidesWithRecommendation == FittingSide.Left
                    ? UITranslator.GetString(ProFitStringKeys.AcousticFeedbackModelUpdated_ReasonText_Single_Generic)
                    : SidesWithRecommendation == FittingSide.Right
                        ? UITranslator.GetString(ProFitStringKeys.AcousticFeedbackModelUpdated_ReasonText_Single_Signature)
                        : UITranslator.GetString(ProFitStringKeys.AcousticFeedbackModelUpdated_ReasonText);
            }
        }

        public override bool AllowSideChange
        {
            // Always false, so the side cannot be switched while this view is shown.
            get { return false; }
        }

        protected override void SetActive()
        {
            base.SetActive();

            // The GraphControl is looked up in the graph's visual tree, so the legend subscription
            // waits for Loaded instead of happening here; a null graph is skipped.
            if (RightGraph != null)
            {
                RightGraph.Loaded += AcousticModelUpdatedGraph_Loaded;
            }
            if (LeftGraph != null)
            {
                LeftGraph.Loaded += AcousticModelUpdatedGraph_Loaded;
            }
            if (RightFittingGraphViewModel != null)
            {
                RightFittingGraphViewModel.IsActive = true;
                // Points are refreshed before the visibility changes so the average curve shown is
                // current; the soft and loud target curves are hidden on both sides.
                RightFittingGraphViewModel.TargetCurves.ForceRefreshPoints();
                RightFittingGraphViewModel.TargetCurves.SetSoftVisibility(false);
                RightFittingGraphViewModel.TargetCurves.SetAverageVisibility(true);
                RightFittingGraphViewModel.TargetCurves.SetLoudVisibility(false);
            }
            if (LeftFittingGraphViewModel != null)
            {
                LeftFittingGraphViewModel.IsActive = true;
                LeftFittingGraphViewModel.TargetCurves.ForceRefreshPoints();
                LeftFittingGraphViewModel.TargetCurves.SetSoftVisibility(false);
                LeftFittingGraphViewModel.TargetCurves.SetAverageVisibility(true);
                LeftFittingGraphViewModel.TargetCurves.SetLoudVisibility(false);
            }
        }
        
        protected override void SetInactive()
        {
            base.SetInactive();

            // Mirrors SetActive: detaches Loaded and the GraphControl legend handler from each
            // graph that is set, then deactivates both graph view models.
            if (RightGraph != null)
            {   
                RightGraph.Loaded -= AcousticModelUpdatedGraph_Loaded;
                UnsubscribeFromGraphControlEvents(RightGraph);
            }
            if (LeftGraph != null)
            {
                LeftGraph.Loaded -= AcousticModelUpdatedGraph_Loaded;
                UnsubscribeFromGraphControlEvents(LeftGraph);
            }
            if (RightFittingGraphViewModel != null)
            {
                RightFittingGraphViewModel.IsActive = false;
            }
            if (LeftFittingGraphViewModel != null)
            {
                LeftFittingGraphViewModel.IsActive = false;
            }
        }

        private void AcousticModelUpdatedGraph_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshLegendItems();
            // The sender is cast with as, so a sender that is not an AcousticModelUpdatedGraph
            // gives null, and SubscribeToGraphControlEvents then does nothing.
            SubscribeToGraphControlEvents(sender as AcousticModelUpdatedGraph);
        }

        private void SubscribeToGraphControlEvents(AcousticModelUpdatedGraph graph)
        {
            // Subscribe and unsubscribe search for the GraphControl descendant the same way, so
            // they reach the same control as long as the graph's visual tree has not changed.
            var graphControl = graph?.FindVisualDescendantByType<GraphControl>();
            if (graphControl != null)
            {
                graphControl.LegendItemsChanged += GraphControl_LegendItemsChanged;
            }
        }

        private void UnsubscribeFromGraphControlEvents(AcousticModelUpdatedGraph graph)
        {
            var graphControl = graph?.FindVisualDescendantByType<GraphControl>();
            if (graphControl != null)
            {
                graphControl.LegendItemsChanged -= GraphControl_LegendItemsChanged;
            }
        }

        private void GraphControl_LegendItemsChanged(object sender, EventArgs e)
        {
            RefreshLegendItems();
        }

        private void RefreshLegendItems()
        {
            // The list is cleared first, so repeated loads or legend changes rebuild it instead of
            // appending to it.
            _legendItems.Clear();
            var uniqueItems = new List<LegendItemWrapper>();
            // Items from the left and right graphs are gathered into one list through
            // AddIfNotPresent and then added to the legend sorted by SortOrder; for example,
            // wrappers with SortOrder 3 and 1 are added as 1, then 3.
            foreach (var side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
            {
                foreach (var legendItemWrapper in GetLegendItems(side))
                {
                    uniqueItems.AddIfNotPresent(legendItemWrapper);
                }
            }

            foreach (var legendItem in uniqueItems.OrderBy(w => w.SortOrder))
            {
                _legendItems.Add(legendItem);
            }
        }

        private IEnumerable<LegendItemWrapper> GetLegendItems(Side side)
        {
            // Side.Left reads LeftGraph, and any other side reads RightGraph.
            return LegendHelper.DiscoverLegendItemsOnSelfOrDescendants(side == Side.Left ? LeftGraph : RightGraph);
        }

        public class CloseAcousticModelUpdatedRequestedEventArgs
        {
            /// <summary>
            /// True when the target-match command closed the dialog, false for the do-not-match
            /// command.
            /// </summary>
            public readonly bool ApplyTargetMatch;

            public CloseAcousticModelUpdatedRequestedEventArgs(bool applyTargetMatch)
            {
                ApplyTargetMatch = applyTargetMatch;
            }
        }
    }
}
