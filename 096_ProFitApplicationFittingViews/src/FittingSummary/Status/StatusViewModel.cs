/*
 * Builds one row of the fitting summary status area from a feature status object and the
 * left/right instrument pair. The row holds the per-side status strings, the optional per-side
 * adjustment view models and the binaural values control shown in the grid.
 * CreateStatusIfSupported is the entry point: it looks up each side's component container once and
 * returns null when no side in view supports the feature. Otherwise it fills the name, adjustments
 * and statuses, then builds the grid item and the navigation command. Adjustment view models are
 * stored by side in a pair, and DisposeAdjustments disposes each one present.
 */
namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using ProFit.Controls.General.WPF;
    using System;
    using System.Linq;
    using System.Windows.Input;

    using global::ProFit.Framework.Components;
    using ProFit.Application.FittingLogicCore;

    /// <summary>
    /// A viewmodel that represents an status line and/or adjustment in the View Settings area on the Fitting Summary 
    /// </summary>
    public class StatusViewModel
    {
        /// <summary>
        /// Returns null when no instrument visible from currentSide supports the status, otherwise
        /// a filled view model; in report mode no adjustment view models are created, so the row
        /// always shows status strings.
        /// </summary>
        internal static StatusViewModel CreateStatusIfSupported<T, TComponentContainer>(IFeatureStatus<T, TComponentContainer> status, FittingSummaryViewModel fittingSummaryViewModel,
            Func<IFittingInstrument, TComponentContainer> getComponentContainer, IReadOnlyPair<IFittingInstrument> instruments, bool isReport,
            FittingSide currentSide, FittingSide featureSupportedSide, IEventTransactionManager eventTransactionManager)
        {
            // Each side's container is computed once here and reused for every IsSupportedBy call
            // below, so getComponentContainer runs exactly twice per call.
            var cachedComponentContainers = new Pair<TComponentContainer>(getComponentContainer(instruments.Left), getComponentContainer(instruments.Right));

            // The first instrument in ViewFrom(currentSide) order whose container supports the
            // status supplies the container used for the name and tooltip.
            var instrument = instruments.ViewFrom(currentSide).FirstOrDefault(fi => status.IsSupportedBy(cachedComponentContainers[fi.Side]));
            if (instrument == null)
            {
                return null;
            }
            var componentContainer = cachedComponentContainers[instrument.Side];

            StatusViewModel viewModel = new StatusViewModel
            {
                CurrentSide = currentSide,
                StatusName = status.GetName(componentContainer),
                StatusToolTip = string.Format(global::System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NM_SC_STATUS_TOOL_TIP_TEXT), status.GetName(componentContainer))
            };

            // Skipping this block in reports keeps AdjustmentSupport at AdjustmentNotSupported, so
            // the grid falls back to the text template.
            if (!isReport)
            {
                if (status is IChangeableFeatureStatus<T> changeableStatus)
                {
                    // Where each view model lands in the pair is decided by its own Side inside
                    // AddAdjustment, not by the variable it is held in; either result may be null,
                    // which AddAdjustment and LinkAdjustments both tolerate.
                    MonauralStatusAdjustmentViewModel<T> rightAdjustment = changeableStatus.GetAdjustment(instruments.Left,
                        currentSide, eventTransactionManager);

                    MonauralStatusAdjustmentViewModel<T> leftAdjustment = changeableStatus.GetAdjustment(instruments.Right,
                        currentSide, eventTransactionManager);

                    viewModel.AddAdjustment(rightAdjustment);
                    viewModel.AddAdjustment(leftAdjustment);

                    // Linking is attempted only when the view is not a single side;
                    // LinkAdjustments then pairs them only for exactly Binaural and otherwise
                    // clears any link.
                    if (!FittingSideExtensions.IsSingleSide(currentSide))
                    {
                        LinkAdjustments(leftAdjustment, rightAdjustment, currentSide);
                    }
                }
            }

            // Status strings are filled even when adjustments exist; a side with a null container
            // gets a null string.
            viewModel.LeftStatus = GetFeatureStatus(instruments.Left, cachedComponentContainers.Left, status);
            viewModel.RightStatus = GetFeatureStatus(instruments.Right, cachedComponentContainers.Right, status);

            var stringToGridNameConverter = new Zenrovio.Shared.Controls.WPF.StringToGridFriendlyNameConverter();

            // The grid name is "Status" followed by the converted translated status name, so it
            // changes with the display language.
            viewModel.BinauralValues = FittingSummaryViewModel.CreateBinauralValuesModel($"Status{stringToGridNameConverter.Convert(viewModel.StatusName, typeof(string), null, global::System.Globalization.CultureInfo.CurrentCulture)}",
                    isReport);
            object rightSummary = viewModel.RightStatus;
            object leftSummary = viewModel.LeftStatus;
            string rightTemplate = "StringValueTemplate";
            // One adjustment view model on either side is enough to switch both sides to
            // adjustment content and the adjustment template.
            if (viewModel.AdjustmentSupport == AdjustmentSupport.Supported)
            {
                rightSummary = viewModel.RightAdjustment;
                leftSummary = viewModel.LeftAdjustment;
                rightTemplate = "AdjustmentTemplate";
            }
            //install if the feature supported statuses are set by sides
            var rightIsSupported = status.IsSupportedBy(cachedComponentContainers.Right);
            // Support is checked per side, so an unsupported side shows the not-supported text
            // with the string template even when the other side is adjustable.
            var leftisSupported = status.IsSupportedBy(cachedComponentContainers.Left);
            var notSupportedString = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NM_CM_NOT_SUPPORTED);
            
            // featureSupportedSide only decides whether each column exists; it is independent of
            // the per-side support checks above.
            SideHelper featureSideSupport = new SideHelper(featureSupportedSide);
            // Both sides use the same chosen template whenever their side is supported.
            viewModel.BinauralValues.Items.Add(new BinauralValuesControlItem
            {
                ColumnName = "StatusValues",
                RightValue = rightIsSupported ? rightSummary : notSupportedString,
                LeftValue = leftisSupported ? leftSummary : notSupportedString,
                RightTemplateName = rightIsSupported ? rightTemplate : "StringValueTemplate",
                LeftTemplateName = leftisSupported ? rightTemplate : "StringValueTemplate",
                RightValueExists = featureSideSupport.IsSideIncluded(FittingSide.Right),
                LeftValueExists = featureSideSupport.IsSideIncluded(FittingSide.Left)
            });
            // The command stays null unless a parent view model is given and some container
            // visible from currentSide supports the status; GetNavigationCommand may itself return
            // null.
            viewModel.NavigationCommand = null;
            if(fittingSummaryViewModel != null)
            {
                
                bool anySupported = cachedComponentContainers.ViewFrom(currentSide).Any(status.IsSupportedBy);
                if (anySupported)
                {
                    viewModel.NavigationCommand = status.GetNavigationCommand(fittingSummaryViewModel);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Makes the two view models reference each other only in the Binaural case, so a selection
        /// on one side is written to both inside one binaural transaction; in any other case
        /// existing links are cleared.
        /// </summary>
        private static void LinkAdjustments<T>(MonauralStatusAdjustmentViewModel<T> rightAdjustment,
            MonauralStatusAdjustmentViewModel<T> leftAdjustment, FittingSide currentSide)
        {
            if (rightAdjustment != null && leftAdjustment != null && currentSide == FittingSide.Binaural)
            {
                rightAdjustment.OtherSideAdjustment = leftAdjustment;
                leftAdjustment.OtherSideAdjustment = rightAdjustment;
            }
            else
            {
                if (rightAdjustment != null)
                {
                    rightAdjustment.OtherSideAdjustment = null;
                }
                if (leftAdjustment != null)
                {
                    leftAdjustment.OtherSideAdjustment = null;
                }
            }
        }

        /// <summary>
        /// Gives null for a null container, the translated not-supported text for an unsupported
        /// one, and otherwise the feature's own status text, which may itself be null.
        /// </summary>
        private static string GetFeatureStatus<T, TComponentContainer>(
            IFittingInstrument fi, TComponentContainer componentContainer, IFeatureStatus<T, TComponentContainer> feature)
        {
            if (componentContainer == null)
            {
                return null;
            }

            if (!feature.IsSupportedBy(componentContainer))
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NM_CM_NOT_SUPPORTED);
            }

            return feature.GetStatus(fi);
        }

        public FittingSide CurrentSide { get; set; }

        /// <summary>
        /// The UI friendly name that needs to be translated for the ViewModel
        /// </summary>
        public string StatusName { get; set; }

        /// <summary>
        /// The status tool tip for a status within a section of the fittingSummary
        /// </summary>
        public Object StatusToolTip { get; set; }

        /// <summary>
        /// The command for the navigational hyperlink
        /// </summary>
        public ICommand NavigationCommand { get; set; }

        public string RightStatus { get; set; }
        public bool ShowRightIcon { get; set; }

        public string LeftStatus { get; set; }
        public bool ShowLeftIcon { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// A binaural control for this status that will contain the correct left and right side statuses and adjustments if one or are available
        /// </summary>
        public BinauralValuesControlViewModel BinauralValues { get; set; }

        /// <summary>
        /// A null view model is ignored; a second view model for the same side replaces the first
        /// without disposing it.
        /// </summary>
        public void AddAdjustment(MonauralStatusObjectViewModel vm)
        {
            if (vm != null)
            {
                _adjustments[vm.Side] = vm;
            }
        }

        /// <summary>
        /// For a MonauralStatusAdjustmentViewModel, disposing removes its PositionChanged handler
        /// from the adjustment.
        /// </summary>
        public void DisposeAdjustments()
        {
            _adjustments.Right?.Dispose();
            _adjustments.Left?.Dispose();
        }

        private readonly Pair<MonauralStatusObjectViewModel> _adjustments = new Pair<MonauralStatusObjectViewModel>(null, null);
        public MonauralStatusObjectViewModel RightAdjustment => _adjustments.Right;

        public MonauralStatusObjectViewModel LeftAdjustment => _adjustments.Left;

        /// <summary>
        /// Recomputed on each read from whether any adjustment view model has been added; for
        /// example, a single right-side adjustment makes the whole row Supported.
        /// </summary>
        public AdjustmentSupport AdjustmentSupport
        {
            get
            {
                if (LeftAdjustment == null && RightAdjustment == null)
                {
                    return AdjustmentSupport.AdjustmentNotSupported;
                }
                return AdjustmentSupport.Supported;
            }
        }
    }
}
