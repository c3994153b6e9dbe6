/*
 * View models for a report page that shows fitting graphs for one side. The side model takes a
 * list of per-graph models, pads it to an even count, and passes activation and deactivation on to
 * each entry. Each entry in turn switches its own graph on or off. A static helper turns the side
 * into a translated label.
 */
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Controls.General.WPF;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    public class FittingReportGraphsViewModel : ViewModelBase
    {
        public FittingReportGraphsViewModel(List<FittingReportGraphViewModel> graphViewModels, PRINOZO.Common.ComponentFramework.Data.Side side) : base(null)
        {
            SideName = FittingReportUtils.GetSideName(side);

            // make sure list is even
            if (graphViewModels.Count % 2 != 0)
            {
                // An odd count gets one entry with no text and no graph, so a list of 3 becomes 4.
                // The caller's list object itself is extended.
                graphViewModels.Add(new FittingReportGraphViewModel(null, null, null));
            }

            GraphViewModels = graphViewModels;
        }

        public string SideName { get; init; }
        public List<FittingReportGraphViewModel> GraphViewModels { get; init; }

        protected override void SetActive()
        {
            base.SetActive();
            // Base state is set first, then every entry, including any padding entry, is
            // activated.
            foreach (FittingReportGraphViewModel vm in GraphViewModels)
            {
                vm.IsActive = true;
            }
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            foreach (FittingReportGraphViewModel vm in GraphViewModels)
            {
                vm.IsActive = false;
            }
        }
    }

    /// <summary>
    /// Interaction logic for FittingReportGraphView.xaml
    /// </summary>
    public partial class FittingReportGraphView
    {
        public FittingReportGraphView()
        {
            InitializeComponent();
        }
    }

    public class FittingReportGraphViewModel : ViewModelBase
    {
        public FittingReportGraphViewModel(string programText, string currentSettings, FittingGraphViewModel fittingGraphViewModel) : base(null)
        {
            ProgramText = programText;
            CurrentSettings = currentSettings;
            FittingGraphViewModel = fittingGraphViewModel;
        }

        public string ProgramText { get; init; }
        public string CurrentSettings { get; set; }
        public FittingGraphViewModel FittingGraphViewModel { get; init; }

        protected override void SetActive()
        {
            base.SetActive();

            //for some reason, you have to make the graph active before asking it to center?? whatever
            if (FittingGraphViewModel != null)
            {
                FittingGraphViewModel.IsActive = true;
                // Centering runs on each SetActive call, so the curves are recentered every time
                // the page becomes active.
                FittingGraphViewModel.VerticalAxisRange.CenterCurves.Execute(null);
            }
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            // Padding entries have no graph, so this check keeps deactivation from dereferencing
            // null for them.
            if (FittingGraphViewModel != null)
            {
                FittingGraphViewModel.IsActive = false;
            }
        }
    }

    public static class FittingReportUtils
    {
        public static string GetSideName(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            switch (side)
            {
                case PRINOZO.Common.ComponentFramework.Data.Side.Right:
                    return ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_R);
                case PRINOZO.Common.ComponentFramework.Data.Side.Left:
                    return ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Side_L);
                // Any side other than Right or Left yields null, which leaves SideName null.
                default:
                    return null;
            }
        }
    }
}
