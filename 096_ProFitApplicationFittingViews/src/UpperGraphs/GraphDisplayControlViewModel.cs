/*
 * Drives a selector that switches the upper graphs between four display kinds, each wrapping a
 * menu command taken from the injected dictionary. Only displays whose command is available are
 * listed, the selector is enabled only when more than one can execute, and choosing an item
 * executes its command. Refresh recomputes the selection from whichever listed command is checked
 * and re-announces the derived properties; it runs on activation and on every CanExecuteChanged of
 * a wrapped command, deferred to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GraphDisplayControlViewModel : ViewModelBase
    {
        private readonly IFittingFeatureSupportService _fittingFeatureSupportService;
        /// <summary>
        /// Built once in the constructor; its order fixes the listing order and which checked
        /// display wins in Refresh. Labels are translated at that time only.
        /// </summary>
        private readonly IEnumerable<Tuple<string, GraphDisplayItem>> _graphDisplays;
        /// <summary>
        /// True while a queued refresh has not yet run; further Refresh calls in that window are
        /// dropped.
        /// </summary>
        private bool _refreshing;
        private GraphDisplayItem _selectedGraphDisplay;

        [ImportingConstructor]
        public GraphDisplayControlViewModel(IIsActive isActive, Dictionary<MenuItemCommand, ICheckableButtonCommand> menuItemCommands, IFittingFeatureSupportService fittingFeatureSupportService)
            : base(isActive)
        {
            _fittingFeatureSupportService = fittingFeatureSupportService;
            // The dictionary indexer throws KeyNotFoundException if any of the four commands is
            // missing, so construction fails.
            _graphDisplays = new[]
            {
                Tuple.Create(
                    UITranslator.GetString(PROSA_StringKeys.PIG_Display),
                    new GraphDisplayItem(menuItemCommands[MenuItemCommand.PredictedInsertionGain])),
                Tuple.Create(
                    UITranslator.GetString(PROFIT_StringKeys.RECD_Display),
                    new GraphDisplayItem(menuItemCommands[MenuItemCommand.RealEarResponse])),
                Tuple.Create(
                    UITranslator.GetString(PROFIT_StringKeys.Coupler_Gain),
                    new GraphDisplayItem(menuItemCommands[MenuItemCommand.CouplerGain])),
                Tuple.Create(
                    UITranslator.GetString(PROFIT_StringKeys.CouplerOutput_Display),
                    new GraphDisplayItem(menuItemCommands[MenuItemCommand.CouplerOutput]))
            };
        }

        public bool IsAvailable => _fittingFeatureSupportService.IsSupportedByActiveView(FittingFeatures.AverageCurves)
            && UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.GraphDisplayComboOnUpperGraphs);

        /// <summary>
        /// For example, three available displays with only one executable give a count of 1, so the
        /// selector is disabled.
        /// </summary>
        public bool IsEnabled => GraphDisplays.Count(x => x.Item2.IsEnabled) > 1;

        /// <summary>
        /// Re-filtered on each enumeration rather than cached.
        /// </summary>
        public IEnumerable<Tuple<string, GraphDisplayItem>> GraphDisplays => _graphDisplays.Where(x => x.Item2.Command.IsAvailable);

        public GraphDisplayItem SelectedGraphDisplay
        {
            get => _selectedGraphDisplay;
            set
            {
                // The command runs only on a real change; Refresh writes the field directly, so
                // syncing from the checked state does not execute it again.
                if (SetProperty(ref _selectedGraphDisplay, value))
                {
                    _selectedGraphDisplay?.Command.Execute(null);
                }
            }
        }

        protected override void SetActive()
        {
            base.SetActive();
            Refresh();
            foreach (var graphDisplay in _graphDisplays)
            {
                graphDisplay.Item2.Command.CanExecuteChanged += GraphDisplayCommand_CanExecuteChanged;
            }
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            foreach (var graphDisplay in _graphDisplays)
            {
                graphDisplay.Item2.Command.CanExecuteChanged -= GraphDisplayCommand_CanExecuteChanged;
            }
        }

        private void GraphDisplayCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// A burst of CanExecuteChanged events queues one dispatcher pass; the flag is cleared in
        /// finally once that pass ends, even if it throws.
        /// </summary>
        private void Refresh()
        {
            if (_refreshing)
            {
                return;
            }
            _refreshing = true;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    // Without AverageCurves support the selection is cleared; otherwise it is the
                    // first available checked display, or null when none is checked.
                    _selectedGraphDisplay = _fittingFeatureSupportService.IsSupportedByActiveView(FittingFeatures.AverageCurves) ? GraphDisplays.FirstOrDefault(x => x.Item2.Command.IsChecked)?.Item2 : null;
                    OnPropertyChanged(nameof(IsAvailable));
                    OnPropertyChanged(nameof(IsEnabled));
                    OnPropertyChanged(nameof(GraphDisplays));
                    OnPropertyChanged(nameof(SelectedGraphDisplay));
                    foreach (var graphDisplay in GraphDisplays)
                    {
                        graphDisplay.Item2.Refresh();
                    }
                }
                finally
                {
                    _refreshing = false;
                }
            });
        }
    }
}
